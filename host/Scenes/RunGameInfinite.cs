// The RunGameInfinite scene (the runner's infinite mode): RunGame's objects with SpeedModeAppController.
using Telreto.ProjectD.Content.Controllers;

namespace ProjectD.Host.Scenes
{
	public static class RunGameInfinite
	{
		public static void Build()
		{
			RunGame.Build<SpeedModeAppController>();
		}
	}
}
