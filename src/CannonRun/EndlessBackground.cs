using UnityEngine;
using GarneRa.utility;

namespace CannonRun
{
	/// <summary>
	/// Recycles a fixed set of equal-sized backgrounds so that one sits above and one below the
	/// tile holding the camera.
	/// </summary>
	public class EndlessBackground : MonoBehaviour 
	{
		public GameObject[] Backgrounds;
		public float BackgroundSizeX;
		public float BackgroundSizeY;

		public GameObject CurrentBackground { get; private set; }

		private GameObject m_lastBackground;
		private GameObject m_topBackground;
		private GameObject m_bottomBackground;
		private Rect m_backgroundRect;

		#region PUBLIC METHODS

		/// <summary>
		/// Determines whether the main camera is within the background at the specified _transform.
		/// </summary>
		/// <returns><c>true</c> if the camera is on the background; otherwise, <c>false</c>.</returns>
		/// <param name="_transform">Background transform.</param>
		public bool IsPlayerOnBackground(Transform _transform)
		{
			// A background's position is its top-left corner, so the rect extends downwards by
			// BackgroundSizeY.
			m_backgroundRect.x = _transform.position.x;
			m_backgroundRect.y = _transform.position.y - BackgroundSizeY;
			m_backgroundRect.xMax = _transform.position.x + BackgroundSizeX;
			m_backgroundRect.yMax = _transform.position.y;
			return m_backgroundRect.Contains(Camera.main.transform.position);
		}

		/// <summary>
		/// Stacks the backgrounds upwards from zero, one height apart, and clears the tracking so
		/// the next Update rebuilds the neighbours.
		/// </summary>
		public void StartLevel()
		{
			for(int i = 0; i < Backgrounds.Length; ++i) {
				Transform trans = Backgrounds[i].transform;
				Vector3 pos = trans.position;
				pos.y = i * BackgroundSizeY;
				trans.position = pos;
			}
			
			m_lastBackground = null;
			CurrentBackground = null;
		}

		#endregion

		#region CALLBACKS

		public void Update()
		{
			CurrentBackground = null;
			for(int i = 0; i < Backgrounds.Length; ++i)
			{
				if(!IsPlayerOnBackground(Backgrounds[i].transform)) {
					continue;
				}
				CurrentBackground = Backgrounds[i];
				break;
			}
			// The camera is outside every tile, for example after a jump, so the tiles are rebuilt
			// around it.
			if(CurrentBackground == null) {
				FixBackgroundPosition();
				return;
			}
			if(m_lastBackground == CurrentBackground) {
				return;
			}
			float currentY = CurrentBackground.transform.position.y;
			GameObject spareBackground = null;
			// Sorts the other tiles into the one directly above, the one directly below, and one
			// two heights away that can fill a missing slot.
			for(int i = 0; i < Backgrounds.Length; ++i)
			{
				if(Backgrounds[i] == CurrentBackground) {
					continue;
				}
				float y = Backgrounds[i].transform.position.y;
				// Compared with a tolerance because float positions after repeated moves may not
				// match exactly.
				if(System.Math.Abs(currentY - y + BackgroundSizeY) < GarneRa.utility.Math.TOLERANCE) {
					m_topBackground = Backgrounds[i];
					continue;
				}
				if(System.Math.Abs(currentY - y - BackgroundSizeY) < GarneRa.utility.Math.TOLERANCE) {
					m_bottomBackground = Backgrounds[i];
					continue;
				}
				if(System.Math.Abs(currentY - y - 2 * BackgroundSizeY) < GarneRa.utility.Math.TOLERANCE ||
				   System.Math.Abs(currentY - y + 2 * BackgroundSizeY) < GarneRa.utility.Math.TOLERANCE) {
					spareBackground = Backgrounds[i];
					continue;
				}
			}
			if(spareBackground != null)  {
				if(m_topBackground == null) {
					m_topBackground = spareBackground;
				}
				else if(m_bottomBackground == null) {
					m_bottomBackground = spareBackground;
				}
			}
			
			// Needs both neighbours set by now, so at least three backgrounds are required.
			Vector3 pos = m_topBackground.transform.position;
			pos.y = currentY + BackgroundSizeY;
			m_topBackground.transform.position = pos;
			// Only the upper tile is reshuffled; the lower one keeps its look.
			m_topBackground.GetComponent<BackgroundVariations>().Shuffle();
			
			pos = m_bottomBackground.transform.position;
			pos.y = currentY - BackgroundSizeY;
			m_bottomBackground.transform.position = pos;
			
			// Cleared so that a stale neighbour is not reused on the next tile change.
			m_topBackground = null;
			m_bottomBackground = null;
			m_lastBackground = CurrentBackground;
		}

		/// <summary>
		/// Steps tile 0 one height at a time towards the camera until it spans the camera's height,
		/// then places tiles 1 and 2 above and below; needs at least three tiles.
		/// </summary>
		private void FixBackgroundPosition()
		{
			CurrentBackground = Backgrounds[0];
			m_topBackground = Backgrounds[1];
			m_bottomBackground = Backgrounds[2];
			
			float currentY;
			Vector3 pos;
			// Only the height is stepped, so only the height is compared; the top edge belongs to
			// the tile above.
			while(Camera.main.transform.position.y < CurrentBackground.transform.position.y - BackgroundSizeY ||
			      Camera.main.transform.position.y >= CurrentBackground.transform.position.y) {
				currentY = CurrentBackground.transform.position.y;
				pos = CurrentBackground.transform.position;
				pos.y = Camera.main.transform.position.y >= currentY ? currentY + BackgroundSizeY : currentY - BackgroundSizeY;
				CurrentBackground.transform.position = pos;
			}
			currentY = CurrentBackground.transform.position.y;
			pos = m_topBackground.transform.position;
			pos.y = currentY + BackgroundSizeY;
			m_topBackground.transform.position = pos;
			m_topBackground.GetComponent<BackgroundVariations>().Shuffle();
			
			pos = m_bottomBackground.transform.position;
			pos.y = currentY - BackgroundSizeY;
			m_bottomBackground.transform.position = pos;
			
			// Cleared as in Update, so that a stale neighbour is not reused on the next tile change.
			m_topBackground = null;
			m_bottomBackground = null;
		}

		#endregion
	}
}
