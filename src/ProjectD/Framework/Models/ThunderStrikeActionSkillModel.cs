/*
 * A single-target skill that, after a cast animation and emphasis, marks the caster's chosen
 * target and waits a configured delay. It then either applies a stun plus a second configured
 * condition or reports a dodge. TryPrepare must succeed first, because it loads the stat and the
 * text and number data that playback reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Views;

using CharacterController = Telreto.ProjectD.Framework.Controllers.CharacterController;

namespace Telreto.ProjectD.Framework.Models
{
    public class ThunderStrikeActionSkillModel : ActionSkillModel
    {
        private ThunderStrikeSkillStat _skillStat;

        private float _affectDelay;
        private string _stunConditionID = String.Empty;
        private string _castingAnimationName = String.Empty;
        private string _mainTargetEffectID = String.Empty;

        protected override bool _containCrowdControl
        {
            get
            {
                if( _skillStat == null )
                    return false;

                // Crowd control here follows the stat's IsSkillCancelable flag, and is false until
                // TryPrepare has loaded a stat.
                return _skillStat.IsSkillCancelable;
            }
        }
        public override bool TryPrepare()
        {
            if( _TryGetSkillStat( out _skillStat ) == false )
                return false;

            // Search settings are written before the data lookups, so they stay set even when a
            // later lookup fails and TryPrepare returns false.
            this.SearchInfo.IsSingleTarget = true;
            this.SearchInfo.IsIgnoreSameTeam = true;
            this.SearchInfo.IsIgnoreEnemy = false;
            this.SearchInfo.MainSearchSize = 1;
            this.SearchInfo.MainTargetType = ActionSkillTargetType.SINGLE;
            this.SearchInfo.MainAreaType = ActionSkillAreaType.CIRCLE;

            // Each lookup returns false at the first missing key, so base.TryPrepare runs only
            // when all four values were found.
            if( _TryGetSkillTypeData( "casting_animation_name", out _castingAnimationName ) == false )
                return false;
            if( _TryGetSkillTypeData( "stun_condition_id", out _stunConditionID ) == false )
                return false;
            if (_TryGetSkillTypeEffectID("main_target_effect_id", out _mainTargetEffectID) == false )
                return false;
            if( _TryGetSkillNumData( "affect_delay", out _affectDelay ) == false )
                return false;

            return base.TryPrepare();
        }

        public override void ChoiceAutoActionTarget(CharacterManager charManager, CharacterModel casterCharModel, out Vector3 groundPos, out List<string> targetObjIDs, out List<string> subTargetObjIDs)
        {
            // Aims at the caster's current target actor: its position becomes the ground point and
            // its ID is the only target; sub-targets are null rather than an empty list.
            groundPos = casterCharModel.TargetActorModel.CurrentPosition;
            targetObjIDs = new List<string>() { casterCharModel.TargetActorModel.ObjectID };
            subTargetObjIDs = null;
        }

        protected override IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo)
        {
            CharacterModel casterCharModel = playInfo.CharModel;
            CharacterView casterCharView = playInfo.CharView;
            CharacterManager charMgr = playInfo.WorldStageControllable.CharacterManager;

            // The starting effect and cast animation begin together; emphasis and a 0.5 s wait
            // follow before anything touches the target.
            ObjectEventManager.RaiseEvent( new CreateActorEffectObjectEvent( _skillStartingEffectID, casterCharModel.ObjectID ) );
            casterCharView.PlaySkillAnimation(_castingAnimationName); // 시전 애니메이션 플레이
            yield return _StartSkillEmphasis(playInfo, "face_angry");
            yield return _EndSkillEmphasis(playInfo, 0.25f);
            yield return new WaitForSeconds(0.5f);
            // Only the first target ID is used; if the list is empty or its controller is gone,
            // the skill only plays out its closing wait.
            if (playInfo.TargetObjectIDs.Count > 0)
            {
                string targetObjID = playInfo.TargetObjectIDs[0];
                CharacterController targetCtrl;
                if (charMgr.TryGetCtrl(targetObjID, out targetCtrl) == true)
                {
                    CharacterModel targetModel = targetCtrl.CharacterModel;
                    InGameCharConditionController condCtrl = targetCtrl.ConditionController;

                    ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(_mainTargetEffectID, targetModel.ObjectID));

                    // The delay runs after the target effect appears and before the dodge roll, so
                    // with affect_delay 0.3 the hit lands 0.3 s after the effect.
                    yield return BehaviourSingleton<TimeManager>.Instance.WaitForTimeSpan(_affectDelay);
                    if (targetModel.IsDodgeSucceed() == false)
                    {
                        ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(_HitEffectID, targetModel.ObjectID));

                        // The stun uses the stun_condition_id data with StunDuration and an affect
                        // value of 0; the next call adds the stat's own condition with its
                        // duration and value.
                        condCtrl.AddCondition(casterCharModel, ActionSkillID, _stunConditionID, _skillStat.StunDuration, 0, true, 1);
                        condCtrl.AddCondition(casterCharModel, ActionSkillID, _skillStat.ConditionID, _skillStat.ConditionDuration, _skillStat.ConditionAffectValue, true, 1);

                        // When the flag is set, a cancel event with an empty second argument is
                        // raised for the target's own skill.
                        if (_skillStat.IsSkillCancelable == true)
                            ObjectEventManager.RaiseEvent(new ActionSkillCancelObjectEvent(targetModel.ObjectID, String.Empty));
                    }
                    else
                    {
                        ObjectEventManager.RaiseEvent(new ActorDodgedObjectEvent(targetModel));
                    }
                }
            }
            // This closing 0.5 s wait runs on every path, including a dodge or a missing target.
            yield return new WaitForSeconds(0.5f);
        }
    }
}
