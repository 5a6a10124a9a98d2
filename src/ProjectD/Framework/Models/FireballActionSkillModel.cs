/*
 * Defines a single-target fireball skill that launches one guided projectile and resolves its hit
 * here. TryPrepare must run first: it loads the stat, sets a one-target circle search, builds a
 * guided proto at speed 45 for each projectile ID, and reads the animation name, explode effect,
 * shoot height and shoot delay. Playing the skill records the caster, plays the charge animation,
 * and spawns the projectile above the caster aimed at the target. The projectile is bound to this
 * model through BindRangeMatchable, which ties RangeMatch to it. RangeMatch shows the explosion,
 * then applies damage unless the caster was never recorded or the target dodges.
 */
using System.Collections;
using System.Collections.Generic;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Views;
using Telreto.ProjectD.Framework.Interfaces;
using Telreto.ProjectD.Framework.Controllers;
using UnityEngine;

namespace Telreto.ProjectD.Framework.Models
{
    public class FireballActionSkillModel : ActionSkillModel, IRangeMatchable
    {
        /// <summary>
        /// Filled by TryPrepare; RangeMatch takes SkillDamage and DamageScale from it.
        /// </summary>
        private FireballSkillStat _skillStat;
        /// <summary>
        /// Set only when the skill plays; RangeMatch returns MISS while it is still null.
        /// </summary>
        private CharacterModel _casterCharModel;

        /// <summary>
        /// Vertical offset of the projectile's start above the caster, used as Vector3.up times
        /// this value; TryPrepare replaces both starting values from the skill num data.
        /// </summary>
        private float _projectileShootHeight = 6f;
        private float _projectileShootDelay = 1f;

        /// <summary>
        /// _MakeProjectile only ever reads entry 0, so at least one projectile ID must exist before
        /// the skill plays.
        /// </summary>
        protected List<ProjectileProto> _projectileProtos = new List<ProjectileProto>();

        private string _chargeShotAnimationName = string.Empty;
        private string _explodeEffectID = string.Empty;

        /*******************************************/
        // Method

        public FireballActionSkillModel () { }

        /// <summary>
        /// Every lookup must succeed in order; the first failure returns false before
        /// base.TryPrepare runs. The protos are added before the string and number lookups, so they
        /// are already in the list even when a later lookup fails.
        /// </summary>
        public override bool TryPrepare ()
        {
            if (!_TryGetSkillStat(out _skillStat))
                return false;

            this.SearchInfo.IsSingleTarget = true;
            this.SearchInfo.IsIgnoreEnemy = false;
            this.SearchInfo.IsIgnoreSameTeam = true;

            this.SearchInfo.MainSearchSize = 1;
            this.SearchInfo.MainTargetType = ActionSkillTargetType.SINGLE;
            this.SearchInfo.MainAreaType = ActionSkillAreaType.CIRCLE;
            
            foreach (var projectileId in _ProjectileIDs)
            {
                var proj = new ProjectileProto();
                proj.ProjectileID = projectileId;
                proj.MovingSpeed = 45f;
				proj.IsOnGuide = true;
                _projectileProtos.Add(proj);
            }

            if (!_TryGetSkillTypeData("charge_shot_animation_name", out _chargeShotAnimationName))
                return false;

            if (!_TryGetSkillTypeEffectID ("explode_effect_id", out _explodeEffectID))
                return false;

            if (!_TryGetSkillNumData("projectile_shoot_height", out _projectileShootHeight))
                return false;

            if (!_TryGetSkillNumData("projectile_shoot_delay", out _projectileShootDelay))
                return false;

            return base.TryPrepare();
        }

        public override void ChoiceAutoActionTarget(
            CharacterManager charManager,
            CharacterModel casterCharModel,
            out Vector3 groundPos,
            out List<string> targetObjIDs,
            out List<string> subTargetObjIDs)
        {
            // With no target the caster itself becomes the target, so an auto-chosen cast always
            // has exactly one target ID and a ground position.
            ActorModel targetModel = casterCharModel.TargetActorModel != null ? casterCharModel.TargetActorModel : casterCharModel;

            groundPos = targetModel.CurrentPosition;
            targetObjIDs = new List<string>() { targetModel.ObjectID };
            subTargetObjIDs = new List<string>();
        }

        protected override IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo)
        {
            var charView = playInfo.CharView;
            var charModel = playInfo.CharModel;
            var charMgr = playInfo.WorldStageControllable.CharacterManager;
            var targetObjIDs = playInfo.TargetObjectIDs;

            _casterCharModel = charModel;
            ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(_skillStartingEffectID, charModel.ObjectID));

            charView.PlaySkillAnimation(_chargeShotAnimationName);

            //프로젝션
            // The projectile homes on the first target chosen in play info, else on the caster's
            // target.
            CharacterController targetCtrl;
            // If the controller lookup fails, the fallback uses an 'as' cast, so a caster target
            // that is not a CharacterModel yields null here.
            var targetModel = targetObjIDs.Count > 0 && charMgr.TryGetCtrl(targetObjIDs[0], out targetCtrl) ? targetCtrl.CharacterModel : _CharModel.TargetActorModel as CharacterModel;
            // The projectile starts _projectileShootHeight above the caster's current position and
            // waits _projectileShootDelay before it moves.
            ProjectileModel projectileModel = _MakeProjectile (Vector3.up * _projectileShootHeight, targetModel, _projectileShootDelay);

            yield return _StartSkillEmphasis(playInfo, "main_angry");
            yield return _EndSkillEmphasis(playInfo, 0.25f);

            // The two waits add up to the delay plus 0.55 s; with a delay of 1 the coroutine waits
            // 0.55 s and then 1 s more.
            yield return new WaitForSeconds(_projectileShootDelay - 0.45f);
            yield return new WaitForSeconds (1f);
        }

        protected override void _OnProjectileCallback (int projectileIdx)
        {
            //place holder.
        }

        protected ProjectileModel _MakeProjectile(Vector3 deltaPosition, ActorModel targetActorModel, float moveStartDelay)
        {
            var projModel = new ProjectileModel();
            projModel.MakeObjectID(_projectileProtos[0].ProjectileID);
            projModel.BindProjectileProto(_projectileProtos[0]);
            projModel.BindRangeMatchable(this);
            projModel.SetStartPosition(_CharModel.CurrentPosition, deltaPosition);
            projModel.SetWaitTime(moveStartDelay);
            projModel.SetSourceObjID(_CharModel.ObjectID);

            projModel.BindSourceActorModel(_CharModel);
            projModel.BindTargetActorModel(targetActorModel);

            ObjectEventManager.RaiseEvent(new CreateProjectileObjectEvent(projModel));
            return projModel;
        }

        /*******************************************/
        // IRangeMatchable

        public InteractionResultType RangeMatch (
            IWorldStageControllable worldStageControllable,
			string casterObjectID,
			string projectileObjectID,
			DamageModel damageModel,
			CharacterModel targetCharModel)
        {
            // The explosion effect is raised before any check, so it appears even when the result
            // is MISS.
            ObjectEventManager.RaiseEvent (new CreateEffectObjectEvent (_explodeEffectID, targetCharModel.CurrentPosition));

            if (_casterCharModel == null)
                return InteractionResultType.MISS;

            if (targetCharModel.IsDodgeSucceed()) {
				ObjectEventManager.RaiseEvent (new ActorDodgedObjectEvent (targetCharModel));
				return InteractionResultType.MISS;
			}

			// Damage is dealt with _CharModel as the attacker, not with the recorded
			// _casterCharModel.
			_ApplyDamageModel (_CharModel, targetCharModel, _skillStat.SkillDamage, _skillStat.DamageScale);
			return InteractionResultType.HIT;
        }
    }
}
