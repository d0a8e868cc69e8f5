/*
 * Places a banner at the height where the next jelly unlocks, measured from the level start, and
 * moves it up each time another jelly is unlocked.
 */
using UnityEngine;
using com.ootii.Messages;
using Com.LuisPedroFonseca.ProCamera2D;

namespace CannonRun 
{
    public class JellyBanner : MonoBehaviour
    {
        public BannerVisuals Visual;
        
        private Vector3 m_position;
        private ProCamera2D m_camera;
        private int m_currentJelly;

        readonly Vector3 m_offscreenPos = new Vector3(0f, -2000f, 0f);
        
        public void Init()
        {
            transform.position = m_offscreenPos;
            // -1 matches no jelly index, so the first Update that has data always places the
            // banner.
            m_currentJelly = -1;

            Player player = Singleton<Game>.Instance.Player;
            gameObject.SetActive(player.PickupsUnlocked <= (int)Pickup.PickupType.LEMON);
        }

        private void Start()
        {
            m_camera = Camera.main.GetComponent<ProCamera2D>();
        }

        private void Update()
        { 
            if (Pickup.DataList == null)
            {
                return; 
            }

            Player player = Singleton<Game>.Instance.Player;
            if (player.JellysUnlocked >= player.JellyUnlockHeight.Length)
            {
                return;
            }

            Vector2 screenSize = m_camera.ScreenSizeInWorldCoordinates;
            // Unlocks are refreshed once the player's best height passes the banner by a full
            // screen height. The count is checked again afterwards, because this can unlock the
            // last jelly.
            if (player.MaxHeight > ((int)player.JellyUnlockHeight[player.JellysUnlocked]) + screenSize.y)
            {
                player.UpdateUnlockables();
            }

            if (player.JellysUnlocked >= player.JellyUnlockHeight.Length)
            {
                return;
            }

            if (m_currentJelly == player.JellysUnlocked)
            {
                return;
            }

            m_currentJelly = player.JellysUnlocked;

            // The x and z of m_position are never set, so the banner stays at x = 0, z = 0.
            m_position.y = (int)player.JellyUnlockHeight[m_currentJelly] + EndlessLevel.START_POS;
            transform.position = m_position;
            Visual.Init(BannerVisuals.TypeEnum.JELLY_UNLOCK);
            Visual.SetJellyType(m_currentJelly);

        }
    }
}
