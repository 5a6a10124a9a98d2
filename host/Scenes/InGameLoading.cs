// The InGameLoading scene as its scene file holds it: the LoadingAppController with its NGUI root under
// its own object (it destroys that object once the battle has loaded), and under the root the loading
// window: the battle's title and world, the progress, and the cover and stage info that fade out.
using Telreto.ProjectD.Content.Controllers;
using Telreto.UI;
using UnityEngine;

namespace ProjectD.Host.Scenes
{
	public static class InGameLoading
	{
		public static void Build()
		{
			var root = new GameObject("LoadingAppController");
			var app = root.AddComponent<LoadingAppController>();
			app.UIRootWindowManager = SceneParts.MakeUIRoot(root.transform);

			var window = new GameObject("InGameLoading");
			window.transform.parent = app.UIRootWindowManager.transform;
			window.AddComponent<UIPanel>();
			window.AddComponent<InGameLoadingController>();
			AddChild<UILabel>(window, "LABEL:_BattleTitle");
			AddChild<UILabel>(window, "LABEL:_WorldName");
			AddChild<UILabel>(window, "LABEL:_LoadingModel.ProgressPercent");
			AddChild<UIProgressBar>(window, "PROGRESS:_LoadingModel.ProgressGauge");
			AddFade(window, "GROUP:_LoadingCover");
			AddFade(window, "GROUP:_StageInfo");
		}

		private static T AddChild<T>(GameObject parent, string name) where T : Component
		{
			var go = new GameObject(name);
			go.transform.parent = parent.transform;
			return go.AddComponent<T>();
		}

		// A widget container whose tweener waits, disabled, until the loading ends.
		private static void AddFade(GameObject parent, string name)
		{
			var tweener = AddChild<UIWidgetContainer>(parent, name).gameObject.AddComponent<MRTweener>();
			tweener.duration = 0.3f;
			tweener.enabled = false;
		}
	}
}
