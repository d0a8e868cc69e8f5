/*
 * Swaps each piece of a background tile between its variation and its original at random, but
 * skips the swap while the tile is in the main camera's view.
 */
using UnityEngine;

namespace CannonRun
{
	public class BackgroundVariations : MonoBehaviour 
	{
		public GameObject[] Variations;
		public GameObject[] Originals;

		public void Shuffle()
		{
			if(IsVisible()) {
				return;
			}

			for(int i = 0; i < Variations.Length; ++i) {
				// The integer upper bound is exclusive, so each pair is even odds, and exactly one
				// of the two ends up active.
				bool rand = Random.Range(0, 2) == 0;
				Variations[i].SetActive(rand);
				Originals[i].SetActive(!rand);
			}
		}		                       

		public bool IsVisible()
		{
			BoxCollider collider = gameObject.GetComponent<BoxCollider>();
			Plane[] planes = GeometryUtility.CalculateFrustumPlanes(Camera.main);
			return GeometryUtility.TestPlanesAABB(planes, collider.bounds);
		}
	}
}
