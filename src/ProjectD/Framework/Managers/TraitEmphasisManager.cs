/*
 * Shows a trait balloon above a character the first time it appears on the world stage. The
 * first-shown event handler finds the character controller through the bound world stage and
 * builds trait lines from that character's trait table row. It then raises a balloon-window event
 * whose text is those lines joined by newlines. A set of object IDs makes sure each object is
 * handled at most once, whether or not a controller was found for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Types;

namespace Telreto.ProjectD.Framework.Managers {
    public class TraitEmphasisManager : WorldObjectManager {
        /// <summary>
        /// Object IDs already processed. An ID is added even when no character controller matches
        /// it, so such objects are not retried on later events.
        /// </summary>
        private HashSet<string> _handledObjIdSet = new HashSet<string>();
        private HashSet<string> _handledCharIdSet = new HashSet<string>();

        public TraitEmphasisManager() { }

        protected override void _RegisterEvents() {
            base._RegisterEvents();

            ObjectEventManager.RegisterEvent<CharacterFirstBeShownObjectEvent>(_OnCharacterFirstBeenShown);
        }

        protected override void _UnregisterEvents() {
            base._UnregisterEvents();

            ObjectEventManager.UnregisterEvent<CharacterFirstBeShownObjectEvent>(_OnCharacterFirstBeenShown);
        }

        private void _OnCharacterFirstBeenShown(CharacterFirstBeShownObjectEvent ev) {
            if (_handledObjIdSet.Contains(ev.ObjectID)) {
                // 이미 처리한 오브젝트 패스
                return;
            }

            // WorldStageControllable must be bound through BindWorldStageControllable before this
            // event arrives, because it supplies the character manager used for the lookup.
            var charMan = WorldStageControllable.CharacterManager;
            if (charMan.TryGetCtrl(ev.ObjectID, out Controllers.CharacterController charCtrl)) {
                _MakeTraitBalloon(charCtrl.CharacterModel);
                _handledObjIdSet.Add(ev.ObjectID);
            }

            _handledObjIdSet.Add(ev.ObjectID);
        }

        /// <summary>
        /// Builds display lines in a fixed order: trigger action skill, target select rule, immune
        /// type, then trait condition. Each entry that is present is looked up in the text table by
        /// its ID or enum name, and the raw key is used when no text exists. A character with no
        /// trait row yields an empty list.
        /// </summary>
        private List<string> _GetTraitIds(CharacterModel charModel) {
            var traitIdList = new List<string>();

            var traitTable = BehaviourSingleton<TableManager>.Instance.TraitTable;
            if (!traitTable.TryGetTraitProto(charModel.CharacterID, out TraitProto traitProto)) {
                return traitIdList;
            }

            string traitText;
            var textTable = BehaviourSingleton<TableManager>.Instance.TextTable;
            if (!string.IsNullOrEmpty(traitProto.TriggerActionSkillID)) {
                if (textTable.TryGetTraitText(traitProto.TriggerActionSkillID, out traitText)) {
                    traitIdList.Add(traitText);
                }
                else {
                    traitIdList.Add(traitProto.TriggerActionSkillID);
                }
            }

            // NONE and PREFER_SMALLER_TEAM_INDEX produce no line. Any other rule is keyed by its
            // enum name.
            if (traitProto.TargetSelectRule != TargetSelectRule.NONE &&
                traitProto.TargetSelectRule != TargetSelectRule.PREFER_SMALLER_TEAM_INDEX) {
                if (textTable.TryGetTraitText(traitProto.TargetSelectRule.ToString(), out traitText)) {
                    traitIdList.Add(traitText);
                }
                else {
                    traitIdList.Add(traitProto.TargetSelectRule.ToString());
                }
            }

            if (!traitProto.ImmuneType.Equals(ImmuneType.None)) {
                if (textTable.TryGetTraitText(traitProto.ImmuneType.ToString(), out traitText)) {
                    traitIdList.Add(traitText);
                }
                else {
                    traitIdList.Add(traitProto.ImmuneType.ToString());
                }
            }

            if (!string.IsNullOrEmpty(traitProto.TraitConditionID)) {
                if (textTable.TryGetTraitText(traitProto.TraitConditionID, out traitText)) {
                    traitIdList.Add(traitText);
                }
                else {
                    traitIdList.Add(traitProto.TraitConditionID);
                }
            }

            return traitIdList;
        }

        /// <summary>
        /// Characters with no trait lines get no balloon. Example: a skill ID whose text is A plus
        /// an immune type named X with no text give a balloon showing A and X on two lines.
        /// </summary>
        private void _MakeTraitBalloon(CharacterModel charModel) {
            var traitTable = BehaviourSingleton<TableManager>.Instance.TraitTable;
            var textTable = BehaviourSingleton<TableManager>.Instance.TextTable;

            var traitIdList = _GetTraitIds(charModel);
            if (traitIdList.Count == 0) {
                return;
            }

            var balloonText = string.Join("\n", traitIdList.ToArray());
            var balloonModel = new BalloonModel {
                BalloonType = BalloonType.CharTrait,
                BalloonText = balloonText
            };

            WindowEventManager.RaiseEvent(new CreateBalloonWindowEvent(charModel, balloonModel));
        }
    }
}
