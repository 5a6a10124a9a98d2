// The RunGameLoading scene: RunInGameLoadingAppController with its NGUI root under its own object, so
// that all of it goes when the controller destroys its object once loading completes.
using Telreto.ProjectD.Content.Controllers;
using UnityEngine;

namespace ProjectD.Host.Scenes
{
	public static class RunGameLoading
	{
		public static void Build()
		{
			var app = new GameObject("RunInGameLoadingAppController");
			var controller = app.AddComponent<RunInGameLoadingAppController>();
			controller.UIRootWindowManager = SceneParts.MakeUIRoot(app.transform);
		}
	}
}
