/*
 * Tracks which characters are heading for which target and uses that record to pick attack
 * targets. Target-bind events update a dictionary keyed by object ID, whose TargetingInfo entries
 * list each object's melee and ranged approachers, and character deaths erase the dead character
 * from it. TrySelectInteractableTarget picks a target in priority order: the taunt target, then
 * the closest ally when confused, then the current target if still valid, then a team-specific
 * search. Every candidate passes _ValidateTargetable, which uses IsTargetableObject to cap how
 * many approachers one target can collect.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.States;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Controllers;

using CharacterController = Telreto.ProjectD.Framework.Controllers.CharacterController;

namespace Telreto.ProjectD.Framework.Managers
{
    public class CharacterTargetingManager : WorldObjectManager
    {
        /// <summary>
        /// Maps an object ID to the record of who is approaching that object and what that object
        /// itself targets. Entries are created lazily by _OnCharacterTargetBind; an ID with no
        /// entry reads as zero approachers.
        /// </summary>
        private Dictionary<string, TargetingInfo> _targetingDict = new Dictionary<string, TargetingInfo>();

        public CharacterTargetingManager() : base() {}

        /// <summary>
        /// Returns true when the approacher is already listed on the candidate, so a character that
        /// is already committed never gets turned away by the cap. Otherwise the approacher's own
        /// ApproachableLimit is raised to a floor based on the ratio of forces, and the candidate's
        /// approacher count of the same kind (melee or ranged) must stay below it.
        /// </summary>
        public bool IsTargetableObject(CharacterModel approachingModel, string candidateTargetObjID)
        {

            string approachingObjID = approachingModel.ObjectID;
            int approachableLimit = approachingModel.ApproachableLimit;
            bool isMelee = approachingModel.IsMelee;

            if (Contains(candidateTargetObjID, approachingObjID))
            {
                return true;
            }


            CharacterManager characterManager = WorldStageControllable.CharacterManager;
            // Counts CurrentWaveEnemies, while humanLeft counts only living human-team actors.
            float enemyLeft = characterManager.CurrentWaveEnemies.Count;
            float humanLeft = characterManager.TotalActorControllers.Where(ctrl => ctrl.ActorModel.TeamModel.IsHumanTeam && ctrl.ActorModel.IsAlive).Count();
            int clampMin = 0;
            // The floor is ceil(own side / other side). For example, a human caster with 5 humans
            // alive against 2 enemies gives ceil(2.5) = 3. A limit of 1 is then raised to 3, so
            // three human melee attackers may share one enemy.
            if (approachingModel.TeamModel.IsHumanTeam)
            {
                clampMin = Mathf.CeilToInt(humanLeft / enemyLeft);
            }
            else
            {
                clampMin = Mathf.CeilToInt(enemyLeft / humanLeft);
            }
            approachableLimit = Mathf.Max(approachableLimit, clampMin);

            // Melee and ranged approachers are capped separately. A melee caster is only compared
            // against other melee approachers, and a ranged caster only against ranged ones.
            int approachCount = (isMelee == true) ? MeleeApproacherCount(candidateTargetObjID) : RangeApproacherCount(candidateTargetObjID);
            if (approachCount < approachableLimit)
            {
                return true;
            }

            return false;
        }

        public int MeleeApproacherCount(string candidateObjID)
        {
            if (!_targetingDict.ContainsKey(candidateObjID))
            {
                return 0;
            }

            return _targetingDict[candidateObjID].MeleeApproacherCount;
        }

        public int RangeApproacherCount(string candidateObjID)
        {
            if (!_targetingDict.ContainsKey(candidateObjID))
            {
                return 0;
            }

            return _targetingDict[candidateObjID].RangeApproacherCount;
        }

        /// <summary>
        /// Here candidateID names the entry to look in and targetID the approacher to look for. The
        /// result is true when targetID is currently bound to candidateID as a melee or ranged
        /// approacher.
        /// </summary>
        public bool Contains(string candidateID, string targetID)
        {
            if (!_targetingDict.ContainsKey(candidateID))
            {
                return false;
            }

            return _targetingDict[candidateID].Contains(targetID);
        }

        /// <summary>
        /// Checks in a fixed priority. A taunt target wins only while it is alive, and otherwise
        /// the search falls through. A confused caster only ever looks among its own team. A living
        /// current target is kept if it still validates. Otherwise human-team casters and other
        /// casters use different searches.
        /// </summary>
        public bool TrySelectInteractableTarget(CharacterModel casterCharModel, out CharacterModel targetCharModel)
        {
            if (casterCharModel.IsTaunted())
            {
                CharacterManager characterManager = WorldStageControllable.CharacterManager;
                CharacterController tauntTargetCtrl;
                if (characterManager.TryGetCtrl(casterCharModel.TauntTargetObjectID, out tauntTargetCtrl) &&
                    tauntTargetCtrl.CharacterModel.IsAlive)
                {
                    targetCharModel = tauntTargetCtrl.CharacterModel;
                    return true;
                }
            }

            if (casterCharModel.IsConfused())
            {
                targetCharModel = null;
                // Returns false when no ally validates, and never falls back to enemies.
                if (_TrySelectClosestAllyTarget(casterCharModel, out targetCharModel))
                {
                    return true;
                }

                return false;
            }

            if (casterCharModel.IsTargetActorAlive)
            {
                CharacterModel targetActorModel = casterCharModel.TargetActorModel as CharacterModel;
                if (_ValidateTargetable(casterCharModel, targetActorModel))
                {
                    targetCharModel = targetActorModel;
                    return true;
                }
            }

            if (casterCharModel.TeamModel.IsHumanTeam)
            {
                return _TrySelectHumanCasterTarget(casterCharModel, out targetCharModel);
            }

            return _TrySelectEnemyCasterTarget(casterCharModel, out targetCharModel);
        }

        /// <summary>
        /// Splits the current wave's enemies into those already bound to approach this caster and
        /// the rest. It tries the closest valid one from the first group, so a human character
        /// answers whoever is coming at it before picking a fresh enemy.
        /// </summary>
        private bool _TrySelectHumanCasterTarget(CharacterModel casterCharModel, out CharacterModel targetCharModel)
        {
            CharacterManager characterManager = WorldStageControllable.CharacterManager;
            List<CharacterModel> enemyTeamModelList = characterManager.CurrentWaveEnemies;
            if (enemyTeamModelList.Count == 0)
            {
                targetCharModel = null;
                return false;
            }

            // Contains is called with the caster as the entry, so the key is true when that enemy
            // appears among the caster's approachers.
            Dictionary<bool, List<CharacterModel>> separatedDict = enemyTeamModelList.GroupBy(charModel => Contains(casterCharModel.ObjectID, charModel.ObjectID)).ToDictionary(x => x.Key, x => x.ToList());

            List<CharacterModel> applyTargetingAppliedModelList = new List<CharacterModel>();
            List<CharacterModel> applyTargetingNotAppliedModelList = new List<CharacterModel>();
            if (separatedDict.TryGetValue(true, out applyTargetingAppliedModelList))
            {
                if (_TryGetClosestTarget(casterCharModel, applyTargetingAppliedModelList, out targetCharModel))
                {
                    return true;
                }
            }

            if (separatedDict.TryGetValue(false, out applyTargetingNotAppliedModelList))
            {
                if (_TryGetClosestTarget(casterCharModel, applyTargetingNotAppliedModelList, out targetCharModel))
                {
                    return true;
                }
            }

            targetCharModel = null;
            return false;
        }

        /// <summary>
        /// Candidates are every actor whose team ID differs from the caster's. TargetSelectRule
        /// picks either distance or TeamIndex order, and any other rule yields no target.
        /// </summary>
        private bool _TrySelectEnemyCasterTarget(CharacterModel casterCharModel, out CharacterModel targetCharModel)
        {
            CharacterManager characterManager = WorldStageControllable.CharacterManager;
            IList<ActorController> targetActorControllerList = characterManager.TotalActorControllers;
            List<CharacterModel> enemyTeamModelList = targetActorControllerList.Where(ctrl => !ctrl.ActorModel.IsTeamID(casterCharModel.TeamID)).Select(ctrl => ctrl.ActorModel as CharacterModel).ToList();
            switch (casterCharModel.TargetSelectRule)
            {
                case TargetSelectRule.NEAREST:
                    if (_TryGetClosestTarget(casterCharModel, enemyTeamModelList, out targetCharModel))
                    {
                        return true;
                    }
                    break;
                case TargetSelectRule.PREFER_SMALLER_TEAM_INDEX:
                    if (_TryGetSlotOrderTarget(casterCharModel, true, enemyTeamModelList, out targetCharModel))
                    {
                        return true;
                    }
                    break;
                case TargetSelectRule.PREFER_BIGGER_TEAM_INDEX:
                    if (_TryGetSlotOrderTarget(casterCharModel, false, enemyTeamModelList, out targetCharModel))
                    {
                        return true;
                    }
                    break;
                default:
                    break;
            }

            targetCharModel = null;
            return false;
        }

        /// <summary>
        /// Candidates are every actor on the caster's own team. The caster itself is dropped by the
        /// object-ID check in _ValidateTargetable.
        /// </summary>
        private bool _TrySelectClosestAllyTarget(CharacterModel casterCharModel, out CharacterModel targetCharModel)
        {
            CharacterManager characterManager = WorldStageControllable.CharacterManager;
            IList<ActorController> targetActorControllerList = characterManager.TotalActorControllers;
            List<CharacterModel> allyTeamModelList = targetActorControllerList.Where(ctrl => ctrl.ActorModel.IsTeamID(casterCharModel.TeamID)).Select(ctrl => ctrl.ActorModel as CharacterModel).ToList();

            if (_TryGetClosestTarget(casterCharModel, allyTeamModelList, out targetCharModel))
            {
                return true;
            }

            targetCharModel = null;
            return false;
        }

        /// <summary>
        /// Rejects candidates in order: dead, the caster itself, RESTING, under attacked-ban, over
        /// the approacher cap, and finally unreachable. The cheap model checks run before the map
        /// query.
        /// </summary>
        private bool _ValidateTargetable(CharacterModel casterModel, CharacterModel candidateModel)
        {

            if (candidateModel.IsAlive == false)
            {
                return false;
            }


            if (casterModel.IsObjectID(candidateModel.ObjectID))
            {
                return false;
            }

            if (candidateModel.IsInStateIDs(ActorState.RESTING))
            {
                return false;
            }

            if (candidateModel.IsUnderAttackedBan())
            {
                return false;
            }

            if (!IsTargetableObject(casterModel, candidateModel.ObjectID))
            {
                return false;
            }

            HexMapManager mapManager = WorldStageControllable.MapManager;
            // The reachability check runs only when the candidate's coordinate reports as
            // occupied. It asks the map whether the caster can approach that coordinate within its
            // default attack range.
            if (mapManager.IsOccupied(candidateModel.CurrentCoord, string.Empty))
            {
                if (!mapManager.IsApproachableCoord(casterModel.ObjectID, casterModel.CurrentCoord, candidateModel.CurrentCoord, 2, casterModel.DefaultAttackRange))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Among valid candidates it keeps the smallest EstimateDistance. On a tie it prefers a
        /// moving or approaching candidate over a stationary one. When both have the same moving
        /// state, it takes the lower HealthPoint.
        /// </summary>
        private bool _TryGetClosestTarget(CharacterModel casterCharModel, List<CharacterModel> candidateList, out CharacterModel targetCharModel)
        {
            targetCharModel = null;

            int closetDist = int.MaxValue;
            bool isCandidateMoving = false;
            float prevCharHP = float.MaxValue;
            HexCoord2 casterCoord = casterCharModel.CurrentCoord;

            foreach (CharacterModel candidateModel in candidateList)
            {

                if (!_ValidateTargetable(casterCharModel, candidateModel))
                {
                    continue;
                }


                int candidateDist = casterCoord.EstimateDistance(candidateModel.CurrentCoord);
                bool isBuilderMoving = candidateModel.IsInStateIDs(CharacterState.MOVING, CharacterState.APPROACHING);
                float candidateCharHP = candidateModel.HealthPoint;
                // A strictly closer candidate replaces the current pick regardless of movement or
                // health.
                if (candidateDist < closetDist)
                {
                    closetDist = candidateDist;
                    isCandidateMoving = isBuilderMoving;
                    prevCharHP = candidateCharHP;
                    targetCharModel = candidateModel;
                }
                else if (candidateDist == closetDist)
                {

                    // Example: pick A is at distance 3, stationary, HP 50. B at distance 3 and
                    // moving replaces it here. C at distance 3, moving, HP 40 then replaces B in
                    // the next branch. A later stationary candidate at distance 3 never displaces
                    // a moving pick.
                    if (isCandidateMoving == false &&
                        isBuilderMoving == true)
                    {

                        closetDist = candidateDist;
                        isCandidateMoving = isBuilderMoving;
                        prevCharHP = candidateCharHP;
                        targetCharModel = candidateModel;
                    }
                    else if (isCandidateMoving == isBuilderMoving &&
                             candidateCharHP < prevCharHP)
                    {

                        closetDist = candidateDist;
                        isCandidateMoving = isBuilderMoving;
                        prevCharHP = candidateCharHP;
                        targetCharModel = candidateModel;
                    }
                }
            }

            return (targetCharModel != null);
        }

        /// <summary>
        /// Returns the first valid candidate after ordering by TeamIndex. preferSmall true means
        /// ascending and false means descending.
        /// </summary>
        private bool _TryGetSlotOrderTarget(CharacterModel casterCharModel, bool preferSmall, List<CharacterModel> candidateList, out CharacterModel targetCharModel)
        {
            targetCharModel = null;

            if (candidateList == null || candidateList.Count == 0)
            {
                return false;
            }

            // Sorts candidateList in place. It is the freshly built list from
            // _TrySelectEnemyCasterTarget. List.Sort is not stable, so the order among equal
            // TeamIndex values is unspecified.
            candidateList.Sort((a, b) => {
                if (preferSmall)
                {
                    return a.TeamIndex.CompareTo(b.TeamIndex);
                }

                return b.TeamIndex.CompareTo(a.TeamIndex);
            });

            foreach (CharacterModel  candidateCharModel in candidateList)
            {
                if (!_ValidateTargetable(casterCharModel, candidateCharModel))
                {
                    continue;
                }

                targetCharModel = candidateCharModel;
                break;
            }

            return (targetCharModel != null);
        }

        protected override void _RegisterEvents()
        {
            ObjectEventManager.RegisterEvent<CharacterTargetBindObjectEvent>(_OnCharacterTargetBind);
            ObjectEventManager.RegisterEvent<CharacterDiedObjectEvent>(_OnCharacterDied);
        }

        protected override void _UnregisterEvents()
        {
            ObjectEventManager.UnregisterEvent<CharacterTargetBindObjectEvent>(_OnCharacterTargetBind);
            ObjectEventManager.UnregisterEvent<CharacterDiedObjectEvent>(_OnCharacterDied);
        }

        /// <summary>
        /// Moves the binding character from its previous target's approacher list to its new
        /// target's list and records the new target on its own entry.
        /// </summary>
        private void _OnCharacterTargetBind(CharacterTargetBindObjectEvent ev)
        {
            string objID = ev.ObjectID;
            string prevTargetObjID = ev.PrevTargetObjectID;
            string newTargetObjID = ev.NewTargetObjectID;

            // All three entries are created before the controller lookup, so they exist even when
            // the lookup fails and the method returns early.
            if (!_targetingDict.ContainsKey(objID))
            {
                _targetingDict.Add(objID, new TargetingInfo(objID));
            }
            if (!_targetingDict.ContainsKey(prevTargetObjID))
            {
                _targetingDict.Add(prevTargetObjID, new TargetingInfo(prevTargetObjID));
            }

            if (!_targetingDict.ContainsKey(newTargetObjID))
            {
                _targetingDict.Add(newTargetObjID, new TargetingInfo(newTargetObjID));
            }

            CharacterManager characterManager = WorldStageControllable.CharacterManager;
            CharacterController characterController;
            if (!characterManager.TryGetCtrl(objID, out characterController))
            {
                return;
            }

            // Detach runs before Attach. When the previous and new targets are the same ID, the
            // character therefore ends up attached rather than removed.
            _targetingDict[objID].SetTargetObjectID(newTargetObjID);
            _targetingDict[prevTargetObjID].DetachApproacher(objID);
            // The melee flag chosen here decides which list the character joins, and that list is
            // the one IsTargetableObject counts against.
            _targetingDict[newTargetObjID].AttachApproacher(objID, characterController.CharacterModel.IsMelee);

        }

        /// <summary>
        /// First drops the dead character's own entry, along with everyone approaching it. It then
        /// removes the character from every other entry's approacher lists, so it no longer counts
        /// toward any cap.
        /// </summary>
        private void _OnCharacterDied(CharacterDiedObjectEvent ev)
        {
            string objID = ev.CharacterModel.ObjectID;

            if (_targetingDict.ContainsKey(objID))
            {
                _targetingDict.Remove(objID);
            }

            foreach (var pair in _targetingDict)
            {
                pair.Value.DetachApproacher(objID);
            }
        }

    }

    /// <summary>
    /// Per-object record of its chosen target and its approachers, split into melee and ranged
    /// lists of object IDs.
    /// </summary>
    internal class TargetingInfo
    {
        private List<string> _meleeApproachers = new List<string>();
        private List<string> _rangeApproachers = new List<string>();

        public TargetingInfo(string objectID)
        {
            ObjectID = objectID;
        }

        public string ObjectID { get; private set;}
        public string TargetObjectID { get; private set; }

        public int MeleeApproacherCount
        {
            get
            {
                return _meleeApproachers.Count;
            }
        }

        public int RangeApproacherCount
        {
            get
            {
                return _rangeApproachers.Count;
            }
        }

        public void SetTargetObjectID(string targetObjID)
        {
            TargetObjectID = targetObjID;
        }

        /// <summary>
        /// Adds the ID to only the list matching isMelee, and ignores the call when the ID is
        /// already in that list.
        /// </summary>
        public void AttachApproacher(string approachingObjID, bool isMelee)
        {
            if (isMelee)
            {
                if (!_meleeApproachers.Contains(approachingObjID))
                {
                    _meleeApproachers.Add(approachingObjID);
                }
            }
            else
            {
                if (!_rangeApproachers.Contains(approachingObjID))
                {
                    _rangeApproachers.Add(approachingObjID);
                }
            }
        }

        /// <summary>
        /// Clears the ID from both lists, so it works without knowing whether the approacher was
        /// melee or ranged.
        /// </summary>
        public void DetachApproacher(string approachingObjID)
        {
            _meleeApproachers.RemoveAll(objID => objID.Equals(approachingObjID));
            _rangeApproachers.RemoveAll(objID => objID.Equals(approachingObjID));
        }

        public bool Contains(string approachingObjID)
        {
            return _meleeApproachers.Contains(approachingObjID) || _rangeApproachers.Contains(approachingObjID);
        }
    }

}
