/*
 * Defines several action skills as subclasses of ActionSkillModel, each paired with a mappable
 * stat class that is filled from skill table data. Each skill's TryPrepare loads its stats and
 * named string and effect IDs, configures SearchInfo for area targeting, and returns false at the
 * first missing value before deferring to base.TryPrepare. The _OnPlayActionSkill coroutines then
 * play the casting animation, run the start and end skill emphasis, and apply damage, conditions,
 * forced moves or an AOE to the targets they find. Fields loaded in TryPrepare are read during
 * play, so a skill must prepare successfully before it is played. MeteorSwarmSkillStat is declared
 * here as a stat class only.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Views;

using CharacterController = Telreto.ProjectD.Framework.Controllers.CharacterController;

namespace Telreto.ProjectD.Framework.Models
{
    /// <summary>
    /// Stat block for the lightning field skill; each field is bound to the named table column,
    /// with Required or Optional passed to the mapper.
    /// </summary>
    [Mappable]
    public class LightningFieldSkillStat
    {
        /// <summary>
        /// Seconds the area condition lasts on each enemy that is hit and does not dodge.
        /// </summary>
        [MappingField("condition_duration", MappingFieldOption.Required)]
        public float ConditionDuration;

        /// <summary>
        /// Base damage given to the single DamageModel that is shared by every target of one cast.
        /// </summary>
        [MappingField("skill_damage", MappingFieldOption.Required)]
        public float SkillDamage;

        /// <summary>
        /// Passed to DamageModel.SetAttackScale.
        /// </summary>
        [MappingField("damage_scale", MappingFieldOption.Required)]
        public float DamageScale;
        
        /// <summary>
        /// Forwarded to _MakeAOE as the affect value of the field left behind after the strike.
        /// </summary>
        [MappingField("aoe_affect_value", MappingFieldOption.Optional)]
        public float AoeAffectValue;
        
        /// <summary>
        /// Lifetime passed to _MakeAOE; the initializer gives 4 seconds whenever the mapper leaves
        /// this optional field unset.
        /// </summary>
        [MappingField("aoe_duration", MappingFieldOption.Optional)]
        public float AoeDuration = 4.0f;
    }

    /// <summary>
    /// 번개장판 스킬 모델 클래스
    /// </summary>
    public class LightningFieldActionSkillModel : ActionSkillModel
    {
        //----- protected variable -----//
        private LightningFieldSkillStat _skillStat;
        /// <summary>
        /// Skill type data read in TryPrepare under the key casting_animation_name and played at
        /// the start of the cast.
        /// </summary>
        private string _castingAnimationName = string.Empty;
        /// <summary>
        /// Condition added to every damaged enemy, read from the key area_target_condition_id.
        /// </summary>
        private string _conditionID = string.Empty;
        /// <summary>
        /// AOE spawned at the end of each cast, read from the key area_of_effect_id.
        /// </summary>
        private string _areaOfEffectID = string.Empty;
        
        /// <summary>
        /// Radius used for SearchInfo.MainSearchSize; it is protected, so a subclass can change it
        /// before TryPrepare copies it.
        /// </summary>
        protected int _fieldAreaSize = 4;

        public LightningFieldActionSkillModel()
        {

        }

        /// <summary>
        /// Stats are loaded first; if they or any of the three type data keys are missing, this
        /// returns false and base.TryPrepare is never reached.
        /// </summary>
        public override bool TryPrepare()
        {
            if (false == this._TryGetSkillStat(out _skillStat))
            {
                return false;
            }

            // Circle, multi-target search that ignores the caster's own team, so only enemies are
            // picked up.
            SearchInfo.IsAOESkill           = true;
            SearchInfo.IsSingleTarget       = false;
            SearchInfo.IsIgnoreEnemy        = false;
            SearchInfo.IsIgnoreSameTeam     = true;
            SearchInfo.MainSearchSize       = _fieldAreaSize;
            SearchInfo.MainTargetType       = ActionSkillTargetType.MULTI;
            SearchInfo.MainAreaType         = ActionSkillAreaType.CIRCLE;


            // Each lookup stops preparation on failure, so a partly configured skill reports that
            // it is not ready rather than playing with empty IDs.
            if (false == this._TryGetSkillTypeData("casting_animation_name", out _castingAnimationName))
            {
                return false;
            }

            if (false == this._TryGetSkillTypeData("area_of_effect_id", out _areaOfEffectID))
            {
                return false;
            }

            if (false == this._TryGetSkillTypeData("area_target_condition_id", out _conditionID))
            {
                return false;
            }

            // The base class gets the final say, and it runs only after every field above is set.
            return base.TryPrepare();
        }

        /// <summary>
        /// Plays the animation and emphasis, damages and conditions every enemy in the area that
        /// fails to dodge, and then spawns the field AOE.
        /// </summary>
        protected override IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo)
        {
            var charModel                   = playInfo.CharModel;
            var charView                    = playInfo.CharView;
            var selectedPos                 = playInfo.SelectedPosition;

            var charMgr                     = playInfo.WorldStageControllable.CharacterManager;
            
            // Built once before the loop, so every enemy receives the same damage model with this
            // skill's scale, damage type and elemental type.
            var damageModel                 = new DamageModel(_skillStat.SkillDamage, charModel, false);
            damageModel.SetAttackScale(_skillStat.DamageScale);
            damageModel.SetDamageType(DamageType.SkillDamage);    
            damageModel.SetElementalType(ElementalType);

            // Action View Play Skill Animation
            charView.PlaySkillAnimation(_castingAnimationName);

            // The emphasis waits run before any damage, so hits land only after the emphasis has
            // ended (0.15 s end time).
            yield return _StartSkillEmphasis(playInfo, "main_angry");
            yield return _EndSkillEmphasis(playInfo, 0.15f);

            // Damage
            List<CharacterController> outEnemies;
            // The literal false and true match the ignore-enemy and ignore-same-team values set in
            // TryPrepare; the area comes from the selected position and the caster's current
            // position.
            if (charMgr.TryFindSkillAreaControllers(charModel.TeamID, false, true, this.SearchInfo.GetEllipseMainArea(selectedPos, charModel.CurrentPosition), out outEnemies))
            {
                foreach (var ctrl in outEnemies)
                {
                    var enemyModel          = ctrl.CharacterModel;

                    // Each enemy rolls its own dodge; a dodger gets neither damage nor the
                    // condition, and only the dodge event is raised.
                    if (false == enemyModel.IsDodgeSucceed())
                    {
                        // Applies the damage first and then the condition, using the configured
                        // duration and passing 0 as the affect value.
                        _ApplyDamageModel(charModel, enemyModel, damageModel);

                        // Add Condition
                        ctrl.ConditionController.AddCondition(charModel, this.ActionSkillID, _conditionID, _skillStat.ConditionDuration, 0.0f, true, 1.0f);  
                    }
                    else
                    {
                        // The event carries the dodging model, so listeners can show feedback for
                        // that actor.
                        ObjectEventManager.RaiseEvent(new ActorDodgedObjectEvent(enemyModel));
                    }

                }
            }

            // Runs whether or not any enemy was found, so the field is created even on an empty
            // area.
            _MakeAOE(_areaOfEffectID, playInfo, _skillStat.AoeDuration, _skillStat.AoeAffectValue);
        }
    }

    /// <summary>
    /// Stat block for the magnetic field skill: damage settings, the pull radius and the hold time
    /// at the center.
    /// </summary>
    [Mappable]
    public class MagneticFieldSkillStat
    {
        [MappingField("skill_damage", MappingFieldOption.Required)]
        public float SkillDamage;

        [MappingField("damage_scale", MappingFieldOption.Required)]
        public float DamageScale;

        [MappingField("condition_duration", MappingFieldOption.Required)]
        public float ConditionDuration;

        /// <summary>
        /// Copied into SearchInfo.MainSearchSize and sets the radius of the area that pulls targets
        /// in.
        /// </summary>
        [MappingField("magnetic_area_size", MappingFieldOption.Required)]
        public int MagneticFieldAreaSize;

        /// <summary>
        /// Seconds the targets stay at the center after the first pull; it also lengthens the
        /// effect and the temporary stun.
        /// </summary>
        [MappingField("magnetic_holding_duration", MappingFieldOption.Required)]
        public float MagneticHoldingDuration;
    }

    /// <summary>
    /// 자기장 스킬 모델 클래스
    /// </summary>
    public class MagneticFieldActionSkillModel : ActionSkillModel
    {
        //----- protected variable -----//
        protected const float _magneticFirstDuration = 1.0f;
        /// <summary>
        /// Timing of the two forced moves: the pull to the center takes 1.0 s with QuadEaseIn, and
        /// the push back out takes 0.5 s with QuadEaseOut.
        /// </summary>
        protected const float _magneticSecondDuration = 0.5f;
        protected const EasingType _magneticFirstEaseType = EasingType.QuadEaseIn;
        protected const EasingType _magneticSecondEaseType = EasingType.QuadEaseOut;

        //----- private variable -----//
        private MagneticFieldSkillStat      _skillStat;
        /// <summary>
        /// Filled in TryPrepare and played when the cast starts.
        /// </summary>
        private string _castingAnimationName        = string.Empty;
        /// <summary>
        /// Condition added after the target lands and takes damage, read from
        /// after_affect_condition_id.
        /// </summary>
        private string _afterAffectConditionID      = string.Empty;

        /// <summary>
        /// Effect shown at the center for the first pull plus the hold time, looked up through
        /// _TryGetSkillTypeEffectID.
        /// </summary>
        private string _magneticEffectID            = string.Empty;
        /// <summary>
        /// Effect raised at the center once the hold ends, when the targets are pushed out.
        /// </summary>
        private string _reallocateEffectID          = string.Empty;

        public MagneticFieldActionSkillModel()
        {

        }

        /// <summary>
        /// Same pattern as the other skills: stats first, then search settings, then four lookups,
        /// and any failure returns false before base.TryPrepare.
        /// </summary>
        public override bool TryPrepare()
        {
            if (false == this._TryGetSkillStat(out _skillStat))
            {
                return false;
            }

            SearchInfo.IsSingleTarget       = false;
            SearchInfo.IsIgnoreEnemy        = false;
            SearchInfo.IsIgnoreSameTeam     = true;
            // The search radius comes from the stats here, not from a fixed field.
            SearchInfo.MainSearchSize       = _skillStat.MagneticFieldAreaSize;
            SearchInfo.MainTargetType       = ActionSkillTargetType.MULTI;
            SearchInfo.MainAreaType         = ActionSkillAreaType.CIRCLE;

            if (false == this._TryGetSkillTypeData("casting_animation_name", out _castingAnimationName))
            {
                return false;
            }

            if (false == this._TryGetSkillTypeData("after_affect_condition_id", out _afterAffectConditionID))
            {
                return false;
            }
            
            // Effect IDs use _TryGetSkillTypeEffectID, while the animation and condition use
            // _TryGetSkillTypeData.
            if (false == this._TryGetSkillTypeEffectID("magnetic_effect_id", out _magneticEffectID))
            {
                return false;
            }

            if (false == this._TryGetSkillTypeEffectID("reallocate_effect_id", out _reallocateEffectID))
            {
                return false;
            }
            
            return base.TryPrepare();
        }

        /// <summary>
        /// Pulls every non-dodging target in the area to the selected hex, then spreads them over
        /// nearby sectors; each target runs its own coroutine, so the caster's part ends after 0.65
        /// s.
        /// </summary>
        protected override IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo)
        {
            var charModel                   = playInfo.CharModel;
            var charView                    = playInfo.CharView;
            var charMgr                     = playInfo.WorldStageControllable.CharacterManager;
            var selectedPos                 = playInfo.SelectedPosition;

            charView.PlaySkillAnimation(_castingAnimationName);

            yield return _StartSkillEmphasis(playInfo, "main_angry");
            yield return _EndSkillEmphasis(playInfo, 0.15f);

            // The selected hex is both the pull destination and the center of the visual effect.
            var centerHexCoord              = new HexCoord2(selectedPos);

            List<CharacterController> outEnemiesCtrlList;
            // Unlike the lightning skill, this call reads the ignore flags from SearchInfo.
            if (charMgr.TryFindSkillAreaControllers(charModel.TeamID, SearchInfo.IsIgnoreEnemy, SearchInfo.IsIgnoreSameTeam, SearchInfo.GetEllipseMainArea(selectedPos, charModel.CurrentPosition), out outEnemiesCtrlList))
            {
                // Dodgers are removed before the relocation coordinates are requested, so they are
                // neither moved nor counted; the dodge event is raised inside the predicate, once
                // for each removed target.
                outEnemiesCtrlList.RemoveAll(ctrl =>
                {
                    var isDodge = ctrl.CharacterModel.IsDodgeSucceed();
                    if (isDodge)
                    {
                        ObjectEventManager.RaiseEvent(new ActorDodgedObjectEvent(ctrl.CharacterModel));
                    }
                    return isDodge;
                });
                
                // Make relocate coords
                List<HexCoord2> relocateCoords = new List<HexCoord2>();
                var hexMapManager = playInfo.WorldStageControllable.MapManager;
                // One sector coordinate is requested for each remaining target around the center;
                // the bool result is not checked, and only the out list is used.
                hexMapManager.TryGetSectors(outEnemiesCtrlList.Count, centerHexCoord, out relocateCoords);
                
                // Set targets magnetic field
                for (int i = 0; i < outEnemiesCtrlList.Count; ++i)
                {
                    HexCoord2 nextHexCoord;
                    // When fewer coordinates come back than there are targets, the extra targets
                    // stay at the center. For example, 3 targets and 2 coordinates leave the third
                    // at the center.
                    if (relocateCoords.Count > i)
                    {
                        nextHexCoord = relocateCoords[i];
                    }
                    else
                    {
                        nextHexCoord = centerHexCoord;
                    }
                    
                    var targetCtrl = outEnemiesCtrlList[i];

                    // Started on the target's own controller, so each pull, hold and push runs
                    // independently of the caster and stops with that controller's behaviour.
                    targetCtrl.StartCoroutine(_ApplyMagneticField(targetCtrl, charModel, centerHexCoord, nextHexCoord, false));
                }
            }

            // Runs on the character manager for the first pull plus the hold time; for example, a
            // 2 s hold gives a 3 s effect, and then the reallocate effect follows.
            charMgr.StartCoroutine(_AsyncShowMagneticEffect(centerHexCoord.ExtractPosition3(), _magneticFirstDuration + _skillStat.MagneticHoldingDuration));

            // The cast ends here while the pulls, the effect and the damage continue in their own
            // coroutines.
            yield return BehaviourSingleton<TimeManager>.Instance.WaitForTimeSpan(0.65f);
        }

        /// <summary>
        /// Stuns the target, pulls it to the center, holds it, pushes it to its sector, resumes its
        /// mover, and only then deals damage and adds the after-effect condition.
        /// </summary>
        private IEnumerator _ApplyMagneticField(CharacterController targetCtrl, CharacterModel casterCharModel, HexCoord2 centerCoord, HexCoord2 nextCoord, bool aggroChange)
        {
            var targetModel                                         = targetCtrl.CharacterModel;
            var targetCondCtrl                                      = targetCtrl.ConditionController;
            // The temporary condition bans moving, attacking and skills for the whole sequence,
            // 1.0 + 0.5 + the hold time; for example, a 2 s hold gives 3.5 s.
            var temporaryStunConditionModel                         = new ProjectD.Content.Models.ConditionModel(
                new ProjectD.Content.Protos.ConditionProto()
                {
                    ConditionBanTypes =
                    {
                        ProjectD.Content.Types.ConditionBanType.MOVING_BAN,
                        ProjectD.Content.Types.ConditionBanType.ATTACK_BAN,
                        ProjectD.Content.Types.ConditionBanType.SKILL_BAN
                    }
                }
                , _magneticFirstDuration + _magneticSecondDuration + _skillStat.MagneticHoldingDuration, 0.0f, true, casterCharModel, targetCondCtrl);

            // _ForceMove does not wait, so the first wait below covers both the 1.0 s pull and the
            // hold time, and the second wait covers the 0.5 s push.
            targetModel.AddConditionModel(temporaryStunConditionModel);

            // First force move to center
            _ForceMove(targetCtrl, centerCoord, _magneticFirstDuration, _magneticFirstEaseType);

            // Holding duration 
            yield return new WaitForSeconds(_magneticFirstDuration + _skillStat.MagneticHoldingDuration);

            // Second force move to destination
            _ForceMove(targetCtrl, nextCoord, _magneticSecondDuration, _magneticSecondEaseType);

            // Moving Ended
            yield return new WaitForSeconds(_magneticSecondDuration);

            // Each forced move pauses the mover, so it is resumed only after the second move has
            // had its full duration.
            targetCtrl.Mover.ResumeMoving();

            // Apply damage and apply condition
            _ApplyDamageModel(casterCharModel, targetModel, _skillStat.SkillDamage, _skillStat.DamageScale);
            // Added after the damage and after the target has landed at its sector coordinate.
            targetCondCtrl.AddCondition(casterCharModel, ActionSkillID, _afterAffectConditionID, _skillStat.ConditionDuration, 0.0f,
                true, 1.0f);
        }

        /// <summary>
        /// The magnetic effect is created with a duration, then the reallocate effect is raised
        /// once that duration has passed, which lines up with the start of the push out.
        /// </summary>
        private IEnumerator _AsyncShowMagneticEffect(Vector3 centerPosition, float duration)
        {
            ObjectEventManager.RaiseEvent(new CreateEffectObjectEvent(_magneticEffectID, centerPosition, duration));
            yield return BehaviourSingleton<TimeManager>.Instance.WaitForTimeSpan(duration);

            // No duration is passed here, unlike the first effect.
            ObjectEventManager.RaiseEvent(new CreateEffectObjectEvent(_reallocateEffectID, centerPosition));
        }

        /// <summary>
        /// Fire-and-forget: the move runs as a coroutine on the target controller, and the caller
        /// keeps going at once.
        /// </summary>
        private void _ForceMove(CharacterController targetCtrl, HexCoord2 targetCoord, float movingDuration, EasingType easingType)
        {
            targetCtrl.StartCoroutine(_AsyncForceMove(targetCtrl, targetCoord, movingDuration, easingType));
        }
        
        /// <summary>
        /// Moves the transform along a straight line toward the hex, with per-frame steps shaped by
        /// the easing curve so that the distance travelled follows that curve over the duration.
        /// </summary>
        private IEnumerator _AsyncForceMove(CharacterController targetCtrl, HexCoord2 targetCoord, float movingDuration, EasingType easingType)
        {
            // Start position, direction and distance are fixed once, so later frames keep the same
            // line even if something else moves the transform.
            Vector3 startPos                                = targetCtrl.transform.localPosition;
            Vector3 targetPos                               = targetCoord.ExtractPosition3();
            Vector3 targetDelta                             = targetPos - startPos;
            Vector3 targetDir                               = targetDelta.normalized;
            float dist                                      = targetDelta.magnitude;
            
            // Linear speed before easing, for example 3 units over 1 s gives 3 units per second.
            float moveSpeed                                 = dist / movingDuration;
            float progress                                  = 0;
            EasingHelper.EasingFunction easingFunc          = EasingHelper.GetEasingFunction(easingType);
            
            // Converts elapsed seconds into a normalized time from 0 to 1.
            float normalTimeScale                           = 1.0f / movingDuration;

            var mover                                       = targetCtrl.Mover;
            
            // Pause moving
            mover.PauseMoving();
            
            while (true)
            {
                float oldNormalTime                         = progress * normalTimeScale;
                float newNormalTime                         = oldNormalTime + Time.deltaTime * normalTimeScale;
                // The loop ends on the frame whose step would reach normalized time 1, and that
                // last step is not applied.
                if (1.0f <= newNormalTime)
                {
                    break;
                }
                
                float oldEasingVal                          = easingFunc(0, 1, oldNormalTime);
                float newEasingVal                          = easingFunc(0, 1, newNormalTime);
                
                float curEasingTimeDelta                    = (newNormalTime - oldNormalTime);
                float curEasingValueDelta                   = (newEasingVal - oldEasingVal);
                // Average slope of the easing curve over this frame. Multiplying it by the linear
                // step makes the movement equal dist times the change in the eased value: if the
                // eased value goes from 0.16 to 0.25 while time goes from 0.4 to 0.5, the factor
                // is 0.9, and with a speed of 3 and a step of 0.1 s the move is 0.27.
                float curEasingFactor                       = curEasingValueDelta / curEasingTimeDelta;
                float curMovingDist                         = moveSpeed * Time.deltaTime * curEasingFactor;

                // Adds to the current position rather than one computed from the start, so each
                // step is relative to where the transform is now.
                Vector3 newPos                              = targetCtrl.transform.localPosition;
                newPos                                      += targetDir * curMovingDist;
                
                targetCtrl.transform.localPosition          = newPos;

                // progress is kept in seconds, and normalTimeScale turns it back into normalized
                // time on the next frame.
                progress                                    += Time.deltaTime;
                yield return null;
            }
        }
    }

    /// <summary>
    /// Aoe 소환 스킬 기본 모델
    /// </summary>
    [Mappable]
    public class BaseAOESkillStat
    {
        [MappingField("aoe_affect_value", MappingFieldOption.Optional)]
        public float AoeAffectValue;

        [MappingField("aoe_duration", MappingFieldOption.Optional)]
        public float AoeDuration;

        /// <summary>
        /// The AOE to spawn; TryPrepare fails if the AOE table has no proto for this ID.
        /// </summary>
        [MappingField("aoe_id", MappingFieldOption.Optional)]
        public string AoeID = string.Empty;
    }
    
    /// <summary>
    /// AOE 소환 스킬 모델 클래스
    /// </summary>
    public class MakeAoeActionSkillModel : ActionSkillModel
    {
        //----- protected variable -----//
        protected BaseAOESkillStat      _skillStat;

        //----- private variable -----//
        private string _castingAnimationName        = string.Empty;

        /// <summary>
        /// Fields are filled in TryPrepare, not here.
        /// </summary>
        public MakeAoeActionSkillModel()
        {

        }
        
        /// <summary>
        /// The search settings come from the AOE proto, so the targeting of this skill follows the
        /// spawned area's own team filters and size.
        /// </summary>
        public override bool TryPrepare()
        {
            if (false == this._TryGetSkillStat(out _skillStat))
            {
                return false;
            }
            
            AoeProto aoeProto;
            AoeTable aoeTable = BehaviourSingleton<TableManager>.Instance.AoeTable;
            // If this lookup fails, preparation stops before the search settings and the animation
            // are read.
            if (false == aoeTable.TryGetAOEProto(_skillStat.AoeID, out aoeProto))
            {
                return false;
            }

            SearchInfo.IsSingleTarget       = false;
            // The null fallbacks (ignore enemies, keep allies, size 4) apply only when the lookup
            // succeeds but still yields a null proto.
            SearchInfo.IsIgnoreEnemy        = aoeProto != null ? aoeProto.IsIgnoreEnemy : true;
            SearchInfo.IsIgnoreSameTeam     = aoeProto != null ?  aoeProto.IsIgnoreSameTeam : false;
            SearchInfo.IsIgnoreSelf         = false;
            SearchInfo.IsTargetOwnSelf      = false;
            SearchInfo.MainSearchSize       = aoeProto != null ? aoeProto.AreaSize : 4; // 광역 스킬 범위
            SearchInfo.MainTargetType       = ActionSkillTargetType.MULTI;
            SearchInfo.MainAreaType         = ActionSkillAreaType.CIRCLE;

            if (false == this._TryGetSkillTypeData("casting_animation_name", out _castingAnimationName))
            {
                return false;
            }
            
            return base.TryPrepare();
        }
        
        /// <summary>
        /// 광역 스킬은 타겟이 없기 때문에 타겟을 시전자로 지정한다.
        /// </summary>
        public override void ChoiceAutoActionTarget(CharacterManager charManager, CharacterModel casterCharModel, out Vector3 groundPos, out List<string> targetObjIDs, out List<string> subTargetObjIDs)
        {
            // An AOE that ignores enemies but not allies is placed on the caster; otherwise it is
            // placed at the caster's current target actor. In both cases the target list holds
            // only the caster's object ID.
            if (true == this.SearchInfo.IsIgnoreEnemy && true != this.SearchInfo.IsIgnoreSameTeam)
            {
                groundPos = casterCharModel.CurrentPosition;
            }
            else
            {
                groundPos = casterCharModel.TargetActorModel.CurrentPosition;
            }
            
            targetObjIDs = new List<string>() { casterCharModel.ObjectID } ;
            subTargetObjIDs = new List<string>();
        }

        /// <summary>
        /// Plays the animation, the starting effect and the emphasis, then spawns the AOE from the
        /// stats and waits 0.65 s.
        /// </summary>
        protected override IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo)
        {
            var charModel                       = playInfo.CharModel;
            var charView                        = playInfo.CharView;

            // Action View Play Skill Animation
            charView.PlaySkillAnimation(_castingAnimationName);

            // The starting effect is attached to the caster's actor by object ID.
            ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(this._skillStartingEffectID, this._CharModel.ObjectID));
            
            yield return this._StartSkillEmphasis(playInfo, "main_happy");
            yield return this._EndSkillEmphasis(playInfo, 0.15f);

            // The AOE ID, duration and affect value all come from the mapped stats.
            _MakeAOE(_skillStat.AoeID, playInfo, this._skillStat.AoeDuration, this._skillStat.AoeAffectValue);

            yield return new WaitForSeconds(0.65f);
        }
    }

    [Mappable]
    public class MeteorStrikeSkillStat
    {
        [MappingField("skill_damage", MappingFieldOption.Required)]
        public float SkillDamage;

        [MappingField("damage_scale", MappingFieldOption.Required)]
        public float DamageScale;

        /// <summary>
        /// How long the knockdown condition lasts on each hit target.
        /// </summary>
        [MappingField("knock_down_duration", MappingFieldOption.Optional)]
        public float KnockdownDuration;

        [MappingField("condition_duration", MappingFieldOption.Optional)]
        public float ConditionDuration;

        [MappingField("condition_affect_value", MappingFieldOption.Optional)]
        public float ConditionAffectValue;

        [MappingField("condition_affect_scale", MappingFieldOption.Optional)]
        public float ConditionAffectScale;

        /// <summary>
        /// Compared with UnityEngine.Random.value, which lies in 0 to 1, so a value of 1 applies
        /// the extra condition to every hit target.
        /// </summary>
        [MappingField("condition_affect_probability", MappingFieldOption.Optional)]
        public float ConditionAffectProb;

        /// <summary>
        /// Condition applied by the probability roll, separate from the knockdown condition.
        /// </summary>
        [MappingField("condition_id", MappingFieldOption.Optional)]
        public string ConditionID = string.Empty;
    }

    /// <summary>
    /// 메테오 스트라이크 스킬 모델 클래스
    /// </summary>
    public class MeteorStrikeActionSkillModel : ActionSkillModel
    {
        //----- private variable -----//
        private MeteorStrikeSkillStat        _skillStat;
        /// <summary>
        /// Knockdown condition applied to every target that is hit, read from the key
        /// knockdown_condition_id.
        /// </summary>
        private string _knockdownConditionID        = string.Empty;

        /// <summary>
        /// Read in TryPrepare and played when the cast starts.
        /// </summary>
        private string _chargeShotAnimationName     = string.Empty;
        /// <summary>
        /// Effect raised at the impact coordinate before the delay, while the explode effect below
        /// is raised after it.
        /// </summary>
        private string _meteorEffectID              = string.Empty;
        /// <summary>
        /// Raised at the same coordinate when the delay ends and damage is applied.
        /// </summary>
        private string _explodeEffectID             = string.Empty;

        /// <summary>
        /// Seconds between the meteor effect and the explosion with its damage, read with
        /// _TryGetSkillNumData.
        /// </summary>
        private float _damageApplyDelay;

        public MeteorStrikeActionSkillModel()
        {

        }

        /// <summary>
        /// Returns true for every instance, regardless of state.
        /// </summary>
        public override bool IsInstantSkill
        {
            get
            {
                return true;
            }
        }

        public override bool TryPrepare()
        {
            if (false == this._TryGetSkillStat(out _skillStat))
            {
                return false;
            }

            // A radius of 1 is used only by ChoiceAutoActionTarget, which searches around the
            // caster's own position.
            SearchInfo.MainSearchSize       = 1;
            SearchInfo.MainTargetType       = ActionSkillTargetType.MULTI;
            SearchInfo.MainAreaType         = ActionSkillAreaType.CIRCLE;

            if (false == this._TryGetSkillTypeData("charge_shot_animation_name", out _chargeShotAnimationName))
            {
                return false;
            }

            if (false == this._TryGetSkillTypeData("knockdown_condition_id", out _knockdownConditionID))
            {
                return false;
            }

            if (false == this._TryGetSkillTypeEffectID("meteor_effect_id", out _meteorEffectID))
            {
                return false;
            }

            if (false == this._TryGetSkillTypeEffectID("explode_effect_id", out _explodeEffectID))
            {
                return false;
            }

            if (false == this._TryGetSkillNumData("damage_apply_delay", out _damageApplyDelay))
            {
                return false;
            }

            return base.TryPrepare();
        }

        /// <summary>
        /// The ground position is the caster's position, and the targets are enemy object IDs found
        /// in the radius-1 circle centered there (both area arguments are groundPos); the bool
        /// result is not checked.
        /// </summary>
        public override void ChoiceAutoActionTarget(CharacterManager charManager, CharacterModel casterCharModel, out Vector3 groundPos, out List<string> targetObjIDs, out List<string> subTargetObjIDs)
        {
            groundPos                       = casterCharModel.CurrentPosition;

            List<CharacterController> enemies;
            charManager.TryFindSkillAreaControllers(casterCharModel.TeamID, false, true, this.SearchInfo.GetEllipseMainArea(groundPos, groundPos), out enemies);
            targetObjIDs                    = enemies.Select(ctr => ctr.CharacterModel.ObjectID).ToList();
            subTargetObjIDs                 = new List<string>();
        }

        /// <summary>
        /// Plays the starting effect, animation and emphasis, then starts the damage on the
        /// character manager so it can outlive this coroutine, which itself waits a fixed 2 s.
        /// </summary>
        protected override IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo)
        {
            var charView                    = playInfo.CharView;
            var charModel                   = playInfo.CharModel;
            var charMgr                     = playInfo.WorldStageControllable.CharacterManager;

            var targetObjIDs                = playInfo.TargetObjectIDs;

            ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(this._skillStartingEffectID, charModel.ObjectID));

            // Action View Play Skill Animation
            charView.PlaySkillAnimation(_chargeShotAnimationName);

            yield return _StartSkillEmphasis(playInfo, "main_angry");
            yield return _EndSkillEmphasis(playInfo, 0.25f);
            
            charMgr.StartCoroutine(_AsyncApplyDamage(playInfo));
            
            yield return new WaitForSeconds(2.0f);
        }

        /// <summary>
        /// Empty override, so projectile callbacks have no effect for this skill.
        /// </summary>
        protected override void _OnProjectileCallback(int projectileIdx)
        {

        }
        
        /// <summary>
        /// Gathers every active enemy controller, not only those in the search area, and aims at
        /// the middle of their X spread. After the delay it damages, knocks down and may condition
        /// each target that is still alive and does not dodge.
        /// </summary>
        private IEnumerator _AsyncApplyDamage(ActionSkillPlayInfo playInfo)
        {
            var charManager             = playInfo.WorldStageControllable.CharacterManager;
            var charModel               = playInfo.CharModel;

            var curTargets              = new List<CharacterController>();
            if (false == charManager.TryFindActiveControllers(charModel.TeamID, false, true, out curTargets))
            {
                // With no active enemies, neither effect is shown and nothing is damaged.
                yield break;
            }
            
            // calculate start and end x value
            var minX                    = int.MaxValue;
            // Any found target overwrites both bounds. For example, targets at X 2, 5 and 7 give 2
            // and 7, so the center X is 4 by integer division.
            var maxX                    = -1;
            foreach (var target in curTargets)
            {
                var curCoord            = target.CharacterModel.CurrentCoord;
                if (minX > curCoord.X)
                {
                    minX                = curCoord.X;
                }
                if (maxX < curCoord.X)
                {
                    maxX                = curCoord.X;
                }
            }
            
            // get center coord
            var targetCoord             = new HexCoord2((minX + maxX) / 2, (HexConfig.HEX_MAX_COORD_Y + HexConfig.HEX_MIN_COORD_Y) / 2);

            // Y is the midpoint of the configured hex Y bounds, so the impact row does not depend
            // on the targets' Y values.
            ObjectEventManager.RaiseEvent(new CreateEffectObjectEvent(this._meteorEffectID, targetCoord.ExtractPosition3()));

            // Targets are not searched again after the delay, so the list is the one taken before
            // the wait.
            yield return BehaviourSingleton<TimeManager>.Instance.WaitForTimeSpan(this._damageApplyDelay);

            ObjectEventManager.RaiseEvent(new CreateEffectObjectEvent(this._explodeEffectID, targetCoord.ExtractPosition3()));

            foreach (var targetCtrl in curTargets)
            {
                var targetModel = targetCtrl.CharacterModel;
                // Targets that died during the delay are skipped.
                if (false == targetModel.IsAlive)
                {
                    continue;
                }

                if (true == targetModel.IsDodgeSucceed())
                {
                    ObjectEventManager.RaiseEvent(new ActorDodgedObjectEvent(targetModel));
                    continue;
                }
                
                // Apply damage
                this._ApplyDamageModel(charModel, targetModel, this._skillStat.SkillDamage, this._skillStat.DamageScale);

                // Apply Knockdown
                var condCtrl = targetCtrl.ConditionController;
                // The knockdown uses the stats duration and passes 0 as the affect value.
                condCtrl.AddCondition(charModel, this.ActionSkillID, _knockdownConditionID, _skillStat.KnockdownDuration, 0.0f, true, 1.0f);

                // Probabilistic Secondary Effects
                if (UnityEngine.Random.value <= _skillStat.ConditionAffectProb)
                {
                    // Affect value plus the scale times the caster's attack; for example, 10 + 0.5
                    // × 40 gives 30.
                    var condAffectValue = _skillStat.ConditionAffectValue + (_skillStat.ConditionAffectScale * charModel.AttackPoint);
                    condCtrl.AddCondition(charModel, this.ActionSkillID, _skillStat.ConditionID, _skillStat.ConditionDuration, condAffectValue, true, 1.0f);
                }
            }
        }
    }

    /// <summary>
    /// Stat block with an area size, a projectile count and damage settings; no skill model in this
    /// document reads it.
    /// </summary>
    [Mappable]
    public class MeteorSwarmSkillStat
    {
        [MappingField("area_size", MappingFieldOption.Optional)]
        public int AreaSize;

        [MappingField("projectile_amount", MappingFieldOption.Required)]
        public int ProjectileAmount;

        [MappingField("skill_damage", MappingFieldOption.Required)]
        public float SkillDamage;

        [MappingField("damage_scale", MappingFieldOption.Required)]
        public float DamageScale;
    }
}
