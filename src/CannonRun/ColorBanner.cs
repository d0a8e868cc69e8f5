/*
 * Places a colour-unlock banner at the height of the player's next locked colour. Once the player
 * has climbed a screen height past that point, it asks the player to update unlockables. Init
 * resets it offscreen each level, and Update moves and re-labels it only when the unlocked colour
 * count changes.
 */
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;

namespace CannonRun
{
	public class ColorBanner : MonoBehaviour 
	{
		public BannerVisuals Visual;

		private Vector3 m_position;
		private ProCamera2D m_camera;
		private readonly Vector3 m_offscreenPos = new Vector3(0.0f, -2000.0f, 0.0f);
		private int m_currentColor;

		#region PUBLIC METHODS

		public void Init()
		{
			transform.position = m_offscreenPos;
			m_currentColor = -1;
			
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
			if(player.ColorsUnlocked >= player.ColorUnlockHeight.Length) {
				return;
			}

			Vector2 cameraSize = m_camera.ScreenSizeInWorldCoordinates;
			// Example: an unlock height of 100 and a camera 12 units tall trigger the update once
			// MaxHeight exceeds 112.
			if(player.MaxHeight > player.ColorUnlockHeight[player.ColorsUnlocked] + cameraSize.y) {
				player.UpdateUnlockables();
			}
			// This is checked again because the update may have unlocked the last colour, which
			// would index past the array below.
			if(player.ColorsUnlocked >= player.ColorUnlockHeight.Length) {
				return;
			}
			if(m_currentColor == player.ColorsUnlocked) {
				return;
			}
			
			m_currentColor = player.ColorsUnlocked;
			// Unlock heights are counted from the level start, so START_POS is added; a height of
			// 100 puts the banner at y 140.
			m_position.y = player.ColorUnlockHeight[m_currentColor] + EndlessLevel.START_POS;
			transform.position = m_position;
			
			Visual.Init(BannerVisuals.TypeEnum.COLOR_UNLOCK);
			Visual.SetColorType(m_currentColor);
		}
		#endregion
	}
}
