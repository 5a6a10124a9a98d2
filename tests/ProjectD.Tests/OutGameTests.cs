/*
 * Runs the OutGame lobby scene end to end against a real GameServer on a free local port. The
 * constructor builds a temporary Resources folder that links every entry of the main Resources
 * except Text/Configs, then writes its own config.json naming that port. A test calls _StartServer
 * and then _Start, which makes a fresh TestEngine on a shared client folder and runs the login.
 * Server log lines are gathered into _calls under a lock and compared as call sequences. Dispose
 * stops the server, disposes the engines newest first and deletes the whole temporary root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Telreto;
using Telreto.ProjectD;
using Telreto.ProjectD.Content.Controllers;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Framework.Api;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Types;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace ProjectD.Tests
{
	/// <summary>
	/// The tactics lobby (scene OutGame) through its own controllers, against the game server
	/// stand-in on a free port: the test's Resources folder is the main one (linked) with a
	/// config.json whose api_url names that port.
	/// </summary>
	public class OutGameTests : IDisposable
	{
		private readonly List<TestEngine> _engines = new List<TestEngine>();
		/// <summary>
		/// A new GUID per test instance keeps the folders of separate instances apart. The server,
		/// client and Resources folders all sit under this root, so one recursive delete removes
		/// them.
		/// </summary>
		private readonly string _root = Path.Combine(Path.GetTempPath(), "ProjectD.OutGameTests", Guid.NewGuid().ToString("N"));
		private readonly string _resources;
		/// <summary>
		/// The server's Log callback writes into this list and the test reads it, so both sides
		/// lock it.
		/// </summary>
		private readonly List<string> _calls = new List<string>();
		private readonly int _port;
		/// <summary>
		/// This is null until _StartServer runs. A test that stops the server sets it back to null
		/// so Dispose skips it.
		/// </summary>
		internal ProjectD.GameServer.GameServer _server;

		public OutGameTests()
		{
			_port = TestEngine.FreePort();

			string main = Engine.ResourcesPath;
			_resources = Path.Combine(_root, "Resources");
			Directory.CreateDirectory(Path.Combine(_resources, "Text", "Configs"));
			// Text is left out here and rebuilt below as a real folder. That way config.json is
			// written into the test's own Configs folder, not through a link into the main
			// Resources.
			foreach (string entry in Directory.GetFileSystemEntries(main))
			{
				if (Path.GetFileName(entry) != "Text")
					_Link(entry, _resources);
			}
			foreach (string entry in Directory.GetFileSystemEntries(Path.Combine(main, "Text")))
			{
				if (Path.GetFileName(entry) != "Configs")
					_Link(entry, Path.Combine(_resources, "Text"));
			}
			File.WriteAllText(Path.Combine(_resources, "Text", "Configs", "config.json"), "{\"api_url\": \"http://127.0.0.1:" + _port + "/rpc\"}");
		}

		public void Dispose()
		{
			if (_server != null)
				_server.Dispose();
			for (int i = _engines.Count - 1; i >= 0; i--)
				_engines[i].Dispose();
			Directory.Delete(_root, true);
		}

		private static void _Link(string target, string folder)
		{
			string link = Path.Combine(folder, Path.GetFileName(target));
			if (Directory.Exists(target))
				Directory.CreateSymbolicLink(link, target);
			else
				File.CreateSymbolicLink(link, target);
		}

		internal void _StartServer()
		{
			// The server keeps its data in its own folder beside the client's and reads the same
			// Resources the client sees.
			_server = new ProjectD.GameServer.GameServer(Path.Combine(_root, "server"), _resources);
			_server.Log = line => { lock (_calls) _calls.Add(line); };
			_server.Start(_port);
		}

		/// <summary>The client's persistent data, kept from one start to the next.</summary>
		private string _Persistent
		{
			// Every _Start in a test uses the same path, so a later start sees what an earlier one
			// saved there.
			get { return Path.Combine(_root, "client"); }
		}

		/// <summary>A start of the program: a fresh engine on the same persistent data, the scene, then the login's polls.</summary>
		internal TestEngine _Start()
		{
			var engine = new TestEngine();
			_engines.Add(engine);
			// The static paths are set after the TestEngine is created and before the scene
			// starts, so the scene reads the test's folders.
			Engine.PersistentDataPath = _Persistent;
			Engine.ResourcesPath = _resources;
			engine.StartScene("OutGame");
			// Ten seconds of engine time, then running to idle, give the login's polls and API
			// calls time to end before the caller inspects the lobby.
			Engine.Run(10f);
			Engine.RunUntilIdle();
			return engine;
		}

		/// <summary>The component of that type on an active object, or null.</summary>
		internal static T _Find<T>() where T : Component
		{
			T[] found = UnityEngine.Object.FindObjectsOfType<T>();
			return found.Length > 0 ? found[0] : null;
		}

		internal static T _Open<T>() where T : Component
		{
			T found = _Find<T>();
			Assert.True(found != null, typeof(T).Name + " is not open");
			return found;
		}

		internal static UILabel _Label(Component window, string name)
		{
			foreach (UILabel label in window.GetComponentsInChildren<UILabel>())
			{
				if (label.name == name)
					return label;
			}
			// Throwing, instead of returning null, makes a missing label fail the test with its
			// name.
			throw new InvalidOperationException("no label " + name);
		}

		private static GameObject _Child(string parent, string path)
		{
			// Transform.Find takes a slash-separated path below the parent. A missing parent or
			// child ends in a NullReferenceException.
			return GameObject.Find(parent).transform.Find(path).gameObject;
		}

		internal static void _Tap(GameObject go)
		{
			// Tap returns false when the object takes no tap, which fails the assertion.
			// RunUntilIdle then lets the tap's handlers and API calls finish.
			Assert.True(NGUIHostInput.Tap(go), go.name + " takes no tap");
			Engine.RunUntilIdle();
		}

		/// <summary>The signed-in player's state on the server.</summary>
		internal System.Text.Json.Nodes.JsonObject _Player
		{
			get
			{
				// The client's current sign-in token selects the player's JSON on the server, and
				// _SetPossession writes into that object directly.
				SignInTokenHelper.TryGetToken(out string token);
				return _server.PlayerBySigninToken(token);
			}
		}

		/// <summary>Sets a possession of the player on the server and loads it into the client.</summary>
		internal void _SetPossession(string key, long value)
		{
			_Player["possession"][key] = value;
			// possession.load makes the client fetch the possession the server now holds.
			BehaviourSingleton<ApiManager>.Instance.CallApi("possession.load", null, null, null);
			Engine.RunUntilIdle();
		}

		internal List<string> _Calls()
		{
			// The copy is made under the lock, so the caller can walk it while the server keeps
			// logging.
			lock (_calls)
				return new List<string>(_calls);
		}

		[Fact]
		public void FirstStart_SignsUpDownloadsTheTablesAndShowsTheLobby_SecondStartSignsInWithTheToken()
		{
			_StartServer();
			_Start();

			// The second space-separated word of each log line is the method, so "server:
			// user.load ok" gives user.load. A first start signs up and downloads the proto before
			// it signs in.
			Assert.Equal(new[] { "server.gateway", "user.signup", "server.proto", "user.signin", "user.load" }, _Calls().ConvertAll(c => c.Split(' ')[1]));
			Assert.True(File.Exists(Path.Combine(_Persistent, "res", "proto")));
			OutGameHUDController hud = _Open<OutGameHUDController>();
			Assert.Equal("1000", _Label(hud, "LABEL:_Possesion.Money").text);
			Assert.Equal("Lv.1", _Label(hud, "LABEL:_AdventurerModel.AdvntLevel").text);

			// The session keys of user.load, mapped into the user's models.
			var user = ModelManager.Instance.UserModel;
			Assert.Equal("hero_001_kael", user.LeaderCharModel.CharID);
			Assert.Single(user.OutGameCharModels);
			Assert.Equal(30, user.PossessionModel.Ap);
			Assert.Single(user.MemoryItemModels);
			Assert.Single(user.IngredientItemModels);
			Assert.Equal(2, user.EtcItemModels.Count);
			Assert.Equal(4, user.SearchIDModelDict.Count);
			Assert.Equal(3, user.QuestIDModelDict.Count);
			Assert.True(user.TryGetStoreModel(Telreto.ProjectD.Content.Types.StoreType.normal, out var store) && store.Products.Count > 0);

			lock (_calls)
				_calls.Clear();
			// The second start reuses the persistent folder, so user.signup and server.proto drop
			// out of the sequence.
			_Start();
			Assert.Equal(new[] { "server.gateway", "user.signin", "user.load" }, _Calls().ConvertAll(c => c.Split(' ')[1]));
			Assert.True(_Find<OutGameHUDController>() != null);
			Assert.True(Engine.Exceptions.Count == 0, string.Join("\n", Engine.Errors));
		}

		[Fact]
		public void SigninError32063_DownloadsTheArchiveOnce_AndAStoppedServerLeavesTheLoginWaiting()
		{
			_StartServer();
			// A stale archive: the client signs in with its proto_ver, the server answers -32063.
			Directory.CreateDirectory(Path.Combine(_Persistent, "res"));
			// Writes an archive holding only version.json at version 1, in the place where the
			// client keeps its proto archive.
			using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(File.Create(Path.Combine(_Persistent, "res", "proto"))))
			{
				zip.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry("version.json"));
				byte[] version = System.Text.Encoding.UTF8.GetBytes("{\"version\": 1}");
				zip.Write(version, 0, version.Length);
			}
			_Start();
			List<string> calls = _Calls();
			Assert.Contains(calls, c => c.StartsWith("server: user.signin error -32063", StringComparison.Ordinal));
			// server.proto is downloaded exactly once after the error, and the login still ends
			// with a successful user.load.
			Assert.Single(calls, c => c.StartsWith("server: server.proto", StringComparison.Ordinal));
			Assert.Equal("server: user.load ok", calls[calls.Count - 1]);

			_server.Dispose();
			_server = null;
			// With the server gone, the login gets no answer, so neither the HUD nor the map
			// controller appears.
			_Start();
			Assert.True(_Find<OutGameHUDController>() == null);
			Assert.True(_Find<Telreto.ProjectD.Framework.Controllers.OutGameMapController>() == null);
		}

		[Fact]
		public void Lobby_TilesLockedByLevel_TileTapWalksTheLeaderAndOpensItsContent_HudCloseAndBackKeyCloseIt()
		{
			_StartServer();
			_Start();
			// At the new player's level the Character tile is enabled, while Search shows only its
			// disabled group.
			Assert.True(_Child("MenuTemplate:Character", "GROUP:_EnableMenuGroup").activeSelf);
			Assert.False(_Child("MenuTemplate:Search", "GROUP:_EnableMenuGroup").activeSelf);
			Assert.True(_Child("MenuTemplate:Search", "GROUP:_DisableMenuGroup").activeSelf);

			Transform leader = GameObject.Find("LeaderChunk").transform;
			_Tap(_Child("MenuTemplate:Character", "GROUP:_EnableMenuGroup/BUTTON:_EnableMenuButton"));
			Engine.Run(1f);
			// After one second of engine time, the leader has moved to a negative x toward the
			// tapped tile.
			Assert.True(leader.localPosition.x < 0f, "the leader walks toward the tile");
			Assert.True(_Open<CharactersPopupController>().gameObject.activeInHierarchy);
			OutGameHUDController hud = _Open<OutGameHUDController>();
			// While content is open, the HUD swaps its adventurer group for the close group.
			// Closing the content swaps them back.
			Assert.True(_Child("OutGameHUD(Clone)", "GROUP:_CloseGroup").activeSelf);
			Assert.False(_Child("OutGameHUD(Clone)", "GROUP:_AdventurerGroup").activeSelf);

			_Tap(_Child("OutGameHUD(Clone)", "GROUP:_CloseGroup/BUTTON:_Close"));
			Assert.True(_Find<CharactersPopupController>() == null);
			Assert.True(_Child("OutGameHUD(Clone)", "GROUP:_AdventurerGroup").activeSelf);

			_Tap(_Child("MenuTemplate:Character", "GROUP:_EnableMenuGroup/BUTTON:_EnableMenuButton"));
			Assert.True(_Find<CharactersPopupController>() != null);
			// Escape with the popup open closes just that popup, and no exit popup appears.
			Engine.PressKey(KeyCode.Escape);
			Engine.RunUntilIdle();
			Assert.True(_Find<CharactersPopupController>() == null);
			Assert.True(_Find<ExitPopupController>() == null);
			Assert.True(Engine.Exceptions.Count == 0, string.Join("\n", Engine.Errors));
		}

		[Fact]
		public void ApCharge_CountsDownToFull_CashStore_NewCashArrivesThroughThePossession()
		{
			_StartServer();
			TestEngine engine = _Start();
			// SpendAp removes 2 AP on the server only. The client shows 28/30 once the purchase
			// reply brings the possession back.
			_server.SpendAp(_Player, 2);

			engine.Click("BUTTON:_Cash");
			engine.Click("BUTTON:_BuyButton2");
			Assert.Equal("400", _Label(_Open<OutGameHUDController>(), "LABEL:_Possesion.Cash").text);
			Assert.Equal("28/30", _Label(_Open<OutGameHUDController>(), "LABEL:_Possesion.ActivePoint").text);
			engine.Click("BUTTON:_CloseButton");

			engine.Click("BUTTON:_ActivePoint");
			UILabel timer = _Label(_Open<ApChargePopupController>(), "LABEL:_ApFullChargeTime");
			TimeSpan before = TimeSpan.Parse(timer.text);
			// The full-charge countdown for the 2 missing AP falls between five and ten minutes,
			// and after three seconds of engine time it reads exactly 3 seconds less.
			Assert.True(before > TimeSpan.FromMinutes(5) && before <= TimeSpan.FromMinutes(10), timer.text);
			Engine.Run(3f);
			Assert.Equal(before - TimeSpan.FromSeconds(3), TimeSpan.Parse(timer.text));
		}

		[Fact]
		public void AdventurerInfo_LeaderChangeRePlacesTheMap_NicknameCouponAndSettingsChecked()
		{
			_StartServer();
			TestEngine engine = _Start();
			// Joining hero_002_lena gives the leader picker a second hero to choose.
			BehaviourSingleton<ApiManager>.Instance.CallApi("character.join", new Dictionary<string, object> { { "character_id", "hero_002_lena" } }, null, null);
			Engine.RunUntilIdle();

			engine.Click("BUTTON:_Adventurer");
			engine.Click("BUTTON:_ChangeLeader");
			var cells = new List<UILabel>(_Open<SelectOwnCharPopupController>().GetComponentsInChildren<UILabel>());
			// The cell is found by its name label, and the button is a sibling under the same
			// parent.
			UILabel lena = cells.Find(l => l.name == "LABEL:_CharModel.Name" && l.text == "Lena");
			_Tap(lena.transform.parent.Find("BUTTON:_CellButton").gameObject);
			Assert.Equal("hero_002_lena", ModelManager.Instance.UserModel.LeaderCharModel.CharID);
			Assert.Equal("hero_002_lena", ModelManager.Instance.UserModel.AdventurerModel.LeaderID);

			engine.Click("BUTTON:_ChangeNickname");
			// The first click opens the popup. The second submits the empty input, which is
			// rejected as too short.
			engine.Click("BUTTON:_ChangeNickname");
			Assert.Equal("At least 2 characters.", _Label(_Open<ChangeNicknamePopupController>(), "LABEL:_InvalidNameNotice").text);
			// Type fills the active input field. admin1 is refused as reserved, and then Mira is
			// accepted and shows on the HUD.
			NGUIHostInput.Type(Engine.FindActiveForInput("INPUT:_Input"), "admin1");
			engine.Click("BUTTON:_ChangeNickname");
			Assert.Equal("That name is reserved.", _Label(_Open<ChangeNicknamePopupController>(), "LABEL:_InvalidNameNotice").text);
			NGUIHostInput.Type(Engine.FindActiveForInput("INPUT:_Input"), "Mira");
			engine.Click("BUTTON:_ChangeNickname");
			Assert.Equal("Mira", _Label(_Open<OutGameHUDController>(), "LABEL:_AdventurerModel.Nickname").text);

			engine.Click("BUTTON:_UseCoupon");
			// The same pattern applies to coupons: empty and two-group codes keep the invalid
			// notice, while a four-group code closes the popup.
			engine.Click("BUTTON:_UseCoupon");
			Assert.True(Engine.FindActiveForInput("LABEL:_InvalidCodeNotice") != null);
			NGUIHostInput.Type(Engine.FindActiveForInput("INPUT:_Input"), "AB12-CD34");
			engine.Click("BUTTON:_UseCoupon");
			Assert.True(Engine.FindActiveForInput("LABEL:_InvalidCodeNotice") != null);
			NGUIHostInput.Type(Engine.FindActiveForInput("INPUT:_Input"), "AB12-CD34-EF56-GH78");
			engine.Click("BUTTON:_UseCoupon");
			Assert.True(_Find<UseCouponPopupController>() == null);

			engine.Click("BUTTON:_GameSetting");
			engine.Click("BUTTON:_BgmToggle");
			// The BGM toggle stores SYSTEM_BGM_MUTE as true in UserConfig.
			Assert.True(UserConfig.Get(UserSetting.SYSTEM_BGM_MUTE, false));
			Assert.True(Engine.Exceptions.Count == 0, string.Join("\n", Engine.Errors));
		}
	}
}
