using UnityEngine;
using DG.Tweening;
using System;

namespace CannonRun
{
public class PlayerControl : MonoBehaviour
{
	void Start ()
	{
		// Subscribed in Start with no matching unsubscribe shown, so the handlers stay registered
		// on the static EasyTouch events.
		HedgehogTeam.EasyTouch.EasyTouch.On_TouchStart += OnTouchStart;
		HedgehogTeam.EasyTouch.EasyTouch.On_TouchUp += OnTouchUp;

		m_inputBlocked = false;
	}

	public void BlockInput(float _seconds)
	{
		m_inputBlocked = true;
		m_inputBlocks++;

		// Each call schedules its own unblock; input is lifted when the last running block ends.
		DOVirtual.DelayedCall (_seconds, () => {
			if (--m_inputBlocks == 0)
				m_inputBlocked = false;
		});
	}

	void OnTouchStart(HedgehogTeam.EasyTouch.Gesture _gesture)
	{	
		if (m_inputBlocked)
			return;

		if (!Singleton<Game>.Instance.IsPlaying ())
			return;

		// reset the reference to the touched cannon
		m_touchStartCannon = null;

		Cannon cannon = GetCannon ();
		if (cannon == null)
			return;

		// save a reference
		m_touchStartCannon = cannon;

		// Normal cannons fire on touch down; a TURN cannon rotates while held and fires on release
		// in OnTouchUp.
		if (cannon.Type != Cannon.CannonType.TURN)
			Singleton<Game>.Instance.Player.OnShoot ();
		else
			cannon.Rotate ();
	}

	void OnTouchUp(HedgehogTeam.EasyTouch.Gesture _gesture)
	{
		if (m_inputBlocked)
			return;

		if (!Singleton<Game>.Instance.IsPlaying ())
			return;

		// Only a touch that began on a cannon can fire on release; a null reference means the
		// touch started elsewhere or was already used.
		if (m_touchStartCannon == null)
			return;

		if (m_touchStartCannon.Type != Cannon.CannonType.TURN)
			return;

		m_touchStartCannon.StopRotate ();
		Singleton<Game>.Instance.Player.OnShoot ();

		// reset the reference to the touched cannon
		m_touchStartCannon = null;
	}

	Cannon GetCannon()
	{
		Player player = Singleton<Game>.Instance.Player;
		// Returns null while the player is in flight, so touches between cannons do nothing.
		return player.InCannon ? player.CurrentCannon : null;
	}

	// -------------------------------------------
	/* Updates
	 */
	void Update ()
	{

	}

	private bool m_inputBlocked;
	private int m_inputBlocks;
	private Cannon m_touchStartCannon;
}
}
