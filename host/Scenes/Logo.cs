// The Logo scene: a camera, the NGUI root and the LogoAppController, which opens the logo popup and
// plays it. No next scene is named, so the scene stays.
using Telreto.ProjectD.Content.Controllers;
using UnityEngine;

namespace ProjectD.Host.Scenes
{
	public static class Logo
	{
		public static void Build()
		{
			SceneParts.MakeCamera();
			var appController = new GameObject("LogoAppController").AddComponent<LogoAppController>();
			appController.UIRootWindowManager = SceneParts.MakeUIRoot();
		}
	}
}
