// The LevelUpTest scene (a developer scene): the bare AppController with its NGUI root, the world
// camera where the run's maps hold it, the map space, the runner manager (its team), and the HUD
// object LevelUpTest binds the experience to: a panel with the level and the experience gauge.
using Telreto.ProjectD.Content.Managers;
using UnityEngine;

namespace ProjectD.Host.Scenes
{
	public static class LevelUpTest
	{
		public static void Build()
		{
			DropTestScene.MakeAppController();
			var test = new GameObject("LevelUpTest").AddComponent<global::LevelUpTest>();
			test._map = new GameObject("MapSpace").transform;
			test._camera = DropTestScene.MakeWorldCamera();
			test._runnerManager = new GameObject("RunnerManager").AddComponent<RunnerManager>();
			test._hudObj = RunGame.MakeHudRoot().gameObject;
			test._hudObj.name = "ExpHUD";
			new GameObject("LABEL:_ExpModel.LevelNum").AddComponent<UILabel>().transform.parent = test._hudObj.transform;
			new GameObject("PROGRESS:_ExpModel.ExpGauge").AddComponent<UIProgressBar>().transform.parent = test._hudObj.transform;
		}
	}
}
