// The HexPositioningExample scene (an example): the hex config, an orthographic camera tagged
// MainCamera looking at the hex plane (x, y), and the example's root holding the HexMapManager and
// the HexPositioningExampleSceneController, with two pieces under it, "RedPiece" and "BluePiece",
// five cells apart on row 0, each targeting the other (a BoxCollider for the mouse to select it).
// The camera (size 5) looks at row 0 (y 3): a piece at world (x, y) is at screen
// (640 + x * 72, 360 + (y - 3) * 72), so RedPiece starts at (352, 360) and BluePiece at (1072, 360).
using Telreto;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.HexGridExample;
using UnityEngine;

namespace ProjectD.Host.Scenes
{
	public static class HexPositioningExample
	{
		public static void Build()
		{
			SceneParts.MakeHexConfig();
			Camera camera = SceneParts.MakeCamera();
			camera.orthographic = true;
			camera.orthographicSize = 5f;
			camera.transform.position = new Vector3(0f, 3f, -10f);

			var root = new GameObject("HexPositioningExample");
			var red = MakePiece(root.transform, "RedPiece", new HexCoord2(-2, 0));
			var blue = MakePiece(root.transform, "BluePiece", new HexCoord2(3, 0));
			SceneParts.SetField(red, "_targetMoverController", blue);
			SceneParts.SetField(blue, "_targetMoverController", red);
			root.AddComponent<HexMapManager>();
			root.AddComponent<HexPositioningExampleSceneController>();
		}

		/// <summary>A piece on that cell: its controller brings the collider, HexMoverController and HexMover it requires.</summary>
		private static HexPositioningExampleController MakePiece(Transform parent, string name, HexCoord2 coord)
		{
			var piece = new GameObject(name);
			piece.transform.parent = parent;
			piece.transform.localPosition = coord.ExtractPosition3();
			return piece.AddComponent<HexPositioningExampleController>();
		}
	}
}
