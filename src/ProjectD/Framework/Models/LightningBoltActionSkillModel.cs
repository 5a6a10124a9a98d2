/*
 * Fires one guided projectile at a single target and deals damage when it connects. TryPrepare
 * builds a ProjectileProto for each projectile id, with speed 10 and guidance on, and sets the
 * search to a single enemy. The play coroutine resolves the first target id into _targetModel and
 * plays the shot animation. When the base raises the projectile callback, the projectile is
 * created toward that stored model with this object as its range handler. RangeMatch then applies
 * the stat's damage to the character it is given. _targetModel is the state shared between the
 * cast and the callback, so the callback uses whichever target the latest cast stored.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Views;
using Telreto.ProjectD.Framework.Interfaces;

namespace Telreto.ProjectD.Framework.Models {
    [Mappable]
    public class LightningBoltSkillStat {
        [MappingField("skill_damage", MappingFieldOption.Required)]
        public float SkillDamage;
        [MappingField("damage_scale", MappingFieldOption.Required)]
        public float DamageScale;
    }

    // 1. 지정 타겟에게 피해를 입힘
    public class LightningBoltActionSkillModel : ActionSkillModel, IRangeMatchable {
        private LightningBoltSkillStat _skillStat = null;
        /// <summary>
        /// Written by the play coroutine and read by the projectile callback.
        /// </summary>
        private CharacterModel _targetModel = null;
        // 정해진 투사체를 생성시키기 위한 프로토타입
        protected List<ProjectileProto> _projectileProtos = new List<ProjectileProto>();
        private string _shotAnimationName = string.Empty;

        public LightningBoltActionSkillModel() {
        }

        public override bool TryPrepare() {
            if (_TryGetSkillStat<LightningBoltSkillStat>(out _skillStat) == false)
                return false;

            base.SearchInfo.IsSingleTarget = true;
            base.SearchInfo.IsIgnoreEnemy = false;
            base.SearchInfo.IsIgnoreSameTeam = true;

            // Appends one prototype per projectile id, each moving at 10 and guided.
            foreach (var trailIdx in _ProjectileIDs) {
                var projectileProto = new ProjectileProto();
                projectileProto.ProjectileID = trailIdx;
                projectileProto.MovingSpeed = 10f;
                projectileProto.IsOnGuide = true;

                _projectileProtos.Add(projectileProto);
            }
            if (_TryGetSkillTypeData<string>("shot_animation_name", out _shotAnimationName) == false)
                return false;

            return base.TryPrepare();
        }

        protected override IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo) {
            CharacterModel charModel = playInfo.CharModel;
            CharacterView charView = playInfo.CharView;
            CharacterManager charMgr = playInfo.WorldStageControllable.CharacterManager;
            

            var targetObjIDs = playInfo.TargetObjectIDs;
            // A null or empty target list ends the cast before the animation.
            if ((playInfo.TargetObjectIDs == null) || (playInfo.TargetObjectIDs.Count == 0))
                yield break;

            CharacterController targetCharCtrl;
            if (charMgr.TryGetCtrl(targetObjIDs[0], out targetCharCtrl) == false)
                yield break;

            // Stored so the later projectile callback knows whom to aim at.
            _targetModel = targetCharCtrl.CharacterModel;

            charView.PlaySkillAnimation(_shotAnimationName);

            yield return _StartSkillEmphasis(playInfo, "main_angry");
            yield return _EndSkillEmphasis(playInfo, 0.15f);

            // 준비 끝
            yield return TimeManager.Instance.WaitForTimeSpan(0.65f);
        }

        protected override void _OnProjectileCallback(int trailIdx) {
            // Always builds from the first prototype, whatever index is passed, so it needs at
            // least one projectile id. This model is passed as the handler that receives
            // RangeMatch.
            ObjectEventManager.RaiseEvent(new CreateProjectileObjectEvent(_projectileProtos[0], this, _CharModel, _targetModel, null));
        }

        /// <summary>
        /// Damage comes from the stat and is applied to targetCharModel; the damageModel argument
        /// is not consulted. The result is HIT on every call.
        /// </summary>
        public InteractionResultType RangeMatch(IWorldStageControllable worldStageControllable, string sourceObjectID, string projectileObjectID, DamageModel damageModel, CharacterModel targetCharModel) {
            _ApplyDamageModel(_CharModel, targetCharModel, _skillStat.SkillDamage, _skillStat.DamageScale);

            return InteractionResultType.HIT;
        }

        /// <summary>
        /// Targets the caster's bound target actor, with its position and its id and no
        /// sub-targets.
        /// </summary>
        public override void ChoiceAutoActionTarget(CharacterManager charManager, CharacterModel casterCharModel, out Vector3 groundPos, out List<string> targetObjIDs, out List<string> subTargetObjIDs) {
            groundPos = casterCharModel.TargetActorModel.CurrentPosition;
            targetObjIDs = new List<string>() { casterCharModel.TargetActorModel.ObjectID };
            subTargetObjIDs = null;
        }
    }
}
