// The RunGame scene (the runner's normal run), as its scene file would hold it: the app controller
// with its spaces and managers (map space and managers at the same origin, no rotation, as the run
// camera and the coin drops need), the stage fade, the HUD root and the NGUI root. RunGameInfinite
// and SkillTest hold the same objects with another controller (Build<T> below).
using Telreto.ProjectD.Content.Controllers;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.UI;
using UnityEngine;

namespace ProjectD.Host.Scenes
{
	public static class RunGame
	{
		public static void Build()
		{
			Build<RunGameAppController>();
		}

		/// <summary>
		/// The run scene with the controller T (Tutorial's too: the same fields, without the drop,
		/// hurdle and mission managers); returns the controller.
		/// </summary>
		internal static T Build<T>(bool withRunManagers = true) where T : AppController
		{
			var world = new GameObject("World");
			var map = new GameObject("MapSpace");
			map.transform.parent = world.transform;
			var stage = new GameObject("StageSpace");
			stage.transform.parent = world.transform;
			var runners = Manager<RunnerManager>(stage.transform);
			var enemies = Manager<EnemyManager>(stage.transform);
			var fade = new GameObject("StageFade").AddComponent<MRTweener>();
			fade.transform.parent = world.transform;

			var controller = new GameObject(typeof(T).Name).AddComponent<T>();
			controller.UIRootWindowManager = SceneParts.MakeUIRoot();
			Transform hudRoot = MakeHudRoot();
			SceneParts.SetField(runners, "_HUDRootTransform", hudRoot);
			SceneParts.SetField(enemies, "_hudRootTransform", hudRoot);
			SceneParts.SetField(controller, "_mapSpaceTransform", map.transform);
			SceneParts.SetField(controller, "_worldSpaceTransform", world.transform);
			SceneParts.SetField(controller, "_stageSpaceTransform", stage.transform);
			SceneParts.SetField(controller, "_runnerManager", runners);
			SceneParts.SetField(controller, "_enemyManager", enemies);
			SceneParts.SetField(controller, "_stageFadeTweener", fade);
			if (withRunManagers)
			{
				SceneParts.SetField(controller, "_dropManager", Manager<DropManager>(stage.transform));
				SceneParts.SetField(controller, "_hurdleManager", Manager<HurdleManager>(stage.transform));
				SceneParts.SetField(controller, "_missionManager", Manager<MissionManager>(stage.transform));
				SceneParts.SetField(controller, "_usedFont", new Font());
			}
			return controller;
		}

		internal static T Manager<T>(Transform parent) where T : Component
		{
			var go = new GameObject(typeof(T).Name);
			go.transform.parent = parent;
			return go.AddComponent<T>();
		}

		/// <summary>The root the enemies' HUDs and indicators are cloned under (a panel beside the NGUI root).</summary>
		internal static Transform MakeHudRoot()
		{
			var hud = new GameObject("HUDRoot");
			hud.AddComponent<UIPanel>();
			return hud.transform;
		}
	}
}
