// Stand-in for Unity Standard Assets' UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration
// (a camera image effect): keeps its settings; nothing is drawn.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class VignetteAndChromaticAberration : MonoBehaviour
	{
		public float intensity;
		public float chromaticAberration;
		public float blur;
		public float blurSpread;

		public Shader vignetteShader;
		public Shader separableBlurShader;
		public Shader chromAberrationShader;
	}
}
