// The DropTestCharacter scene (a developer scene): DropTestScene's objects, RunnerTest (it loads the
// runner tables the runner view reads) and the test character: a runner body (the runner
// template's view), tagged as a runner's body so that it picks up the coins it makes, with
// DropTestCharacter on it bound to the drop manager and the world camera that follows it.
using Telreto.ProjectD.Content.Views;
using UnityEngine;

namespace ProjectD.Host.Scenes
{
	public static class DropTestCharacter
	{
		public static void Build()
		{
			Camera camera;
			var manager = DropTestScene.Make(out camera);
			new GameObject("RunnerTest").AddComponent<RunnerTest>();
			var body = (GameObject)Object.Instantiate(Resources.Load<GameObject>("RunGame/Templates/RunnerTemplate"));
			body.name = "DropTestCharacter";
			body.tag = "HERO_BODY";
			var character = body.AddComponent<global::DropTestCharacter>();
			character.RunnerView = body.GetComponent<RunnerView>();
			character.DropManager = manager;
			character.MapCam = camera;
			character.CamDelta = camera.transform.localPosition + new Vector3(4f, 0f, 0f);
		}
	}
}
