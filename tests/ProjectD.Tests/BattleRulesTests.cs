using System;
using System.Collections.Generic;
using System.Linq;
using Telreto;
using Telreto.ObjectMapper;
using Telreto.ProjectD;
using Telreto.ProjectD.Content.Events;
using Telreto.ProjectD.Content.Protos;
using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Pools;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.States;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace ProjectD.Tests
{
	/// <summary>
	/// The hex battle's team rules as TeamManager, the characters' deaths and the default attack
	/// read them, and a pool as the battle ground recycles its chunks.
	/// </summary>
	public class BattleRulesTests : IDisposable
	{
		// The stage's "teams" list, as StageProto reads it from the stage data: the heroes fight the
		// mobs and their boss, who are allies.
		private const string STAGE_DATA = @"{""teams"": [
			{""team_id"": ""HEROES"", ""player_id"": ""HUMAN"", ""enemy_team_ids"": [""MOBS"", ""BOSS""]},
			{""team_id"": ""MOBS"", ""player_id"": ""ROBOT"", ""ally_team_ids"": [""BOSS""], ""enemy_team_ids"": [""HEROES""], ""base_pos"": [12, 0, 0]},
			{""team_id"": ""BOSS"", ""player_id"": ""ROBOT"", ""ally_team_ids"": [""MOBS""], ""enemy_team_ids"": [""HEROES""]}
		]}";

		// The text table's required lists, empty: characters look their texts up when bound.
		private const string TEXT_TABLE = @"{""texts"": [], ""world_map_texts"": [], ""world_spot_texts"": [],
			""char_texts"": {}, ""monster_texts"": {}, ""item_texts"": {}, ""skill_texts"": {},
			""skill_type_effect_texts"": [], ""condition_effect_texts"": [], ""condition_balloon_texts"": [],
			""encounter_texts"": {}, ""encounterer_texts"": {}, ""quest_type_texts"": [], ""trait_texts"": {}, ""gear_names"": {}}";

		private readonly TestEngine _engine = new TestEngine();

		public void Dispose()
		{
			_engine.Dispose();
		}

		/// <summary>
		/// The teams of the stage data, made by TeamManager as WorldStageController does, with its
		/// essential tables loaded for the characters.
		/// </summary>
		private TeamManager _MakeTeams()
		{
			_engine.WriteResource("Text/Tables/Offline_Tables/text_table.json", TEXT_TABLE);
			StaticSingleton<AppConfig>.CreateInstance();
			TableManager tableManager = BehaviourSingleton<TableManager>.Instance;
			Assert.True(Engine.RunUntil(() => tableManager.TextTable != null, 10));

			var stageData = JsonObjectMapper.Deserialize<Dictionary<string, object>>(STAGE_DATA);
			List<TeamModel> teamModels = ObjectMapperHelper.Unmarshall<List<TeamModel>>(stageData["teams"]);
			foreach (TeamModel teamModel in teamModels)
				teamModel.Prepare();

			TeamManager teamManager = new GameObject("World").AddComponent<TeamManager>();
			teamManager.MakeTeams(teamModels);
			// The battle begins once every behaviour made here has started.
			Assert.True(Engine.RunUntilIdle());
			return teamManager;
		}

		/// <summary>
		/// A character joining its team as ActorManager adds it to the battle.
		/// </summary>
		private static T _Join<T>(TeamManager teamManager, string objectID, string teamID) where T : CharacterModel, new()
		{
			var charModel = new T();
			charModel.InitObjectID(objectID);
			charModel.BindTeamID(teamID);
			charModel.BindCharacterProto(new CharacterProto());
			TeamModel teamModel = teamManager.GetTeamModel(charModel.TeamID);
			teamModel.AddMemberActorModel(charModel);
			charModel.BindTeamModel(teamModel);
			charModel.ChangeState(CharacterState.MOVING);
			return charModel;
		}

		/// <summary>
		/// Each team defeat as the game reads it: a fallen human team loses the battle, an enemy
		/// team clears it once its allies are down too.
		/// </summary>
		private static List<string> _RecordDefeats()
		{
			var outcomes = new List<string>();
			ObjectEventManager.RegisterEvent<TeamDefeatedObjectEvent>(ev => outcomes.Add(ev.TeamModel.TeamID + ":" +
				(ev.TeamModel.IsHumanTeam ? "defeat" : ev.TeamModel.IsAllyTeamAllDefeated() ? "clear" : "go on")));
			return outcomes;
		}

		[Fact]
		public void StageTeamsJudgeTargetsAndFallWhenTheirLastFighterDies()
		{
			TeamManager teamManager = _MakeTeams();
			List<string> outcomes = _RecordDefeats();

			TeamModel heroes = teamManager.GetTeamModel("HEROES");
			Assert.Same(heroes, teamManager.GetHumanTeamModel());
			Assert.Equal(new Vector3(12, 0, 0), heroes.FirstEnemyTeamModel.BasePosition);
			Assert.Equal(new[] { "HEROES", "MOBS", "BOSS" }, teamManager.GetComponentsInChildren<TeamController>().Select(c => c.gameObject.name));
			// An ID that names no team gets the neutral default team.
			Assert.True(teamManager.GetTeamModel("STRAY").IsNeutral);

			CharacterModel knight = _Join<CharacterModel>(teamManager, "MAIN0", "HEROES");
			CharacterModel archer = _Join<CharacterModel>(teamManager, "MAIN1", "HEROES");
			CharacterModel slime = _Join<CharacterModel>(teamManager, "OBJ0", "MOBS");
			CharacterModel lord = _Join<CharacterModel>(teamManager, "OBJ1", "BOSS");

			// The default attack takes a living enemy, not a member of an allied team.
			var defaultAttack = new DefaultAttackProto();
			Assert.True(defaultAttack.TryValidateCasterTarget(knight, slime));
			Assert.False(defaultAttack.TryValidateCasterTarget(slime, lord));

			knight.Die(slime);
			Assert.Empty(outcomes);
			Assert.False(defaultAttack.TryValidateCasterTarget(slime, knight));
			archer.Die(lord);
			Assert.Equal(new[] { "HEROES:defeat" }, outcomes);

			// The mobs fall alone while their boss stands; the boss's fall clears the battle.
			slime.Die(null);
			lord.Die(null);
			Assert.Equal(new[] { "HEROES:defeat", "MOBS:go on", "BOSS:clear" }, outcomes);
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void SummonsAndOtherActorsDoNotKeepATeamAlive()
		{
			TeamManager teamManager = _MakeTeams();
			List<string> outcomes = _RecordDefeats();

			TeamModel heroes = teamManager.GetTeamModel("HEROES");
			CharacterModel knight = _Join<CharacterModel>(teamManager, "MAIN0", "HEROES");
			SummonedModel golem = _Join<SummonedModel>(teamManager, "SUMMON0", "HEROES");
			CharacterModel archer = _Join<CharacterModel>(teamManager, "MAIN1", "HEROES");
			var spark = new EffectModel();
			heroes.AddMemberActorModel(spark);
			spark.BindTeamModel(heroes);
			heroes.LeaderID = knight.ObjectID;

			// The leader's place passes to the next living fighter, as HumanTeamController asks.
			knight.Die(null);
			ActorModel nextLeader;
			Assert.True(heroes.TryGetNextLeaderModel(heroes.LeaderID, out nextLeader));
			Assert.Same(archer, nextLeader);

			archer.Die(null);
			Assert.Equal(new[] { "HEROES:defeat" }, outcomes);
			Assert.False(heroes.TryGetNextLeaderModel(archer.ObjectID, out nextLeader));

			// The summon sees its team fallen on its next tick and dies with it.
			Assert.True(golem.IsAlive);
			golem.UpdateTimeForAI(Engine.FrameTime);
			Assert.False(golem.IsAlive);
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void AMoveAtNoSpeedIsRefusedRatherThanRunAtNaN()
		{
			// The hex grid's scale, as the stage's HexConfigController makes it.
			DynamicSingleton<Telreto.HexConfig>.CreateInstance();
			var mover = new GameObject("Dasher").AddComponent<HexMover>();
			mover.InitCoord(HexCoord2.ZERO);
			// A skill's dash over 0 cells asks for speed 0 / 0.3 = 0, from a spot off the cell's centre.
			mover.transform.localPosition += new Vector3(0.5f, 0f, 0f);
			mover.TryStartMoving(HexCoord2.ZERO, 0f, EasingType.CubicEaseIn);
			Engine.Step();
			Engine.Step();

			Assert.False(float.IsNaN(mover.CurrentPosition.x));
			Assert.False(mover.IsMoving);
		}

		[Fact]
		public void GroundRecyclesFreedChunksAsTheCameraMoves()
		{
			var camera = new GameObject("Camera").AddComponent<Camera>();
			var slider = new GameObject("Ground").AddComponent<GroundSlider>();

			// The layer and its source chunk as a map lays them out: the chunk is 4 wide with a gap
			// of 1 to 3 on its left.
			var layerObject = new GameObject("Layer");
			layerObject.SetActive(false);
			layerObject.transform.parent = slider.transform;
			var chunk = new GameObject("Chunk").AddComponent<GroundChunk>();
			chunk.transform.parent = layerObject.transform;
			chunk.SetFitBounds(Vector3.zero, new Vector3(4, 1, 1));
			chunk.SetPadSizeRange(1, 3);
			var layer = layerObject.AddComponent<GroundLayer>();
			layer.BindSourceChunk(chunk);
			layerObject.SetActive(true);

			slider.AddLayer(layer);
			slider.SetRenderBounds(new Bounds(Vector3.zero, new Vector3(20, 10, 10)), 2f);
			slider.BindCamera(camera, camera.transform.localPosition);
			ObjectPool pool = layerObject.GetComponent<ObjectPool>();

			var made = new HashSet<GameObject>();
			var placed = new HashSet<float>();
			int maxActive = 0;
			for (int frame = 0; frame < 100; frame++)
			{
				camera.transform.localPosition += new Vector3(1, 0, 0);
				Engine.Step();

				GroundChunk[] shown = layerObject.GetComponentsInChildren<GroundChunk>().Where(c => c != chunk).ToArray();
				made.UnionWith(layerObject.GetComponentsInChildren<GroundChunk>(true).Where(c => c != chunk).Select(c => c.gameObject));
				placed.UnionWith(shown.Select(c => c.transform.localPosition.x));
				Assert.Equal(shown.Length, pool.ActiveCount);
				maxActive = Math.Max(maxActive, pool.ActiveCount);

				// The shown chunks cover the view, camera at x = frame + 1, from edge to edge.
				float left = frame + 1 - 10, right = frame + 1 + 10;
				Assert.True(shown.Min(c => c.LocalLeft) <= left && shown.Max(c => c.LocalRight) >= right);
			}

			// The ground went by in many more places than chunks were ever made: each new one on the
			// right is a chunk freed on the left.
			Assert.Equal(maxActive, made.Count);
			Assert.True(placed.Count > 2 * made.Count, placed.Count + " places from " + made.Count + " chunks");
			Assert.Empty(Engine.Errors);
		}
	}
}
