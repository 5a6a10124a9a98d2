/*
 * Taunts targets inside a circular area and gives the caster a condition of its own.
 * TauntAreaSkillStat supplies the area size, the taunt and caster condition durations and the
 * caster's affect value, all required. TryPrepare configures a multi-target circle search of
 * TauntAreaSize that skips the caster's team, and reads one animation name, two condition IDs and
 * two effect IDs. The play coroutine stops the caster and adjusts its skeleton animation time
 * scale, collects targets, and applies the caster condition. It then taunts each target that fails
 * to dodge, plays the stomp effect and restores the default time scale.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Views;

namespace Telreto.ProjectD.Framework.Models
{
    [Mappable]
    public class TauntAreaSkillStat
    {
        [MappingField("taunt_area_size", MappingFieldOption.Required)]
        public int TauntAreaSize;

        [MappingField("taunt_duration", MappingFieldOption.Required)]
        public float TauntDuration;

        [MappingField("condition_duration", MappingFieldOption.Required)]
        public float ConditionDuration;

        [MappingField("condition_affect_value", MappingFieldOption.Required)]
        public float ConditionAffectValue;
    }

    public class TauntAreaActionSkillModel : ActionSkillModel
    {
        TauntAreaSkillStat _skillStat;
        string _tauntAnimationName = string.Empty;
        string _casterConditionID = string.Empty;
        string _tauntConditionID = string.Empty;
        string _casterEffectID = string.Empty;
        string _stompEffectID = string.Empty;

        public override bool TryPrepare()
        {
            if (!_TryGetSkillStat(out _skillStat)) {
                return false;
            }

            SearchInfo.IsSingleTarget = false;
            SearchInfo.IsIgnoreEnemy = false;
            SearchInfo.IsIgnoreSameTeam = true;
            SearchInfo.MainTargetType = ActionSkillTargetType.MULTI;
            // TauntAreaSize and the circle shape are later turned into the area by
            // GetEllipseMainArea in the play coroutine.
            SearchInfo.MainSearchSize = _skillStat.TauntAreaSize;
            SearchInfo.MainAreaType = ActionSkillAreaType.CIRCLE;
            // Every one of the five skill-type keys must be present, or preparation fails before
            // base.TryPrepare.
            if (!_TryGetSkillTypeData("taunt_animation_name", out _tauntAnimationName)) {
                return false;
            }
            if (!_TryGetSkillTypeData("taunt_condition_id", out _tauntConditionID)) {
                return false;
            }
            if (!_TryGetSkillTypeData("caster_condition_id", out _casterConditionID)) {
                return false;
            }
            if (!_TryGetSkillTypeEffectID("caster_effect_id", out _casterEffectID)) {
                return false;
            }
            if (!_TryGetSkillTypeEffectID("stomp_effect_id", out _stompEffectID)) {
                return false;
            }

            return base.TryPrepare();
        }

        protected override IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo)
        {
            var charModel = playInfo.CharModel;
            var charView = playInfo.CharView;
            var charMgr = playInfo.WorldStageControllable.CharacterManager;

            // With the ratio at 1 the time scale equals DefaultSpineTimeScale and the waits below
            // keep their base lengths. A larger ratio lowers the time scale and lengthens the
            // waits by the same factor.
            float aniTimeScaleRatio = 1f;
            playInfo.Mover.StopMoving();
            charView.SetSkelAniTimeScale(StaticSingleton<AppConfig>.Instance.DefaultSpineTimeScale / aniTimeScaleRatio);
            charView.MakeEffectByID(_skillStartingEffectID);
            charView.PlaySkillAnimation(_tauntAnimationName);

            List<CharacterController> targetCtrls;
            // Targets come from the area built from SelectedPosition and the caster's position,
            // filtered by the team flags above. The boolean result is not checked, and the list is
            // iterated below regardless.
            if (!charMgr.TryFindSkillAreaControllers(charModel.TeamID, SearchInfo.IsIgnoreEnemy, SearchInfo.IsIgnoreSameTeam, SearchInfo.GetEllipseMainArea(playInfo.SelectedPosition, charModel.CurrentPosition), out targetCtrls)) {
            }
            charView.PlaySkillAnimation(_tauntAnimationName);

            yield return _StartSkillEmphasis(playInfo, "main_happy");
            // With the ratio at 1 this is 0.35 - 0.2 = 0.15 seconds.
            yield return _EndSkillEmphasis(playInfo, 0.35f * aniTimeScaleRatio-0.2f);

            ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(_casterEffectID, charModel.ObjectID));
            CharacterController charCtrl;
            // The caster's own condition uses ConditionDuration and ConditionAffectValue, and is
            // skipped if the caster has no controller.
            if (charMgr.TryGetCtrl(charModel.ObjectID, out charCtrl)) {
                charCtrl.ConditionController.AddCondition(charModel, ActionSkillID, _casterConditionID, _skillStat.ConditionDuration, _skillStat.ConditionAffectValue);
            }

            //적
            foreach (var ctrl in targetCtrls) {
                if (!ctrl.CharacterModel.IsDodgeSucceed())
                {
                    ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(_HitEffectID, ctrl.CharacterModel.ObjectID));
                    var enemyCharView = ctrl.CharacterView;
                    enemyCharView.PlayFace(CharacterFaceType.Angry, _skillStat.TauntDuration, true);
                    // The taunt condition lasts TauntDuration with an affect value of 0, and the
                    // angry face is shown for the same span.
                    ctrl.ConditionController.AddCondition(charModel, ActionSkillID, _tauntConditionID, _skillStat.TauntDuration, 0f);
                }
                else
                {
                    ObjectEventManager.RaiseEvent(new ActorDodgedObjectEvent(ctrl.CharacterModel));
                }
            }

            // The stomp effect comes 0.3 seconds after the taunts and is followed by 0.7 seconds
            // more before the time scale is reset, about 1 second in all at ratio 1.
            yield return new WaitForSeconds(0.3f*aniTimeScaleRatio);
            ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(_stompEffectID, charModel.ObjectID));
            yield return new WaitForSeconds(0.7f*aniTimeScaleRatio);
            charView.SetSkelAniTimeScale(StaticSingleton<AppConfig>.Instance.DefaultSpineTimeScale);
        }
    }
}
