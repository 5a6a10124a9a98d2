// Stand-in for Unity Standard Assets' UnityStandardAssets.ImageEffects.ScreenOverlay (a camera image
// effect blending a texture over the screen): keeps its settings; nothing is drawn.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class ScreenOverlay : MonoBehaviour
	{
		public enum OverlayBlendMode
		{
			Multiply = 2,
		}

		public OverlayBlendMode blendMode;
		public float intensity;
		public Texture2D texture;
		public Shader overlayShader;
	}
}
