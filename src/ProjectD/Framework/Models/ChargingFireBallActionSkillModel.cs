/*
 * Fires a guided fireball that drops onto a chosen ground point and damages characters in a circle
 * where it lands, with the search set to skip the caster's team. TryPrepare loads the stat, search
 * area, projectile protos, animation and effect, and must succeed before the skill is played.
 * _OnPlayActionSkill only stores the caster and target point and plays the charge animation. The
 * projectile is made later in _OnProjectileCallback from those stored values. It carries this
 * model as its IPositionRangeMatchable, and PositionRangeMatch resolves the explosion effect and
 * the damage at the final position.
 */
namespace Telreto.ProjectD.Framework.Models
{
    using Telreto.ProjectD.Framework.Configs;
    using Telreto.ProjectD.Framework.Controllers;
    using Telreto.ProjectD.Framework.Events;
    using Telreto.ProjectD.Framework.Interfaces;
    using Telreto.ProjectD.Framework.Managers;
    using Telreto.ProjectD.Framework.Protos;
    using Telreto.ProjectD.Framework.Types;
    using Telreto.ProjectD.Framework.Views;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class ChargingFireBallActionSkillModel : ActionSkillModel, IPositionRangeMatchable
    {
        //-----------------------------------------------------
        ChargingFireBallSkillStat _skillStat;
        /// <summary>
        /// Ground point picked when the skill plays. It is read later as the projectile's target.
        /// </summary>
        Vector3 _targetPos;
        /// <summary>
        /// Caster stored at play time. It stays null until the first play, which makes
        /// PositionRangeMatch return MISS.
        /// </summary>
        CharacterModel _casterCharModel;
        /// <summary>
        /// Upward offset from the caster's position where the fireball is spawned: 6 units above.
        /// </summary>
        private float _projectileCreateHeight = 6f;
        /// <summary>
        /// This value sets the projectile's wait before it moves, and it also sets the play
        /// coroutine's hold. After the emphasis the coroutine waits 1 - 0.45 = 0.55 s and then
        /// another 1 s, so changing this shifts both timings.
        /// </summary>
        private float _projectileShootDelay = 1f;
        /// <summary>
        /// Filled in TryPrepare with one proto per configured projectile ID. Only index 0 is used
        /// when projectiles are made, so at least one ID must be configured.
        /// </summary>
        protected List<ProjectileProto> _projectileProtos = new List<ProjectileProto>();
        //-----------------------------------------------------
        string _chargeShotAnimationName = string.Empty;
        string _explodeEffectID = string.Empty;

        //-----------------------------------------------------
        public ChargingFireBallActionSkillModel() { }

        //-----------------------------------------------------
        public override bool TryPrepare()
        {
            // Any failed lookup below aborts preparation and leaves base.TryPrepare uncalled.
            if (!this._TryGetSkillStat(out this._skillStat))
            {
                return false;
            }
            this.SearchInfo.IsSingleTarget = false;
            this.SearchInfo.IsIgnoreEnemy = false;
            this.SearchInfo.IsIgnoreSameTeam = true;
            // The circle's size comes from the stat's AreaSize. PositionRangeMatch reuses these
            // flags and this size around the landing point.
            this.SearchInfo.MainSearchSize = this._skillStat.AreaSize;
            this.SearchInfo.MainTargetType = ActionSkillTargetType.MULTI;
            this.SearchInfo.MainAreaType = ActionSkillAreaType.CIRCLE;

            // Each proto gets a fixed speed of 60 and guidance; neither is read from the stat.
            foreach (var projectileID in this._ProjectileIDs)
            {
                var proto = new ProjectileProto();
                proto.ProjectileID = projectileID;
                proto.MovingSpeed = 60f;
                proto.IsOnGuide = true;
                this._projectileProtos.Add(proto);
            }

            if (!this._TryGetSkillTypeData<string>("charge_shot_animation_name", out this._chargeShotAnimationName))
            {
                return false;
            }
            if (!this._TryGetSkillTypeEffectID("explode_effect_id", out this._explodeEffectID))
            {
                return false;
            }
            return base.TryPrepare();
        }

        //-----------------------------------------------------
        protected override IEnumerator _OnPlayActionSkill(ActionSkillModel.ActionSkillPlayInfo playInfo)
        {
            var charView = playInfo.CharView;
            var charModel = playInfo.CharModel;
            var charMgr = playInfo.WorldStageControllable.CharacterManager;
            var targetObjIDs = playInfo.TargetObjectIDs;

            // Saved for the callback and for PositionRangeMatch, which run later and receive no
            // play info.
            this._casterCharModel = charModel;
            this._targetPos = playInfo.SelectedPosition;

            charView.PlaySkillAnimation(this._chargeShotAnimationName);
            yield return this._StartSkillEmphasis(playInfo, "main_angry");
            yield return this._EndSkillEmphasis(playInfo, 0.25f);
            yield return new WaitForSeconds(this._projectileShootDelay - 0.45f);
            yield return new WaitForSeconds(1f);
        }

        //-----------------------------------------------------
        protected override void _OnProjectileCallback(int trailIdx)
        {
            // The trail index is ignored, so each callback spawns one identical fireball 6 units
            // above the caster's current position, aimed at the stored target point.
            this._MakeChargingFireBall(this._casterCharModel.CurrentPosition, Vector3.up * this._projectileCreateHeight, this._targetPos);
        }

        //-----------------------------------------------------
        protected void _MakeChargingFireBall(Vector3 basePosition, Vector3 deltaPosition, Vector3 finalPosition)
        {
            // The model is only announced through CreateProjectileObjectEvent; nothing here keeps
            // a reference to it.
            var proj = this._MakeProjectileModel(basePosition, deltaPosition, finalPosition, this._projectileShootDelay);

            ObjectEventManager.RaiseEvent(new CreateProjectileObjectEvent(proj));
        }

        //-----------------------------------------------------
        protected ProjectileModel _MakeProjectileModel(Vector3 basePosition, Vector3 deltaPosition, Vector3 targetPosition, float moveStartDelay)
        {
            var projModel = new ProjectileModel();
            projModel.MakeObjectID(this._projectileProtos[0].ProjectileID);
            projModel.BindProjectileProto(this._projectileProtos[0]);
            // Hands this model to the projectile as its IPositionRangeMatchable, the interface
            // whose PositionRangeMatch below resolves the landing.
            projModel.BindPositionRangeMatchable(this);
            projModel.SetStartPosition(basePosition, deltaPosition);
            projModel.SetTargetPosition(targetPosition);
            projModel.SetWaitTime(moveStartDelay);
            // The caster's object ID is recorded as the source, so a play must already have stored
            // the caster.
            projModel.SetSourceObjID(this._casterCharModel.ObjectID);

            return projModel;
        }

        //-----------------------------------------------------
        public InteractionResultType PositionRangeMatch(IWorldStageControllable worldStageControllable, Vector3 initialPosition, Vector3 finalPosition, string projectileObjectID)
        {
            var casterCharModel = this._casterCharModel;
            // MISS here means no play has stored a caster yet.
            if (casterCharModel == null)
            {
                return InteractionResultType.MISS;
            }
            // The explosion effect is raised before the area lookup, so it still shows when the
            // lookup fails and MISS is returned.
            ObjectEventManager.RaiseEvent(new CreateEffectObjectEvent(this._explodeEffectID, finalPosition));

            var charMgr = worldStageControllable.CharacterManager;
            var targetCtrls = new List<CharacterController>();
            // The area is the ellipse main area centred on the landing point, searched with the
            // caster's team and the flags set in TryPrepare.
            if (!charMgr.TryFindSkillAreaControllers(casterCharModel.TeamID, this.SearchInfo.IsIgnoreEnemy, this.SearchInfo.IsIgnoreSameTeam, this.SearchInfo.GetEllipseMainArea(finalPosition, finalPosition), out targetCtrls))
            {
                return InteractionResultType.MISS;
            }

            foreach (var targetCtrl in targetCtrls)
            {
                var targetModel = targetCtrl.CharacterModel;
                // Each target rolls its own dodge. A target that dodges gets a dodge event and no
                // damage.
                if (!targetModel.IsDodgeSucceed())
                {
                    this._ApplyDamageModel(casterCharModel, targetModel, this._skillStat.SkillDamage, this._skillStat.DamageScale);
                }
                else
                {
                    ObjectEventManager.RaiseEvent(new ActorDodgedObjectEvent(targetModel));
                }
            }

            // HIT is returned whenever the lookup succeeds, even if it found no one.
            return InteractionResultType.HIT;
        }
    }

}
