/*
 * Fixed conversion factors: 100 pixels per meter, and the inverse.
 */
namespace Telreto.ProjectD.Framework {
	public class LandscapeConfig {
		// 단위는 meter
		public static readonly float PixelToWorldRatio = 100.0f;
		public static readonly float WorldToPixelRatio = 0.01f;
	}
}
