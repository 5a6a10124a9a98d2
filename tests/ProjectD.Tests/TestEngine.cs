using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Telreto;
using Telreto.ProjectD;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Framework.Configs;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace ProjectD.Tests
{
	/// <summary>
	/// A test's fresh start: Engine.Reset, and the static state that outlives it. BaseBehaviour's
	/// prerequisite list would keep the destroyed prerequisites of earlier tests, and one of them
	/// left starting holds back every later behaviour; AppConfig and RunGameTableManager would keep
	/// what earlier tests loaded into them, AppModel its static windows to reopen. Persistent data and written Resources go to a temp folder
	/// of the test's own; Dispose puts the engine's paths back and deletes the folder.
	/// </summary>
	internal sealed class TestEngine : IDisposable
	{
		private readonly string _savedResourcesPath = Engine.ResourcesPath;
		private readonly string _savedPersistentDataPath = Engine.PersistentDataPath;
		private readonly string _root = Path.Combine(Path.GetTempPath(), "ProjectD.Tests", Guid.NewGuid().ToString("N"));

		public TestEngine()
		{
			Engine.Reset();
			const BindingFlags flags = BindingFlags.Static | BindingFlags.NonPublic;
			((List<BaseBehaviour>)typeof(BaseBehaviour).GetField("_prerequisiteBehaviours", flags).GetValue(null)).Clear();
			typeof(BaseBehaviour).GetField("_startedPrerequisiteCount", flags).SetValue(null, 0);
			StaticSingleton<AppConfig>.DestroyInstance();
			StaticSingleton<RunGameTableManager>.DestroyInstance();
			// The game service's binding and the Play Games platform (signed in) are static too.
			typeof(Telreto.ProjectD.Content.Supervisor.GameServiceSupervisor).GetField("_binding", flags).SetValue(null, null);
			typeof(GooglePlayGames.PlayGamesPlatform).GetField("_instance", flags).SetValue(null, null);
			StaticSingleton<Telreto.ProjectD.Content.Tables.DefaultAttackTable>.DestroyInstance();
			new Telreto.ProjectD.Content.Models.AppModel().ResetCachedWindows();
			StaticSingleton<Telreto.ProjectD.Content.Tables.ConditionTable>.DestroyInstance();
			Engine.PersistentDataPath = Path.Combine(_root, "files");
		}

		/// <summary>
		/// Writes the file at the path under the test's Resources folder, which Resources.Load
		/// then reads instead of the main one.
		/// </summary>
		public void WriteResource(string path, string text)
		{
			string resources = Path.Combine(_root, "Resources");
			string file = Path.Combine(resources, path);
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, text);
			Engine.ResourcesPath = resources;
		}

		/// <summary>Starts the scene as the host does (its builders in host/Scenes) and runs frames until idle.</summary>
		public void StartScene(string scene)
		{
			Engine.SceneBuilder = name => ProjectD.Host.Program.Scenes[name]();
			Engine.LoadSceneNow(scene);
			Engine.RunUntilIdle();
		}

		/// <summary>The host's `click NAME`: taps the active object of that name (the one in the topmost window), then runs frames until idle.</summary>
		public void Click(string name)
		{
			GameObject target = ProjectD.Host.Program.TopActive(name);
			Assert.True(target != null && NGUIHostInput.Tap(target), "no active object named '" + name + "' takes a tap");
			Engine.RunUntilIdle();
		}

		/// <summary>A loopback port that is free now (for a test's own server).</summary>
		public static int FreePort()
		{
			var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			probe.Start();
			int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		/// <summary>The host's `press TEXT`: presses the first OnGUI button or toggle of that text, then runs frames until idle.</summary>
		public void Press(string text)
		{
			GUI.Press(text, 1);
			Engine.Step();
			Assert.False(GUI.PressPending, "no OnGUI control '" + text + "' drawn");
			Engine.RunUntilIdle();
		}

		/// <summary>The host's `drag NAME DX`: drags the scroll view the object is in, then runs the frames the move takes.</summary>
		public void Drag(string name, float delta)
		{
			Assert.True(NGUIHostInput.Drag(Engine.FindActiveForInput(name), delta), "no active object named '" + name + "' in a scroll view");
			Engine.Run(0.5f);
			Engine.RunUntilIdle();
		}

		public void Dispose()
		{
			Engine.ResourcesPath = _savedResourcesPath;
			Engine.PersistentDataPath = _savedPersistentDataPath;
			Directory.Delete(_root, true);
		}
	}
}
