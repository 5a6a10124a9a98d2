using System.Collections.Generic;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Events;
using UnityEngine;

namespace Telreto.ProjectD.Framework.Models
{
    /// <summary>
    /// One side of a hex battle, mapped from an entry of the stage's "teams" list: which player
    /// drives it, which teams are its allies and enemies, and the base position its members move
    /// relative to. At run time it keeps its member actors in the order they were added, its
    /// leader and its focused character.
    /// </summary>
    [Mappable]
    public class TeamModel
    {
        /// <summary>
        /// The player ID of the player's own side; the team factory gives it HumanTeamController.
        /// </summary>
        private const string HUMAN_PLAYER_ID = "HUMAN";

        [MappingField("team_id", MappingFieldOption.Required)]
        private string _teamID = string.Empty;
        [MappingField("player_id", MappingFieldOption.Required)]
        private string _playerID = string.Empty;
        [MappingField("ally_team_ids", MappingFieldOption.Optional)]
        private List<string> _allyTeamIDs = new List<string>();
        [MappingField("enemy_team_ids", MappingFieldOption.Optional)]
        private List<string> _enemyTeamIDs = new List<string>();
        [MappingField("base_pos", MappingFieldOption.Optional)]
        private Vector3 _basePosition = Vector3.zero;

        private List<TeamModel> _allyTeamModels = new List<TeamModel>();
        private List<TeamModel> _enemyTeamModels = new List<TeamModel>();

        private List<ActorModel> _memberActorModels = new List<ActorModel>();

        private string _focusedCharObjID = string.Empty;
        private int _lineUpXCoord;
        private bool _isTeamDefeated;

        public TeamModel()
        {
        }

        public string TeamID
        {
            get { return _teamID; }
        }

        public string PlayerID
        {
            get { return _playerID; }
        }

        public string LeaderID { get; set; }

        /// <summary>
        /// Until a character is focused, the leader counts as focused.
        /// </summary>
        public string FocusedCharObjID
        {
            get
            {
                if (string.IsNullOrEmpty(_focusedCharObjID))
                {
                    return LeaderID;
                }
                return _focusedCharObjID;
            }
        }

        public bool IsHumanTeam
        {
            get { return _playerID == HUMAN_PLAYER_ID; }
        }

        /// <summary>
        /// A team that fights nobody, such as the default team of an actor whose team ID matches
        /// no team.
        /// </summary>
        public bool IsNeutral
        {
            get { return !HasEnemyTeam; }
        }

        /// <summary>
        /// Counts only the enemy teams found by BindTeamModels.
        /// </summary>
        public bool HasEnemyTeam
        {
            get { return _enemyTeamModels.Count > 0; }
        }

        public List<string> AllyTeamIDs
        {
            get { return _allyTeamIDs; }
        }

        public List<string> EnemyTeamIDs
        {
            get { return _enemyTeamIDs; }
        }

        /// <summary>
        /// Null when the team has no enemy team.
        /// </summary>
        public TeamModel FirstEnemyTeamModel
        {
            get
            {
                if (_enemyTeamModels.Count == 0)
                {
                    return null;
                }
                return _enemyTeamModels[0];
            }
        }

        public Vector3 BasePosition
        {
            get { return _basePosition; }
        }

        /// <summary>
        /// The X offset added to each member's start cell to give its line-up cell, as computed by
        /// the last SetLineupXCoord.
        /// </summary>
        public int LineUpXCoord
        {
            get { return _lineUpXCoord; }
        }

        /// <summary>
        /// Resets the battle state of the team: no members, not defeated, no focused character.
        /// </summary>
        public void Prepare()
        {
            _memberActorModels.Clear();
            _isTeamDefeated = false;
            _focusedCharObjID = string.Empty;
            _lineUpXCoord = 0;
        }

        /// <summary>
        /// Looks up the ally and enemy teams by ID; IDs that are not in the dictionary are left out.
        /// </summary>
        public void BindTeamModels(Dictionary<string, TeamModel> totalTeamModels)
        {
            _allyTeamModels = _FindTeamModels(totalTeamModels, _allyTeamIDs);
            _enemyTeamModels = _FindTeamModels(totalTeamModels, _enemyTeamIDs);
        }

        private static List<TeamModel> _FindTeamModels(Dictionary<string, TeamModel> totalTeamModels, List<string> teamIDs)
        {
            List<TeamModel> foundTeamModels = new List<TeamModel>();
            foreach (var teamID in teamIDs)
            {
                TeamModel foundTeamModel;
                if (totalTeamModels.TryGetValue(teamID, out foundTeamModel))
                {
                    foundTeamModels.Add(foundTeamModel);
                }
            }
            return foundTeamModels;
        }

        public bool IsEnemyTeamID(string teamID)
        {
            return _enemyTeamIDs.Contains(teamID);
        }

        #region members
        public void AddMemberActorModel(ActorModel actorModel)
        {
            _memberActorModels.Add(actorModel);
        }

        public void RemoveMemberActorModel(ActorModel actorModel)
        {
            _memberActorModels.Remove(actorModel);
        }

        /// <summary>
        /// Every actor added to the team, in the order added: characters, and also projectiles,
        /// effects and the like that carry the team ID.
        /// </summary>
        public IList<ActorModel> GetMemberActorList()
        {
            return _memberActorModels;
        }

        /// <summary>
        /// The member's index in GetMemberActorList, or -1 when no member has the object ID.
        /// </summary>
        public int GetMemberIndex(string objectID)
        {
            return _memberActorModels.FindIndex(member => member.IsObjectID(objectID));
        }

        /// <summary>
        /// The team's own fighters: characters that were not summoned. Summoned characters do not
        /// keep a team alive; they die with it.
        /// </summary>
        private static bool _IsFighter(ActorModel actorModel)
        {
            return actorModel is CharacterModel && !(actorModel is SummonedModel);
        }

        /// <summary>
        /// The first living fighter after the current leader in member order, going round to the
        /// start of the list.
        /// </summary>
        public bool TryGetNextLeaderModel(string currentLeaderID, out ActorModel nextLeaderModel)
        {
            int memberCount = _memberActorModels.Count;
            int leaderIndex = GetMemberIndex(currentLeaderID);
            for (int step = 1; step <= memberCount; step++)
            {
                ActorModel member = _memberActorModels[(leaderIndex + step + memberCount) % memberCount];
                if (_IsFighter(member) && member.IsAlive && !member.IsObjectID(currentLeaderID))
                {
                    nextLeaderModel = member;
                    return true;
                }
            }

            nextLeaderModel = null;
            return false;
        }

        /// <summary>
        /// Always raises the focus events, also when the character already had the focus, so the
        /// views can take the first focus.
        /// </summary>
        public void TryChangeFocusedActorModel(CharacterModel charModel)
        {
            _focusedCharObjID = charModel.ObjectID;

            ObjectEventManager.RaiseEvent(new FocusCharacteChangedObjectEvent(_focusedCharObjID));
            WindowEventManager.RaiseEvent(new FocusCharacterChangedWindowEvent(_focusedCharObjID));
        }

        /// <summary>
        /// Takes the offset of the living fighter that has moved furthest along X from its start
        /// cell, so the others line up beside it. With no living fighter the offset is 0.
        /// </summary>
        public void SetLineupXCoord()
        {
            bool hasLivingFighter = false;
            int lineUpXCoord = 0;
            foreach (var member in _memberActorModels)
            {
                if (!_IsFighter(member) || !member.IsAlive)
                {
                    continue;
                }

                CharacterModel charModel = member as CharacterModel;
                int movedXCoord = charModel.CurrentCoord.X - charModel.GetLineUpCoord(0).X;
                if (!hasLivingFighter || movedXCoord > lineUpXCoord)
                {
                    lineUpXCoord = movedXCoord;
                }
                hasLivingFighter = true;
            }
            _lineUpXCoord = lineUpXCoord;
        }
        #endregion

        #region defeat
        /// <summary>
        /// Marks the team defeated whatever its members' state.
        /// </summary>
        public void OnTeamDefeated()
        {
            _isTeamDefeated = true;
        }

        /// <summary>
        /// Defeated once OnTeamDefeated was called, or while none of its fighters is alive.
        /// </summary>
        public bool IsTeamDefeated()
        {
            if (_isTeamDefeated)
            {
                return true;
            }

            foreach (var member in _memberActorModels)
            {
                if (_IsFighter(member) && member.IsAlive)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True when this team and every ally team bound by BindTeamModels are defeated.
        /// </summary>
        public bool IsAllyTeamAllDefeated()
        {
            if (!IsTeamDefeated())
            {
                return false;
            }

            foreach (var allyTeamModel in _allyTeamModels)
            {
                if (!allyTeamModel.IsTeamDefeated())
                {
                    return false;
                }
            }
            return true;
        }
        #endregion
    }
}
