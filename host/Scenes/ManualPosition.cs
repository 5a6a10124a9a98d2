// The ManualPosition scene (a developer tool): a camera with ManualPositionController, which the
// held arrow keys move.
using Telreto.ProjectD.Framework;

namespace ProjectD.Host.Scenes
{
	public static class ManualPosition
	{
		public static void Build()
		{
			MapPerformanceTest.MakeCamera(null).gameObject.AddComponent<ManualPositionController>();
		}
	}
}
