/*
 * Draws a cannon's predicted flight path as white gizmo lines, using trajectory points computed
 * from the cannon's transform and Force. It also runs in edit mode.
 */
using UnityEngine;
using System.Collections.Generic;
using GarneRa.utility;

namespace CannonRun
{
	[ExecuteInEditMode]
	public class CannonGizmos : RotateableGizmos
	{
		private Cannon m_cannon;
		public const int MAX_TRAJECTORY_POINTS = 30;
		public const float MAX_TIME = 2f;
		
		private List<Vector3> m_trajectoryPoints = new List<Vector3>();
		
		private void Awake()
		{
			if(m_cannon == null) {
				m_cannon = GetComponent<Cannon>();
			}
		}

		private void DrawTrajectoryGizmos()
		{
			Gizmos.color = Color.white;
			// The point list is refilled through ref and reused each draw, and consecutive points
			// are joined, so fewer than two points draw nothing.
			GarneRa.utility.Math.CalculateTrajectoryPoints(m_cannon.transform, MAX_TIME, m_cannon.Force, MAX_TRAJECTORY_POINTS, ref m_trajectoryPoints);
			for(int i = 0; i < m_trajectoryPoints.Count - 1; ++i) {
				Gizmos.DrawLine(m_trajectoryPoints[i], m_trajectoryPoints[i +1]);
			}
		}
	}
}
