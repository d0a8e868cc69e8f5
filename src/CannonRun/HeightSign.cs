/*
 * Shows a height label that leapfrogs upward. Whenever the sign drops below the bottom edge of the
 * camera view, it moves above the current level part, or up by Distance when there is none, and is
 * relabelled with its height above the level start.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;
using Com.LuisPedroFonseca.ProCamera2D;

namespace CannonRun
{
    public class HeightSign : MonoBehaviour 
    {
        public int Distance;
        public TextMeshPro HeightText;
        public GameObject MeterDude;
        
        private Vector3 m_position;
        private ProCamera2D m_camera;
        private Vector3 m_startPosition;
        private Vector3 m_offscreenPos = new Vector3(-1000f, -1000f, -1000f);

        public void Init()
        {
            transform.position = m_startPosition;
            m_position = m_startPosition;
            m_position.y = Distance;
            m_position.z = -1f;

            // Init parks the sign offscreen, far below the camera, so the next Update places it.
            transform.position = m_offscreenPos;
            HeightText.text = Distance + "m";
        }

        private void Awake()
        {
            m_startPosition = transform.position;
        }

        private void Start()
        {
            m_camera = Camera.main.GetComponent<ProCamera2D>();

            MeterDude.transform.DOLocalMoveY(-0.25f, 1f, false).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear);
        }

        private void Update()
        {
            Vector2 screenSize = m_camera.ScreenSizeInWorldCoordinates;
             
            if (this.transform.position.y + 1f < m_camera.transform.position.y - screenSize.y * 0.5f)
            {
                LevelPart lastPart = Singleton<Game>.Instance.EndlessLevel.CurrentLevelPart;
                if (lastPart == null)
                {
                    m_position.y += Distance;
                }
                else
                {
                    // Places the sign 1.5 units above the current part's TopPos, offset by the
                    // part's position.
                    m_position.y = lastPart.transform.position.y + lastPart.TopPos + 1.5f;
                }

                // The height is truncated toward zero, so 12.7 units above the start shows 12m.
                // Below the start the sign stays offscreen but takes this y, so later frames test
                // its real height.
                int shownMeters = (int)(m_position.y - EndlessLevel.START_POS);
                if (shownMeters < 0)
                {
                    m_offscreenPos.y = m_position.y;
                    this.transform.position = m_offscreenPos;
                }
                else 
                {
                    this.transform.position = m_position;
                }

                HeightText.text = shownMeters + "m"; 
            }
        }
    }
}
