/*
 * Draws a green gizmo line along a Rotateable's movement offset, from its position to its position
 * plus MoveToPosition, shifted by a small fixed offset. Nothing is drawn when MoveDuration is zero
 * or less.
 */
using UnityEngine;

namespace CannonRun 
{
    public class RotateableGizmos : MonoBehaviour
    {
        public bool ShowGizmos = false;

        readonly Vector3 m_drawOffset = new Vector3(0.075f, 0.075f, 0f);

        public void DrawMovementGizmos()
        {
            Rotateable rotateable = GetComponent<Rotateable>();
            if (rotateable.MoveDuration <= 0f)
            {
                return;
            }

            Gizmos.color = Color.green;

            Gizmos.DrawLine(this.transform.position + this.m_drawOffset,
                            this.transform.position + new Vector3(rotateable.MoveToPosition.x, rotateable.MoveToPosition.y, 0f) + this.m_drawOffset);
        }
    }
}
