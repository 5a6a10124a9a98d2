/*
 * Runs the fire-bomb skill, which throws one projectile at a chosen point and leaves a burning
 * area where it lands. TryPrepare sets a size-3 circle search, builds projectile protos and reads
 * the animation and effect IDs. _OnPlayActionSkill stores the play info, turns the caster toward
 * the target and plays the throw animation. The projectile callback then spawns a bomb aimed at
 * the selected position. PositionRangeMatch runs when the bomb lands: it spawns the explosion
 * effect, creates the area effect and reports a hit.
 */
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Interfaces;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Views;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Telreto.ProjectD.Framework.Models
{
    public class FireBombActionSkillModel : ActionSkillModel, IPositionRangeMatchable
    {
        private FireBombSkillStat _skillStat;
        private string _bombThrowAnimationName = string.Empty;
        private string _areaOfEffectID = string.Empty;
        private string _explodeEffectID = string.Empty;
        /// <summary>
        /// Only the first entry is ever used to spawn a bomb.
        /// </summary>
        protected List<ProjectileProto> _projectileProtos = new List<ProjectileProto>();
        private ActionSkillPlayInfo _playInfo;

        public FireBombActionSkillModel() : base() { }

        public override bool TryPrepare()
        {
            if (!_TryGetSkillStat(out _skillStat))
                return false;

            SearchInfo.IsAOESkill = true;
            SearchInfo.IsSingleTarget = false;
            SearchInfo.IsIgnoreEnemy = false;
            SearchInfo.IsIgnoreSameTeam = true;
            SearchInfo.IsIgnoreSelf = false;
            SearchInfo.IsTargetOwnSelf = false;
            SearchInfo.MainSearchSize = 3;
            SearchInfo.MainTargetType = ActionSkillTargetType.MULTI;
            SearchInfo.MainAreaType = ActionSkillAreaType.CIRCLE;

            // Protos are built before the type-data lookups, so they are added even when a later
            // lookup makes TryPrepare return false.
            foreach (var projectileID in _ProjectileIDs)
            {
                var proto = new ProjectileProto();
                proto.ProjectileID = projectileID;
                proto.MovingSpeed = 10f;
                proto.IsOnGuide = true;
                proto.MaxHeight = 4.0f;

                _projectileProtos.Add(proto);
            }
            if (!_TryGetSkillTypeData("bomb_throw_animation_name", out _bombThrowAnimationName))
                return false;
            if (!_TryGetSkillTypeData("area_of_effect_id", out _areaOfEffectID))
                return false;
            if (!_TryGetSkillTypeEffectID("explode_effect_id", out _explodeEffectID))
                return false;
            return base.TryPrepare();
        }

        protected override IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo)
        {
            // Stored because the projectile callback and PositionRangeMatch get no play info of
            // their own.
            _playInfo = playInfo;
            var charModel = playInfo.CharModel;
            var charView = playInfo.CharView;

            charModel.ChangeFrontDirectionForTargetPosition(playInfo.SelectedPosition);
            charView.SyncFrontDirection();

            charView.PlaySkillAnimation(_bombThrowAnimationName);
            yield return _StartSkillEmphasis(playInfo, "main_angry");
            yield return _EndSkillEmphasis(playInfo, 0.15f);

            yield return new WaitForSeconds(0.65f);
        }

        protected override void _OnProjectileCallback(int trailIdx)
        {
            // trailIdx is ignored. Every call spawns a bomb from the first proto aimed at the
            // stored selected position, with this model as the match handler.
            ObjectEventManager.RaiseEvent(new CreateProjectileObjectEvent(_projectileProtos[0], this, _CharModel, _playInfo.SelectedPosition));
        }

        public InteractionResultType PositionRangeMatch(IWorldStageControllable worldStageControllable, Vector3 initialPosition, Vector3 finalPosition, string projectileObjectID)
        {
            ObjectEventManager.RaiseEvent(new CreateEffectObjectEvent(_explodeEffectID, finalPosition));
            // The explosion effect uses the landing position, while the area is built from the
            // stored play info. The result is always HIT, with no target search here.
            _MakeAOE(_areaOfEffectID, _playInfo, _skillStat.AOEDuration, _skillStat.AoeAffectValue);
            return InteractionResultType.HIT;
        }
    }
}
