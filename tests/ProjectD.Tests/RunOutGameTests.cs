/*
 * Drives the lobby scene through a fresh TestEngine per test, each made and disposed in its own
 * using block. Most tests go through StartLobby, which salts CryptoPlayerPrefs, seeds the keys
 * that make the start a signed-in one past the tutorial, runs an optional seed, then starts the
 * scene and lets it settle. The tests then click, drag or press keys and check the results on the
 * RunnerOutGameInfo singleton, on saved prefs or on the labels of the topmost window. LocalHour
 * moves the process time zone for the daily AP reset checks and must be disposed to put it back.
 */
using System;
using System.Reflection;
using Telreto;
using Telreto.ProjectD;
using Telreto.ProjectD.Content.Configs;
using Telreto.ProjectD.Content.Controllers;
using Telreto.ProjectD.Content.Infos;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Singletons;
using Telreto.ProjectD.Content.Supervisor;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Framework.Configs;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.StandIn;
using Xunit;

namespace ProjectD.Tests
{
	/// <summary>The runner lobby (scene RunOutGame): sign-in and the lobby jobs, through the scene as the host builds it.</summary>
	public class RunOutGameTests
	{
		/// <summary>
		/// Read afresh on each use, so it always refers to the instance the current test's scene
		/// created.
		/// </summary>
		private static RunnerOutGameInfo Info
		{
			get { return BehaviourSingleton<RunnerOutGameInfo>.Instance; }
		}

		/// <summary>
		/// StartLobby calls this first so that every key it seeds is written under the salt a newly
		/// created AppConfig holds.
		/// </summary>
		private static void Salt()
		{
			CryptoPlayerPrefs.setSalt(StaticSingleton<AppConfig>.CreateInstance().Salt);
		}

		/// <summary>A later start after the tutorial: signed in automatically, the lobby built and the sign-in popup faded out.</summary>
		private static void StartLobby(TestEngine engine, Action seed = null)
		{
			Salt();
			CryptoPlayerPrefs.SetInt("tutorial_played_count", 1);
			CryptoPlayerPrefs.SetString("recent_authed_user_id", "local_player");
			// No on-time reward today, so a test's currencies don't depend on the hour it runs.
			foreach (int hour in new[] { 9, 12, 18 })
				CryptoPlayerPrefs.SetLong(string.Format("ontime_{0}_receive_date", hour), DateTime.Now.ToBinary());
			// The seed runs after the defaults above, so it can overwrite them, and before the
			// scene starts, so the lobby reads its values at startup.
			if (seed != null)
				seed();
			engine.StartScene("RunOutGame");
			// PressKey, Click and StartScene only run until idle; two more seconds of frames let
			// the sign-in popup's fade finish.
			Engine.Run(2f);
		}

		/// <summary>Moves the local time zone so that the local hour is the given one, until disposed.</summary>
		private sealed class LocalHour : IDisposable
		{
			/// <summary>
			/// Captured when the object is made, possibly null; Dispose sets it back, and a null
			/// value removes the variable again.
			/// </summary>
			private readonly string _zone = Environment.GetEnvironmentVariable("TZ");

			public LocalHour(int hour)
			{
				// C#'s % keeps the sign, so the +36 keeps the operand positive; the result is in
				// -12..11. Example: hour 3 at 20:00 UTC gives (-17 + 36) % 24 - 12 = 7, and UTC+7
				// makes it 03:00 locally.
				int offset = ((hour - DateTime.UtcNow.Hour) % 24 + 36) % 24 - 12;
				// Etc/GMT zone names carry the inverted sign, so an offset of +7 becomes
				// "Etc/GMT-7".
				Environment.SetEnvironmentVariable("TZ", "Etc/GMT" + (offset > 0 ? "-" : "+") + Math.Abs(offset));
				// Without clearing the cache TimeZoneInfo.Local keeps the zone it read before TZ
				// changed.
				TimeZoneInfo.ClearCachedData();
			}

			public void Dispose()
			{
				Environment.SetEnvironmentVariable("TZ", _zone);
				TimeZoneInfo.ClearCachedData();
			}
		}

		private static bool IsOpen(string window)
		{
			// Windows are instantiated from prefabs, so their objects carry Unity's "(Clone)"
			// suffix.
			return Engine.FindActiveForInput(window + "(Clone)") != null;
		}

		private static string Text(string label)
		{
			return Engine.FindActiveForInput(label).GetComponent<UILabel>().text;
		}

		/// <summary>The selected runner's name in the lobby (each carousel cell shows its own too).</summary>
		private static string SelectedRunner()
		{
			// Searched only under the lobby root, because the carousel cells hold labels of the
			// same name.
			return Engine.FindActiveForInput("RunOutGame(Clone)").transform.Find("LABEL:_RunnerModel.Name").GetComponent<UILabel>().text;
		}

		[Fact]
		public void FirstSignInMakesTheSaveAndDefaultTeamThenAsksForTheTutorial()
		{
			using (var engine = new TestEngine())
			{
				engine.StartScene("RunOutGame");
				Assert.True(IsOpen("SigninPopup"));

				engine.Click("BUTTON:_SigninButton");

				// The fresh engine has no save, so a non-empty proto key means the sign-in wrote
				// one.
				Assert.NotEqual("", CryptoPlayerPrefs.GetString("local_proto_pref_key", ""));
				Assert.Equal("local_player", CryptoPlayerPrefs.GetString("recent_authed_user_id", ""));
				Assert.True(PlayPrefsHelper.TryGetString("FRONT", out string front) && front == "runner_001_kael");
				Assert.True(PlayPrefsHelper.TryGetString("TAIL", out string tail) && tail == "hero_025_markers");
				Assert.Equal("Tutorial", AsyncSceneLoader.TargetSceneName);
			}
		}

		[Fact]
		public void LaterStartSignsInByItselfAndFadesIntoTheLobby()
		{
			using (var engine = new TestEngine())
			{
				StartLobby(engine);

				Assert.False(IsOpen("SigninPopup"));
				Assert.True(IsOpen("RunOutGame"));
				Assert.Equal("Kael", SelectedRunner());
				Assert.Equal(5, Info.GetGameAP(RunGameMode.NORMAL, false));
			}
		}

		[Fact]
		public void LobbyCarouselPositionsCoinsAccountAndLogo()
		{
			using (var engine = new TestEngine())
			{
				StartLobby(engine);

				// Unlocked runners first, by sort order: Kael, Allena, Markers, Piona, Oliver.
				engine.Drag("SCROLL:_RunnerView", -500f);
				// Runner cells sit 250 units apart: dragging -500 moves two cells from Kael to
				// Markers, and later tests reach Piona at -750 and Oliver 250 further.
				Assert.Equal("Markers", SelectedRunner());
				// Markers is the default team's tail, so making it the front moves the old front,
				// Kael, to the tail.
				engine.Click("BUTTON:_FrontButton");
				Assert.Equal("hero_025_markers", Info.FrontRunnerID);
				Assert.Equal("runner_001_kael", Info.TailRunnerID);

				// Dragged far past the last runner and back, the carousel still follows.
				engine.Drag("SCROLL:_RunnerView", -2500f);
				Engine.Run(1f);
				engine.Drag("SCROLL:_RunnerView", 2500f);
				Engine.Run(1f);
				Assert.Equal("Kael", SelectedRunner());

				// The lobby starts with no coins here, so 1000 is exactly what one press of the
				// button adds.
				engine.Click("BUTTON:_AddCoinButton");
				Assert.Equal(1000, Info.GameMoney);

				engine.Click("BUTTON:_AccountInfoButton");
				Assert.Equal("Distance bonus 1%", Text("LABEL:_AccountModel.DistanceBonus"));
				engine.Click("BUTTON:_CloseButton");
				Assert.False(IsOpen("AccountInfoPopup"));

				for (int i = 0; i < 20; i++)
					engine.Click("BUTTON:_Logo");
				// The assertion follows the call directly, so it relies on the callback having run
				// before LoadAchievements returns.
				IAchievement[] achievements = null;
				Social.LoadAchievements(loaded => achievements = loaded);
				Assert.Contains(achievements, a => a.id == "ACHIEVEMENT_ID_PLACEHOLDER" && a.completed);
			}
		}

		[Fact]
		public void DormancyRewardAfterExactlyThreeDaysAway()
		{
			using (var engine = new TestEngine())
			{
				// Passed as the seed, so the access time is in place before the lobby reads it at
				// startup.
				StartLobby(engine, () => CryptoPlayerPrefs.SetLong("latest_access_time", DateTime.Now.AddDays(-3).ToBinary()));

				Assert.Equal("Welcome back!", Text("LABEL:_Title"));
				Assert.Equal(10, Info.GameCash);
				engine.Click("BUTTON:_CloseButton");
				Assert.False(IsOpen("SimpleRewardPopup"));
			}
		}

		[Fact]
		public void OnTimeRewardOnlyInsideTheHourAndOncePerDay()
		{
			using (var engine = new TestEngine())
			{
				StartLobby(engine);
				var appController = UnityEngine.Object.FindObjectsOfType<RunOutGameAppController>()[0];
				// Called through reflection with an hour, a currency name and an amount, without
				// waiting for the lobby's own schedule.
				MethodInfo check = typeof(RunOutGameAppController).GetMethod("_CheckOnTimeReward", BindingFlags.Instance | BindingFlags.NonPublic);
				int hour = DateTime.Now.Hour;

				// The next hour is outside the window, so nothing is granted.
				check.Invoke(appController, new object[] { (hour + 1) % 24, "Crystal", 5 });
				Assert.Equal(0, Info.GameCash);
				// StartLobby marked hours 9, 12 and 18 as received today; deleting the current
				// hour's key (a no-op for other hours) lets the check grant it once.
				CryptoPlayerPrefs.DeleteKey(string.Format("ontime_{0}_receive_date", hour));
				check.Invoke(appController, new object[] { hour, "Crystal", 5 });
				Assert.Equal(5, Info.GameCash);
				// The grant wrote today's receive date back, so a second call on the same day adds
				// nothing.
				check.Invoke(appController, new object[] { hour, "Crystal", 5 });
				Assert.Equal(5, Info.GameCash);
			}
		}

		[Fact]
		public void ApComesBackWhileAwayAndInTheLobby()
		{
			using (var engine = new TestEngine())
			{
				StartLobby(engine);
				// Leaves normal AP at 2 of 5 and infinite AP at 4.
				for (int i = 0; i < 3; i++)
					Assert.True(Info.TryUseNormalAP());
				Assert.True(Info.TryUseInfiniteAP());

				// Away 4000 s with 600 s left on the clock: one AP at 600 s, one more at 2400 s, 200 s to the next.
				CryptoPlayerPrefs.SetLong("latest_access_time", DateTime.Now.AddSeconds(-4000).ToBinary());
				CryptoPlayerPrefs.SetFloat("prev_remain_time", 600f);
				// Resuming the application makes the lobby recompute AP from the access time and
				// the saved remaining time.
				Engine.SendApplicationPause(false);
				Assert.Equal(4, Info.GetGameAP(RunGameMode.NORMAL, false));
				Engine.Run(190f);
				// 190 s in, 10 s remain before the next AP; at 210 s the fifth has come.
				Assert.Equal(4, Info.GetGameAP(RunGameMode.NORMAL, false));
				Engine.Run(20f);
				Assert.Equal(5, Info.GetGameAP(RunGameMode.NORMAL, false));

				// At 03:00, last seen at 23:00 the day before: the 06:00 reset has not come yet. Last
				// seen a day earlier still, before the last 06:00: the infinite mode's AP is full again.
				using (new LocalHour(3))
				{
					// Four hours before 03:00 is 23:00 the day before, so infinite AP stays at the
					// 4 left earlier.
					CryptoPlayerPrefs.SetLong("latest_access_time", DateTime.Now.AddHours(-4).ToBinary());
					Engine.SendApplicationPause(false);
					Assert.Equal(4, Info.GetGameAP(RunGameMode.INFINITE, false));
					CryptoPlayerPrefs.SetLong("latest_access_time", DateTime.Now.AddHours(-28).ToBinary());
					Engine.SendApplicationPause(false);
					Assert.Equal(5, Info.GetGameAP(RunGameMode.INFINITE, false));
				}
			}
		}

		[Fact]
		public void UnlockForCrystalsOpenRentalForCoinsAndBuyRentalUses()
		{
			using (var engine = new TestEngine())
			{
				StartLobby(engine);
				engine.Drag("SCROLL:_RunnerView", -750f);
				Assert.Equal("Piona", SelectedRunner());
				// The first click opens the purchase choice and the second confirms it; with no
				// crystals the confirm opens the crystal store instead.
				engine.Click("BUTTON:_PurchaseButton");
				engine.Click("BUTTON:_PurchaseButton");
				Assert.True(IsOpen("InAppStorePopup"));
				engine.Click("BUTTON:_CloseButton");

				// Exactly Piona's price, so the balance ends at 0.
				Info.AddCash(6);
				engine.Click("BUTTON:_PurchaseButton");
				Assert.True(IsOpen("RunnerUnlockedPopup"));
				Assert.True(Info.IsUnlockedRunner("runner_006_piona"));
				Assert.Equal(0, Info.GameCash);
				engine.Click("BUTTON:_CloseButton");

				engine.Drag("SCROLL:_RunnerView", -250f);
				Assert.Equal("Oliver", SelectedRunner());
				engine.Click("BUTTON:_RentalOpenButton");
				engine.Click("BUTTON:_RentalOpenButton");
				Assert.Equal("Not enough", Text("LABEL:_Title"));
				engine.Click("BUTTON:_CloseButton");
				// Exactly the rental price, so coins end at 0.
				Info.AddGameMoney(1500);
				engine.Click("BUTTON:_RentalOpenButton");
				Assert.True(Info.IsRentalRunner("runner_024_oliver"));
				Assert.Equal(0, Info.GameMoney);

				Info.AddCash(3);
				engine.Click("BUTTON:_RentalChargeButton");
				engine.Click("BUTTON:_CashRentalButton");
				Assert.Equal("13", Text("LABEL:_RunnerModel.RentalCount"));
				Assert.Equal(0, Info.GameCash);
			}
		}

		[Fact]
		public void CrystalStoreUnpaidBillingFreeCrystalAndCoinExchange()
		{
			using (var engine = new TestEngine())
			{
				StartLobby(engine);
				engine.Click("BUTTON:_AddCashButton");
				// With billing left unpaid the purchase adds no crystals.
				engine.Click("BUTTON:_BuyButton1");
				Assert.Equal(0, Info.GameCash);

				bool succeeded = false;
				UnityEngine.Object.FindObjectsOfType<InAppStorePopupController>()[0].AddOnPurchaseSucceed(() => succeeded = true);
				UnityEngine.Advertisements.Advertisement.StandInShowResult = UnityEngine.Advertisements.ShowResult.Finished;
				engine.Click("BUTTON:_FreeCrystalButton");
				Assert.True(succeeded);
				Assert.Equal(1, Info.GameCash);
				Assert.False(IsOpen("InAppStorePopup"));

				// 12000 coins in and 3000 left after four exchanges means 9000 spent.
				Info.AddGameMoney(12000);
				engine.Click("BUTTON:_AddCashButton");
				for (int i = 0; i < 4; i++)
					engine.Click("BUTTON:_CoinCrystalButton");
				Assert.Equal(10, Info.GameCash);
				Assert.Equal(3000, Info.GameMoney);
			}
		}

		[Fact]
		public void ApStoreSellsApForCrystalsElseOpensTheCrystalStore()
		{
			using (var engine = new TestEngine())
			{
				StartLobby(engine);
				Info.AddCash(1);
				engine.Click("BUTTON:_NormalModeStart");
				engine.Click("BUTTON:_AddAPButton");
				engine.Click("BUTTON:_FreeApButton");
				// The free AP button grants nothing here, so the count stays at 0.
				Assert.Equal(0, Info.GetGameAP(RunGameMode.NORMAL, true));

				engine.Click("BUTTON:_AddAPButton");
				engine.Click("BUTTON:_BuyApButton1");
				// The single crystal pays for the first AP pack; the second pack below can no
				// longer be paid.
				Assert.Equal(1, Info.GetGameAP(RunGameMode.NORMAL, true));
				Assert.Equal(0, Info.GameCash);
				Assert.False(IsOpen("ApStorePopup"));

				engine.Click("BUTTON:_AddAPButton");
				engine.Click("BUTTON:_BuyApButton2");
				Assert.Equal("Not enough crystals", Text("LABEL:_Title"));
			}
		}

		[Fact]
		public void SettingsMuteAndBackUpToTheSavedGame()
		{
			using (var engine = new TestEngine())
			{
				StartLobby(engine);
				engine.Click("BUTTON:_ConfigButton");
				engine.Click("BUTTON:_MuteBGM");
				engine.Click("BUTTON:_MuteSound");
				Assert.True(BehaviourSingleton<SoundPlayer>.Instance.IsBgmMute);
				Assert.True(BehaviourSingleton<SoundPlayer>.Instance.IsSoundMute);

				Info.AddGameMoney(700);
				engine.Click("BUTTON:_BackUp");
				Assert.Equal("Saved", Text("LABEL:_Title"));
				bool loaded = false;
				// Like the achievements above, the assertion needs the callback to have run before
				// LoadProtoData returns.
				StaticSingleton<GameServiceSupervisor>.Instance.LoadProtoData((ok, proto) => loaded = ok && proto.ConvertToString().Contains("\"game_money\""));
				Assert.True(loaded);
			}
		}

		[Fact]
		public void ReportedBestScoreReadsBackWhenARunStarts()
		{
			using (var engine = new TestEngine())
			{
				StartLobby(engine);
				InGameStatistics.Instance.AddScore(1234);
				InGameStatistics.Instance.ReportIngameStatistics(RunGameMode.NORMAL, null, null);
				// The leaderboard is reset to 0, so the 1234 seen at the start can only come from
				// the reported score being read back.
				InGameStatistics.Instance.SetLeaderboardScore(0);

				engine.Click("BUTTON:_NormalModeStart");
				engine.Click("BUTTON:_StartButton");
				Assert.Equal(1234, InGameStatistics.Instance.BestScore);
			}
		}

		[Fact]
		public void BackKeyOpensExitPopupThatCancelsOrQuits()
		{
			using (var engine = new TestEngine())
			{
				StartLobby(engine);
				Engine.PressKey(KeyCode.Escape);
				// PressKey runs no frames itself, so the key is handled only once frames run until
				// idle.
				Engine.RunUntilIdle();
				Assert.True(IsOpen("ExitPopup"));
				engine.Click("BUTTON:_CancelButton");
				Assert.False(IsOpen("ExitPopup"));
				Assert.False(Engine.QuitRequested);

				Engine.PressKey(KeyCode.Escape);
				Engine.RunUntilIdle();
				engine.Click("BUTTON:_ExitButton");
				Assert.True(Engine.QuitRequested);
			}
		}

		[Fact]
		public void MissionMissingARequiredFieldIsReportedAndLeftOut()
		{
			using (var engine = new TestEngine())
			{
				// WriteResource points Resources at the test's folder, so this table replaces the
				// main one; m1 lacks title_text_key.
				engine.WriteResource("RunGameText/mission_table.json",
					"{\"missions\": [{\"mission_id\": \"m1\", \"mission_type\": \"DISTANCE\", \"mission_main_goal\": 300}," +
					" {\"mission_id\": \"m2\", \"mission_type\": \"COIN\", \"mission_main_goal\": 50, \"title_text_key\": \"Mission.m2\"}]}");
				// TestEngine destroyed any earlier instance, so these tables load from the written
				// file.
				var tables = StaticSingleton<RunGameTableManager>.CreateInstance();
				tables.LoadTables();

				Assert.Contains(Engine.Errors, e => e.Contains("Required field is missing for MissionProto") && e.Contains("title_text_key"));
				// The rejected m1 leaves index 0 empty rather than shifting m2 down, so m2 keeps
				// index 1.
				Assert.Null(tables.MissionTable.GetCurMissionProto(0));
				Assert.Equal(50, tables.MissionTable.GetCurMissionProto(1).MissionMainGoal);
			}
		}
	}
}
