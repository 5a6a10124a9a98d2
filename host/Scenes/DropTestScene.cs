// The DropTestScene scene (a developer scene): a bare AppController with its NGUI root, and
// DropTestScene with what it binds: the drop manager, the money label (a number sprite on the
// runner's blank atlas), the world camera (where the run's maps hold it), the ground and landscape
// sliders, and the cursor the coins drop at. DropTestCharacter holds the same objects.
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Controllers;
using UnityEngine;
using WindowManager = Telreto.ProjectD.Framework.Managers.WindowManager;

namespace ProjectD.Host.Scenes
{
	public static class DropTestScene
	{
		public static void Build()
		{
			Camera camera;
			Make(out camera);
		}

		/// <summary>
		/// The bare AppController the runner's test scenes hold (configs, event, resource and time
		/// managers), with its NGUI root.
		/// </summary>
		internal static WindowManager MakeAppController()
		{
			var app = new GameObject("AppController").AddComponent<AppController>();
			return app.UIRootWindowManager = SceneParts.MakeUIRoot();
		}

		/// <summary>The world camera where the run's maps hold theirs: above the lanes, in front of them.</summary>
		internal static Camera MakeWorldCamera()
		{
			Camera camera = SceneParts.MakeCamera();
			camera.transform.localPosition = new Vector3(0f, 9f, -25f);
			return camera;
		}

		/// <summary>The scene's objects (the coins' manager and the world camera are returned).</summary>
		internal static DropManager Make(out Camera camera)
		{
			MakeAppController();
			var test = new GameObject("DropTestScene").AddComponent<global::DropTestScene>();
			var label = new GameObject("MoneyLabel").AddComponent<SpriteNumLabel>();
			label.TargetAtlas = Resources.Load<GameObject>("RunGame/UI/Atlases/RunGameAtlas").GetComponent<UIAtlas>();
			var manager = new GameObject("DropManager").AddComponent<DropManager>();
			var cursor = new GameObject("Cursor");
			cursor.transform.localPosition = new Vector3(0f, 2f, 0f);
			camera = MakeWorldCamera();
			SceneParts.SetField(test, "_manager", manager);
			SceneParts.SetField(test, "_spriteNumLabel", label);
			SceneParts.SetField(test, "_worldCam", camera);
			SceneParts.SetField(test, "_groundSlider", new GameObject("GroundSlider").AddComponent<GroundSlider>());
			SceneParts.SetField(test, "_landscapeSlider", new GameObject("LandscapeSlider").AddComponent<LandscapeSlider>());
			SceneParts.SetField(test, "_cursor", cursor);
			return manager;
		}
	}
}
