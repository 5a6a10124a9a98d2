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
	/// The hex battle as the InGame scene plays it from the host: started alone, it loads the tables and
	/// the offline stage and plays to its end; the rules it rests on (a defeated team ends it for the
	/// right side, the time limit, damage and death, action points charged by the turn bar); pause.
	/// </summary>
	public class BattleTests : IDisposable
	{
		private readonly TestEngine _engine = new TestEngine();

		public void Dispose()
		{
			_engine.Dispose();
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
			_engine.Click("BUTTON:_YesButton");
			Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectsOfType<InGameAppController>().Length == 0, 30 * 10));
		}
	}
}
