using System;
using System.Linq;
using Telreto;
using Telreto.ProjectD;
using Telreto.ProjectD.Content.Controllers;
using Telreto.ProjectD.Content.Infos;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Singletons;
using Telreto.ProjectD.Content.Types;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace ProjectD.Tests
{
	/// <summary>
	/// The runner's run scenes as the lobby reaches them (RunGameLoading, Tutorial, RunGame,
	/// RunGameInfinite) and the developer scene SkillTest, played through the pad and the popups.
	/// </summary>
	public class RunGameTests : IDisposable
	{
		private readonly TestEngine _engine = new TestEngine();

		public void Dispose()
		{
			_engine.Dispose();
		}

		private static bool _Paused
		{
			get { return BehaviourSingleton<TimeManager>.Instance.IsPaused; }
		}

		private static bool _Exists<T>() where T : UnityEngine.Object
		{
			return UnityEngine.Object.FindObjectsOfType<T>().Length > 0;
		}

		/// <summary>The tutorial's prompt: the button shown and enabled (its collider on).</summary>
		private static bool _Prompted(string button)
		{
			GameObject go = Engine.FindActiveForInput(button);
			return go != null && go.GetComponent<BoxCollider2D>().enabled;
		}

		private static void _RunUntil(Func<bool> condition, float seconds)
		{
			Assert.True(Engine.RunUntil(condition, (int)(seconds * 30)), "condition not met in " + seconds + " s");
		}

		/// <summary>A first sign-in goes to the tutorial; skipped there, the lobby comes back.</summary>
		private void _ToLobby()
		{
			_engine.StartScene("RunOutGame");
			_engine.Click("BUTTON:_SigninButton");
			_RunUntil(() => _Exists<TutorialAppController>() && _Prompted("BUTTON:_AttackButton"), 20f);
			_engine.Click("BUTTON:_SkipButton");
			_RunUntil(() => _Exists<RunOutGameController>(), 10f);
		}

		/// <summary>From the lobby: the team view of the mode, then its start, until the team runs.</summary>
		private RunnerManager _StartRun(string modeButton)
		{
			_engine.Click(modeButton);
			_engine.Click("BUTTON:_StartButton");
			_RunUntil(() => _Exists<RunGamePad>() && !_Exists<RunInGameLoadingAppController>(), 20f);
			return UnityEngine.Object.FindObjectsOfType<RunnerManager>().First();
		}

		private static void _Attack()
		{
			GameObject button = Engine.FindActiveForInput("BUTTON:_AttackButton");
			if (button != null)
				NGUIHostInput.Tap(button);
		}

		[Fact]
		public void TutorialStepsAdvanceOnThePadAndASkipWhilePausedReturnsToTheLobby()
		{
			_engine.StartScene("RunOutGame");
			_engine.Click("BUTTON:_SigninButton");
			_RunUntil(() => _Exists<TutorialAppController>() && _Prompted("BUTTON:_AttackButton"), 20f);
			Assert.True(_Paused);
			Assert.Null(Engine.FindActiveForInput("BUTTON:_InvisibleUpButton"));

			// The attack step waits for the attack; the next step prompts the move up.
			_engine.Click("BUTTON:_AttackButton");
			Assert.False(_Prompted("BUTTON:_AttackButton"));
			_RunUntil(() => _Prompted("BUTTON:_InvisibleUpButton"), 20f);
			Assert.True(_Paused);

			_engine.Click("BUTTON:_SkipButton");
			_RunUntil(() => _Exists<RunOutGameController>(), 10f);
			Assert.Equal(1, CryptoPlayerPrefs.GetInt("tutorial_played_count"));
			Assert.False(_Exists<TutorialAppController>());
		}

		[Fact]
		public void TeamViewSwapsTheTeamAndItsStartSpendsOneApAndLoadsTheRunThroughTheLoadingScene()
		{
			_ToLobby();
			var info = RunnerOutGameInfo.Instance;
			var team = info.GetRunnerIDs();
			_engine.Click("BUTTON:_NormalModeStart");
			_engine.Click("BUTTON:_SwapFrontMid");
			Assert.Equal(new[] { team[1], team[0], team[2] }, info.GetRunnerIDs());

			int ap = info.GetGameAP(RunGameMode.NORMAL, false);
			_engine.Click("BUTTON:_StartButton");
			Assert.Equal(ap - 1, info.GetGameAP(RunGameMode.NORMAL, false));
			_RunUntil(() => _Exists<RunGameAppController>() && !_Exists<RunInGameLoadingAppController>(), 10f);
			Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<RunnerController>().Length);
		}

		[Fact]
		public void WithNoApLeftTheStartOpensTheApStore()
		{
			_ToLobby();
			var info = RunnerOutGameInfo.Instance;
			while (info.TryUseNormalAP())
			{
			}
			_engine.Click("BUTTON:_NormalModeStart");
			_engine.Click("BUTTON:_StartButton");
			Assert.True(_Exists<ApStorePopupController>());
			Assert.False(_Exists<RunInGameLoadingAppController>());
		}

		[Fact]
		public void NormalRunEndsWithTheResultAddingItsCoinsAndReportingTheBestScore()
		{
			_ToLobby();
			int money = RunnerOutGameInfo.Instance.GameMoney;
			var mission = _StartRun("BUTTON:_NormalModeStart").transform.parent.GetComponentInChildren<MissionManager>();
			var statistics = InGameStatistics.Instance;
			_RunUntil(() => { _Attack(); return _Exists<RunGameResultPopupController>(); }, 180f);
			Assert.True(statistics.Money > 0 && statistics.Score > 0);
			var result = UnityEngine.Object.FindObjectsOfType<RunGameResultPopupController>().First();
			_RunUntil(() => result.IsWidgetActive("_CloseButton"), 10f);

			var endScore = UnityEngine.Object.FindObjectsOfType<UILabel>().First(l => l.name == "LABEL:_EndModel.Score");
			Assert.Equal(statistics.CalculateFinalScore().ToString(), endScore.text);
			// The best score reported, the board read back: the player's own entry, its only one.
			var rank = UnityEngine.Object.FindObjectsOfType<UILabel>().First(l => l.name == "LABEL:_EndModel.Rank");
			Assert.Equal("1", rank.text);
			var reward = mission.MissionModel.IsCompelte ? mission.MissionModel.RewardGameMoney : 0;
			Assert.Equal(money + statistics.Money + reward, RunnerOutGameInfo.Instance.GameMoney);
			Assert.True(_Exists<SpecificResultPopupController>());

			// The tap meets the mission popup over the result first; the retry runs against the
			// board's best, as the team view's start does.
			_engine.Click("BUTTON:_CloseButton");
			int best = statistics.CalculateFinalScore();
			_engine.Click("BUTTON:_RetryButton");
			Assert.Equal(best, statistics.BestScore);
			_RunUntil(() => _Exists<SpecificResultPopupController>(), 180f);
			result = UnityEngine.Object.FindObjectsOfType<RunGameResultPopupController>().First();
			_RunUntil(() => result.IsWidgetActive("_CloseButton"), 10f);
			_engine.Click("BUTTON:_CloseButton");
			_engine.Click("BUTTON:_CloseButton");
			_RunUntil(() => _Exists<RunOutGameController>(), 10f);
		}

		[Fact]
		public void InfiniteModeSpendsItsOwnApAndSpeedsUpEveryLevelOnTheNextMap()
		{
			_ToLobby();
			var info = RunnerOutGameInfo.Instance;
			int normalAp = info.GetGameAP(RunGameMode.NORMAL, false);
			int infiniteAp = info.GetGameAP(RunGameMode.INFINITE, false);
			_StartRun("BUTTON:_InfiniteModeStart");
			Assert.Equal(normalAp, info.GetGameAP(RunGameMode.NORMAL, false));
			Assert.Equal(infiniteAp - 1, info.GetGameAP(RunGameMode.INFINITE, false));

			var statistics = InGameStatistics.Instance;
			Assert.Equal(8f, statistics.RunnerTeamSpeed);
			// The team kept alive (a death gives the others a shorter invincibility) to the level's end.
			var team = UnityEngine.Object.FindObjectsOfType<RunnerController>();
			_RunUntil(() =>
			{
				foreach (var runner in team)
					runner.SetInvincible(1f);
				return statistics.RunnerTeamSpeed > 8f;
			}, 120f);
			Assert.Equal(9.2f, statistics.RunnerTeamSpeed, 3);
			Assert.True(statistics.RunDistance >= 300f);
			Transform map = GameObject.Find("MapSpace").transform;
			Assert.Equal(1, map.childCount);
			Assert.StartsWith(Telreto.ProjectD.Content.Configs.RunConfig.MAP_NAME[1], map.GetChild(0).name);
		}

		[Fact]
		public void PauseSwitchesControlsAndResumesAfterItsCountOrLeavesForTheLobby()
		{
			_ToLobby();
			_StartRun("BUTTON:_NormalModeStart");
			_engine.Click("BUTTON:_PauseButton");
			Assert.Equal(0f, Time.timeScale);
			Assert.True(PlayPrefsHelper.GetBool("control_type_option", true));
			_engine.Click("BUTTON:_ChangeControlType");
			Assert.False(PlayPrefsHelper.GetBool("control_type_option", true));
			Assert.False(Engine.FindActiveForInput("GROUP:_StickTypeGroup") == null);

			_engine.Click("BUTTON:_ResumeButton");
			Engine.Run(2f);
			Assert.Equal(0f, Time.timeScale);
			Engine.Run(1.5f);
			Assert.Equal(1f, Time.timeScale);

			_engine.Click("BUTTON:_PauseButton");
			_engine.Click("BUTTON:_LobbyButton");
			_RunUntil(() => _Exists<RunOutGameController>(), 10f);
		}

		/// <summary>SkillTest, once the enemies of its stage start have met the invincible runner.</summary>
		private static EnemyManager _StartSkillTest(TestEngine engine)
		{
			engine.StartScene("SkillTest");
			var enemies = UnityEngine.Object.FindObjectsOfType<EnemyManager>().First();
			Engine.Run(2f);
			_RunUntil(() => enemies.EnemyCount == 0 && !_Exists<DropController>(), 30f);
			return enemies;
		}

		private static EnemyController _AddOrc(KeyCode key)
		{
			var before = UnityEngine.Object.FindObjectsOfType<EnemyController>();
			Engine.PressKey(key);
			Engine.RunFrames(3);
			return UnityEngine.Object.FindObjectsOfType<EnemyController>().Except(before).Single();
		}

		[Fact]
		public void SkillTestRunsOneInvincibleRunnerItsKeysAddOrcsAndItsButtonsSwitchTheRunner()
		{
			_StartSkillTest(_engine);
			var runner = UnityEngine.Object.FindObjectsOfType<RunnerController>().Single();
			Assert.True(runner.RunnerModel.IsInvincible);
			var orc = _AddOrc(KeyCode.Alpha3);
			Assert.Equal("orc", orc.EnemyCategory);
			Assert.Equal(12.1f, orc.transform.localPosition.y, 3);

			// Kael swings on the weapon-effect pools that Piona's projectiles filled first.
			_engine.Press("runner_001_kael");
			_Attack();
			Engine.Run(1f);
			Assert.Empty(Engine.Exceptions);
			// The switched runner's view keeps one dust cloud.
			Assert.Single(UnityEngine.Object.FindObjectsOfType<Transform>(), t => t.name.Contains("dustcloud"));
		}

		[Fact]
		public void ARegenStartedAgainSpawnsItsNewListOnceAndAnEnemyHitAgainHighInTheAirFalls()
		{
			// As a map change restarts the regen: the old list's spawns stop, the new list's come once.
			var enemies = _StartSkillTest(_engine);
			int x = 12 + Telreto.ProjectD.Content.Helpers.GridHelper.ConvertPositionXToCoordX(UnityEngine.Object.FindObjectsOfType<RunnerManager>().Single().TeamTransform.localPosition.x);
			Func<int, EnemyRegenInfo> orc = line => new EnemyRegenInfo("orc", x, line) { RunGameMode = RunGameMode.NORMAL };
			enemies.StartRegen(new System.Collections.Generic.List<EnemyRegenInfo> { orc(0), orc(1) });
			enemies.StopRegen();
			enemies.StartRegen(new System.Collections.Generic.List<EnemyRegenInfo> { orc(0), orc(1) });
			Engine.Run(0.3f);
			Assert.Equal(3, enemies.EnemyCount);

			// Knocked up (force 14, peak 3.5) and up again in the air, it still peaks at 3.5; hit with
			// a force whose peak is below it, it falls from there.
			var jumper = new GameObject("Knocked").AddComponent<Telreto.ProjectD.Content.RunnerJumper>();
			jumper.SetJumpForce(14f);
			Engine.Run(0.2f);
			jumper.SetJumpForce(14f);
			float peak = 0f;
			for (int frame = 0; frame < 15; frame++)
			{
				Engine.Step();
				peak = Math.Max(peak, jumper.CurJumpPosY);
			}
			Assert.InRange(peak, 3.3f, 3.5f);
			jumper.SetJumpForce(10f);
			Engine.Run(0.1f);
			Assert.False(float.IsNaN(jumper.CurJumpPosY));
		}

		[Fact]
		public void HitsOnAnOrcAddToItsComboAndItsKillGivesTheComboScoreAndCoinsThatTheTeamCollects()
		{
			_StartSkillTest(_engine);
			var statistics = InGameStatistics.Instance;
			int money = statistics.Money;
			var runner = UnityEngine.Object.FindObjectsOfType<RunnerController>().Single();
			var orc = _AddOrc(KeyCode.Alpha2);
			// Attacks once the orc is within the staff's reach (10), as a player would: taps from its
			// spawn overheat the staff (four attacks), and the orc then dies on the runner's body.
			int before = statistics.Score;
			_RunUntil(() =>
			{
				if (orc.EnemyModel.IsEmptyHp && statistics.Score > before)
					return true;
				before = statistics.Score;
				if (orc.transform.position.x - runner.transform.position.x < 10f)
					_Attack();
				return false;
			}, 20f);
			// Three hits of one damage on its three HP, each adding to the combo: the kill scores 3 x 20.
			Assert.Equal(3, orc.EnemyModel.Combo);
			Assert.Equal(before + 3 * orc.EnemyModel.DefaultScore, statistics.Score);
			Assert.Equal(money, statistics.Money);
			_RunUntil(() => statistics.Money > money && !_Exists<DropController>(), 10f);
			// One coin per unit of the orc's drop money, each worth 5.
			Assert.Equal(money + orc.DropMoney * 5, statistics.Money);
		}

		[Fact]
		public void AMeteorKillsTheFrontRunnerAndTheNextTakesTheLead()
		{
			_ToLobby();
			var runners = _StartRun("BUTTON:_NormalModeStart");
			Engine.Run(1f);
			var front = runners._FindFirstRunnerController();
			UnityEngine.Object.FindObjectsOfType<HurdleManager>().First().AddHurdle(1);
			_RunUntil(() => !front.IsAlive, 10f);
			Assert.Equal(2, runners.AliveRunnerCount());
			Assert.NotNull(runners._FindFirstRunnerController());
		}
	}
}
