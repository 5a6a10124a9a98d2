/*
 * A self-destructing skill: the caster collects every character inside a circle around itself and
 * plays a trigger animation and emphasis. It then spawns an explosion effect and event, rolls a
 * dodge check for each collected target and deals damage to those that fail it. Finally it kills
 * the caster. Targets are fixed when chosen, and playback only skips ones whose controller no
 * longer exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PigeonCoopToolkit.Effects.Trails;

using UnityEngine;
using Spine;

using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Views;

using CharacterController = Telreto.ProjectD.Framework.Controllers.CharacterController;

namespace Telreto.ProjectD.Framework.Models
{
    public class TriggerExplosionActionSkillModel : TriggerActionSkillModel
    {
        private TriggerExplosionSkillStat _skillStat;
        protected string _mainEffectID = "special_shock_302_explosion_fire_02";
        /// <summary>
        /// Protected so subclasses can change the explosion effect and search radius; 6 becomes
        /// MainSearchSize in TryPrepare.
        /// </summary>
        protected int _mainAreaSize = 6;
        private string _triggerPlayAniName = String.Empty;

        public TriggerExplosionActionSkillModel()
        {
        }

        public override bool TryPrepare()
        {
            if (_TryGetSkillStat(out _skillStat) == false)
                return false;

            // The trigger animation name is fixed here rather than read from skill data.
            _triggerPlayAniName = "slime_common_waiting_2";

            this.SearchInfo.IsTargetOwnSelf = true;
            this.SearchInfo.MainSearchSize = _mainAreaSize;
            this.SearchInfo.MainTargetType = ActionSkillTargetType.MULTI;
            this.SearchInfo.MainAreaType = ActionSkillAreaType.CIRCLE;

            return base.TryPrepare();
        }

        public override void ChoiceAutoActionTarget(CharacterManager charManager, CharacterModel casterCharModel, out Vector3 groundPos, out List<string> targetObjIDs, out List<string> subTargetObjIDs)
        {
            // Both the ground point and the circle's centre are the caster's own position.
            groundPos = casterCharModel.CurrentPosition;

            List<CharacterController> searchedCtrllers;
            charManager.TryFindSkillAreaControllers(
                casterCharModel.TeamID,
                false,
                true,
                this.SearchInfo.GetEllipseMainArea(groundPos, groundPos),
                out searchedCtrllers);

            // Targets are the object IDs of every controller the area search returned; sub-targets
            // are an empty list.
            targetObjIDs = searchedCtrllers.Select(ctr => ctr.CharacterModel.ObjectID).ToList();
            subTargetObjIDs = new List<string>();
        }

        protected override IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo)
        {
            CharacterModel charModel = playInfo.CharModel;
            CharacterView charView = playInfo.CharView;

            // The trigger animation is started with its second argument true before the emphasis
            // begins.
            charView.PlayConditionAnimation(_triggerPlayAniName, true);
            yield return _StartSkillEmphasis(playInfo, "main_angry");
            yield return _EndSkillEmphasis(playInfo, 0.3f);

            ObjectEventManager.RaiseEvent(new CreateEffectObjectEvent(_mainEffectID, charModel.CurrentPosition));

            // The explosion event is raised before any damage, 0.1 s ahead of the damage loop.
            ObjectEventManager.RaiseEvent(new ActionSkillExplosionEvent(charModel.ObjectID, ActionSkillID));

            yield return BehaviourSingleton<TimeManager>.Instance.WaitForTimeSpan(0.1f);
            foreach (string objID in playInfo.TargetObjectIDs)
            {
                CharacterManager charMgr = playInfo.WorldStageControllable.CharacterManager;
                CharacterController ctrl;
                // A target removed since selection is skipped silently.
                if (charMgr.TryGetCtrl(objID, out ctrl) == false)
                    continue;
                if (ctrl.CharacterModel.IsDodgeSucceed() == false)
                {
                    // Damage uses the stat's SkillDamage and DamageScale for every target that
                    // fails its dodge check.
                    this._ApplyDamageModel(charModel, ctrl.CharacterModel, this._skillStat.SkillDamage, this._skillStat.DamageScale);
                }
                else
                {
                    ObjectEventManager.RaiseEvent(new ActorDodgedObjectEvent(ctrl.CharacterModel));
                }
            }
            // The caster dies after the loop whether or not anything was hit.
            charModel.ForcedDie(null);
        }

    }
}
