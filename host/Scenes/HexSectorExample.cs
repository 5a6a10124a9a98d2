// The HexSectorExample scene (an example): the hex config, a camera, and the example's root holding
// the HexMapManager and the HexSectorExampleController, with the center placer on cell (0, 0) and
// the sector template (a HexPlacer with a TextMesh that each marker's coordinate and distance are
// written to) under it.
using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.HexGridExample;
using UnityEngine;

namespace ProjectD.Host.Scenes
{
	public static class HexSectorExample
	{
		public static void Build()
		{
			SceneParts.MakeHexConfig();
			SceneParts.MakeCamera();

			// Made inactive, so that the controller's Awake runs on activation with its fields set.
			var root = new GameObject("HexSectorExample");
			root.SetActive(false);
			var center = new GameObject("CenterPlacer");
			center.transform.parent = root.transform;
			var template = new GameObject("SectorTemplate");
			template.transform.parent = root.transform;
			template.AddComponent<HexPlacer>();
			template.AddComponent<TextMesh>();

			root.AddComponent<HexMapManager>();
			var controller = root.AddComponent<HexSectorExampleController>();
			SceneParts.SetField(controller, "_sectorTemplate", template.transform);
			SceneParts.SetField(controller, "_centerPlacer", center.AddComponent<HexPlacer>());
			root.SetActive(true);
		}
	}
}
