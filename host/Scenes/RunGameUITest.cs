// The RunGameUITest scene (a developer scene): the bare AppController with its NGUI root, whose
// WindowManager opens RunGameUITest's popups (the runner's views).
using UnityEngine;

namespace ProjectD.Host.Scenes
{
	public static class RunGameUITest
	{
		public static void Build()
		{
			var windowManager = DropTestScene.MakeAppController();
			var test = new GameObject("RunGameUITest").AddComponent<global::RunGameUITest>();
			SceneParts.SetField(test, "WindowManager", windowManager);
		}
	}
}
