// The MapTool scene (a developer tool): MapToolController over its Camera, a parallax LayerSlider
// with one layer of one chunk (blank art), and the Ground and Landscape sliders of
// MapPerformanceTest; the held arrow keys move the camera and the sliders follow it.
using Telreto.ParallaxLayerSlider;
using Telreto.ProjectD.Framework;
using UnityEngine;

namespace ProjectD.Host.Scenes
{
	public static class MapTool
	{
		public static void Build()
		{
			var tool = new GameObject("MapTool").AddComponent<MapToolController>();
			MapPerformanceTest.MakeCamera(tool.transform);
			var slider = new GameObject("LayerSlider").AddComponent<LayerSlider>();
			slider.transform.parent = tool.transform;
			slider.SetBounds(new Bounds(Vector3.zero, new Vector3(12.8f, 7.2f, 0f)));
			var layer = new GameObject("Layer").AddComponent<Layer>();
			layer.transform.parent = slider.transform;
			var chunk = new GameObject("LayerChunk").AddComponent<LayerChunk>();
			chunk.transform.parent = layer.transform;
			chunk.ChunkSize = new Vector2(4f, 2f);
			slider.Layers.Add(new LayerWithInfo(layer, 0.5f));
			LandscapeSlider landscape;
			MapPerformanceTest.MakeSliders(tool.transform, out landscape);
		}
	}
}
