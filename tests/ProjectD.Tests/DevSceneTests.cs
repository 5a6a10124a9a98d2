/*
 * Drives three developer scenes through a TestEngine that xUnit creates for each test and disposes
 * after it. Each test starts a scene by name and presses its OnGUI buttons by label. It then
 * checks GUI.Controls, the active input objects or singleton state.
 */
using System.IO;
using Telreto.ProjectD.Content.Singletons;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace ProjectD.Tests
{
	/// <summary>Developer scenes pressed through their OnGUI controls, as the host's `press` does.</summary>
	public class DevSceneTests : System.IDisposable
	{
		private readonly TestEngine _engine = new TestEngine();

		public void Dispose()
		{
			_engine.Dispose();
		}

		[Fact]
		public void GestureInputTest_ControlTypeChangeSwitchesThePadToGestures_AnAttackShowsInABox()
		{
			_engine.StartScene("GestureInputTest");
			// Pressing ControlTypeChange twice turns the invisible up button on and then off
			// again, so both directions of the switch are checked.
			_engine.Press("ControlTypeChange");
			Assert.True(Engine.FindActiveForInput("BUTTON:_InvisibleUpButton") != null);
			_engine.Press("ControlTypeChange");
			Assert.True(Engine.FindActiveForInput("BUTTON:_InvisibleUpButton") == null);

			_engine.Click("BUTTON:_AttackButton");
			Assert.Contains("box: DEFAULT", GUI.Controls);
		}

		[Fact]
		public void ScoreTestScene_PressesAddToTheScore_TheLabelTweensToIt()
		{
			_engine.StartScene("ScoreTestScene");
			_engine.Press("Add Score : 100");
			_engine.Press("Add Score : 500");
			// This gives 1.5 seconds of engine time so the label's tween toward 100 + 500 = 600
			// can finish before it is read.
			Engine.Run(1.5f);

			Assert.Equal(600, InGameStatistics.Instance.Score);
			Assert.Equal(600, Object.FindObjectsOfType<SpriteNumLabel>()[0].Value);
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void ApiTest_CallApi_IsAnsweredByTheGameServerStandIn()
		{
			int port = TestEngine.FreePort();
			string url = "http://127.0.0.1:" + port + "/";
			string main = Engine.ResourcesPath;
			// api_url points at the free local port, and the scene starts only after the server is
			// listening, so "call api" reaches this in-process GameServer.
			_engine.WriteResource(Path.Combine("Text", "Configs", "config.json"), "{\"api_url\": \"" + url + "rpc\"}");
			using (var server = new ProjectD.GameServer.GameServer(Engine.PersistentDataPath, main))
			{
				server.Start(port);
				_engine.StartScene("ApiTest");
				_engine.Press("call api");

				// An answer shows a text control that begins with the base URL, and Reset brings
				// the "call api" button back.
				Assert.Contains("text: " + url, GUI.Controls);
				_engine.Press("Reset");
				Assert.Contains("button: call api", GUI.Controls);
			}
		}
	}
}
