/*
 * Runs JSON tables, save data and config through the game's mapping code and checks the objects
 * that come out. Each test writes its resources into the TestEngine's folder before creating the
 * singleton or manager that reads them. Errors are read back from Engine.Errors and
 * Engine.Exceptions. The cases are nested protos with optional fields, required fields missing at
 * any depth, a save round trip through Marshall and Unmarshall, and a config merge that only
 * touches the fields the file names.
 */
using System;
using System.Linq;
using System.Text;
using Telreto;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Protos;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace ProjectD.Tests
{
	public class ObjectMapperTests : IDisposable
	{
		private readonly TestEngine _engine = new TestEngine();

		/// <summary>
		/// These growth stat fields are spliced into both runner objects below, so the runners
		/// differ only in the fields around them.
		/// </summary>
		const string GrowthStats = """
			"attack_overheat_cool": {"start_level_value": 2, "max_level_value": 1},
			"attack_overheat_count": {"start_level_value": 3, "max_level_value": 6},
			"skill_cool": {"start_level_value": 20, "max_level_value": 10},
			"skill_damage": {"start_level_value": 5, "max_level_value": 9},
			"line_overheat_cool": {"start_level_value": 1, "max_level_value": 0.5},
			"line_overheat_count": {"start_level_value": 2, "max_level_value": 4},
			"luck_prob": {"start_level_value": 0.1, "max_level_value": 0.3}
			""";

		[Fact]
		public void RunnerTableLoadsThroughRunGameTableManagerIntoNestedProtos()
		{
			// With $$$, only {{{...}}} is an interpolation hole, so single and double braces stay
			// literal JSON. runner_a gives body_scale as an array and fills most fields. runner_b
			// gives it as an x/y/z object and omits rental_price, sub_attack_infos and
			// skill_active_type.
			string runners = $$$"""
				{"runners": [
					{"runner_id": "runner_a", "sort_oder": 2, "spine_file_name": "kael", "spine_ani_prefix": "k_",
					 "price": 300, "body_scale": [1.5, 2, 1], "rental_price": 250,
					 "attack_info": {"DEFAULT": {"fx_name": "fx_shot", "ani_name": "attack", "hit_effect_name": "hit", "reach": 4.5},
					                 "UP": {"fx_name": "fx_up", "ani_name": "attack_up", "hit_effect_name": "hit_up", "penetrating": false}},
					 "sub_attack_infos": {"SKILL": [{"fx_name": "fx_s1", "ani_name": "s", "hit_effect_name": "h"},
					                                {"fx_name": "fx_s2", "ani_name": "s", "hit_effect_name": "h"}]},
					 "attack_damage": 12.5, "line_damage": 3, "knockback": 1.2,
					 "skill_info": {"skill_active_type": "MULTILINE", "skill_type": "TIME_BOMB", "affect_value_dict": {"radius": 2.5}},
					 {{{GrowthStats}}}},
					{"runner_id": "runner_b", "sort_oder": 1, "spine_file_name": "allena", "spine_ani_prefix": "a_",
					 "price": 0, "body_scale": {"x": 1, "y": 1, "z": 0.5},
					 "attack_info": {}, "attack_damage": 1, "line_damage": 1, "knockback": 1,
					 "skill_info": {"skill_type": "BASH"},
					 {{{GrowthStats}}}}
				]}
				""";
			_engine.WriteResource("RunGameText/runner_table.json", runners);
			var tableManager = StaticSingleton<RunGameTableManager>.CreateInstance();
			tableManager.LoadTables();

			Assert.Empty(Engine.Errors);
			// Only the runner table is written, yet the mission table comes back null without any
			// logged error.
			Assert.Null(tableManager.MissionTable);
			Assert.True(tableManager.RunnerTable.TryGetRunnerProto("runner_a", out RunnerProto runner));
			Assert.Equal(new Vector3(1.5f, 2f, 1f), runner.BodyScale);
			Assert.Equal(250, runner.RentalPrice);
			// The JSON has no rental_open_price, so 1000 is the value the proto keeps on its own.
			Assert.Equal(1000, runner.RentalOpenPrice);
			Assert.Equal(12.5f, runner.AttackDamage);
			Assert.Equal(4.5f, runner.AttackDict[AttackType.DEFAULT].Reach);
			Assert.False(runner.AttackDict[AttackType.UP].IsPenetrating);
			Assert.Equal(new[] { "fx_s1", "fx_s2" }, runner.SubAttackDict[AttackType.SKILL].Select(a => a.FxName));
			Assert.Equal(SkillActiveType.MULTILINE, runner.SkillProto.SkillActiveType);
			Assert.Equal(SkillHitType.TIME_BOMB, runner.SkillProto.SkillType);
			Assert.Equal(2.5f, runner.SkillProto.GetAffectValue("radius", 0f));
			// This is line_overheat_cool's max_level_value of 0.5 from GrowthStats, read back as
			// MaxValue.
			Assert.Equal(0.5f, runner.LineOverheatCool.MaxValue);

			// runner_b gives its scale as an object and leaves the optional fields to the proto.
			Assert.True(tableManager.RunnerTable.TryGetRunnerProto("runner_b", out RunnerProto other));
			Assert.Equal(new Vector3(1f, 1f, 0.5f), other.BodyScale);
			Assert.Empty(other.AttackDict);
			Assert.Equal(SkillActiveType.NONE, other.SkillProto.SkillActiveType);
			// An unknown runner id returns false instead of throwing.
			Assert.False(tableManager.RunnerTable.TryGetRunnerProto("runner_c", out _));
		}

		[Fact]
		public void RequiredFieldMissingIsLoggedWithItsKeyPathAndTableManagerFailsTheLoad()
		{
			// "characters" is missing, and so is "defence_point" of the nested stat: each is logged with
			// its key path, the table comes back null and the load reports Failed.
			string table = """{"starup_tables": {"hero_001": [{"health_point": 1, "attack_point": 2}]}}""";
			_engine.WriteResource("Text/Tables/Offline_Tables/character_table.json", table);
			StaticSingleton<AppConfig>.CreateInstance();
			LoadingStatus? status = null;
			TableManager tableManager = BehaviourSingleton<TableManager>.Instance;
			// AsyncLoadAllTables is a coroutine that reports through its callback. RunUntilIdle
			// drives it to the end, so status stays null if the callback never runs.
			tableManager.StartCoroutine(tableManager.AsyncLoadAllTables(result => status = result));
			Engine.RunUntilIdle();

			Assert.Equal(LoadingStatus.Failed, status);
			Assert.Null(tableManager.CharacterTable);
			// Each message names the type being mapped and the dotted key path with list indices.
			// For example, starup_tables.hero_001[0].defence_point is the first stat entry of
			// hero_001.
			Assert.Contains(Engine.Errors, e => e.Contains("CharacterTable") && e.Contains("key: characters "));
			Assert.Contains(Engine.Errors, e => e.Contains("CharStarUpStats") && e.Contains("key: starup_tables.hero_001[0].defence_point "));
			// Missing fields are logged as errors, not thrown.
			Assert.Empty(Engine.Exceptions);
		}

		[Fact]
		public void SaveGameMarshallsAndUnmarshallsToTheSameProto()
		{
			var data = new GPGSMutableData();
			// Cash is added as 20 and 7, which is read back below as a TotalCash of 27.
			data.AddMoney(1500);
			data.AddCash(20, 7);
			data.AddAP(RunGameMode.INFINITE, true, 3);
			// After this one use of normal AP, the loaded data reads 4 normal AP. The INFINITE AP
			// of 3 is unchanged.
			data.TryUseNormalAP();
			data.AddUnlockRunnerID("runner_001");
			data.AddRentRunner("runner_002", 4);
			data.AddCompleteMissionCount();
			data.SetAccountLevel(7, 12.25f);

			// Marshall produces bytes and Unmarshall reads them back. Matching ConvertToString
			// output covers the whole round trip, and InitByProto then rebuilds mutable data from
			// the proto.
			GPGSDataProto back = GPGSDataProto.Unmarshall(GPGSDataProto.Marshall(data));
			Assert.NotNull(back);
			Assert.True(back.IsValidVersion);
			Assert.Equal(data.ConvertToString(), back.ConvertToString());

			var loaded = new GPGSMutableData();
			loaded.InitByProto(back);
			Assert.Equal(1500, loaded.GameMoney);
			Assert.Equal(27, loaded.TotalCash);
			Assert.Equal(4, loaded.GetAP(RunGameMode.NORMAL, false));
			Assert.Equal(3, loaded.GetAP(RunGameMode.INFINITE, true));
			Assert.True(loaded.IsUnlockedRunner("runner_001"));
			Assert.Equal(4, loaded.GetRentCount("runner_002"));
			Assert.Equal(1, loaded.CompleteMissionCount);
			Assert.Equal(7, loaded.AccountLevel);
			Assert.Equal(12.25f, loaded.AccountExp);

			// A cut-off save is not JSON: the caller gets null, not a half-read proto.
			Assert.Null(GPGSDataProto.Unmarshall(Encoding.UTF8.GetBytes("{\"version_code\": ")));
		}

		[Fact]
		public void FrameworkManagerStartMergesOnlyTheConfigFieldsNamed()
		{
			// Only four fields are named: an int, a list, a min/max range and a dictionary keyed
			// by enum name.
			string config = """
				{"verbose_level": 3, "locales": ["en_US", "ja_JP"],
				 "default_camera_target_range": {"min": 2, "max": 6.5},
				 "face_to_attachment": {"Angry": "face_angry"}}
				""";
			_engine.WriteResource("Text/Configs/config.json", config);
			AppConfig appConfig = StaticSingleton<AppConfig>.CreateInstance();
			FrameworkManager frameworkManager = BehaviourSingleton<FrameworkManager>.Instance;
			// RunUntilIdle lets the FrameworkManager start finish, and its state must reach
			// SUCCEEDED before the fields mean anything.
			Engine.RunUntilIdle();

			Assert.Equal(BaseBehaviour.StartState.SUCCEEDED, frameworkManager.CurState);
			Assert.Equal(3, appConfig.VerboseLevel);
			// The verbose level also reaches DebugHelper, not just AppConfig.
			Assert.Equal(3, DebugHelper.VerboseLevel);
			Assert.Equal(new[] { "en_US", "ja_JP" }, appConfig.Locales);
			Assert.Equal(2f, appConfig.DefaultCameraTargetRange.MinValue);
			Assert.Equal(6.5f, appConfig.DefaultCameraTargetRange.MaxValue);
			Assert.Equal("face_angry", appConfig.FaceToAttachement[CharacterFaceType.Angry]);

			// Fields the file leaves out keep their values, Required or not.
			Assert.Equal(30, appConfig.OutGameFPS);
			Assert.Equal(1280, appConfig.FixedScreenWidth);
			Assert.Equal("ko_KR", appConfig.LocaleCode);
			Assert.Equal("World/Templates/DropTemplate", appConfig.DropTemplatePath);
			// ApiResponseSound keeps all seven entries even though the file never mentions it.
			Assert.Equal(7, appConfig.ApiResponseSound.Count);
			Assert.Empty(Engine.Errors);
		}

		public void Dispose()
		{
			_engine.Dispose();
		}
	}
}
