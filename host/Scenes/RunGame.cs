// The RunGame scene (the runner's normal run), as its scene file would hold it: the app controller
// with its spaces and managers (map space and managers at the same origin, no rotation, as the run
// camera and the coin drops need), the stage fade, the HUD root and the NGUI root. RunGameInfinite
// and SkillTest hold the same objects with another controller (Build<T> below).
using System;
using System.Reflection;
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
			Set(enemies, "_hudRootTransform", MakeHudRoot());
			Set(controller, "_mapSpaceTransform", map.transform);
			Set(controller, "_worldSpaceTransform", world.transform);
			Set(controller, "_stageSpaceTransform", stage.transform);
			Set(controller, "_runnerManager", runners);
			Set(controller, "_enemyManager", enemies);
			Set(controller, "_stageFadeTweener", fade);
			if (withRunManagers)
			{
				Set(controller, "_dropManager", Manager<DropManager>(stage.transform));
				Set(controller, "_hurdleManager", Manager<HurdleManager>(stage.transform));
				Set(controller, "_missionManager", Manager<MissionManager>(stage.transform));
				Set(controller, "_usedFont", new Font());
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

		/// <summary>Sets a serialized field, as the scene file does, on the type or a base type.</summary>
		internal static void Set(object target, string field, object value)
		{
			Field(target, field).SetValue(target, value);
		}

		internal static object Get(object target, string field)
		{
			return Field(target, field).GetValue(target);
		}

		private static FieldInfo Field(object target, string field)
		{
			for (Type type = target.GetType(); type != null; type = type.BaseType)
			{
				FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				if (info != null)
					return info;
			}
			throw new MissingFieldException(target.GetType().Name, field);
		}
	}
}
