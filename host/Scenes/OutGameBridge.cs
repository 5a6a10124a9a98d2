// The OutGameBridge scene as its scene file holds it: the OutGameBridgeController with its FPS display
// and NGUI root. It covers the screen with UI/Commons/OutGameLoading while OutGame loads.
using Telreto.ProjectD.Framework.Controllers;
using UnityEngine;

namespace ProjectD.Host.Scenes
{
	public static class OutGameBridge
	{
		public static void Build()
		{
			var root = new GameObject("OutGameBridgeController");
			var bridge = root.AddComponent<OutGameBridgeController>();
			bridge.ScreenSpaceHUDFPS = root.AddComponent<HUDFPS>();
			bridge.UIRootWindowManager = SceneParts.MakeUIRoot(root.transform);
		}
	}
}
