/*
 * Makes the caster leap onto a selected position and strike everything around it. TryPrepare reads
 * the stat, the animation name, the knockdown condition and two effect IDs, and sets up a circular
 * multi-target search of size 4. _OnPlayActionSkill records the landing coordinate and binds a
 * Spine event handler. When the animation raises "broadcast_start_moving", that handler shows the
 * jump effect and starts the dash. After the emphasis, the arrival effect and splash damage with
 * knockdown are applied around the selected position, and then the handler is unbound.
 */
using System.Collections;
using System.Collections.Generic;

using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Views;

using UnityEngine;

namespace Telreto.ProjectD.Framework.Models
{
    /// <summary>
    /// Mapped skill values, all required. KnockdownDuration becomes the duration of the condition
    /// added to each target hit.
    /// </summary>
    [Mappable]
    public class NaturalStrikeSkillStat
    {
        [MappingField("skill_damage", MappingFieldOption.Required)]
        public float    SkillDamage;            // 스킬 설정 값 1

        [MappingField("damage_scale", MappingFieldOption.Required)]
        public float    DamageScale;            // 스킬 설정 값 2

        [MappingField("knock_down_duration", MappingFieldOption.Required)]
        public float    KnockdownDuration;      // 스킬 설정 값 3
    }

    public class NaturalStrikeActionSkillModel : ActionSkillModel
    {
        public NaturalStrikeActionSkillModel()
        {

        }
        /// <summary>
        /// Fails at the first missing stat, animation name, condition ID or effect ID, before
        /// base.TryPrepare is reached.
        /// </summary>
        public override bool TryPrepare()
        {
            if (false == this._TryGetSkillStat(out this._skillStat))
            {
                return false;
            }

            this.SearchInfo.IsSingleTarget = false;
            this.SearchInfo.IsIgnoreEnemy = false;
            this.SearchInfo.IsIgnoreSameTeam = true;

            // These size, target and shape settings feed GetEllipseMainArea in
            // _ApplySplashDamages.
            this.SearchInfo.MainSearchSize = 4;
            this.SearchInfo.MainTargetType = ActionSkillTargetType.MULTI;
            this.SearchInfo.MainAreaType = ActionSkillAreaType.CIRCLE;

            if (false == this._TryGetSkillTypeData<string>("attack_animation_name", out this._attackAnimationName))
            {
                return false;
            }

            if (false == this._TryGetSkillTypeData<string>("area_target_condition_id", out this._knockdownConditionID))
            {
                return false;
            }

            if (false == this._TryGetSkillTypeEffectID("jump_effect_id", out this._jumpEffectID))
            {
                return false;
            }

            if (false == this._TryGetSkillTypeEffectID("arrive_effect_id", out this._arriveEffectID))
            {
                return false;
            }

            return base.TryPrepare();
        }

        /// <summary>
        /// The arrival effect and the damage are timed by the emphasis yields, not by the mover
        /// reaching the target; the dash itself starts only when the Spine event fires during the
        /// animation.
        /// </summary>
        protected override IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo)
        {
            CharacterModel casterCharModel = playInfo.CharModel;
            CharacterView casterCharView = playInfo.CharView;
            HexMover casterMover = playInfo.Mover;
            CharacterManager charMgr = playInfo.WorldStageControllable.CharacterManager;

            // The starting effect is placed at the caster's position before any movement.
            ObjectEventManager.RaiseEvent(new CreateEffectObjectEvent(this._skillStartingEffectID, 
                                                                      casterCharModel.CurrentPosition));

            CharacterController casterCtrl = null;
            
            charMgr.TryGetCtrl(playInfo.CharModel.ObjectID, out casterCtrl);

            // The first target only sets the caster's target model, and only when its controller
            // is found. casterCtrl is used even if its lookup failed.
            if (playInfo.TargetObjectIDs.Count > 0)
            {
                string objID = playInfo.TargetObjectIDs[0];
                CharacterModel targetModel = null;
                CharacterController targetCtrl = null;

                if (true == charMgr.TryGetCtrl(objID, out targetCtrl))
                {
                    targetModel = targetCtrl.CharacterModel;
                    casterCtrl.SetTargetModel(targetModel);
                }
            }

            // Kept in a field because the Spine callback reads it later, when the move event
            // arrives.
            this._dashTargetCoord = new HexCoord2(playInfo.SelectedPosition);

            // The lambda captures the mover and the caster model and passes null as the target
            // model; it stays bound until the unbind at the end of this routine.
            casterCharView.BindSkillSpineEventRaised(
                (spineEvent) => {
                    this._OnStatePlayingSpineEventRaised(spineEvent, casterMover, casterCharModel, null);
                });

            // 액션 애니메이션 실행!
            casterCharView.PlaySkillAnimation(this._attackAnimationName);

            yield return this._StartSkillEmphasis(playInfo, HexMonsterEmphasisType.main_angry);
            yield return this._EndSkillEmphasis(playInfo, 0.3f);

            // 적 주변의 데미지를 처리한다.
            ObjectEventManager.RaiseEvent(new CreateEffectObjectEvent(this._arriveEffectID, 
                                                                      casterCharModel.CurrentPosition));

            // Damage is centred on SelectedPosition, not on wherever the caster stands at this
            // moment.
            this._ApplySplashDamages(playInfo.WorldStageControllable.CharacterManager, 
                                     casterCharModel, 
                                     playInfo.SelectedPosition);

            // 도착 시 원래 EasingType 으로 전환
            casterMover.SetEasingType(EasingType.Linear);

            // 스킬 딜레이를 기다려줘요~
            yield return new WaitForSeconds(0.83f);

            // Unbinding after the final wait stops later Spine events from starting another dash.
            casterCharView.UnbindSkillSpineEventRaised();
        }

        /// <summary>
        /// Only "broadcast_start_moving" is acted on; all other event names fall through to the
        /// default case. targetCharModel is not read.
        /// </summary>
        private void _OnStatePlayingSpineEventRaised(Spine.Event spineEvent, 
                                                     HexMover casterMover,
                                                     CharacterModel casterCharModel,
                                                     CharacterModel targetCharModel)
        {
            switch (spineEvent.Data.Name)
            {
                case "broadcast_start_moving":
                    ObjectEventManager.RaiseEvent(new CreateEffectObjectEvent(this._jumpEffectID, 
                                                                              casterCharModel.CurrentPosition));

                    this._DashToTarget(casterMover, this._dashTargetCoord);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Speed is the traced distance divided by 0.3, so the dash takes about 0.3 whatever its
        /// length: a distance of 6 gives a speed of 20. A distance of 0 gives a speed of 0. The
        /// TryStartMoving result is not acted on.
        /// </summary>
        private void _DashToTarget(HexMover mover, HexCoord2 targetCoord)
        {
            float moveDelay = 0.3f;
            EasingType easingType = EasingType.CubicEaseIn;
            float moveSpeed = 0f;
            int distance = 0;

            distance = HexHelper.Trace(mover.CurrentFrameCoord,
                                       targetCoord, 
                                       int.MaxValue);
            moveSpeed = ((float)distance) / moveDelay;

            if (true == mover.TryStartMoving(targetCoord, moveSpeed, easingType))
            {
            }            
        }

        /// <summary>
        /// One DamageModel is built and reused for every target. Each target found in the main
        /// ellipse, built from the centre and the caster's position, rolls a dodge. If the dodge
        /// fails, the target takes damage and gets the knockdown condition for KnockdownDuration
        /// with an affect value of 0. If the dodge succeeds, only a dodge event is raised.
        /// </summary>
        private void _ApplySplashDamages(CharacterManager charManager,
                                         CharacterModel casterCharModel,
                                         Vector3 centerPosition)
        {
            DamageModel damageModel = new DamageModel(this._skillStat.SkillDamage, casterCharModel);

            damageModel.SetElementalType(this.ElementalType);

            damageModel.SetDamageType(DamageType.SkillDamage);
            damageModel.SetAttackScale(this._skillStat.DamageScale);

            List<CharacterController> foundTargetCtrls = new List<CharacterController>();

            if (true == charManager.TryFindSkillAreaControllers(casterCharModel.TeamID, 
                                                                false, 
                                                                true, 
                                                                this.SearchInfo.GetEllipseMainArea(centerPosition, casterCharModel.CurrentPosition),
                                                                out foundTargetCtrls))
            {
                foreach (CharacterController foundTargetCtrl in foundTargetCtrls)
                {
                    CharacterModel foundTargetModel = foundTargetCtrl.CharacterModel;
                    
                    if (false == foundTargetModel.IsDodgeSucceed())
                    {
                        this._ApplyDamageModel(casterCharModel, foundTargetModel, damageModel);

                        foundTargetCtrl.ConditionController.AddCondition(casterCharModel,
                                                                         this.ActionSkillID,
                                                                         this._knockdownConditionID, 
                                                                         this._skillStat.KnockdownDuration, 
                                                                         0f,
                                                                         true, 1f);                        
                    }
                    else
                    {
                        ObjectEventManager.RaiseEvent(new ActorDodgedObjectEvent(foundTargetModel));
                    }
                }
            }            
        }

        /// <summary>
        /// Auto-targeting aims at the caster's current target actor, for both the ground position
        /// and the single target ID; a null TargetActorModel makes this throw
        /// NullReferenceException. No sub-targets are given.
        /// </summary>
        public override void ChoiceAutoActionTarget(CharacterManager charManager, 
                                                           CharacterModel casterCharModel, 
                                                           out Vector3 groundPos, 
                                                           out List<string> targetObjIDs,
                                                           out List<string> subTargetObjIDs)
        {
            groundPos = casterCharModel.TargetActorModel.CurrentPosition;
            targetObjIDs = new List<string>() {casterCharModel.TargetActorModel.ObjectID};
            subTargetObjIDs = null;
        }

        // 읽기 전용 인스턴스 변수 들
        private NaturalStrikeSkillStat      _skillStat = null;

        // 에디트 전용 인스턴스 변수 들
        private HexCoord2                   _dashTargetCoord = HexCoord2.ZERO;

        // 아래는 스킬별 하드코딩으로 리팩토링이 불가한 상태 그대로 남겨질 것들
        private string                      _attackAnimationName = string.Empty;
        /// <summary>
        /// Condition added to every target that fails its dodge in the splash.
        /// </summary>
        private string                      _knockdownConditionID = string.Empty;
        private string                      _jumpEffectID = string.Empty;
        private string                      _arriveEffectID = string.Empty;        
    }
}
