/*
 * Drives a roadside banner that picks a texture strip, icons and text by kind, then reacts once
 * when the player passes through its trigger. Init prepares each use. It activates the object,
 * re-enables the trigger, resets both animators to Idle, picks the strip and hides the particles.
 * The Set...Type methods fill the icons and text from GraphicsManager tables indexed by the given
 * type. On the first player contact the trigger turns itself off, so later overlaps do nothing
 * until the next Init. Count-down banners then hide themselves, while record and unlock banners
 * add a sound and particles.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using System;

namespace CannonRun
{
  public class BannerVisuals : MonoBehaviour
  {
    /// <summary>
    /// Init stores one of these kinds, and it selects both the texture strip and the reaction when
    /// the player passes.
    /// </summary>
    public enum TypeEnum
    {
      COUNT_DOWN,
      RECORD_PREVIEW,
      RECORD,
      TUTORIAL,
      FRUIT_UNLOCK,
      JELLY_UNLOCK,
      COLOR_UNLOCK
    }

    public Animator BannerTextAnimator;
    public Animator BannerAnimator;
    public BoxCollider BannerTrigger;

    public GameObject BannerAsset;
    public GameObject Particles;

    public SpriteRenderer[] Icons;
    public TextMeshPro Text;

    public TypeEnum Type;

    private Material m_material;

    public void Init(TypeEnum _typeEnum)
    {
      Type = _typeEnum;

      gameObject.SetActive(true);

      BannerTrigger.enabled = true;
      BannerAnimator.SetTrigger("Idle");
      BannerTextAnimator.SetTrigger("Idle");

      SetUVOffset();

      if (null != Particles)
      {
        Particles.SetActive(false);
      }
    }

    public void SetPickupType(Pickup.PickupType _type)
    {
      // The enum's integer value indexes the sprite, colour and data tables, so their order must
      // follow Pickup.PickupType.
      int nPickupType = (int)_type;

      for (int i = 0; i < Icons.Length; i++)
      {
        Icons[i].sprite = Singleton<GraphicsManager>.Instance.FruitSprite[nPickupType];
      }

      Text.text = ScriptLocalization.Get(Pickup.DataList[nPickupType].Name);

      // Particle colour is set only in play mode, and only when a particle object is assigned.
      if (Application.isPlaying && null != Particles)
      {
        Particles.GetComponent<ParticleSystem>().startColor = Singleton<GraphicsManager>.Instance.FruitColors[nPickupType];
      }
    }

    public void SetJellyType(int _type)
    {
      for (int i = 0; i < Icons.Length; i++)
      {
        Icons[i].sprite = Singleton<GraphicsManager>.Instance.JellySprites[_type];

        // Every icon gets the same tint, the player's selected colour, with alpha forced to 1 so
        // the icon is fully opaque.
        Color color = Singleton<GraphicsManager>.Instance.JellyColors[(int)Singleton<Game>.Instance.Player.PersistentData.SelectedColor];
        color.a = 1;
        Icons[i].color = color;
      }
    }

    public void SetColorType(int _type)
    {
      for (int i = 0; i < Icons.Length; i++)
      {
        Icons[i].sprite = Singleton<GraphicsManager>.Instance.ColorSprite;
        
        Color color = Singleton<GraphicsManager>.Instance.JellyColors[_type];
        color.a = 1;
        Icons[i].color = color;
      }
    }


    private void SetUVOffset()
    {
      Vector2 uvOffset;

      // Record and the jelly and colour unlocks use the zero-offset strip. Tutorial and fruit
      // unlock share another strip, and count-down and record preview fall to the default.
      switch (Type)
      {
        case TypeEnum.RECORD:
        case TypeEnum.JELLY_UNLOCK:
        case TypeEnum.COLOR_UNLOCK:
          uvOffset = new Vector2(0, 0);
          break;
        case TypeEnum.TUTORIAL:
        case TypeEnum.FRUIT_UNLOCK:
          uvOffset = new Vector2(0, -.66f);
          break;
        default:
          uvOffset = new Vector2(0, -.32f);
          break;
      }

      // The renderer's own material copy is changed, so other banners keep their strips.
      m_material = BannerAsset.GetComponent<Renderer>().material;
      m_material.SetTextureOffset("_MainTex", uvOffset);
    }

    private void OnTriggerEnter(Collider _collider)
    {
      // Contacts from any object not named exactly "Player" are ignored.
      if (_collider.gameObject.name != "Player")
      {
        return;
      }

      BannerAnimator.SetTrigger("PlayerPassing");
      BannerTextAnimator.SetTrigger("PlayerPassing");
      // Turning the trigger off makes this reaction fire once per Init.
      BannerTrigger.enabled = false;

      MasterAudio.PlaySoundAndForget("Banner");

      switch (Type)
      {
        case TypeEnum.COUNT_DOWN:
          // The banner stays visible for two seconds after the pass, then deactivates.
          DOVirtual.DelayedCall(2.0f, () =>
          {
            gameObject.SetActive(false);
          });
          break;
        case TypeEnum.RECORD_PREVIEW:
        case TypeEnum.TUTORIAL:
          break;
        case TypeEnum.RECORD:
          MasterAudio.PlaySoundAndForget("unlockJuicemeter");
          Particles.SetActive(true);
          break;
        case TypeEnum.FRUIT_UNLOCK:
          MasterAudio.PlaySoundAndForget("unlockJuicemeter");
          Particles.SetActive(true);
          break;
        case TypeEnum.JELLY_UNLOCK:
          MasterAudio.PlaySoundAndForget("unlockJuicemeter");
          Particles.SetActive(true);
          break;
        case TypeEnum.COLOR_UNLOCK:
          MasterAudio.PlaySoundAndForget("unlockJuicemeter");
          Particles.SetActive(true);
          break;
      }
    }
  }
}
