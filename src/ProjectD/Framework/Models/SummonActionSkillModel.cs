/*
 * Summons characters into free hex cells next to the caster as an action skill. TryPrepare loads
 * the summon stat and reads the animation name and effect ID from skill data. The play coroutine
 * shows the animation and emphasis, then runs _SummonCharacters SummonCount times on the caster's
 * controller, finishing each one before the next starts. Each summon picks a random entry from the
 * stat's ID and level lists and gets a cell from _TryGetSummonPosition. It then builds a
 * SummonedModel bound to the caster's team, registers it with the character manager and starts its
 * auto skills. The _summonCount field lasts across calls and gives each summon its object ID
 * suffix.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Views;
using Telreto.ProjectD.Framework.States;
using CharacterController = Telreto.ProjectD.Framework.Controllers.CharacterController;
namespace Telreto.ProjectD.Framework.Models
{
    public class SummonActionSkillModel : ActionSkillModel
    {
        /// <summary>
        /// Filled by TryPrepare; _OnPlayActionSkill and _SummonCharacters read it without a null
        /// check, so TryPrepare must have succeeded before the skill is played.
        /// </summary>
        SummonSkillStat _skillStat;
        string _summonAnimationName = string.Empty;
        string _summonEffectID = string.Empty;
        /// <summary>
        /// Counts summons that reached the end of _SummonCharacters on this skill instance and is
        /// appended to the caster's object ID. It is never reset, so it keeps growing across casts.
        /// </summary>
        int _summonCount = 0;

        /// <summary>
        /// Neighbour directions for placing a summon: this set is used when the caster's front
        /// direction has a positive x, and the other set otherwise. The order matters because the
        /// first free cell wins.
        /// </summary>
        protected DirectionType[] leftDirections = {
            DirectionType.WEST,
            DirectionType.NORTH_WEST,
            DirectionType.SOUTH_WEST
        };
        protected DirectionType[] rightDirections = {
            DirectionType.EAST,
            DirectionType.NORTH_EAST,
            DirectionType.SOUTH_EAST
        };

        public override bool TryPrepare()
        {
            if (!_TryGetSkillStat(out _skillStat)) {
                return false;
            }

            // The skill targets the caster itself, because a summon needs no enemy target.
            SearchInfo.IsTargetOwnSelf = true;
            // If either key is missing from the skill-type data, preparation fails before
            // base.TryPrepare runs.
            if (!_TryGetSkillTypeData("summon_animation_name", out _summonAnimationName)) {
                return false;
            }
            if (!_TryGetSkillTypeEffectID("summon_effect_id", out _summonEffectID)) {
                return false;
            }

            return base.TryPrepare();
        }

        public override void ChoiceAutoActionTarget(CharacterManager charManager, CharacterModel casterCharModel, out Vector3 groundPos, out List<string> targetObjIDs, out List<string> subTargetObjIDs)
        {
            // Auto targeting anchors the skill at the caster's position and returns empty,
            // non-null target lists.
            groundPos = casterCharModel.CurrentPosition;
            targetObjIDs = new List<string>();
            subTargetObjIDs = new List<string>();
        }

        protected override IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo)
        {
            CharacterModel charModel = playInfo.CharModel;
            CharacterView charView = playInfo.CharView;
            CharacterManager charManager = playInfo.WorldStageControllable.CharacterManager;
            HexMapManager hexMapManager = playInfo.WorldStageControllable.MapManager;

            charView.PlaySkillAnimation(_summonAnimationName);
            yield return _StartSkillEmphasis(playInfo, "main_angry");
            yield return _EndSkillEmphasis(playInfo, 0.25f);

            CharacterController charCtrl;
            // The caster's controller hosts the summon coroutines, so nothing is summoned without
            // it.
            if (!charManager.TryGetCtrl(charModel.ObjectID, out charCtrl)) {
                yield break;
            }
            // Summons run one after another. A summon that finds no table data or no free cell
            // ends only its own coroutine, and the loop goes on to the next one.
            for (int i = 0; i < _skillStat.SummonCount; ++i) { 
                yield return charCtrl.StartCoroutine(_SummonCharacters(charModel, charManager, hexMapManager));
            }
        }

        IEnumerator _SummonCharacters(CharacterModel casterCharModel, CharacterManager charManager, HexMapManager mapManager)
        {
            int IndexCount = _skillStat.SummonCharIDs.Count; 
            System.Random random = new System.Random();
            // Next excludes its upper bound, so the index lies in 0..Count-1. SummonCharIDs must
            // not be empty, and SummonCharLvs is read at the same index, so it must be at least as
            // long. Example: with three IDs, index 2 pairs the third ID with the third level.
            int summonIndex = random.Next(0, IndexCount);
            string summonCharID = _skillStat.SummonCharIDs[summonIndex];
            int summonLv = _skillStat.SummonCharLvs[summonIndex];
            CharacterTable charTable = BehaviourSingleton<TableManager>.Instance.CharacterTable;
            CharStarUpStats charStarUpStats = null;
            // Growth values come from level 1 of the table and are scaled up to summonLv later by
            // ApplyLevelStat.
            if (!charTable.TryGetCharacterLevelStat(summonCharID, 1, out charStarUpStats)) {
                yield break;
            }
            CharacterProto charProto = null;
            if (!charTable.TryGetCharacterProto(summonCharID, out charProto)) {
                yield break;
            }

            Vector3 summonPos = Vector3.zero;
            if (!_TryGetSummonPosition(casterCharModel, mapManager, out summonPos)) {
                yield break;
            }

            SummonedModel summonCharModel = new SummonedModel();
            summonCharModel.CharacterID = summonCharID;
            summonCharModel.BindSummonerModel(casterCharModel, this.ActionSkillID);
            summonCharModel.BindCharacterProto(charProto);
            summonCharModel.BindTeamID(casterCharModel.TeamID);
            summonCharModel.BindTeamModel(casterCharModel.TeamModel);
            summonCharModel.SetDieWithSummoner(true);
            // Example: a caster "boss" with _summonCount at 2 gives the summon the ID "boss2".
            string summonObjectID = casterCharModel.ObjectID + _summonCount;
            summonCharModel.InitObjectID(summonObjectID, summonPos, Vector3.left);
            // TryPrepare runs here, before the character is added, and again after level stats are
            // applied, so the prepared state reflects the scaled stats.
            summonCharModel.TryPrepare();

            // The spawn effect is raised before the asynchronous add, so it is already playing
            // while the character is being added.
            ObjectEventManager.RaiseEvent(new CreateEffectObjectEvent(_summonEffectID, summonPos));
            yield return charManager.AsyncAddCharacter(summonCharModel);

            summonCharModel.ApplyLevelStat(charStarUpStats.HealthPointGrowth, charStarUpStats.AttackPointGrowth, charStarUpStats.DefencePointGrowth, summonLv);
            summonCharModel.TryPrepare();

            // Once added, the summon joins the current wave and is put straight into the MOVING
            // state.
            charManager.AddCharacterInWave(summonCharModel);
            summonCharModel.ChangeState(CharacterState.MOVING);

            CharacterController ctrl;
            if (!charManager.TryGetCtrl(summonCharModel.ObjectID, out ctrl)) {
                yield break;
            }

            // Assumes every summoned character's object carries a CharacterAutoActionController.
            var autoActionCtrl = ctrl.gameObject.GetComponent<CharacterAutoActionController>();
            autoActionCtrl.InitializeAutoSkill();
            ctrl.CharacterView.SetSkeletonEnable(true);
            // The counter only advances when every step above has succeeded.
            _summonCount++;
        }

        /// <summary>
        /// Searches up to six cells and returns the first one IsOccupied reports free. It tries the
        /// three neighbours in dirTypes order, then the same three shifted one step along X by
        /// tangentSign. Example: with fwd.x = 1 the west set and a sign of -1 are used, so a first
        /// neighbour at X=5 is retried at X=4 with the same Y. If all six are taken it returns
        /// false with Vector3.zero.
        /// </summary>
        bool _TryGetSummonPosition(CharacterModel casterCharModel, HexMapManager mapManager, out Vector3 summonPosition)
        {
            HexCoord2 originCoord = casterCharModel.CurrentCoord;
            Vector3 fwd = casterCharModel.FrontDirection;
            DirectionType[] dirTypes = fwd.x > 0 ? leftDirections : rightDirections;
            int tangentSign = fwd.x > 0 ? -1 : 1;

            HexCoord2 frontFirstCoord;
            HexHelper.TryGetAdjacencyCoordForDirectionType(originCoord, dirTypes[0], out frontFirstCoord);
            HexCoord2 frontSecondCoord;
            HexHelper.TryGetAdjacencyCoordForDirectionType(originCoord, dirTypes[1], out frontSecondCoord);
            HexCoord2 frontThirdCoord;
            HexHelper.TryGetAdjacencyCoordForDirectionType(originCoord, dirTypes[2], out frontThirdCoord);
            
            HexCoord2 targetCoord = originCoord;
            int depth = 2;
            // With depth 2, pass i=0 tests the neighbours themselves and pass i=1 tests the
            // shifted cells.
            for (int i = 0; i < depth; ++i) {
                targetCoord.SetCoord2(frontFirstCoord.X + (i * tangentSign), frontFirstCoord.Y);
                if (!mapManager.IsOccupied(targetCoord, string.Empty)) {
                    summonPosition = targetCoord.ExtractPosition3();
                    return true;
                }

                targetCoord.SetCoord2(frontSecondCoord.X + (i * tangentSign), frontSecondCoord.Y);
                if (!mapManager.IsOccupied(targetCoord, string.Empty)) {
                    summonPosition = targetCoord.ExtractPosition3();
                    return true;
                }

                targetCoord.SetCoord2(frontThirdCoord.X + (i * tangentSign), frontThirdCoord.Y);
                if (!mapManager.IsOccupied(targetCoord, string.Empty)) {
                    summonPosition = targetCoord.ExtractPosition3();
                    return true;
                }
            }
            summonPosition = Vector3.zero;
            return false;
        }
    }
}
