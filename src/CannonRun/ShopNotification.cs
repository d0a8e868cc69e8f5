/*
 * Runs the shop popup. It buys consumable packs and two one-time unlocks through the in-app
 * purchase manager, grants rewarded-ad bonuses, and keeps buttons and counters current. A purchase
 * mutes music and effects and shows the wait panel. PurchaseProductDone restores both, applies the
 * reward to the player's saved data and refreshes the screen. UpdateButtons and UpdateProducts run
 * in Awake and again every few seconds from Update, so prices and button availability follow the
 * purchase manager's state. Button presses briefly lock all buttons through SetButtonState, which
 * re-enables them with a DOTween delayed call that OnDestroy kills.
 */
namespace CannonRun
{
  using System;
  using System.Collections.Generic;
  using UnityEngine;
  using UnityEngine.UI;
  using UnityEngine.Purchasing;
  using TorvaTec.UI;
  using DoozyUI;
  using DG.Tweening;
  using CodeStage.AntiCheat.ObscuredTypes;
  using TMPro;
  using GarneRa;

  public class ShopNotification : MonoBehaviour
  {
    /// <summary>
    /// Seconds of unscaled time between the periodic refreshes in Update.
    /// </summary>
    private const float UPDATE_BUTTON_TIME = 3f;
    /// <summary>
    /// Indexes into the purchase manager's non-consumable product ids. UnlockPurchaseReward uses
    /// the literal slots 0 and 1 for the same two products.
    /// </summary>
    public const int DOUBLE_JUICE_PRODUCT_ID = 0;
    public const int JELLY_FRIENDS_PRODUCT_ID = 1;

    /// <summary>
    /// Pack sizes indexed by consumable product id. Ids 0 to 2 add the amount to both hearts and
    /// aim helpers, and higher ids add it to helmets. Only entries 1 to 3 are shown as labels.
    /// </summary>
    public ObscuredInt[] PackageItems;
    public GameObject NonCosumablesGrid;
    /// <summary>
    /// The last two buttons must be the DoubleJuice and JellyPackage buttons, in that order,
    /// because UpdateProducts hides each one once its unlock is owned.
    /// </summary>
    public Button[] BuyProductButtons;
    public Button ShowRewardedAd;
    public Button BackButton;

    /// <summary>
    /// Filled in product-list order starting from the second product, so PriceTexts[0] shows the
    /// price of Products[1].
    /// </summary>
    public TextMeshProUGUI[] PriceTexts;
    public TextMeshProUGUI HeartPacketAmount1;
    public TextMeshProUGUI HeartPacketAmount2;
    public TextMeshProUGUI HelmPacketAmount;

    public GameObject WaitPanel;

    public TextMeshProUGUI HeartsAmount;
    public TextMeshProUGUI AimAmount;
    public TextMeshProUGUI HelmetAmount;

    /// <summary>
    /// Volumes saved by SilenceAudio so that RestoreAudio can put them back after the store flow.
    /// </summary>
    private float m_musicVolume;
    private float m_sfxVolume;
    /// <summary>
    /// Consumable index from the last PurchaseProduct call. UnlockPurchaseReward reads it to pick
    /// the pack, and the non-consumable purchase paths leave it unchanged.
    /// </summary>
    private int m_currentProductId;
    private float m_updateButtonTimer;
    /// <summary>
    /// Pending re-enable call scheduled by SetButtonState, killed in OnDestroy.
    /// </summary>
    private Tween m_buttonEnabler;

    /// <summary>
    /// Set to the purchase manager's product list in each UpdateProducts pass, and searched by
    /// PurchaseProduct.
    /// </summary>
    public List<Product> Products { get; private set; }

    public void OnClose()
    {
      // Hiding every notification first clears the shop before the follow-up screen is chosen.
      Singleton<Game>.Instance.HideAllNotifications();

      // Outside the main menu, closing shows the die-or-live notification again. In the main
      // menu it refreshes the menu instead.
      if (Singleton<Game>.Instance.GameFsm.GetState() != Game.STATE_MAIN_MENU)
      {
        UIManager.ShowNotification("UI/Notification_DieOrLive", -1f, false);
      }
      else
      {
        MainMenuPanel mainMenuPanel = Singleton<Game>.Instance.UIContainer.GetComponentInChildren<MainMenuPanel>();
        mainMenuPanel.UpdatePanel();
      }
    }

    /// <summary>
    /// The button passes a string that must parse as an integer index into the consumable product
    /// ids, otherwise int.Parse throws before audio is muted. The matching product is searched in
    /// Products, and if several match, the last one wins. If none matches, the exception is thrown
    /// after audio is already muted.
    /// </summary>
    public void PurchaseProduct(string _product)
    {
      this.m_currentProductId = int.Parse(_product);
      this.SilenceAudio();

      Product product = null;

      for (int i = 0; i < this.Products.Count; ++i)
      {
        if (this.Products[i].definition.id == Singleton<InAppPurchasesManager>.Instance.ProductIdsConsumable[this.m_currentProductId])
        {
          product = this.Products[i];
        }
      }

      if (product == null)
      {
        throw (new ApplicationException("product is null, this should never happen!"));
      }

      // The wait panel stays up until PurchaseProductDone hides it.
      this.WaitPanel.gameObject.SetActive(true);

      if (!Application.isEditor)
      {
        Singleton<InAppPurchasesManager>.Instance.SubmitPurchase(product, this.PurchaseProductDone);
      }
      else
      {
        // In the editor the submit waits 1.5 seconds of real time, because the true argument makes
        // the delay ignore time scale.
        DOVirtual.DelayedCall(1.5f, () =>
        {
          Singleton<InAppPurchasesManager>.Instance.SubmitPurchase(product, this.PurchaseProductDone);
        }, true);
      }
    }

    /// <summary>
    /// Buys the first non-consumable. Unlike PurchaseProduct, it fetches the product by id from the
    /// manager instead of searching Products.
    /// </summary>
    public void OnPurchaseDoubleJuice()
    {
      this.SilenceAudio();

      this.WaitPanel.gameObject.SetActive(true);

      var productId = Singleton<InAppPurchasesManager>.Instance.ProductIdsNonConsumable[DOUBLE_JUICE_PRODUCT_ID];
      Product product = Singleton<InAppPurchasesManager>.Instance.GetProduct(productId);
      Singleton<InAppPurchasesManager>.Instance.SubmitPurchase(product, this.PurchaseProductDone);
    }

    /// <summary>
    /// Same flow as OnPurchaseDoubleJuice, for the second non-consumable slot.
    /// </summary>
    public void OnPurchaseJellyFriends()
    {
      this.SilenceAudio();

      this.WaitPanel.gameObject.SetActive(true);

      var productId = Singleton<InAppPurchasesManager>.Instance.ProductIdsNonConsumable[JELLY_FRIENDS_PRODUCT_ID];
      Product product = Singleton<InAppPurchasesManager>.Instance.GetProduct(productId);
      Singleton<InAppPurchasesManager>.Instance.SubmitPurchase(product, this.PurchaseProductDone);
    }

    /// <summary>
    /// Every rewarded ad started from the shop grants the player's standard bonus in
    /// ShowRewardedAdDone.
    /// </summary>
    public void ShowRewardedVideo(string _index)
    {
      Singleton<AdMediation>.Instance.ShowRewardedAd(this.ShowRewardedAdDone);
    }

    /// <summary>
    /// A failed or skipped ad grants nothing. On success, the standard hearts and aim bonus are
    /// added and saved before the animation, so the reward holds even without a HeartAnimation. In
    /// that case no thank-you notification appears.
    /// </summary>
    private void ShowRewardedAdDone(bool _success)
    {
      if (!_success)
      {
        return;
      }

      Player player = Singleton<Game>.Instance.Player;

      player.PersistentData.Hearts += player.StandardRewardedadHearts;
      player.PersistentData.AimHelper += player.StandardRewardedadAims;

      player.Save();

      GoogleAnalyticsV4.instance.LogEvent("GameEvent", "RewardedVideo Hearts", Singleton<Game>.Instance.GameFsm.GetStateName(), 1);

      HeartAnimation anim = Singleton<Game>.Instance.UIContainer.GetComponentInChildren<HeartAnimation>(true);

      if (anim != null)
      {
        anim.PlayAnimation(this.HeartAnimationDone, 1.5f, false);
      }
    }

    /// <summary>
    /// Audio and the wait panel are restored before any check, so a failed or invalid purchase does
    /// not leave the shop muted or covered.
    /// </summary>
    private void PurchaseProductDone(Product _product, bool _success)
    {
      this.RestoreAudio();
      this.WaitPanel.gameObject.SetActive(false);

      if (_product == null)
      {
        Debug.Log("Purchase not valid, no valid product!");
        return;
      }

      if (!_success)
      {
        Debug.Log("Purchase failed, check IAP Manager" + _product.definition.id);
        return;
      }

      // The reward is granted first, so the counters set by UpdateButtons read the saved data that
      // UnlockPurchaseReward just changed.
      this.UnlockPurchaseReward(_product);

      this.PlayHeartAnimation();
      this.UpdateButtons();
      this.UpdateProducts();
    }

    /// <summary>
    /// Non-consumables are matched by product id, and anything else counts as the consumable chosen
    /// in PurchaseProduct. For example, m_currentProductId 3 adds PackageItems[3] to helmets, while
    /// 1 adds PackageItems[1] to both hearts and aim helpers.
    /// </summary>
    private void UnlockPurchaseReward(Product _product)
    {
      Player player = Singleton<Game>.Instance.Player;

      if( _product.definition.id == Singleton<InAppPurchasesManager>.Instance.ProductIdsNonConsumable[0] )
      {
        player.PersistentData.DoubleJuice = true;
      }
      else if ( _product.definition.id == Singleton<InAppPurchasesManager>.Instance.ProductIdsNonConsumable[1] )
      {
        player.PersistentData.JellyPackage = true;

        // The new JellyPackage flag feeds the player's unlockables, so they are recomputed here.
        player.UpdateUnlockables();
      }
      else
      {
        if (this.m_currentProductId <= 2)
        {
          player.PersistentData.Hearts += this.PackageItems[this.m_currentProductId];
          player.PersistentData.AimHelper += this.PackageItems[this.m_currentProductId];
        }
        else
        {
          player.PersistentData.Helmets += this.PackageItems[this.m_currentProductId];
        }
      }

      player.Save();
    }

    /// <summary>
    /// Without a HeartAnimation under the UI container, nothing plays and no thank-you is shown.
    /// Otherwise the animation refreshes the counters when it ends, and the thank-you notification
    /// starts alongside it.
    /// </summary>
    private void PlayHeartAnimation()
    {
      HeartAnimation anim = Singleton<Game>.Instance.UIContainer.GetComponentInChildren<HeartAnimation>(true);

      if (!anim)
      {
        return;
      }

      anim.PlayAnimation(this.UpdateButtons, 1.5f, false);

      UIManager.ShowNotification("UI/Notification_ThankYou", 2f, false);
    }

    /// <summary>
    /// Punches the hearts counter as the rewarded-ad animation ends, then shows the thank-you
    /// notification.
    /// </summary>
    private void HeartAnimationDone()
    {
      this.HeartsAmount.transform.DOPunchScale(Vector3.one * 1.5f, 0.5f, 10, 1f);

      UIManager.ShowNotification("UI/Notification_ThankYou", 2f, true);
    }

    private void UpdateButtons()
    {
      // The ad button is visible only while a rewarded ad is ready, and this is re-checked on
      // every refresh.
      this.ShowRewardedAd.gameObject.SetActive(Singleton<AdMediation>.Instance.RewardedAds.IsReady());

      Player player = Singleton<Game>.Instance.Player;

      this.HeartsAmount.text = "+" + player.PersistentData.Hearts.ToString();
      this.AimAmount.text = "+" + player.PersistentData.AimHelper.ToString();
      this.HelmetAmount.text = "+" + player.PersistentData.Helmets.ToString();
    }
    
    private void UpdateProducts()
    {
      this.Products = Singleton<InAppPurchasesManager>.Instance.Products;

      // Expected total of all configured products. A shorter list means the store has not
      // delivered everything yet.
      int productCount = Singleton<InAppPurchasesManager>.Instance.ProductIdsConsumable.Length + Singleton<InAppPurchasesManager>.Instance.ProductIdsNonConsumable.Length;

      if ( this.Products == null ||
           this.Products.Count < productCount )
      {
        Debug.Log("IAP products not available!");

        for (int i = 0; i < this.BuyProductButtons.Length; ++i)
        {
          this.BuyProductButtons[i].interactable = false;
        }
      }
      else
      {
        // While a purchase is in progress, all buy buttons stay disabled so they cannot be pressed
        // again.
        if (Singleton<InAppPurchasesManager>.Instance.PurchaseInProgress)
        {
          for (int i = 0; i < this.BuyProductButtons.Length; ++i)
          {
            this.BuyProductButtons[i].interactable = false;
          }
        }
        else
        {
          for (int i = 0; i < this.BuyProductButtons.Length; ++i)
          {
            this.BuyProductButtons[i].interactable = true;
          }
        }

        PersistentPlayerData persistenData = Singleton<Game>.Instance.Player.PersistentData;

        this.BuyProductButtons[this.BuyProductButtons.Length - 2].gameObject.SetActive(!persistenData.DoubleJuice);
        this.BuyProductButtons[this.BuyProductButtons.Length - 1].gameObject.SetActive(!persistenData.JellyPackage);
        // The non-consumable grid is hidden only when both unlocks are owned.
        this.NonCosumablesGrid.SetActive(!persistenData.DoubleJuice || !persistenData.JellyPackage);
      }

      // These labels are set even when the product list is missing.
      this.HeartPacketAmount1.text = "+" + PackageItems[1];
      this.HeartPacketAmount2.text = "+" + PackageItems[2];
      this.HelmPacketAmount.text = "+" + PackageItems[3];

      if (this.Products == null)
      {
        return;
      }

      // Products[0] gets no price text. With five products, PriceTexts[0] to [3] receive the
      // prices of Products[1] to [4].
      int index = 0;

      for (int i = 1; i < this.Products.Count; ++i)
      {
        this.PriceTexts[index].text = this.Products[i].metadata.localizedPriceString;
        ++index;
      }
    }

    /// <summary>
    /// Fills buttons and counters immediately, then starts the refresh timer at zero.
    /// </summary>
    private void Awake()
    {
      this.UpdateProducts();
      this.UpdateButtons();

      GoogleAnalyticsV4.instance.LogScreen("ShopScreen");

      this.m_updateButtonTimer = 0;
    }

    private void Update()
    {
      // Unscaled time keeps the refresh running while time scale is zero. With the 3-second
      // period, a refresh happens on the first frame after 3 seconds have passed.
      this.m_updateButtonTimer += Time.unscaledDeltaTime;

      if (this.m_updateButtonTimer > UPDATE_BUTTON_TIME)
      {
        this.m_updateButtonTimer = 0;
        this.UpdateButtons();
        this.UpdateProducts();
      }
    }

    /// <summary>
    /// Kills a pending re-enable so it cannot touch the buttons after this object is gone.
    /// </summary>
    private void OnDestroy()
    {
      if (this.m_buttonEnabler != null)
      {
        this.m_buttonEnabler.Kill();
      }
    }

    public void OnButtonPress()
    {
      this.SetButtonState(false, 0.5f);
    }

    /// <summary>
    /// Disabling schedules one delayed call that re-enables every button, including buy buttons
    /// that UpdateProducts had disabled, until the next refresh sets them again. The re-enable
    /// passes true, so it schedules nothing further.
    /// </summary>
    public void SetButtonState(bool _enable, float _resetDelay)
    {
      this.ShowRewardedAd.interactable = _enable;
      this.BackButton.interactable = _enable;

      for (int i = 0; i < this.BuyProductButtons.Length; ++i)
      {
        this.BuyProductButtons[i].interactable = _enable;
      }

      if (!_enable)
      {
        this.m_buttonEnabler = DOVirtual.DelayedCall(_resetDelay, () =>
        {
          this.SetButtonState(true, 0);
        }, true);
      }
    }

    /// <summary>
    /// Stores the current volumes before muting. RestoreAudio puts back whatever was stored here,
    /// so each mute must pair with a restore.
    /// </summary>
    private void SilenceAudio()
    {
      this.m_musicVolume = Singleton<AudioSystem>.Instance.GetMusicVolume();
      this.m_sfxVolume = Singleton<AudioSystem>.Instance.GetSfxVolume();

      Singleton<AudioSystem>.Instance.SetMusicVolume(0.0f);
      Singleton<AudioSystem>.Instance.SetSfxVolume(0.0f);
    }

    private void RestoreAudio()
    {
      Singleton<AudioSystem>.Instance.SetMusicVolume(this.m_musicVolume);
      Singleton<AudioSystem>.Instance.SetSfxVolume(this.m_sfxVolume);
    }
  }
}
