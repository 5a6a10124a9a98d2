// The FadeOutTest scene (a developer scene): the runner map pav_map_01 in the map space (its Camera
// the world camera, its Ground and Landscape sliders), a RunnerManager with its HUD root, the stage
// fade (an MRTweener) and FadeOutTest with their references. `[` swaps the map for
// deepforest_map_01 under the same map space.
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Framework;
using Telreto.UI;
using UnityEngine;

namespace ProjectD.Host.Scenes
{
	public static class FadeOutTest
	{
		public static void Build()
		{
			var mapSpace = new GameObject("MapSpace");
			var map = (GameObject)Object.Instantiate(Resources.Load<GameObject>("World/Maps/pav_map_01"));
			map.transform.parent = mapSpace.transform;
			var runners = RunGame.Manager<RunnerManager>(null);
			SceneParts.SetField(runners, "_HUDRootTransform", RunGame.MakeHudRoot());

			var test = new GameObject("FadeOutTest").AddComponent<global::FadeOutTest>();
			SceneParts.SetField(test, "_manager", runners);
			SceneParts.SetField(test, "_worldCam", map.transform.Find("Camera").GetComponent<Camera>());
			SceneParts.SetField(test, "_groundSlider", map.GetComponentInChildren<GroundSlider>());
			SceneParts.SetField(test, "_landscapeSlider", map.GetComponentInChildren<LandscapeSlider>());
			SceneParts.SetField(test, "_mapRoot", mapSpace.transform);
			SceneParts.SetField(test, "_map", map.transform);
			SceneParts.SetField(test, "_fader", new GameObject("StageFade").AddComponent<MRTweener>());
		}
	}
}
