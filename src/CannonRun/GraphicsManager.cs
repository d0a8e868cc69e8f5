/*
 * Holds the game's shared colours, meshes, sprites and materials, and cycles the background
 * material's colour. Awake resets that material to a fixed default colour, and each ChangeBGColors
 * call tweens it over four seconds to the next colour in the list.
 */
using UnityEngine;
using DG.Tweening;

namespace CannonRun
{
	public class GraphicsManager : Singleton<GraphicsManager> 
	{
		public Color[] BarrelColors;
		public Color[] FruitColors;

		public Material BG_Material;
		public Color[] BG_Colors;

		public Mesh[] FruitMesh;
		public Sprite[] FruitSprite;
		public Sprite[] JellySprites;
		public Sprite ColorSprite;

		public Mesh[] PlayerCharacters;
		public float[] FresnelValues;
		public Material[] PlayerMaterials;

		public Color[] JellyColors;
		public Color[] FresnelColors;

		public Material DefaultMaterial;

		private Color32 m_defaultColor = new Color32(178, 126, 193, 255);
		private int m_currentColorIndex;

		#region PUBLIC METHODS

		public void ChangeBGColors()
		{
			Color newColor = BG_Colors[m_currentColorIndex];
			BG_Material.DOColor(newColor, "_Color", 4f).SetEase(Ease.InQuad);
			// The index advances after the tween starts and wraps to 0, so with three colours the
			// order is 0, 1, 2, 0.
			m_currentColorIndex = m_currentColorIndex < BG_Colors.Length - 1 ? ++m_currentColorIndex : 0;
		}

		#endregion

		#region CALLBACKS

		private void Awake()
		{
			BG_Material.color = m_defaultColor;
		}
		#endregion
	}
}
