// The InGame scene as its scene file holds it: the InGameAppController with its font and NGUI root (the
// UI camera on the NGUI layer, no widget under it), and under it (so that both go when the controller
// destroys its object on the way back to OutGame) the world stage: the WorldStageController with
// its serialized spaces and the ground (a collider that takes taps) and selection controllers, the
// board and balloon managers beside them, and the hex grid's config. The map space is empty, so the
// stage loads the battle's map into it.
using Telreto.ProjectD.Content.Controllers;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Managers;
using UnityEngine;

namespace ProjectD.Host.Scenes
{
	public static class InGame
	{
		public static void Build()
		{
			var root = new GameObject("InGameAppController");
			var stage = AddChild(root, "WorldStage");
			var stageController = stage.AddComponent<WorldStageController>();
			var ground = AddChild(stage, "WorldGround");
			ground.AddComponent<BoxCollider>().size = new Vector3(100f, 1f, 100f);
			SceneParts.SetField(stageController, "_worldGroundController", ground.AddComponent<WorldGroundController>());
			SceneParts.SetField(stageController, "_worldSelectionController", AddChild(stage, "WorldSelection").AddComponent<WorldSelectionController>());
			SceneParts.SetField(stageController, "_worldSpaceTransform", AddChild(stage, "WorldSpace").transform);
			SceneParts.SetField(stageController, "_physicsSpaceTransform", AddChild(stage, "PhysicsSpace").transform);
			SceneParts.SetField(stageController, "_mapSpaceTransform", AddChild(stage, "MapSpace").transform);

			// The boards and balloons over the characters: each manager's WorldStageController, and the
			// board manager's BalloonManager, which takes the balloons' anchors from the boards.
			var balloonManager = AddChild(stage, "BalloonManager").AddComponent<BalloonManager>();
			balloonManager.WorldStageController = stageController;
			var boardManager = AddChild(stage, "BoardManager").AddComponent<BoardManager>();
			boardManager.WorldStageController = stageController;
			SceneParts.SetField(boardManager, "BalloonManager", balloonManager);

			SceneParts.MakeHexConfig(root.transform);

			var app = root.AddComponent<InGameAppController>();
			app.UIRootWindowManager = SceneParts.MakeUIRoot(root.transform);
			var uiCamera = app.UIRootWindowManager.GetComponentInChildren<Camera>();
			uiCamera.gameObject.layer = LayerMask.NameToLayer("NGUI");
			uiCamera.cullingMask = 1 << LayerMask.NameToLayer("NGUI");
			SceneParts.SetField(app, "_usedFont", new Font());
			SceneParts.SetField(app, "_worldStageController", stageController);
		}

		private static GameObject AddChild(GameObject parent, string name)
		{
			var go = new GameObject(name);
			go.transform.parent = parent.transform;
			return go;
		}
	}
}
