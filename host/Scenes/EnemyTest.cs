// The EnemyTest scene (a developer scene): EnemyTest with its TestMapLoader on one object, the
// spaces the loader clones the map into (World > MapSpace, StageSpace), the camera focus in the
// stage space and an EnemyManager with its HUD root. The map is World/Maps/pav_map_01. A bare
// AppController (the config, resource and event singletons the map camera reads) with the NGUI root,
// and RunnerTest (the runner tables the enemy manager's start reads) sit beside them.
using Telreto.ProjectD.Content;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Framework.Controllers;
using UnityEngine;

namespace ProjectD.Host.Scenes
{
	public static class EnemyTest
	{
		public static void Build()
		{
			DropTestScene.MakeAppController();
			new GameObject("RunnerTest").AddComponent<RunnerTest>();
			var world = new GameObject("World");
			var map = new GameObject("MapSpace");
			map.transform.parent = world.transform;
			var stage = new GameObject("StageSpace");
			stage.transform.parent = world.transform;
			var focus = new GameObject("CameraFocus");
			focus.transform.parent = stage.transform;
			var enemies = RunGame.Manager<EnemyManager>(stage.transform);
			SceneParts.SetField(enemies, "_hudRootTransform", RunGame.MakeHudRoot());

			var go = new GameObject("EnemyTest");
			var test = go.AddComponent<global::EnemyTest>();
			var loader = go.GetComponent<TestMapLoader>();
			SceneParts.SetField(loader, "_mapSpaceTransform", map.transform);
			SceneParts.SetField(loader, "_worldSpaceTransform", world.transform);
			SceneParts.SetField(loader, "_stageSpaceTransform", stage.transform);
			SceneParts.SetField(test, "_cameraFocus", focus.transform);
			SceneParts.SetField(test, "_manager", enemies);
		}
	}
}
