// The GestureInputTest developer scene: a camera, the NGUI root with the runner's game pad in it (its
// buttons raise the runner attack events; it follows the control type that "ControlTypeChange" raises)
// and the GestureInputTest script, whose OnGUI boxes list the last attack events.
using Telreto.ProjectD.Content.Controllers;
using UnityEngine;

namespace ProjectD.Host.Scenes
{
	public static class GestureInputTest
	{
		public static void Build()
		{
			SceneParts.MakeCamera();
			// Made first: its Start makes the config, event manager and tables that the pad's start reads.
			new GameObject("GestureInputTest").AddComponent<global::GestureInputTest>();
			var pad = Object.Instantiate(Resources.Load<GameObject>("RunGame/UI/HUDs/GamePad"));
			pad.transform.parent = SceneParts.MakeUIRoot().transform;
			pad.AddComponent<RunGamePad>();
			pad.SetActive(true);
		}
	}
}
