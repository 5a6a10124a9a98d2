// The MapPerformanceTest scene (a developer scene): MapPerformanceTest over a map of its own, its
// Camera, a GroundSlider with one ground layer and a LandscapeSlider with one landscape layer (one
// chunk each, blank art, which the layers repeat along the camera's way). MapTool uses the same
// sliders (MakeSliders).
using Telreto.ProjectD.Framework;
using UnityEngine;

namespace ProjectD.Host.Scenes
{
	public static class MapPerformanceTest
	{
		public static void Build()
		{
			var test = new GameObject("MapPerformanceTest").AddComponent<global::MapPerformanceTest>();
			test._mapCamera = MakeCamera(test.transform);
			test.GroundSlider = MakeSliders(test.transform, out test.LandscapeSlider);
			test._cameraMoveSpeed = 5f;
		}

		/// <summary>The map's camera, named "Camera" as a map's is, 10 units in front of the layers.</summary>
		internal static Camera MakeCamera(Transform parent)
		{
			var camera = new GameObject("Camera").AddComponent<Camera>();
			camera.transform.parent = parent;
			camera.transform.localPosition = new Vector3(0f, 0f, -10f);
			return camera;
		}

		/// <summary>
		/// Ground and Landscape under the parent: the ground slider draws 20 x 10 units around the
		/// camera, repeating a 4-unit chunk; the landscape slider's 1280 x 720 canvas repeats a 4-unit
		/// chunk that moves at half the camera's pace.
		/// </summary>
		internal static GroundSlider MakeSliders(Transform parent, out LandscapeSlider landscape)
		{
			var ground = new GameObject("Ground").AddComponent<GroundSlider>();
			ground.transform.parent = parent;
			ground.SetRenderBounds(new Bounds(Vector3.zero, new Vector3(20f, 10f, 0f)), 2f);
			var groundLayer = new GameObject("GroundLayer").AddComponent<GroundLayer>();
			groundLayer.transform.parent = ground.transform;
			var groundChunk = new GameObject("GroundChunk").AddComponent<GroundChunk>();
			groundChunk.transform.parent = groundLayer.transform;
			groundChunk.SetFitBounds(Vector3.zero, new Vector3(4f, 1f, 0f));
			groundLayer.BindSourceChunk(groundChunk);
			ground.AddLayer(groundLayer);

			landscape = new GameObject("Landscape").AddComponent<LandscapeSlider>();
			landscape.transform.parent = parent;
			landscape.SetCanvasSize(new Vector2(1280f, 720f), new Vector2(1280f, 720f));
			var landscapeLayer = new GameObject("LandscapeLayer").AddComponent<LandscapeLayer>();
			landscapeLayer.transform.parent = landscape.transform;
			var landscapeChunk = new GameObject("LandscapeChunk").AddComponent<LandscapeChunk>();
			landscapeChunk.transform.parent = landscapeLayer.transform;
			landscapeChunk.FitSize = new Vector2(4f, 2f);
			landscape.Layers.Add(new LandscapeSlider.LayerWithInfo(landscapeLayer, 0.5f));
			return ground;
		}
	}
}
