/*
 * Keeps a human team's leader and the world camera in step with character deaths, subscribing to
 * character-died events on wake and unsubscribing on destroy. When the dead character is this
 * team's leader, the team model picks the next leader. A death on any human team tells the camera
 * the membership changed. Binding a team model also hands it to the camera.
 */
using UnityEngine;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Types;

namespace Telreto.ProjectD.Content.Controllers
{
	public class HumanTeamController : TeamController
	{
		protected override void _OnAwake()
		{
			_RegisterEvents();
		}

		protected override void _OnDestroy()
		{
			_UnregisterEvents();
		}

		protected void _RegisterEvents()
		{
			ObjectEventManager.RegisterEvent<CharacterDiedObjectEvent>(_OnCharacterDied);
		}

		protected void _UnregisterEvents()
		{
			ObjectEventManager.UnregisterEvent<CharacterDiedObjectEvent>(_OnCharacterDied);
		}

		private void _OnCharacterDied(CharacterDiedObjectEvent actorRemoveEvent)
		{
			if (actorRemoveEvent.CharacterModel.ObjectID == TeamModel.LeaderID)
			{
				_TryChangeCurrentTeamLeader(TeamModel);
			}
			
			if (actorRemoveEvent.CharacterModel.TeamModel.IsHumanTeam)
			{
				WorldCameraController.TeamMemberChange(CharacterManager);
			}
		}

		public override void BindTeamModel(TeamModel teamModel)
		{
			base.BindTeamModel(teamModel);
		

			WorldCameraController.InitTeamModel(teamModel);
		}

		private bool _TryChangeCurrentTeamLeader(TeamModel teamModel)
		{
			ActorModel nextLeaderModel = null;
			// If no next leader is found, LeaderID keeps the dead character's ID and false is
			// returned; the caller ignores the result.
			if (teamModel.TryGetNextLeaderModel(teamModel.LeaderID, out nextLeaderModel))
			{
				teamModel.LeaderID = nextLeaderModel.ObjectID;
				return true;
			}

			return false;
		}
	}
}
