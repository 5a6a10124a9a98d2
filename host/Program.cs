// The start: a console program that plays the engine's part.
//   dotnet run --project host -- SCENE [--data DIR]
// It builds the named scene's objects in code (the scene builders below), runs frames until the game
// is idle, then reads commands from standard input, one a line, each followed by frames until idle:
//   click NAME       taps the active object of that name (the one in the topmost window if several), as NGUI's
//                    UICamera does: OnPress(true), OnPress(false), OnClick(); a uGUI Button runs its onClick
//   click NAME N     taps the Nth active object of that name, in the order they were made (a list's Nth cell)
//   click NAME X Y Z taps it where the tap meets it: X Y Z is that world point (on the battle ground)
//   type NAME TEXT   fills the input NAME (an NGUI UIInput or a uGUI InputField) with TEXT
//   show             prints the open windows, top first, the text of their active labels, their bars' fill
//                    and the values of their number sprites; then the labels, texts and text meshes outside any window,
//                    and the animation each skeleton plays
//   drag NAME DX     drags the scroll view NAME (or the one it is in) by DX as a finger would
//   key KEYCODE      presses a key (a UnityEngine.KeyCode name) for one frame
//   hold KEYCODE SECONDS  holds a key down for that many seconds
//   find NAME        prints the active objects of that name (world objects: coins, hurdles) and where they are
//   gui              lists the OnGUI controls drawn in the last frame (buttons, toggles, boxes), with their text
//   press TEXT [N]   presses the Nth (default first) OnGUI button or toggle of that text
//   mouse X Y down|up  moves the mouse to screen point X Y (pixels from the bottom left) and holds or lets go button 0
//   wait SECONDS     runs frames for that many seconds of game time (unscaled while paused)
//   pause, resume    send OnApplicationPause(true), OnApplicationPause(false)
//   quit             (or the end of input) sends OnApplicationQuit and ends
// --data DIR is Application.persistentDataPath (PlayerPrefs, saves); without it, a folder under the
// temp folder. The tactics scenes and ApiTest get the game server stand-in (OutGame.StartServer) unless --no-server. Log lines go to the console as they come.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.StandIn;
using Telreto.ProjectD.Framework.Controllers;
using ProjectD.Host.Scenes;

namespace ProjectD.Host
{
	public static class Program
	{
		/// <summary>
		/// Scene name -> the method that builds that scene's objects, as the scene file would hold them
		/// (host/Scenes/, one file a scene). The tests build their scenes from here too.
		/// </summary>
		public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>
		{
			{ "RunOutGame", ProjectD.Host.Scenes.RunOutGame.Build },
			{ "RunGameLoading", ProjectD.Host.Scenes.RunGameLoading.Build },
			{ "Tutorial", ProjectD.Host.Scenes.Tutorial.Build },
			{ "RunGame", ProjectD.Host.Scenes.RunGame.Build },
			{ "RunGameInfinite", ProjectD.Host.Scenes.RunGameInfinite.Build },
			{ "SkillTest", ProjectD.Host.Scenes.SkillTest.Build },
			{ "OutGame", ProjectD.Host.Scenes.OutGame.Build },
			{ "InGameLoading", InGameLoading.Build },
			{ "InGame", InGame.Build },
			{ "OutGameBridge", OutGameBridge.Build },
			{ "ScoreTestScene", ProjectD.Host.Scenes.ScoreTestScene.Build },
			{ "AndroidLocalNotificationSample", ProjectD.Host.Scenes.AndroidLocalNotificationSample.Build },
			{ "GestureInputTest", ProjectD.Host.Scenes.GestureInputTest.Build },
			{ "ApiTest", ProjectD.Host.Scenes.ApiTest.Build },
			{ "GPGSTest", ProjectD.Host.Scenes.GPGSTest.Build },
			{ "GoogleIABTest", ProjectD.Host.Scenes.GoogleIABTest.Build },
			{ "Logo", ProjectD.Host.Scenes.Logo.Build },
			{ "EnemyTest", ProjectD.Host.Scenes.EnemyTest.Build },
			{ "FadeOutTest", ProjectD.Host.Scenes.FadeOutTest.Build },
			{ "MapPerformanceTest", ProjectD.Host.Scenes.MapPerformanceTest.Build },
			{ "MapTool", MapTool.Build },
			{ "ManualPosition", ManualPosition.Build },
			{ "SpineExample", ProjectD.Host.Scenes.SpineExample.Build },
			{ "AnimationSequenceTester", ProjectD.Host.Scenes.AnimationSequenceTester.Build },
			{ "SpineViewer", ProjectD.Host.Scenes.SpineViewer.Build },
			{ "FaceExample", ProjectD.Host.Scenes.FaceExample.Build },
			{ "ParticleExample", ProjectD.Host.Scenes.ParticleExample.Build },
			{ "HitReactionExample", ProjectD.Host.Scenes.HitReactionExample.Build },
			{ "SwordTrailExample", ProjectD.Host.Scenes.SwordTrailExample.Build },
			{ "HexPositioningExample", ProjectD.Host.Scenes.HexPositioningExample.Build },
			{ "HexSectorExample", ProjectD.Host.Scenes.HexSectorExample.Build },
			{ "DropTestScene", ProjectD.Host.Scenes.DropTestScene.Build },
			{ "DropTestCharacter", ProjectD.Host.Scenes.DropTestCharacter.Build },
			{ "HurdleTest", ProjectD.Host.Scenes.HurdleTest.Build },
			{ "LevelUpTest", ProjectD.Host.Scenes.LevelUpTest.Build },
			{ "RunGameUITest", ProjectD.Host.Scenes.RunGameUITest.Build },
		};

		/// <summary>Idle: at least this many frames after a command, then no scene load or HTTP request in flight...</summary>
		private const int MinFramesPerCommand = 3;

		/// <summary>...or this many frames (30 s of game time at 30 frames a second) at most.</summary>
		private const int MaxFramesPerCommand = 900;

		private static bool s_UnknownSceneLoaded;

		public static int Main(string[] args)
		{
			string scene = null;
			string dataFolder = null;
			bool noServer = false;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--data" && i + 1 < args.Length)
					dataFolder = args[++i];
				else if (args[i] == "--no-server")
					noServer = true;
				else if (scene == null && !args[i].StartsWith("--", StringComparison.Ordinal))
					scene = args[i];
				else
					return Usage("unexpected argument '" + args[i] + "'");
			}
			if (scene == null)
				return Usage("no scene named");
			if (!Scenes.ContainsKey(scene))
			{
				Console.Error.WriteLine("error: unknown scene '" + scene + "'; known scenes: " + (Scenes.Count > 0 ? string.Join(", ", Scenes.Keys) : "none yet"));
				return 1;
			}

			Engine.Reset();
			if (dataFolder != null)
				Engine.PersistentDataPath = dataFolder;
			Engine.SceneBuilder = BuildScene;
			if (!noServer && Array.IndexOf(ProjectD.Host.Scenes.OutGame.ServerScenes, scene) >= 0)
				ProjectD.Host.Scenes.OutGame.StartServer();
			Engine.LoadSceneNow(scene);
			RunUntilIdle();

			string line;
			while (!Engine.QuitRequested && !s_UnknownSceneLoaded && (line = Console.In.ReadLine()) != null)
			{
				if (Execute(line.Trim()))
					break;
				RunUntilIdle();
			}
			Engine.SendApplicationQuit();
			return s_UnknownSceneLoaded ? 1 : 0;
		}

		private static int Usage(string problem)
		{
			Console.Error.WriteLine("error: " + problem);
			Console.Error.WriteLine("usage: dotnet run --project host -- SCENE [--data DIR] [--no-server]");
			return 2;
		}

		/// <summary>Engine.SceneBuilder: every scene load, the host's first and the game's own, comes here.</summary>
		private static void BuildScene(string name)
		{
			Action build;
			if (Scenes.TryGetValue(name, out build))
			{
				build();
				return;
			}
			Console.Out.WriteLine("error: unknown scene '" + name + "'; ending.");
			s_UnknownSceneLoaded = true;
		}

		private static void RunUntilIdle()
		{
			if (!Engine.RunUntilIdle(MinFramesPerCommand, MaxFramesPerCommand))
				Console.Out.WriteLine("note: the game is still busy (a scene load or a request in flight) after " + MaxFramesPerCommand + " frames.");
		}

		/// <summary>Runs one command; true when the host should end.</summary>
		private static bool Execute(string line)
		{
			if (line.Length == 0)
				return false;
			string[] parts = line.Split(new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
			string command = parts[0];
			string rest = parts.Length > 1 ? parts[1].Trim() : "";
			switch (command)
			{
				case "click":
					Click(rest);
					return false;
				case "type":
				{
					string[] nameAndText = rest.Split(new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
					if (nameAndText.Length == 0)
						Console.Out.WriteLine("error: type NAME TEXT");
					else
						Type(nameAndText[0], nameAndText.Length > 1 ? nameAndText[1] : "");
					return false;
				}
				case "show":
					Show();
					return false;
				case "drag":
					Drag(rest);
					return false;
				case "key":
				{
					KeyCode key;
					if (rest.Length > 0 && !char.IsDigit(rest[0]) && Enum.TryParse(rest, true, out key))
						Engine.PressKey(key);
					else
						Console.Out.WriteLine("error: '" + rest + "' is not a KeyCode name");
					return false;
				}
				case "wait":
				{
					float seconds;
					if (float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) && seconds >= 0f)
						Engine.Run(seconds);
					else
						Console.Out.WriteLine("error: wait SECONDS");
					return false;
				}
				case "hold":
				{
					string[] keyAndSeconds = rest.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
					KeyCode key;
					float seconds;
					if (keyAndSeconds.Length == 2 && !char.IsDigit(keyAndSeconds[0][0]) && Enum.TryParse(keyAndSeconds[0], true, out key)
						&& float.TryParse(keyAndSeconds[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) && seconds > 0f)
					{
						int frames = (int)Math.Ceiling(seconds / Engine.FrameTime);
						Engine.HoldKey(key, frames);
						Engine.RunFrames(frames + 1);
					}
					else
						Console.Out.WriteLine("error: hold KEYCODE SECONDS");
					return false;
				}
				case "find":
					Find(rest);
					return false;
				case "gui":
					foreach (string control in GUI.Controls)
						Console.Out.WriteLine("  " + control);
					if (GUI.Controls.Count == 0)
						Console.Out.WriteLine("(no OnGUI control drawn)");
					return false;
				case "press":
					Press(rest);
					return false;
				case "mouse":
				{
					string[] xyButton = rest.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
					float x, y;
					if (xyButton.Length == 3 && (xyButton[2] == "down" || xyButton[2] == "up") && float.TryParse(xyButton[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
						&& float.TryParse(xyButton[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
						Engine.SetMouse(new Vector3(x, y, 0f), xyButton[2] == "down");
					else
						Console.Out.WriteLine("error: mouse X Y down|up");
					return false;
				}
				case "pause":
				case "resume":
					Engine.SendApplicationPause(command == "pause");
					return false;
				case "quit":
					return true;
				default:
					Console.Out.WriteLine("error: unknown command '" + command + "' (click, type, show, find, drag, key, hold, gui, press, mouse, wait, pause, resume, quit)");
					return false;
			}
		}

		/// <summary>
		/// A tap as NGUI's UICamera delivers it to the object under the finger (`click NAME N`: the Nth of
		/// that name); `click NAME X Y Z` gives the world point where the tap meets the object (a spot on
		/// the battle ground), else its position.
		/// </summary>
		private static void Click(string rest)
		{
			string name = rest;
			Vector3? point = null;
			string[] parts = rest.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			float x, y, z;
			int nth;
			GameObject target;
			if (parts.Length == 4 && float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
				&& float.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out y)
				&& float.TryParse(parts[3], NumberStyles.Float, CultureInfo.InvariantCulture, out z))
			{
				name = parts[0];
				point = new Vector3(x, y, z);
				target = Engine.FindActiveForInput(name);
			}
			else
			{
				int space = name.LastIndexOf(' ');
				target = space > 0 && int.TryParse(name.Substring(space + 1), out nth)
					? NthActive(name = name.Substring(0, space), nth) : TopActive(name);
			}
			UnityEngine.UI.Button uguiButton = target == null ? null : target.GetComponent<UnityEngine.UI.Button>();
			if (uguiButton != null && uguiButton.isActiveAndEnabled)
				uguiButton.onClick.Invoke();
			else if (target == null || !NGUIHostInput.Tap(target, point))
				Console.Out.WriteLine("error: no active object named '" + name + "' takes a tap");
		}

		/// <summary>
		/// Presses the OnGUI control of that text in the next frame; `press TEXT N` the Nth of that text, unless
		/// the whole of TEXT is a control's text (as "Add Score : 100" is).
		/// </summary>
		private static void Press(string rest)
		{
			string text = rest;
			int nth = 1;
			int space = rest.LastIndexOf(' ');
			int n;
			if (space > 0 && int.TryParse(rest.Substring(space + 1), out n) && !IsDrawn(rest))
			{
				text = rest.Substring(0, space).TrimEnd();
				nth = n;
			}
			GUI.Press(text, nth);
			Engine.Step();
			if (GUI.PressPending)
			{
				GUI.Press(null, 0);
				Console.Out.WriteLine("error: no OnGUI button or toggle '" + rest + "' is drawn");
			}
		}

		private static bool IsDrawn(string text)
		{
			foreach (string control in GUI.Controls)
			{
				if (control.EndsWith(": " + text, StringComparison.Ordinal))
					return true;
			}
			return false;
		}

		/// <summary>A finger dragging the scroll view NAME (or the one it is in) by DX, then the frames the move takes.</summary>
		private static void Drag(string rest)
		{
			string[] nameAndDelta = rest.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			float delta;
			if (nameAndDelta.Length != 2 || !float.TryParse(nameAndDelta[1], NumberStyles.Float, CultureInfo.InvariantCulture, out delta))
				Console.Out.WriteLine("error: drag NAME DX");
			else if (!NGUIHostInput.Drag(Engine.FindActiveForInput(nameAndDelta[0]), delta) && !FingerDrag(Engine.FindActiveForInput(nameAndDelta[0]), delta))
				Console.Out.WriteLine("error: no active object named '" + nameAndDelta[0] + "' in a scroll view or with a camera");
			else
				Engine.Run(0.5f);
		}

		/// <summary>
		/// When NAME is a camera (one that follows the finger on the screen): a finger held down mid-screen,
		/// moved DX pixels over ten frames and lifted; then the camera's position is printed.
		/// </summary>
		private static bool FingerDrag(GameObject go, float delta)
		{
			Camera camera = go == null ? null : go.GetComponent<Camera>();
			if (camera == null)
				return false;
			var start = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
			for (int i = 0; i <= 10; i++)
			{
				Engine.SetMouse(start + new Vector3(delta * i / 10f, 0f, 0f), true);
				Engine.Step();
			}
			Engine.SetMouse(start + new Vector3(delta, 0f, 0f), false);
			Engine.Run(1f);
			Console.Out.WriteLine(go.name + " x: " + camera.transform.localPosition.x.ToString("0.##", CultureInfo.InvariantCulture));
			return true;
		}

		/// <summary>`find NAME`: how many active objects have that name, and their world positions.</summary>
		private static void Find(string name)
		{
			List<GameObject> found = ActiveNamed(name);
			Console.Out.WriteLine(name + ": " + found.Count + " active");
			foreach (GameObject each in found)
			{
				Vector3 p = each.transform.position;
				Console.Out.WriteLine(string.Format(CultureInfo.InvariantCulture, "  ({0:0.#}, {1:0.#}, {2:0.#})", p.x, p.y, p.z));
			}
		}

		/// <summary>The Nth (from 1) active object of that name, in the order they were made; null if there are fewer.</summary>
		public static GameObject NthActive(string name, int nth)
		{
			List<GameObject> found = ActiveNamed(name);
			return nth >= 1 && nth <= found.Count ? found[nth - 1] : null;
		}

		/// <summary>
		/// `click NAME`: the active object of that name that a tap meets first, the one in the topmost window
		/// (the highest depth of the panel it is in); of those, the one opened last.
		/// </summary>
		public static GameObject TopActive(string name)
		{
			GameObject top = Engine.FindActiveForInput(name);
			foreach (GameObject each in ActiveNamed(name))
			{
				if (PanelDepth(each) > PanelDepth(top))
					top = each;
			}
			return top;
		}

		private static int PanelDepth(GameObject go)
		{
			UIPanel panel = go.GetComponentInParent<UIPanel>();
			return panel == null ? int.MinValue : panel.depth;
		}

		/// <summary>The active objects of that name, in the order they were made.</summary>
		private static List<GameObject> ActiveNamed(string name)
		{
			var found = new List<GameObject>();
			foreach (Transform each in UnityEngine.Object.FindObjectsOfType<Transform>())
			{
				if (each.name == name)
					found.Add(each.gameObject);
			}
			return found;
		}

		/// <summary>Fills the UIInput named NAME and submits it, as NGUI does on Enter (a uGUI InputField is only filled).</summary>
		private static void Type(string name, string text)
		{
			GameObject target = Engine.FindActiveForInput(name);
			UnityEngine.UI.InputField field = target == null ? null : target.GetComponent<UnityEngine.UI.InputField>();
			if (field != null)
				field.text = text;
			else if (target == null || !NGUIHostInput.Type(target, text))
				Console.Out.WriteLine("error: no active input named '" + name + "'");
		}

		/// <summary>Prints the open windows, top (highest panel depth) first, and the text of their active labels.</summary>
		private static void Show()
		{
			// FindObjectsOfType finds only those on active objects: the open windows.
			var windows = new List<WindowController>(UnityEngine.Object.FindObjectsOfType<WindowController>());
			windows.Sort((a, b) => b.CalcMaxPanelDepth().CompareTo(a.CalcMaxPanelDepth()));
			if (windows.Count == 0)
				Console.Out.WriteLine("(no open window)");
			foreach (var window in windows)
			{
				// A cell of a grid or table is part of its window.
				if (window.transform.parent != null && window.transform.parent.GetComponentInParent<WindowController>() != null)
					continue;
				Console.Out.WriteLine("[" + window.name + "]");
				foreach (var label in window.GetComponentsInChildren<UILabel>())
				{
					if (label.enabled && !string.IsNullOrEmpty(label.text))
						Console.Out.WriteLine("  " + label.name + ": " + label.text.Replace("\n", " / "));
				}
				// Bars (a board's HP) show their fill.
				foreach (var bar in window.GetComponentsInChildren<UIProgressBar>())
					Console.Out.WriteLine("  " + bar.name + ": " + bar.value.ToString("0.00", CultureInfo.InvariantCulture));
				// Number sprites (score, coins, distance) show their value while a digit is shown.
				foreach (var number in window.GetComponentsInChildren<SpriteNumLabel>())
				{
					if (number.GetComponentsInChildren<UISprite>().Length > 0)
						Console.Out.WriteLine("  " + number.name + ": " + number.Value);
				}
			}
			// A test scene's own labels, texts and text meshes, outside any window.
			var loose = new List<string>();
			foreach (var label in UnityEngine.Object.FindObjectsOfType<UILabel>())
			{
				if (label.enabled && !string.IsNullOrEmpty(label.text) && label.GetComponentInParent<WindowController>() == null)
					loose.Add("  " + label.name + ": " + label.text.Replace("\n", " / "));
			}
			foreach (var number in UnityEngine.Object.FindObjectsOfType<SpriteNumLabel>())
			{
				if (number.GetComponentInParent<WindowController>() == null)
					loose.Add("  " + number.name + ": " + number.Value);
			}
			foreach (var text in UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>())
			{
				if (text.enabled && !string.IsNullOrEmpty(text.text))
					loose.Add("  " + text.name + ": " + text.text.Replace("\n", " / "));
			}
			foreach (var mesh in UnityEngine.Object.FindObjectsOfType<TextMesh>())
			{
				if (!string.IsNullOrEmpty(mesh.text))
					loose.Add("  " + mesh.name + ": " + mesh.text.Replace("\n", " / "));
			}
			// A skeleton's art is not drawn: its current animation is what the screen would show of it.
			foreach (var skeleton in UnityEngine.Object.FindObjectsOfType<SkeletonAnimation>())
			{
				Spine.TrackEntry track = skeleton.enabled && skeleton.state != null ? skeleton.state.GetCurrent(0) : null;
				if (track != null && track.Animation != null && skeleton.GetComponentInParent<WindowController>() == null)
					loose.Add("  " + skeleton.name + ": playing " + track.Animation.Name + (track.Loop ? " (loop)" : ""));
			}
			if (loose.Count > 0)
				Console.Out.WriteLine("[scene]");
			foreach (string each in loose)
				Console.Out.WriteLine(each);
		}
	}
}
