// The runner lobby scene: a camera, the NGUI root, and the RunOutGameAppController that builds the
// lobby on it (its HUDFPS and Reporter objects inactive, as the scene keeps them).
using Telreto.ProjectD.Content.Controllers;
using UnityEngine;

namespace ProjectD.Host.Scenes
{
	public static class RunOutGame
	{
		public static void Build()
		{
			SceneParts.MakeCamera();
			var appController = new GameObject("RunOutGameAppController").AddComponent<RunOutGameAppController>();
			appController.UIRootWindowManager = SceneParts.MakeUIRoot();
			var hudFps = new GameObject("HUDFPS");
			hudFps.SetActive(false);
			appController.ScreenSpaceHUDFPS = hudFps.AddComponent<HUDFPS>();
			var reporter = new GameObject("Reporter");
			reporter.SetActive(false);
			appController.Reporter = reporter.AddComponent<Reporter>();
		}
	}
}
