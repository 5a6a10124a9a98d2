/*
 * Keeps the battle's teams. It indexes team models by ID, builds one controller object per team
 * under this manager and raises defeat events. MakeTeams fills the index, and the ID and
 * human-team lookups read it, falling back to a shared default model. Defeat is raised when a
 * character's death leaves its team defeated, or when a caller declares the human or enemy side
 * beaten.
 */
using System.Collections.Generic;

using UnityEngine;

using Telreto.ProjectD.Content.Events;

namespace Telreto.ProjectD.Framework.Managers {
    using Models;
    using Events;
    using Factories;
    using Controllers;

    public class TeamManager :WorldObjectManager {
        List<TeamController> _totalTeamControllers = new List<TeamController>();

        Dictionary<string, TeamModel> _teamIDModelDict = new Dictionary<string, TeamModel>();
        /// <summary>
        /// Returned by both lookups on a miss, so callers always get a model; every miss shares
        /// this one instance.
        /// </summary>
        TeamModel _defaultTeamModel = new TeamModel();

        protected override void _RegisterEvents () {
            ObjectEventManager.RegisterEvent<CharacterDiedObjectEvent> (_OnCharacterDead);
        }

        protected override void _UnregisterEvents () {
            ObjectEventManager.UnregisterEvent<CharacterDiedObjectEvent> (_OnCharacterDead);
        }

        /// <summary>
        /// Checks only the dead character's own team; a defeated team is announced on both the
        /// object and the window event channels.
        /// </summary>
        void _OnCharacterDead (CharacterDiedObjectEvent charDiedEvent) {
            CharacterModel charModel = charDiedEvent.CharacterModel;
            TeamModel teamModel = charModel.TeamModel;
            if (teamModel.IsTeamDefeated ()) {
                ObjectEventManager.RaiseEvent (new TeamDefeatedObjectEvent (teamModel));
                WindowEventManager.RaiseEvent (new TeamDefeatedWindowEvent (teamModel));
            }
        }

        /// <summary>
        /// Works in three passes. Every team is indexed first, so BindTeamModels sees the complete
        /// dictionary; then the controllers are built. Dictionary.Add throws on a TeamID that is
        /// already present, including one added by an earlier call.
        /// </summary>
        public void MakeTeams (List<TeamModel> totalTeamModels) {
            foreach (var eachTeamModel in totalTeamModels) {
                _teamIDModelDict.Add (eachTeamModel.TeamID, eachTeamModel);
            }

            foreach (var eachTeamModel in totalTeamModels) {
                eachTeamModel.BindTeamModels (_teamIDModelDict);
            }

            foreach (var eachTeamModel in totalTeamModels) {
                // Each team gets its own GameObject, named after its TeamID and parented to this
                // manager's transform.
                GameObject teamObject = new GameObject ();
                teamObject.name = eachTeamModel.TeamID;
                teamObject.transform.parent = CachedTransform;

                TeamController teamController = BehaviourSingleton<TeamFactory>.Instance.AddTeamController (teamObject, eachTeamModel.PlayerID);

                teamController.BindWorldStageControllable (WorldStageControllable);
                teamController.BindTeamModel (eachTeamModel);

                _totalTeamControllers.Add (teamController);
            }

        }

        public TeamModel GetTeamModel (string teamID) {
            TeamModel findTeam;
            if (_teamIDModelDict.TryGetValue (teamID, out findTeam)) {
                return findTeam;
            }
            return _defaultTeamModel;
        }

        /// <summary>
        /// Returns the first human team in dictionary order, or the default model if no team is
        /// human.
        /// </summary>
        public TeamModel GetHumanTeamModel () {
            foreach (var eachTeamModel in _teamIDModelDict.Values) {
                if (eachTeamModel.IsHumanTeam) {
                    return eachTeamModel;
                }
            }
            return _defaultTeamModel;
        }

        /// <summary>
        /// Marks every human team defeated and raises both events for each one; OnEnemyTeamDefeated
        /// does the same for every non-human team.
        /// </summary>
        public void OnHumanTeamDefeated () {
            foreach (var eachTeamModel in _teamIDModelDict.Values) {
                if (eachTeamModel.IsHumanTeam) {
                    eachTeamModel.OnTeamDefeated ();
                    ObjectEventManager.RaiseEvent (new TeamDefeatedObjectEvent (eachTeamModel));
                    WindowEventManager.RaiseEvent (new TeamDefeatedWindowEvent (eachTeamModel));
                }
            }
        }

        public void OnEnemyTeamDefeated () {
            foreach (var eachTeamModel in _teamIDModelDict.Values) {
                if (!(eachTeamModel.IsHumanTeam)) {
                    eachTeamModel.OnTeamDefeated ();
                    ObjectEventManager.RaiseEvent (new TeamDefeatedObjectEvent (eachTeamModel));
                    WindowEventManager.RaiseEvent (new TeamDefeatedWindowEvent (eachTeamModel));
                }

            }
        }

    }

}
