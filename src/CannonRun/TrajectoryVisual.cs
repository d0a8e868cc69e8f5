/*
 * Shows the predicted flight path from the player's cannon as a row of marker objects.
 * SetNewCannon activates the object for a cannon and draws at once. LateUpdate then redraws each
 * frame while the player is in a cannon and hides the object once they leave. Init must run first,
 * because LateUpdate does nothing without a player and Draw fills the list Init creates.
 */
using UnityEngine;
using System.Collections.Generic;
using GarneRa.utility;

namespace CannonRun
{
    public class TrajectoryVisual : MonoBehaviour
    {
        private const int MAX_TRAJECTORY_POINTS = 12;
        private const float MAX_TIME = 0.5f; // seconds
        /// <summary>
        /// Used as the layer mask for the overlap test in Draw.
        /// </summary>
        private const int COLLISION_LAYER = 3584;
        public Transform[] TrajectoryPoints;

        List<Vector3> m_trajectoryPoints;

        Player m_player;
        Cannon m_cannon;

        public void Init(Player _player)
        {
            m_player = _player;
            m_trajectoryPoints = new List<Vector3>();
        }

        public void Quit()
        {
            gameObject.SetActive(false);
        }

        public void ChangeColor(Color _color)
        {
            SpriteRenderer[] childRenderers = GetComponentsInChildren<SpriteRenderer>(true);
            foreach (SpriteRenderer spriteRenderer in childRenderers)
            {
                spriteRenderer.color = _color;
            }
        }

        public void SetNewCannon(Cannon _cannon)
        {
            gameObject.SetActive(true);
            m_cannon = _cannon;
            Draw();
        }

        void Awake()
        {
            gameObject.SetActive(false);
        }

        void LateUpdate()
        {
            if (m_player == null)
            {
                return;
            }

            if (!m_player.InCannon)
            {
                gameObject.SetActive(false);
                return;
            }

            if (m_cannon == null)
                return;

            Draw();
        }

        void Draw()
        {
            Math.CalculateTrajectoryPoints(m_cannon.transform, MAX_TIME, m_cannon.Force, MAX_TRAJECTORY_POINTS, ref m_trajectoryPoints);

            // Every marker is hidden first, so markers past the end of this frame's path don't
            // stay visible from a longer earlier path.
            for (int i = 0; i < TrajectoryPoints.Length; i++)
            {
                TrajectoryPoints[i].gameObject.SetActive(false);
            }

            for (int i = 0; i < m_trajectoryPoints.Count; i++)
            {
                // The first two points always show. From the third point on, a hit whose first
                // collider isn't this cannon ends the path there, and the remaining markers stay
                // hidden.
                if (i > 1)
                {
                    Collider[] connectedColliders = Physics.OverlapSphere(m_trajectoryPoints[i], 0.25f, COLLISION_LAYER);
                    if (connectedColliders.Length > 0 && connectedColliders[0].GetComponent<Cannon>() != m_cannon)
                        break;
                }

                Transform point = TrajectoryPoints[i];

                point.transform.position = m_trajectoryPoints[i];

                point.gameObject.SetActive(true);
            }
        }
    }
}
