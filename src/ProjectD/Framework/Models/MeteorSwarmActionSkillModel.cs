/*
 * Drops a swarm of falling projectiles around the caster and damages characters where each one
 * lands. TryPrepare reads the stat, the animation name and the explosion effect, and builds one
 * guided projectile prototype for each configured ID. _OnPlayActionSkill stores the caster and the
 * map manager and plays the charge animation. Each projectile callback then spawns
 * ProjectileAmount projectiles from random coordinates near the caster, each bound to this object
 * as its IPositionRangeMatchable. PositionRangeMatch shows the explosion and applies area damage,
 * reading the fields that play sets, so play must come first.
 */
using System.Collections;
using System.Collections.Generic;

using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Interfaces;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Views;

using UnityEngine;

namespace Telreto.ProjectD.Framework.Models
{
    public class MeteorSwarmActionSkillModel : ActionSkillModel, IPositionRangeMatchable
    {
        public MeteorSwarmActionSkillModel()
        {
        
        }
        /// <summary>
        /// Returns false at the first stat, animation name or effect ID that can't be read, so
        /// base.TryPrepare runs only when all of them succeed.
        /// </summary>
        public override bool TryPrepare()
        {
            if (false == this._TryGetSkillStat(out this._skillStat))
            {
                return false;
            }

            // The search takes several targets, keeps enemies, skips the same team and sets
            // IsTargetOwnSelf.
            this.SearchInfo.IsSingleTarget = false;
            this.SearchInfo.IsIgnoreEnemy = false;
            this.SearchInfo.IsIgnoreSameTeam = true;
            this.SearchInfo.IsTargetOwnSelf = true;
            
            // Each configured projectile ID gets a guided prototype moving at speed 7 with a
            // quadratic ease-in, appended to _projectileProtos.
            foreach (string projectileID in this._ProjectileIDs)
            {
                ProjectileProto projectileProto = new ProjectileProto();
                projectileProto.ProjectileID = projectileID;
                projectileProto.MovingSpeed = 7f;
                projectileProto.EasingType = EasingType.QuadEaseIn;
                projectileProto.IsOnGuide = true;

                this._projectileProtos.Add(projectileProto);
            }

            if (false == this._TryGetSkillTypeData<string>("charge_shot_animation_name", out this._chargeShotAnimationName))
            {
                return false;
            }

            if (false == this._TryGetSkillTypeEffectID("explode_effect_id", out this._explodeEffectID))
            {
                return false;
            }

            return base.TryPrepare();
        }

        /// <summary>
        /// Stores the caster and map manager for the later projectile callback and landing handler,
        /// plays the charge animation, runs the emphasis (passing 0.25 to the end call) and then
        /// holds the skill for 2 more seconds; no damage is dealt here.
        /// </summary>
        protected override IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo)
        {
            CharacterView     charView = playInfo.CharView;
            CharacterModel    charModel = playInfo.CharModel;
            CharacterManager  charMgr = playInfo.WorldStageControllable.CharacterManager;

            this._casterCharModel = charModel;
            this._mapManager = playInfo.WorldStageControllable.MapManager;

            charView.PlaySkillAnimation(this._chargeShotAnimationName);

            yield return this._StartSkillEmphasis(playInfo, HexMonsterEmphasisType.main_angry);
            yield return this._EndSkillEmphasis(playInfo, 0.25f);

            yield return new WaitForSeconds(2f);
        }

        /// <summary>
        /// The trail index is not read: every call spawns the whole swarm around the caster's
        /// current coordinate, using the map manager stored by _OnPlayActionSkill.
        /// </summary>
        protected override void _OnProjectileCallback(int trailIdx)
        {
            this._MakeMeteorSwarmProjectile(this._mapManager, this._CharModel.CurrentCoord);
        }

        /// <summary>
        /// Spawns ProjectileAmount projectiles, each with its own random start and landing
        /// coordinate around casterCoord, and raises a creation event for each one; an amount of
        /// zero or less spawns nothing.
        /// </summary>
        protected void _MakeMeteorSwarmProjectile(HexMapManager mapManager, HexCoord2 casterCoord)
        {
            for (int i = 0; i < this._skillStat.ProjectileAmount; ++i)
            {
                // Both coordinates are passed as out arguments below, so these starting values are
                // replaced by whatever TryGetRandomCoord writes; its bool result is not checked.
                HexCoord2 basePosition = casterCoord;
                HexCoord2 targetPosition = casterCoord;


                // Start coordinate: the flag alternates with the index (true for even i, false for
                // odd), with the arguments 0 and 2, and the filter delegate returns true for every
                // weight.
                mapManager.TryGetRandomCoord(casterCoord, 
                                             (i % 2) == 0, 
                                             0, 
                                             2, 
                                             90f, 
                                             delegate (int weight) { return true; }, 
                                             out basePosition);

                // Landing coordinate: same flag, angle argument and filter as the start, but with
                // the arguments 1 and 6, so start and landing are drawn separately.
                mapManager.TryGetRandomCoord(casterCoord, 
                                             (i % 2) == 0, 
                                             1, 
                                             6, 
                                             90f, 
                                             delegate (int weight) { return true; }, 
                                             out targetPosition);

                // Random.Range on floats includes both ends, so with the default delay of 1 each
                // projectile waits between 1 and 1.5 before moving, which staggers the swarm.
                float moveStartDelay = Random.Range(this._projectileShootDelay, this._projectileShootDelay + 0.5f);

                // The start is the base coordinate's position, with a 7-unit upward delta taken
                // from _projectileCreateHeight.
                ProjectileModel projectileModel = this._MakeProjectileModel(basePosition.ExtractPosition3(),
                                                                            Vector3.up * this._projectileCreateHeight,
                                                                            targetPosition.ExtractPosition3(),
                                                                            moveStartDelay);

                ObjectEventManager.RaiseEvent(new CreateProjectileObjectEvent(projectileModel));
            }
        }

        /// <summary>
        /// Builds a projectile from the first prototype only, so an empty prototype list makes the
        /// index throw. The source object is _casterCharModel, which is set during play.
        /// </summary>
        protected ProjectileModel _MakeProjectileModel(Vector3 basePosition, 
                                                       Vector3 deltaPosition, 
                                                       Vector3 targetPosition, 
                                                       float moveStartDelay)
        {
            ProjectileModel projectileModel = new ProjectileModel();

            projectileModel.MakeObjectID(this._projectileProtos[0].ProjectileID);
            projectileModel.BindProjectileProto(this._projectileProtos[0]);
            // Registers this object as the projectile's IPositionRangeMatchable, which
            // PositionRangeMatch below implements.
            projectileModel.BindPositionRangeMatchable(this);
            projectileModel.SetStartPosition(basePosition, deltaPosition);
            projectileModel.SetTargetPosition(targetPosition);
            projectileModel.SetWaitTime(moveStartDelay);
            projectileModel.SetSourceObjID(this._casterCharModel.ObjectID);

            return projectileModel;
        }

        /// <summary>
        /// Handles one landed projectile. It returns MISS if the skill was never played. Otherwise
        /// it shows the explosion at finalPosition, finds characters in an ellipse of AreaSize
        /// built from finalPosition's x and y, and damages each one. The effect is raised before
        /// the search, so it shows even when MISS is returned.
        /// </summary>
        public InteractionResultType PositionRangeMatch(IWorldStageControllable worldStageControllable, 
                                                        Vector3 initialPosition, 
                                                        Vector3 finalPosition, 
                                                        string projectileObjectID)
        {
            if (null == this._casterCharModel)
            {
                return InteractionResultType.MISS;
            }

            // Projectile 이 바닥에 닿으면 일단 이펙트를 뿌려준다.
            ObjectEventManager.RaiseEvent(new CreateEffectObjectEvent(this._explodeEffectID, finalPosition));

            // 이후 CharacterModel 을 찾아 데미지를 처리한다.
            CharacterManager             charMgr = worldStageControllable.CharacterManager;
            List<CharacterController>    foundTargetCtrls = new List<CharacterController>();
            EllipseAreaChecker           areaChecker = new EllipseAreaChecker(this._skillStat.AreaSize, 
                                                                              finalPosition.x, 
                                                                              finalPosition.y, Vector3.zero);

            if (false == charMgr.TryFindSkillAreaControllers(this._casterCharModel.TeamID, 
                                                             false,     // 적을 포함해서 찾아 주세요
                                                             true,      // 꼭 같은 팀 캐릭은 제외해서 찾아 주세요
                                                             areaChecker, 
                                                             out foundTargetCtrls))
            {
                return InteractionResultType.MISS;
            }

            // No dodge roll is made here: every found controller takes SkillDamage scaled by
            // DamageScale.
            foreach (CharacterController foundTargetCtrl in foundTargetCtrls)
            {
                CharacterModel foundTargetModel = foundTargetCtrl.CharacterModel;

                this._ApplyDamageModel(this._casterCharModel, 
                                       foundTargetModel, 
                                       this._skillStat.SkillDamage, 
                                       this._skillStat.DamageScale);
            }

            return InteractionResultType.HIT;
        }

        /// <summary>
        /// Set by TryPrepare. _mapManager and _casterCharModel are set by _OnPlayActionSkill and
        /// stay null until the skill is first played.
        /// </summary>
        private MeteorSwarmSkillStat    _skillStat = null;
        private HexMapManager           _mapManager = null;
        private CharacterModel          _casterCharModel = null;
        protected List<ProjectileProto> _projectileProtos = new List<ProjectileProto>();

        // 아래는 스킬별 하드코딩으로 리팩토링이 불가한 상태 그대로 남겨질 것들
        private float                   _projectileShootDelay = 1f;
        /// <summary>
        /// Upward offset passed as the start delta for every meteor.
        /// </summary>
        private float                   _projectileCreateHeight = 7f;
        private string                  _chargeShotAnimationName = string.Empty;
        private string                  _explodeEffectID = string.Empty;
    }
}
