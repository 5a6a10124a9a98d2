// The HurdleTest scene (a developer scene): the bare AppController with its NGUI root, the world
// camera, the runner and hurdle managers, and HurdleTest with its references to the three.
using Telreto.ProjectD.Content.Managers;
using UnityEngine;

namespace ProjectD.Host.Scenes
{
	public static class HurdleTest
	{
		public static void Build()
		{
			DropTestScene.MakeAppController();
			var test = new GameObject("HurdleTest").AddComponent<global::HurdleTest>();
			test._camera = DropTestScene.MakeWorldCamera();
			test._runnerManager = new GameObject("RunnerManager").AddComponent<RunnerManager>();
			test._hurdleManager = new GameObject("HurdleManager").AddComponent<HurdleManager>();
		}
	}
}
