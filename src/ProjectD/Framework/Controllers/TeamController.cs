/*
 * Keeps a bound team model and answers whether a team ID is on its ally or enemy list. It also
 * exposes the team's ID and the character manager and camera controller taken from the world stage
 * binding. BindTeamModel has to run before any member that reads TeamModel, because those members
 * dereference it without a null check.
 */
using UnityEngine;

using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Interfaces;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.States;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Tables;

namespace Telreto.ProjectD.Framework.Controllers
{
    // 팀 컨트롤러
    public class TeamController : WorldObjectController
    {
        public TeamController() : base()
        {
            // Do Nothing
        }

        public virtual void BindTeamModel(TeamModel teamModel)
        {
            TeamModel = teamModel;
        }

        /// <summary>
        /// A team ID that appears in neither the ally nor the enemy collection counts as neither,
        /// so the two checks are not complements of each other.
        /// </summary>
        protected bool _IsAllyTeamID(string teamID)
        {
            return TeamModel.AllyTeamIDs.Contains(teamID);
        }

        protected bool _IsEnemyTeamID(string teamID)
        {
            return TeamModel.EnemyTeamIDs.Contains(teamID);
        }

        public TeamModel TeamModel { get; private set; }
        public string TeamID => TeamModel.TeamID;
        public CharacterManager CharacterManager => WorldStageControllable.CharacterManager;
        public WorldCameraController WorldCameraController => WorldStageControllable.WorldCameraController;
    }
}
