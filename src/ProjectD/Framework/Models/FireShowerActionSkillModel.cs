/*
 * Runs the fire-shower skill, a volley of fireballs that fall around a chosen point. TryPrepare
 * loads stats, sets up a multi-target circle search and builds fast QuadEaseIn projectile protos.
 * It also parses the shoot height and delay from config strings. _OnPlayActionSkill starts
 * _AsyncMakeFireBall on the caster's controller and runs the emphasis alongside it. That loop
 * spawns one fireball per ProjectileAmount from offsets around the caster toward random coords
 * near the target. Each fireball is bound to this model, so its landing calls PositionRangeMatch,
 * which damages characters in an AreaSize ellipse around the landing point.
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
    public class FireShowerActionSkillModel : ActionSkillModel, IPositionRangeMatchable
    {
        private FireShowerSkillStat _skillStat;
        private Vector3 _finalPos = Vector3.zero;
        private HexMapManager _mapManager;
        private string _chargeShotAnimationName = string.Empty;
        private string _explodeEffectID = string.Empty;
        /// <summary>
        /// Both defaults are replaced by the parsed config values. If parsing fails, TryParse
        /// leaves 0 in the field and TryPrepare returns false.
        /// </summary>
        private float _projectileShootHeight = 7.0f;
        private float _projectileShootDelay = 0.2f;
        protected List<ProjectileProto> _projectileProtos = new List<ProjectileProto>();
        /// <summary>
        /// Five spawn offsets around the caster, used in turn by index modulo 5. For example, the
        /// seventh fireball (i = 6) uses index 1, which is (3, 0, 0).
        /// </summary>
        readonly Vector3[] _projectileCreateDeltas = new Vector3[] { new Vector3(0, 2, 0), new Vector3(3, 0, 0), new Vector3(1.5f, -2f, 0), new Vector3(-1.5f, -2f, 0), new Vector3(-3, 0, 0) };

        public FireShowerActionSkillModel() : base() { }

        public override bool TryPrepare()
        {
            if (!_TryGetSkillStat(out _skillStat))
                return false;

            SearchInfo.IsSingleTarget = false;
            SearchInfo.IsIgnoreEnemy = false;
            SearchInfo.IsIgnoreSameTeam = true;
            SearchInfo.IsIgnoreSelf = false;
            SearchInfo.IsTargetOwnSelf = false;
            SearchInfo.MainSearchSize = 4;
            SearchInfo.MainTargetType = ActionSkillTargetType.MULTI;
            SearchInfo.MainAreaType = ActionSkillAreaType.CIRCLE;


            foreach (var projectileID in _ProjectileIDs)
            {
                var proto = new ProjectileProto();
                proto.ProjectileID = projectileID;
                proto.MovingSpeed = 45f;
                proto.EasingType = Telreto.ProjectD.EasingType.QuadEaseIn;
                proto.IsOnGuide = true;
                _projectileProtos.Add(proto);
            }

            if (!_TryGetSkillTypeData("charge_shot_animation_name", out _chargeShotAnimationName))
                return false;
            if (!_TryGetSkillTypeEffectID("explode_effect_id", out _explodeEffectID))
                return false;
            string strHeight;
            if (!_TryGetSkillTypeData("projectile_shoot_height", out strHeight))
                return false;
            if (!float.TryParse(strHeight, out _projectileShootHeight))
                return false;
            // strHeight is reused here to hold the delay string.
            if (!_TryGetSkillTypeData("projectile_shoot_delay", out strHeight))
                return false;
            if (!float.TryParse(strHeight, out _projectileShootDelay))
                return false;
            return base.TryPrepare();
        }

        protected override IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo)
        {
            var charView = playInfo.CharView;
            var charModel = playInfo.CharModel;
            var charMgr = playInfo.WorldStageControllable.CharacterManager;
            _mapManager = playInfo.WorldStageControllable.MapManager;
            _finalPos = playInfo.SelectedPosition;

            ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(_skillStartingEffectID, _CharModel.ObjectID));
            Controllers.CharacterController charCtrl;
            // Without a caster controller the coroutine ends after the starting effect, with no
            // animation and no fireballs.
            if (!charMgr.TryGetCtrl(charModel.ObjectID, out charCtrl))
                yield break;

            charView.PlaySkillAnimation(_chargeShotAnimationName);
            // Running the loop on the caster's controller lets fireballs start spawning while the
            // emphasis below is still playing.
            charCtrl.StartCoroutine(_AsyncMakeFireBall(playInfo.SelectedPosition, _mapManager));

            yield return _StartSkillEmphasis(playInfo, "main_angry");
            yield return _EndSkillEmphasis(playInfo, 0.25f);

            // The wait covers the emission loop plus half a second. For example, 5 fireballs with
            // a 0.2 delay wait 1.5 seconds.
            yield return new WaitForSeconds(_skillStat.ProjectileAmount * _projectileShootDelay + 0.5f);
        }


        protected IEnumerator _AsyncMakeFireBall(Vector3 selectedPosition, HexMapManager mapManager)
        {
            var selectCoord = new HexCoord2(selectedPosition);
            for (int i = 0; i < _skillStat.ProjectileAmount; i++)
            {
                var targetCoord = selectCoord;
                // The boolean alternates with the index. The weight predicate accepts everything,
                // and the return value is not checked.
                mapManager.TryGetRandomCoord(selectCoord, i % 2 == 0, 0, 2, 90, (int weight) =>
                    {
                        return true;
                    }, out targetCoord);

                {
                    // The start offset is 0.7 up, scaled by the shoot height. At the default
                    // height of 7 that is 4.9 units above the base point.
                    var deltaPos = Vector3.up * 0.7f;
                    var basePos = _CharModel.CurrentPosition + _projectileCreateDeltas[i % _projectileCreateDeltas.Length];
                    // Each fireball waits one second plus the shoot delay before moving, so 1.2
                    // seconds at a 0.2 delay.
                    var waitDelay = _projectileShootDelay + 1f;
                    ProjectileModel projectileModel = _MakeProjectileModel(basePos, deltaPos * _projectileShootHeight, targetCoord.ExtractPosition3(), waitDelay);
                    ObjectEventManager.RaiseEvent(new CreateProjectileObjectEvent(projectileModel));
                }

                // Spaces the fireballs by the shoot delay between spawns.
                yield return TimeManager.Instance.WaitForTimeSpan(_projectileShootDelay);
            }
        }

        protected ProjectileModel _MakeProjectileModel(Vector3 basePosition, Vector3 deltaPosition, Vector3 targetPosition, float moveStartDelay)
        {
            var projectileModel = new ProjectileModel();
            projectileModel.MakeObjectID(_projectileProtos[0].ProjectileID);
            projectileModel.BindProjectileProto(_projectileProtos[0]);
            // Binding this model makes the fireball's landing call PositionRangeMatch.
            projectileModel.BindPositionRangeMatchable(this);
            projectileModel.SetStartPosition(basePosition, deltaPosition);
            projectileModel.SetTargetPosition(targetPosition);
            projectileModel.SetWaitTime(moveStartDelay);
            projectileModel.SetSourceObjID(_CharModel.ObjectID);
            return projectileModel;
        }

        public InteractionResultType PositionRangeMatch(IWorldStageControllable worldStageControllable, Vector3 initialPosition, Vector3 finalPosition, string projectileObjectID)
        {
            // With no caster model the landing returns MISS and spawns no explosion.
            if (_CharModel == null)
                return InteractionResultType.MISS;

            ObjectEventManager.RaiseEvent(new CreateEffectObjectEvent(_explodeEffectID, finalPosition));

            var charMgr = worldStageControllable.CharacterManager;
            var targetModels = new List<Controllers.CharacterController>();
            // The ellipse uses the stat's AreaSize and the landing point's x and y.
            EllipseAreaChecker range = new EllipseAreaChecker(_skillStat.AreaSize, finalPosition.x, finalPosition.y, Vector3.zero);
            // The search is centred on this projectile's landing point; when nothing is found the
            // result is MISS.
            if (!charMgr.TryFindSkillAreaControllers(_CharModel.TeamID, false, true, range, out targetModels))
                return InteractionResultType.MISS;
            foreach (var ctrl in targetModels)
            {
                var charModel = ctrl.CharacterModel;
                if (!charModel.IsDodgeSucceed())
                {
                    // Each target takes the stat's damage and scale directly; targets that dodge
                    // only raise the dodge event.
                    _ApplyDamageModel(_CharModel, charModel, _skillStat.SkillDamage, _skillStat.DamageScale);
                }
                else
                {
                    ObjectEventManager.RaiseEvent(new Events.ActorDodgedObjectEvent(charModel));
                }
            }

            return InteractionResultType.HIT;
        }
    }
}
