/*
 * Plays an attention animation on a star attached to the player's current cannon. Start builds two
 * paused tweens once: a punch-scale sequence and an endless spin. StartBonusMeter reparents this
 * object under the current cannon's FX root and plays both tweens. StopBonusMeter moves it back
 * under the start cannon's FX root, hides the star and rewinds both. Start must run before either
 * public method, because both use the tweens it creates.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

namespace CannonRun
{
public class BonusStarMeter : Singleton<BonusStarMeter>
{
	public GameObject BonusMeterStar;

	private Sequence m_bonusMeterSequence;
	private Tweener m_starRotate;

	private readonly Vector3 m_bonusMeterScale = Vector3.one * 0.5f;
		
	void Start()
	{
		m_bonusMeterSequence = DOTween.Sequence ();

		// The star punches, waits about 1.67 s, punches harder, then settles to half scale; the
		// cubic ease applies to the whole sequence timeline, not to each step.
		m_bonusMeterSequence.SetId ("BonusMeterSequence").Append (
			BonusMeterStar.transform.DOPunchScale(Vector3.one * 0.25f, 0.625f, 1, 1.0f)).AppendInterval
			(1.6666666f).Append(
			BonusMeterStar.transform.DOPunchScale(Vector3.one * 0.5f, 0.625f, 1, 1.0f)).Append(
			BonusMeterStar.transform.DOScale(m_bonusMeterScale, 0.5f)
		).SetEase(Ease.InOutCubic).OnComplete(() => {
			// Rewinding and pausing on completion puts the star back to its starting scale, so the
			// next StartBonusMeter replays the sequence from the beginning.
			m_bonusMeterSequence.Rewind(true);
		});

		m_bonusMeterSequence.Pause ();

		m_starRotate = BonusMeterStar.transform.DOLocalRotate(Vector3.up * 360.0f, 3.0f, RotateMode.LocalAxisAdd)
			.SetLoops(-1).SetEase(Ease.Linear);

		m_starRotate.Pause ();

		BonusMeterStar.SetActive (false);
	}

	public void StartBonusMeter()
	{
		// With no current cannon there is no FX root to attach to, so nothing is shown or played.
		if (Singleton<Game>.Instance.Player.CurrentCannon == null)
			return;

		BonusMeterStar.SetActive (true);
			
		// reposition to new cannon
		gameObject.transform.parent = Singleton<Game>.Instance.Player.CurrentCannon.Visual.FXRoot.transform;		
		// The local transform is reset so the star sits exactly on the new FX root, whatever its
		// previous parent left behind.
		gameObject.transform.localScale = Vector3.one;
		gameObject.transform.localPosition = Vector3.zero;
		gameObject.transform.localRotation = Quaternion.Euler (0, 0, 0);
		BonusMeterStar.SetActive (true);

		m_starRotate.Play ();
		m_bonusMeterSequence.Play ();
	}
		
	public void StopBonusMeter()
	{
		gameObject.transform.parent = Singleton<Game>.Instance.Player.StartCannon.Visual.FXRoot.transform;
		BonusMeterStar.SetActive (false);
		m_starRotate.Rewind (true);
		m_bonusMeterSequence.Rewind (true);
	}
}
}
