// The Tutorial scene (the runner's scripted first run): TutorialAppController with its empty map space,
// the runner and enemy managers, the stage fade and the NGUI root (RunGame's objects less the drop,
// hurdle and mission managers).
using Telreto.ProjectD.Content.Controllers;

namespace ProjectD.Host.Scenes
{
	public static class Tutorial
	{
		public static void Build()
		{
			RunGame.Build<TutorialAppController>(false);
		}
	}
}
