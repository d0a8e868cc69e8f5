/*
 * Drives the end-of-run results screen. It counts up the meters and juice from the run, fills a
 * juice bar level by level and grants a heart or aim helper each time the bar fills. When counting
 * ends it saves the juice and then offers a doubling, either automatically or through a rewarded
 * ad. OnUITrigger resets the panel state and starts CountMeters and CountJuice after a one-second
 * delay. CountJuice, ChangeItemAnimation and JuiceAnimationDone then call one another until no
 * carried-over juice remains. Time.timeScale is shared state: the speed-up methods raise it, and
 * it is reset to 1 when a level is gained with animation or when counting finishes.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Com.LuisPedroFonseca.ProCamera2D;
using DarkTonic.MasterAudio;

using DG.Tweening;
using DoozyUI;

namespace CannonRun
{
	public class ResultPanel : MonoBehaviour
	{
		#region constants

		/// <summary>
		/// The bar's UV offset moves from 0 toward MAX_UV_OFFSET as the fill grows. MIN_UV_OFFSET
		/// is used only when the fill is exactly zero.
		/// </summary>
		private const float MIN_UV_OFFSET 	= 0.01f;
		private const float MAX_UV_OFFSET 	= -0.5f;
		private const float MIN_BUBBLES_VALUE = 0.15f;
		private const float MAX_LIFE_TIME 	= 2.25f;
		private const int AIM_ICON = 8;
		private const int HEART_ICON = 9;
		private const int MAX_JUICE_FORMULA_LEVEL = 350;
		private const int MIN_JUICE_COST = 35;
		#endregion

		#region Editor Variables

		public Button 			ButtonContinueBig;
		public Button 			ButtonContinueSmall;
		public Button 			ButtonDouble;
		public GameObject 		FakeButton;
		public GameObject 		Hearts;
		public GameObject 		Aims;
		public GameObject		DoubleJuiceIcon;

		public TextMeshProUGUI 	BottlesText;
		public TextMeshProUGUI 	MetersText;
		public TextMeshProUGUI 	RecordText;
		public TextMeshProUGUI 	HeartsCollected;
		public TextMeshProUGUI 	AimsCollected;
		public TextMeshProUGUI 	HelmetsCollected;
		public UNOShaderHelper 	UnoShaderHelper;
		
		public Sprite[] 		Items;
		public Image			CurrentItem;
		public ParticleSystem	Bubbles;
		public GameObject		ExplosionFX;

		public float			CountDuration;
		public float			MinJuicePerSecond;
		public float			MinMetersPerSecond;

		#endregion

		#region Private Variables

		private float 			m_currentFill;
		private float 			m_newFill;
		/// <summary>
		/// Juice left over after the bar reaches 1.0. It is carried into the next level by
		/// JuiceAnimationDone.
		/// </summary>
		private float			m_remainingJuice;

		/// <summary>
		/// Plays the level-up animation. It is completed and killed in OnDisable so its callbacks
		/// do not run after the panel closes.
		/// </summary>
		private Sequence		m_newItemSequence;


		private float 			m_metersGained;
		private float 			m_juiceCollected;

		private float			m_juiceCount;
		private float			m_allJuiceCount;
		private float			m_meterCount;

		private Tweener 		m_countJuiceTween;
		private Tweener 		m_juiceBarTween;
		private Tweener 		m_countMetersTween;
		private Tweener			m_doubleJuiceTween;

		/// <summary>
		/// True from the start of counting until JuiceAnimationDone has no remaining juice.
		/// SpeedUpTweens only acts while this is set.
		/// </summary>
		private bool 			m_counting;
		private bool 			m_doubled;
		/// <summary>
		/// Once set, CountJuice and ChangeItemAnimation skip all tweens and effects and jump
		/// straight to their end values.
		/// </summary>
		private bool			m_speedUpAll;
		#endregion

		#region Public Methods

		public void OnButtonPress()
		{
			SetButtonState(false, 1.0f);
		}

		/// <summary>
		/// Disabling the buttons schedules them to be re-enabled after _resetDelay. Enabling them
		/// schedules nothing, so the recursion stops after one step.
		/// </summary>
		public void SetButtonState(bool _enable, float _resetDelay)
		{
			ButtonContinueBig.interactable 	= _enable;
			ButtonContinueSmall.interactable = _enable;
			ButtonDouble.interactable 		= _enable;
			if(!_enable)
			{
				DOVirtual.DelayedCall(_resetDelay, () => 
				{
					SetButtonState(true, 0.0f);
				});
			}
		}

		public void OnUITrigger(string _event)
		{
			// Reacts only to the "ResultMenu" trigger. Any other event leaves the panel untouched.
			if(_event != "ResultMenu")
				return;

			DoubleJuiceIcon.SetActive(false);
			ExplosionFX.SetActive(false);
			// Reads the fill from the stored juice before NumBottles is added, so the bar starts
			// where the previous run left it.
			m_currentFill = GetCurrentFill();
			UpdateFillStatus(m_currentFill);
			ChangeItem();
			BottlesText.text = string.Empty;
			MetersText.text = string.Empty;
			RecordText.text = ((int)Singleton<Game>.Instance.Player.PersistentData.MaxHeight).ToString();

			m_juiceCount = 0;
			m_meterCount = 0;
			m_allJuiceCount = 0;
			m_counting = true;
			m_doubled = false;
			m_speedUpAll = false;
			Player player = Singleton<Game>.Instance.Player;
			player.UpdateUnlockables();

			m_juiceCollected = (int)player.NumBottles;
			m_metersGained = player.MaxHeight;

			AimsCollected.text = "+" + player.PersistentData.AimHelper.ToString();
			HeartsCollected.text = "+" + player.PersistentData.Hearts.ToString();
			HelmetsCollected.text = "+ " + player.PersistentData.Helmets.ToString();

			FakeButton.SetActive(true);
			// The last argument false means the delay is counted in scaled time, so a raised
			// timeScale shortens it as well.
			DOVirtual.DelayedCall(1.0f, CountMeters, false);
			DOVirtual.DelayedCall(1.0f, CountJuice, false);
		}


		public void SpeedUpTweens()
		{
			if(m_counting)
			{
				// Speeds every scaled tween up 25 times. The scale returns to 1 in
				// ChangeItemAnimation or JuiceAnimationDone.
				Time.timeScale = 25.0f;
			}
		}
		public void SpeedUpAll()
		{

			Time.timeScale = 25.0f;
			MasterAudio.StopAllOfSound("pouringJuice");
			m_speedUpAll = true;
		}

		public void DoubleJuice()
		{
			DoubleJuiceIcon.SetActive(true);
			m_doubled = true;
			ChangeButtonInteraction(false);
			ButtonContinueSmall.gameObject.SetActive(false);
			ButtonDouble.gameObject.SetActive(false);
			// Adds the run's bottles a second time through the same counting path.
			// JuiceAnimationDone then credits data.Juice once more.
			CountDoubleJuice();
		}

		public void ShowRewardedAd()
		{
			GoogleAnalyticsV4.instance.LogEvent
			(
    			"GameEvent",
    			"RewardedVideo Double Juice",
				Singleton<Game>.Instance.GameFsm.GetStateName(),
				1
			);

			Singleton<AdMediation>.Instance.ShowRewardedAd(ShowRewardedAdDone);
		}

		#endregion

		#region Private Methods

		private void UpdateJuice()
		{
			BottlesText.text = "+ " + ((int)(m_allJuiceCount + m_juiceCount)).ToString();
		}

		private void UpdateMeters()
		{
			MetersText.text = ((int)m_meterCount).ToString();
		}

		private void CountJuice()
		{
			Player player = Singleton<Game>.Instance.Player;
			int juiceNeeded = CalculateJuiceNeeded((int)player.PersistentData.JuiceLevel);
			int accumuluatedValue = CalculateAccmulatedValue((int)player.PersistentData.JuiceLevel);

			// For example, at level 0 with 20 stored juice (fill 20/35) and 30 collected, the new
			// fill is 20/35 + 30/35 ≈ 1.43.
			m_newFill = m_currentFill + m_juiceCollected / (float)juiceNeeded;

			if(m_newFill > 1.0f)
			{
				// Stored juice minus the total cost of the lower levels. Juice is only added at
				// the very end, so on a carry-over pass this value is zero or negative and only
				// the carried amount counts.
				float oldJuiceLevel = (float)player.PersistentData.Juice - (accumuluatedValue - juiceNeeded);
				if(oldJuiceLevel > 0.0f)
					m_remainingJuice = oldJuiceLevel + m_juiceCollected - juiceNeeded;
				else
					m_remainingJuice = m_juiceCollected - juiceNeeded;

				m_newFill = 1.0f;
			}
			else
				m_remainingJuice = 0.0f;

			// The count duration is capped at CountDuration.
			float time = System.Math.Min(m_juiceCollected - (m_remainingJuice / MinJuicePerSecond), CountDuration);

			if(m_speedUpAll)
			{
				// Jumps straight to the final count and fill, then runs the level check with no
				// tween.
				m_juiceCount = m_juiceCount + m_juiceCollected - m_remainingJuice;
				m_currentFill = m_newFill;
				ChangeItemAnimation();
			}
			else
			{
				m_countJuiceTween = DOTween.To(x => m_juiceCount = x, 
					m_juiceCount, 
					m_juiceCount + m_juiceCollected - m_remainingJuice,
					time).OnUpdate(UpdateJuice);

				m_juiceBarTween = DOTween.To(x => m_currentFill = x, 
					m_currentFill,
					m_newFill, 
					time)
					.OnUpdate(() => 
				{
					UpdateFillStatus(m_currentFill);
				})
					.OnComplete(ChangeItemAnimation);
				MasterAudio.PlaySound("pouringJuice");
			}
		}

		private void CountMeters()
		{
			// The meters always count over a fixed 0.25 seconds of scaled time.
			m_countMetersTween = DOTween.To(x => m_meterCount = x, m_meterCount, m_metersGained, 0.25f).OnUpdate(UpdateMeters)
				.OnComplete(CountingMetersDone);
		}

		private void CountingMetersDone()
		{
			Player player = Singleton<Game>.Instance.Player;
			// Only a height above the stored record is saved and submitted to the leaderboard, and
			// only then does the record label shake.
			if(player.MaxHeight > player.PersistentData.MaxHeight)
			{
				player.PersistentData.MaxHeight = (int)player.MaxHeight;
				Singleton<LeaderboardManager>.Instance.SubmitScoreToLeaderboard(
					"LEADERBOARD_ID_INFINITE_JUMP_MODE", 
					(int)player.PersistentData.MaxHeight
					);
				RecordText.transform.DOShakeScale(0.5f, Vector3.one, 10, 90);
				RecordText.text = ((int)player.PersistentData.MaxHeight).ToString();
			}
			Singleton<LeaderboardManager>.Instance.SubmitScoreToLeaderboard(
				"LEADERBOARD_ID_JUICE", 
				(int)player.PersistentData.Juice
				);
			
			GoogleAnalyticsV4.instance.LogEvent
			(
	    		"GameEvent",
	    		"Result",
				string.Empty,
				(int)player.MaxHeight
			);
		}

		private void CountDoubleJuice()
		{
			Singleton<Game>.Instance.Player.NumBottles.RandomizeCryptoKey();
			FakeButton.SetActive(true);
			m_counting = true;
			// Re-reads the bottle count and restarts counting from the current juice count and
			// fill, so the displayed total keeps rising.
			m_juiceCollected = (int)Singleton<Game>.Instance.Player.NumBottles;
			CountJuice(); 
		}

		/// <summary>
		/// Kill(true) completes each tween before killing it, so the OnComplete callbacks still
		/// fire.
		/// </summary>
		private void KillTweens()
		{
			if(m_countJuiceTween != null)
				m_countJuiceTween.Kill(true);
			
			if(m_juiceBarTween != null)
				m_juiceBarTween.Kill(true);

			if(m_countMetersTween != null)
				m_countMetersTween.Kill(true);

			if(m_newItemSequence != null)
				m_newItemSequence.Kill(true);
			
			if(m_doubleJuiceTween != null)
				m_doubleJuiceTween.Kill(true);
		}

		private void ChangeItemAnimation()
		{
			// A bar that did not fill needs no reward and goes straight to the finish step.
			if(m_currentFill < 1.0f)
			{
				JuiceAnimationDone();
				return;
			}

			Player player = Singleton<Game>.Instance.Player;
			// The reward depends on the level before the increment: levels 0, 3, 6 and so on grant
			// an aim helper, and all other levels grant a heart. This matches ChangeItem.
			if(player.PersistentData.JuiceLevel % 3 != 0)
			{
				player.PersistentData.Hearts++;
				player.PersistentData.HeartsCollected++;
				HeartsCollected.text = "+" + player.PersistentData.Hearts.ToString();
				Hearts.transform.DOPunchScale(Vector3.one, 0.5f);
			}
			else
			{
				player.PersistentData.AimHelper++;
				AimsCollected.text = "+" + player.PersistentData.AimHelper.ToString();
				Aims.transform.DOPunchScale(Vector3.one, 0.5f);
			}
			player.PersistentData.JuiceLevel++;

			if(!m_speedUpAll)
			{
				MasterAudio.StopAllOfSound("pouringJuice");
				MasterAudio.PlaySoundAndForget("unlockJuicemeter");
				Camera.main.GetComponent<ProCamera2DShake>().Shake();
				ExplosionFX.SetActive(true);
				Time.timeScale = 1.0f;

				// Empties the bar and then pulses the icon. ChangeItem runs at 0.75 seconds, after
				// JuiceLevel has already risen, so the icon swaps to the next level's reward while
				// it is scaled to zero.
				m_newItemSequence = DOTween.Sequence();
				m_newItemSequence.Insert(0.0f, DOTween.To(x => m_currentFill = x, 
					m_currentFill, 
					0.0f, 
					0.1f)
					.OnUpdate(() => { UpdateFillStatus(m_currentFill); }));
				m_newItemSequence.Insert(0.5f, CurrentItem.transform.DOPunchScale(Vector3.one * 1.5f, 0.25f));
				m_newItemSequence.Insert(0.75f, CurrentItem.transform.DOScale(Vector3.zero, 0.25f).OnComplete(ChangeItem));
				m_newItemSequence.Insert(1.0f, CurrentItem.transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutBack));
				m_newItemSequence.Insert(1.25f, CurrentItem.transform.DOPunchScale(Vector3.one * 1.25f, 0.25f));
				m_newItemSequence.OnComplete(JuiceAnimationDone);
			}
			else
			{
				// Without animation the bar is reset directly so that the next CountJuice pass
				// starts from empty.
				m_currentFill = 0;
				JuiceAnimationDone();
			}
		}

		private void JuiceAnimationDone()
		{
			MasterAudio.StopAllOfSound("pouringJuice");
			
			if(m_remainingJuice <= 0.0f)
			{
				FakeButton.SetActive(false);
				m_counting = false;
				Time.timeScale = 1.0f;

				Player player = Singleton<Game>.Instance.Player;
				PersistentPlayerData data = player.PersistentData;
				// This is the only place juice is credited. It is reached once per counting pass,
				// so a doubling adds NumBottles again.
				data.Juice += (int)player.NumBottles;
				player.Save();

				ChangeButtonInteraction(true);

				// A player who owns the permanent double-juice purchase gets the doubling
				// automatically, but only once, because m_doubled blocks repeats.
				if(Singleton<Game>.Instance.Player.PersistentData.DoubleJuice && !m_doubled)
					DoubleJuice();
				else
				{
					if(m_speedUpAll)
						return;
					else
						ShowButtons();
				}
			}
			else
			{
				// Runs another CountJuice pass against the new level using only the carried-over
				// amount.
				m_juiceCollected = m_remainingJuice;
				CountJuice();
			}
		}

		private void ShowButtons()
		{
			DoozyUI.UIManager.ShowUiElement("ResultMenuTopBar");
			// The ad offer appears only when an ad is ready and the juice has not been doubled,
			// either by purchase or during this screen.
			if(Singleton<AdMediation>.Instance.IsRewardedAdReady() 
				&& !Singleton<Game>.Instance.Player.PersistentData.DoubleJuice 
				&& !m_doubled)
			{
				DoozyUI.UIManager.ShowUiElement("ShowRewardedAd");
				DoozyUI.UIManager.ShowUiElement("ContinueSmall");
			}
			else
			{
				DoozyUI.UIManager.ShowUiElement("Continue");
			}
		}

		private void ChangeButtonInteraction(bool _enable)
		{
			ButtonContinueBig.interactable = _enable;
			ButtonContinueSmall.interactable = _enable;
			ButtonDouble.interactable = _enable;
		}

		private float GetCurrentFill()
		{
			Player player = Singleton<Game>.Instance.Player;
			float juice = (float) player.PersistentData.Juice;
			int juiceNeeded = CalculateJuiceNeeded((int)player.PersistentData.JuiceLevel);
			int accumuluatedValue = CalculateAccmulatedValue((int)player.PersistentData.JuiceLevel);
			// Total cost of all the levels below the current one. For example, at level 1 it is 70
			// - 35 = 35.
			float oldJuiceLevel = accumuluatedValue - juiceNeeded;

			// If the stored juice is below that floor, a debug build throws. Otherwise the stored
			// juice is raised to the floor, which gives a fill of 0.
			if(oldJuiceLevel > juice)
			{
				if(Debug.isDebugBuild)
					throw new System.ApplicationException("this should never happen!");
				player.PersistentData.Juice = juice = oldJuiceLevel;
			}

			// For example, at level 0 with 20 juice the fill is (20 - 0) / 35 ≈ 0.57.
			return (juice - oldJuiceLevel) / juiceNeeded;
		}

		void OnDisable()
		{
			if(m_newItemSequence == null)
				return;

			m_newItemSequence.Kill(true);
			m_newItemSequence = null;
		}

		private void ChangeItem()
		{
			Player player = Singleton<Game>.Instance.Player;
			// JuiceLevel % 3 == 0 selects the aim icon and any other value selects the heart icon.
			CurrentItem.sprite = player.PersistentData.JuiceLevel % 3 != 0 ? 
				Items[HEART_ICON] : Items[AIM_ICON];
			CurrentItem.SetNativeSize();
		}

		private void UpdateFillStatus(float _value)
		{
			// Clamps the value to the range 0..1 before it drives the shader and the particles.
			_value = Mathf.Min(1.0f, Mathf.Max(_value, 0.0f));

			UNOShaderHelper.UNOShaderHelperData.UNOShaderAnimData materialAnim 
				= UnoShaderHelper.materialsList[0].animate[0];

			float newValue = _value * MAX_UV_OFFSET;

			// For example, a fill of 0.5 gives an offset of -0.25. A fill of 0 gives 0, which
			// fails no check, so MIN_UV_OFFSET is used instead.
			materialAnim.UVOffset.y = newValue >= 0.0f ? MIN_UV_OFFSET : newValue ;

			if(_value < MIN_BUBBLES_VALUE)
			{
				Bubbles.Stop();
			}
			else
			{
				if(!Bubbles.isPlaying)
					Bubbles.Play();
				// Bubbles last longer as the bar rises. For example, a fill of 0.5 gives 2.25 ×
				// 0.5 = 1.125 seconds.
				Bubbles.startLifetime = MAX_LIFE_TIME * _value;
			}
		}

		private void ShowRewardedAdDone(bool _success)
		{
			if(_success)
				DoubleJuice();
		}

		private int CalculateJuiceNeeded(int _juiceLevel)
		{
			// Levels above 350 all cost the same as level 350.
			if(_juiceLevel > MAX_JUICE_FORMULA_LEVEL)
				_juiceLevel = MAX_JUICE_FORMULA_LEVEL;

			// This is a smoothstep curve, t²(3 - 2t) with t = level / 350, scaled by 350 and
			// offset by 35. Level 0 costs 35, level 175 costs 0.25 × 2 × 350 + 35 = 210, and level
			// 350 costs 385.
			return (int) ((System.Math.Pow(_juiceLevel / 350.0f , 2.0) 
				* (3.0f - 2.0f * _juiceLevel / 350.0f)) 
				* 350.0 
				+ MIN_JUICE_COST);
		}

		/// <summary>
		/// Sums the cost of every level up to and including _juiceLevel, so it gives the total juice
		/// spent to complete that level. The loop is linear in the level, and it runs twice each
		/// time juice is counted.
		/// </summary>
		private int CalculateAccmulatedValue(int _juiceLevel)
		{
			int accumValue = 0;

			// The bound is inclusive, so level 0 gives 35 and level 1 gives 35 + 35 = 70.
			for(int i = 0; i <= _juiceLevel; i++)
			{
				accumValue += CalculateJuiceNeeded(i);
			}
			return accumValue;
		}
		#endregion
	}
}
