/*
 * Places a fruit-unlock banner at the unlock height of the next pickup type in Pickup.DataList,
 * and stays hidden or idle once more than eight pickups are unlocked. Init runs once per level,
 * and Update moves and re-labels the banner only when the unlocked count changes.
 */
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;

namespace CannonRun
{
	public class FruityBanner : MonoBehaviour 
	{
		public BannerVisuals Visual;

		private Vector3 m_position;
		private ProCamera2D m_camera;
		private readonly Vector3 m_offscreenPos = new Vector3(0.0f, -2000.0f, 0.0f);
		private int m_currentFruit;

		#region PUBLIC METHODS

		public void Init()
		{
			transform.position = m_offscreenPos;
			m_currentFruit = -1;
			
			Player player = Game.Instance.Player;
			gameObject.SetActive(player.PickupsUnlocked <= 8);
		}
		#endregion
		#region CALLBACKS

		private void Start()
		{	
			m_camera = Camera.main.GetComponent<ProCamera2D>();
		}

		private void Update()
		{
			if(Pickup.DataList == null) {
				return;
			}
			Player player = Game.Instance.Player;
			if(player.PickupsUnlocked > 8) {
				return;
			}

			Vector2 cameraSize = m_camera.ScreenSizeInWorldCoordinates;
			// The next locked pickup is DataList[PickupsUnlocked], so DataList needs an entry at
			// every index up to 8.
			if(player.MaxHeight > Pickup.DataList[player.PickupsUnlocked].Meter + cameraSize.y) {
				player.UpdateUnlockables();
			}
			if(player.PickupsUnlocked > 8) {
				return;
			}
			if(m_currentFruit == player.PickupsUnlocked) {
				return;
			}
			
			m_currentFruit = player.PickupsUnlocked;
			// Meter is counted from the level start, so START_POS is added; Meter 50 puts the
			// banner at y 90.
			m_position.y = Pickup.DataList[m_currentFruit].Meter + EndlessLevel.START_POS;
			transform.position = m_position;
			
			Visual.Init(BannerVisuals.TypeEnum.FRUIT_UNLOCK);
			// The unlocked count doubles as the pickup type, cast directly to the enum.
			Visual.SetPickupType((Pickup.PickupType)m_currentFruit);
		}
		#endregion
	}
}
