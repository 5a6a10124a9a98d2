using System;
using System.Linq;
using System.Reflection;
using Telreto;
using Telreto.ProjectD;
using Telreto.ProjectD.Content.Controllers;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Models;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace ProjectD.Tests
{
	/// <summary>
	/// The hex battle as the host starts it: InGame alone loads the tables and the offline stage and
	/// plays to its end; from the lobby (against the game server stand-in on a free port) a
	/// campaign spot's info, the party select, InGameLoading, the battle, its result popup and the
	/// way back through OutGameBridge. Then the rules the battle rests on (a defeated team ends it for
	/// the right side, the time limit, damage and death, action points charged, a skill used) and pause.
	/// </summary>
	public class BattleTests : IDisposable
	{
		private readonly TestEngine _engine = new TestEngine();
		private OutGameTests _lobby;

		public void Dispose()
		{
			if (_lobby != null)
				_lobby.Dispose();
			_engine.Dispose();
		}

		/// <summary>OutGame's start against the game server stand-in on a free port (OutGameTests' start): a new player signs in.</summary>
		private void StartLobby()
		{
			_lobby = new OutGameTests();
			_lobby._StartServer();
			_lobby._Start();
		}

		/// <summary>The lobby signed in, the campaign tile tapped, the progress spot's info open and its Play tapped.</summary>
		private void OpenCampaignPartySelect()
		{
			StartLobby();
			Tap(GameObject.Find("MenuTemplate:Campaign").transform.Find("GROUP:_EnableMenuGroup/BUTTON:_EnableMenuButton").gameObject);
			Assert.Single(UnityEngine.Object.FindObjectsOfType<WorldMapPopupController>());
			Tap(ProjectD.Host.Program.NthActive("BUTTON:_SpotButton", 1));
			Assert.Equal("Meadow", Label<BattleInfoPopupController>("LABEL:_Title"));
			Assert.Equal("Needs 5 AP", Label<BattleInfoPopupController>("LABEL:_EntranceAP"));
			_engine.Click("BUTTON:_Play");
			Assert.Equal("No level required", Label<TeamSelectPopupController>("LABEL:_BattleRequireLevel"));
		}

		/// <summary>Game time in half seconds, each let finish its server calls, until the condition holds (a minute at most).</summary>
		private static bool RunWithCallsUntil(Func<bool> condition)
		{
			for (int i = 0; i < 120 && !condition(); i++)
			{
				Engine.Run(0.5f);
				Engine.RunUntilIdle();
			}
			// A window just opened starts (binds its buttons) on the frames that follow.
			Engine.RunUntilIdle();
			return condition();
		}

		private static void Tap(GameObject target)
		{
			Assert.True(target != null && NGUIHostInput.Tap(target));
			Engine.RunUntilIdle();
		}

		private static string Label<T>(string name) where T : Component
		{
			return UnityEngine.Object.FindObjectsOfType<T>().Single().GetComponentsInChildren<UILabel>().First(label => label.name == name).text;
		}

		/// <summary>Kael alone goes in: campaign.start takes the spot's AP, InGameLoading makes the stage, InGame plays it.</summary>
		private void StartCampaignBattle()
		{
			Tap(ProjectD.Host.Program.NthActive("BUTTON:_Select", 1));
			_engine.Click("BUTTON:_BattleStart");
			Assert.True(RunWithCallsUntil(() => UnityEngine.Object.FindObjectsOfType<WorldStageController>().Length == 1 && !Stage.IsStageMaking
				&& UnityEngine.Object.FindObjectsOfType<LoadingAppController>().Length == 0));
			Assert.Equal("Meadow", Label<InGameInfoHUDController>("LABEL:_BattleTitle"));
		}

		/// <summary>B13, B16-B18: the campaign spot played and won, the clear popup's rewards, the lobby again without a new sign-in.</summary>
		[Fact]
		public void ACampaignSpotIsPlayedFromTheLobbyWonAndLeftBackToTheLobby()
		{
			OpenCampaignPartySelect();
			StartCampaignBattle();

			Assert.True(RunWithCallsUntil(() => UnityEngine.Object.FindObjectsOfType<InGameClearPopupController>().Length == 1));
			Engine.Run(10f);
			Assert.Equal("+100", Label<InGameClearPopupController>("LABEL:_RewardMoney"));
			Assert.Equal("+300 EXP", Label<InGameClearPopupController>("LABEL:_HeroRewardExp"));
			// The adventurer's level counted up to the one it reached (1 to 3).
			Assert.Equal("Lv.3", Label<InGameClearPopupController>("LABEL:_AdvntLevel"));
			_engine.Click("BUTTON:_ComeBackLobby");
			Assert.True(RunWithCallsUntil(() => UnityEngine.Object.FindObjectsOfType<InGameAppController>().Length == 0));
			Engine.Run(1f);

			Assert.Equal("1100", Label<OutGameHUDController>("LABEL:_Possesion.Money"));
			Assert.Equal("25/30", Label<OutGameHUDController>("LABEL:_Possesion.ActivePoint"));
			Assert.Empty(UnityEngine.Object.FindObjectsOfType<WorldStageController>());

			_engine.Click("BUTTON:_CloseButton");
			_engine.Click("BUTTON:_Quest");
			Assert.Equal("1 / 3", Label<OutGameQuestPopupController>("LABEL:_QuestModel.ProgressText"));
			_engine.Click("BUTTON:_ContinueQuestTab");
			Assert.Equal("3 / 5", Label<OutGameQuestPopupController>("LABEL:_QuestModel.ProgressText"));
		}

		/// <summary>A lobby tile tapped, then frames for its popup and its call.</summary>
		private static void TapTile(string content)
		{
			Tap(GameObject.Find("MenuTemplate:" + content).transform.Find("GROUP:_EnableMenuGroup/BUTTON:_EnableMenuButton").gameObject);
			Engine.Run(1f);
			Engine.RunUntilIdle();
		}

		/// <summary>The lobby's spot won and left (the level-up popup closed): the party stays picked for the next campaign battles.</summary>
		private void WinCampaignSpot(bool pickKael)
		{
			TapTile("Campaign");
			Tap(ProjectD.Host.Program.NthActive("BUTTON:_SpotButton", 1));
			_engine.Click("BUTTON:_Play");
			if (pickKael)
				Tap(ProjectD.Host.Program.NthActive("BUTTON:_Select", 1));
			_engine.Click("BUTTON:_BattleStart");
			Assert.True(RunWithCallsUntil(() => UnityEngine.Object.FindObjectsOfType<InGameClearPopupController>().Length == 1));
			Engine.Run(10f);
			_engine.Click("BUTTON:_ComeBackLobby");
			Assert.True(RunWithCallsUntil(() => UnityEngine.Object.FindObjectsOfType<OutGameHUDController>().Length == 1));
			Engine.Run(1f);
			if (UnityEngine.Object.FindObjectsOfType<AdventurerLevelUpPopupController>().Length == 1)
				_engine.Click("BUTTON:_CloseButton");
		}

		/// <summary>B15: the expedition tile (open at level 3), an expedition pursued, won, its result, its money received.</summary>
		[Fact]
		public void AParallelExpeditionIsPursuedWonAndItsMoneyReceived()
		{
			StartLobby();
			WinCampaignSpot(true);

			TapTile("ParallelExpedition");
			Assert.Equal("Orc Camp", Label<ParallelExpeditionPopupController>("LABEL:_BattleName"));
			Tap(ProjectD.Host.Program.NthActive("BUTTON:_PursuitButton", 1));
			_engine.Click("BUTTON:_Play");
			Tap(ProjectD.Host.Program.NthActive("BUTTON:_Select", 1));
			_engine.Click("BUTTON:_BattleStart");
			Assert.True(RunWithCallsUntil(() => UnityEngine.Object.FindObjectsOfType<ParallelExpeditionResultPopupController>().Length == 1));
			_engine.Click("BUTTON:_NextButton");
			Assert.True(RunWithCallsUntil(() => UnityEngine.Object.FindObjectsOfType<ParallelExpeditionPopupController>().Length == 1));
			Tap(ProjectD.Host.Program.NthActive("BUTTON:_GetRewardButton", 1));

			Assert.Equal("150", Label<ParallelExpeditionRewardPopupController>("LABEL:_ReceiveMoney"));
			Assert.Equal("1250", Label<OutGameHUDController>("LABEL:_Possesion.Money"));
		}

		/// <summary>B14: four campaign clears reach level 5, the ruins assault tile opens, its phase's info, the battle, the lobby again.</summary>
		[Fact]
		public void ARuinsAssaultPhaseIsPlayedOnceItsLevelIsReached()
		{
			StartLobby();
			WinCampaignSpot(true);
			for (int i = 0; i < 3; i++)
				WinCampaignSpot(false);
			Assert.Equal("Lv.5", Label<OutGameHUDController>("LABEL:_AdventurerModel.AdvntLevel"));

			TapTile("RuinsAssault");
			Assert.Equal("Phase 1", Label<AssaultPopupController>("LABEL:_PhaseText"));
			Tap(ProjectD.Host.Program.NthActive("BUTTON:_SelectButton", 1));
			Assert.Equal("3/3 plays left", Label<AssaultInfoPopupController>("LABEL:_RemainBattleCount"));
			_engine.Click("BUTTON:_Play");
			Tap(ProjectD.Host.Program.NthActive("BUTTON:_Select", 1));
			_engine.Click("BUTTON:_BattleStart");
			Assert.True(RunWithCallsUntil(() => UnityEngine.Object.FindObjectsOfType<InGameClearPopupController>().Length == 1));
			Assert.Equal("Ruins of the Guide", Label<InGameInfoHUDController>("LABEL:_BattleTitle"));
			Engine.Run(10f);
			_engine.Click("BUTTON:_ComeBackLobby");
			Assert.True(RunWithCallsUntil(() => UnityEngine.Object.FindObjectsOfType<OutGameHUDController>().Length == 1));
			Assert.Equal("4/30", Label<OutGameHUDController>("LABEL:_Possesion.ActivePoint"));

			// The assault's clears of the day used up elsewhere: the client still counts some left, the server refuses.
			_lobby._Player["ruins_assaults"]["GUIDE"]["clear_count"] = 3;
			_lobby._SetPossession("ap", 30);
			TapTile("RuinsAssault");
			Tap(ProjectD.Host.Program.NthActive("BUTTON:_SelectButton", 1));
			_engine.Click("BUTTON:_Play");
			_engine.Click("BUTTON:_BattleStart");
			Assert.Contains("server: assault.start error -32602 no clears left on the assault today", _lobby._Calls());
			Assert.Equal(30, ProjectD.GameServer.GameServer.Number(_lobby._Player["possession"], "ap", 0));
		}

		/// <summary>B13 map paging: the first map's three spots cleared open the second, where the world map opens; Prev pages back.</summary>
		[Fact]
		public void ClearingAMapsSpotsOpensTheNextMapToPageTo()
		{
			StartLobby();
			WinCampaignSpot(true);
			WinCampaignSpot(false);
			WinCampaignSpot(false);

			TapTile("Campaign");
			Assert.Equal("Stone Hills", Label<WorldMapPopupController>("LABEL:_WorldMap.Title"));
			_engine.Click("BUTTON:_PrevMap");
			Assert.Equal("Green Plains", Label<WorldMapPopupController>("LABEL:_WorldMap.Title"));
		}

		/// <summary>B17-B18 lost: the stage time runs out, campaign.end says so, the failed popup's give-up leads back.</summary>
		[Fact]
		public void ACampaignBattleLostOnTimeOpensTheFailedPopup()
		{
			OpenCampaignPartySelect();
			StartCampaignBattle();
			var app = UnityEngine.Object.FindObjectsOfType<InGameAppController>().Single();
			typeof(InGameAppController).GetField("_remainStageTime", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(app, 1f);

			Assert.True(RunWithCallsUntil(() => UnityEngine.Object.FindObjectsOfType<InGameFailedPopupController>().Length == 1));
			Assert.Empty(UnityEngine.Object.FindObjectsOfType<InGameClearPopupController>());
			_engine.Click("BUTTON:_GiveUp");
			Assert.True(RunWithCallsUntil(() => UnityEngine.Object.FindObjectsOfType<InGameAppController>().Length == 0));
		}

		private static WorldStageController Stage
		{
			get { return UnityEngine.Object.FindObjectsOfType<WorldStageController>().Single(); }
		}

		/// <summary>The host's start of InGame, then frames until its stage is made.</summary>
		private void StartInGame()
		{
			_engine.StartScene("InGame");
			Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectsOfType<WorldStageController>().Length == 1 && !Stage.IsStageMaking, 30 * 10));
		}

		private static TeamModel Team(bool human)
		{
			return Stage.InGameDataModel.TeamModels.Single(team => team.IsHumanTeam == human);
		}

		/// <summary>The offline stage: both sides fight, the party taking hits, and beats both waves, each enemy's HP taken to nothing.</summary>
		[Fact]
		public void InGameAlonePlaysTheOfflineStageToTheEnemiesDefeat()
		{
			StartInGame();
			var enemies = Stage.InGameDataModel.EnemyChars.Values.ToList();
			Assert.Equal(2, enemies.Count);
			Assert.All(enemies, enemy => Assert.True(enemy.HealthPoint > 0f));

			Assert.True(Engine.RunUntil(() => Team(false).IsTeamDefeated(), 30 * 60));

			Assert.All(enemies, enemy => Assert.True(enemy.HealthPoint <= 0f));
			Assert.False(Team(true).IsTeamDefeated());
			Assert.Contains(Stage.InGameDataModel.PartyMemberChars.Values, member => member.HealthPoint < member.MaxHealthPoint);
		}

		[Fact]
		public void ASkillsCameraShakeLeavesTheCameraAtItsHeight()
		{
			StartInGame();
			var camera = UnityEngine.Object.FindObjectsOfType<WorldCameraController>().Single();
			var cameraTransform = camera.GetComponent<Camera>().transform;
			Engine.Run(0.5f);
			float height = cameraTransform.position.y;
			camera.Shake(0.5f);
			Engine.Run(1f);
			Assert.Equal(height, cameraTransform.position.y, 3);
		}

		/// <summary>
		/// Plays a skill of a party member (as TryPrepare leaves it, with no elemental emphasis) at
		/// targets that have gone from the stage (their controllers removed), for some seconds.
		/// </summary>
		private static CharacterController _PlayAtGoneTargets(ActionSkillModel skill, string member, float seconds, params string[] targets)
		{
			var fighter = Stage.InGameDataModel.PartyMemberChars[member];
			Assert.True(Stage.CharacterManager.TryGetCtrl(fighter.ObjectID, out CharacterController ctrl));
			skill.BindCharacterModel(fighter);
			skill.IsEmphasisOn = false;
			typeof(ActionSkillModel).GetField("_skillElementalProto", BindingFlags.Instance | BindingFlags.NonPublic)
				.SetValue(skill, Telreto.ProjectD.Framework.Protos.SkillElementalProto.EmptySkillElemental);
			ctrl.StartCoroutine(skill.PlayActionSkill(new ActionSkillModel.ActionSkillPlayInfo
			{
				CharModel = fighter,
				CharView = ctrl.CharacterView,
				Mover = ctrl.Mover as Telreto.ProjectD.Framework.HexMover,
				WorldStageControllable = Stage,
				SelectedPosition = fighter.CurrentPosition,
				TargetObjectIDs = targets.ToList(),
				SubTargetObjectIDs = new System.Collections.Generic.List<string>()
			}));
			Engine.Run(seconds);
			Assert.DoesNotContain(Engine.Errors, error => error.Contains("Exception"));
			Assert.False(skill.IsPlaying || skill.IsPreparing);
			return ctrl;
		}

		/// <summary>Skills aimed at fighters that have gone from the stage end without a hit and stop playing.</summary>
		[Theory]
		[InlineData(typeof(StabActionSkillModel))]
		[InlineData(typeof(SlamBashActionSkillModel))]
		[InlineData(typeof(SnipingActionSkillModel))]
		[InlineData(typeof(TargetConditionActionSkill))]
		[InlineData(typeof(ContinuousCutActionSkillModel))]
		[InlineData(typeof(FinalBlowActionSkillModel))]
		[InlineData(typeof(AlphaStrikeActionSkillModel))]
		public void ASkillAtTargetsThatHaveGoneEndsCleanly(Type skillType)
		{
			StartInGame();
			var skill = (ActionSkillModel)Activator.CreateInstance(skillType);
			// As the single-target skills' TryPrepare sets it; the final blow's stat as its table gives it.
			skill.SearchInfo.IsSingleTarget = skillType != typeof(AlphaStrikeActionSkillModel);
			if (skill is FinalBlowActionSkillModel)
				typeof(FinalBlowActionSkillModel).GetField("_skillStat", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(skill, new FinalBlowSkillStat());
			var ctrl = _PlayAtGoneTargets(skill, "0", 6f, "GONE", "GONE_TOO");
			// The alpha strike's fast swings are over: the spine plays at its default speed again.
			Assert.Equal(2f, ctrl.CharacterView.SkeletonAnimation.timeScale);
		}

		/// <summary>A condition from the condition table, put on a fighter of the stage.</summary>
		private static void _AddConditionProto(string json)
		{
			var proto = Telreto.ObjectMapper.JsonObjectMapper.Deserialize<Telreto.ProjectD.Content.Protos.ConditionProto>(json);
			var protos = (System.Collections.Generic.Dictionary<string, Telreto.ProjectD.Content.Protos.ConditionProto>)typeof(Telreto.ProjectD.Content.Tables.ConditionTable)
				.GetField("_conditionProtoDict", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(StaticSingleton<Telreto.ProjectD.Content.Tables.ConditionTable>.Instance);
			protos[proto.ConditionID] = proto;
		}

		/// <summary>
		/// A two-tick stun area stuns a fighter on its third tick for the 1 s it asks for, whatever the
		/// area's own affect value; a condition with no affect (a plain ban) lets hits still land.
		/// </summary>
		[Fact]
		public void AStunAreaStunsForItsTimeAndABannedFighterStillTakesHits()
		{
			StartInGame();
			var kael = Stage.InGameDataModel.PartyMemberChars["0"];
			var slime = Stage.InGameDataModel.EnemyChars.Values.Single(enemy => !enemy.IsBoss);
			Assert.True(Stage.CharacterManager.TryGetCtrl(slime.ObjectID, out CharacterController slimeCtrl));

			_AddConditionProto(@"{""condition_id"": ""condition_cc_001_stunned"", ""condition_affect"": {""affect_type"": ""ATK_UP""}}");
			var aoe = new AoeModel("aoe_stun");
			aoe.BindAreaOfEffectProto(Telreto.ObjectMapper.JsonObjectMapper.Deserialize<Telreto.ProjectD.Framework.Protos.AoeProto>(
				@"{""aoe_id"": ""aoe_stun"", ""aoe_type"": ""STUN_2_TICK"", ""area_size"": 2, ""effect_gap"": 0.5, ""is_ignore_same_team"": false, ""is_ignore_enemy"": false}"));
			aoe.SetCasterCharacterModel(kael);
			aoe.SetAffectValue(7f);
			aoe.TartgetList.Add(slimeCtrl);
			for (int tick = 0; tick < 3; tick++)
				aoe.ApplyDotEffectTargetList();
			Assert.Equal(1f, slime.ConditionModels.Single(condition => condition.ConditionID == "condition_cc_001_stunned").ConditionDuration);

			_AddConditionProto(@"{""condition_id"": ""condition_rooted"", ""ban_types"": [""MOVING_BAN""]}");
			slimeCtrl.ConditionController.AddCondition(kael, string.Empty, "condition_rooted", 5f);
			float before = slime.HealthPoint;
			slimeCtrl.DamageController.SetDamageModel(new DamageModel(10f, kael));
			Engine.Run(0.5f);
			Assert.True(slime.HealthPoint < before);
			Assert.DoesNotContain(Engine.Errors, error => error.Contains("Exception"));
		}

		private static float Bar(CharacterModel fighter, string name)
		{
			return UnityEngine.Object.FindObjectsOfType<BoardController>().Single(board => board.name == "BOARD." + fighter.ObjectID)
				.GetComponentsInChildren<UIProgressBar>().Single(bar => bar.name == name).value;
		}

		/// <summary>
		/// Each fighter has a board over it: Kael's bars follow his HP as he takes hits, which raise
		/// balloons over him, and the slime's board goes once the slime has fallen and is removed.
		/// </summary>
		[Fact]
		public void EachFightersBoardFollowsItsHPAndGoesWithIt()
		{
			StartInGame();
			var kael = Stage.InGameDataModel.PartyMemberChars["0"];
			var slime = Stage.InGameDataModel.EnemyChars.Values.Single(enemy => !enemy.IsBoss);
			Assert.Equal(1f, Bar(kael, "PROGRESS:Actor.RealHPGauge"));

			Assert.True(Engine.RunUntil(() => kael.HealthPoint < kael.MaxHealthPoint, 30 * 20));
			Assert.Equal(kael.HealthPoint / kael.MaxHealthPoint, Bar(kael, "PROGRESS:Actor.RealHPGauge"));
			Assert.True(Engine.RunUntil(() => Bar(kael, "PROGRESS:Tween.HPGauge") < 1f, 30 * 2));
			Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectsOfType<BalloonController>().Any(balloon => balloon.BalloonModel.TargetObjID == kael.ObjectID), 30 * 2));

			Assert.True(Engine.RunUntil(() => !UnityEngine.Object.FindObjectsOfType<BoardController>().Any(board => board.name == "BOARD." + slime.ObjectID), 30 * 20));
			Assert.True(slime.HealthPoint <= 0f);
		}

		/// <summary>
		/// The stage time running out defeats the party, whoever is still standing: the countdown is
		/// cut to 2 s, well before the fight (some 13 s) can end.
		/// </summary>
		[Fact]
		public void TheTimeLimitDefeatsTheParty()
		{
			StartInGame();
			var app = UnityEngine.Object.FindObjectsOfType<InGameAppController>().Single();
			typeof(InGameAppController).GetField("_remainStageTime", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(app, 2f);

			Engine.Run(1f);
			Assert.False(Team(true).IsTeamDefeated());
			Engine.Run(2f);

			Assert.True(Team(true).IsTeamDefeated());
			Assert.False(Team(false).IsTeamDefeated());
		}

		/// <summary>
		/// The turn bar charges Lena's action points to full; then the player focuses her (key 2), taps
		/// her heal and a spot on the ground by Kael: the skill plays and spends the charge.
		/// </summary>
		[Fact]
		public void TheTurnBarChargesActionPointsAndAnAimedSkillSpendsThem()
		{
			StartInGame();
			var lena = Stage.InGameDataModel.PartyMemberChars["1"];
			var kael = Stage.InGameDataModel.PartyMemberChars["0"];
			var heal = lena.ActionSkillModels.Single();
			float before = lena.CurActionPoint;
			Engine.Run(0.5f);
			Assert.True(lena.CurActionPoint > before);

			Engine.PressKey(KeyCode.Alpha2);
			Assert.True(Engine.RunUntil(() => heal.IsUsable, 30 * 10));
			_engine.Click("BUTTON:_UseSkill");
			Assert.True(heal.IsSelected);
			Assert.True(NGUIHostInput.Tap(GameObject.Find("WorldGround"), new Vector3(kael.CurrentPosition.x, 0f, kael.CurrentPosition.y)));

			Assert.True(Engine.RunUntil(() => !lena.IsActionPointCharged, 30 * 3));
			Assert.False(heal.IsSelected);
		}

		/// <summary>Pause stops the stage time, resume lets it run; the lobby button leaves through OutGameBridge.</summary>
		[Fact]
		public void PauseStopsTheBattleAndTheLobbyButtonLeavesIt()
		{
			StartInGame();
			_engine.Click("BUTTON:_PauseInGame");
			var remain = UnityEngine.Object.FindObjectsOfType<InGameInfoHUDController>().Single().GetComponentsInChildren<UILabel>().Single(label => label.name == "LABEL:_RemainTime");
			string paused = remain.text;
			Engine.Run(3f);
			Assert.Equal(paused, remain.text);

			_engine.Click("BUTTON:_Resume");
			Engine.Run(3f);
			Assert.NotEqual(paused, remain.text);

			_engine.Click("BUTTON:_PauseInGame");
			_engine.Click("BUTTON:_ToLobby");
			Assert.Equal("Yes", Label<AlertPopupController>("LABEL:_YesButtonLabel"));
			_engine.Click("BUTTON:_YesButton");
			Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectsOfType<InGameAppController>().Length == 0, 30 * 10));
		}
	}
}
