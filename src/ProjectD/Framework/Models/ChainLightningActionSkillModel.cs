/*
 * Implements a lightning bolt that jumps from target to target. TryPrepare builds a guided
 * ProjectileProto for each projectile ID and copies MaxHitCount. _OnPlayActionSkill checks the
 * first target, records its position, resets the per-cast hit state and builds one shared
 * DamageModel, but deals no damage itself. _OnProjectileCallback fires the first projectile toward
 * _targetPos. PositionRangeMatch runs on each arrival: it damages _curTargetModel and fires the
 * next projectile toward the target chosen by _TrySelectNextTargetModel. The instance fields carry
 * state across these callbacks, so play must run before any projectile arrives.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Interfaces;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Views;
using CharacterController = Telreto.ProjectD.Framework.Controllers.CharacterController;

namespace Telreto.ProjectD.Framework.Models
{
    [Mappable()]
    public class ChainLightningSkillStat
    {
        [MappingField("skill_damage", MappingFieldOption.Required)]
        public Single SkillDamage;

        [MappingField("damage_scale", MappingFieldOption.Required)]
        public Single DamageScale;

        /// <summary>
        /// The initializer supplies 4 when the optional key is not mapped.
        /// </summary>
        [MappingField("max_hit_count", MappingFieldOption.Optional)]
        public Int32 MaxHitCount = 4;
    }

    public class ChainLightningActionSkillModel : ActionSkillModel,
                                                  IPositionRangeMatchable
	{
		#region [[ 필드 ]]
		protected ChainLightningSkillStat _skillStat = null;
        /// <summary>
        /// Holds one proto per entry in _ProjectileIDs, in that order. The trailIdx in
        /// _OnProjectileCallback indexes this list.
        /// </summary>
        protected List<ProjectileProto> _projectileProtos = new List<ProjectileProto>();

        private String _shotAnimationName = String.Empty;

        private Int32 _maxHitCount = 4;
        /// <summary>
        /// Largest EstimateDistance that a jump may cover. It is fixed in code.
        /// </summary>
        private Int32 _maxNextGridRange = 4;

        /// <summary>
        /// Object IDs hit during the current cast. It is cleared on each play and consulted when
        /// the next target is chosen.
        /// </summary>
        private List<String> _alreadyHitObjIDs = new List<String>();

		private Vector3 _targetPos;
		private Int32 _hitCount;

        /// <summary>
        /// Created once per play and reused for every jump, so every hit uses the same base damage,
        /// element and scale.
        /// </summary>
        private DamageModel _usingDamageModel;

		private CharacterModel _casterCharModel;
		private CharacterModel _curTargetModel;

        // 화면상 조정 하드코딩
        Vector3 _effectDelta = new Vector3(0.0f, 2.0f, -0.1f);

		#endregion // 필드

		#region [[ 생성자 ]]
		public ChainLightningActionSkillModel () : base()
        {
        }
		#endregion // 생성자

		#region [[ 오버라이드 함수 ]]
		public override Boolean TryPrepare()
		{
			if (!_TryGetSkillStat(out _skillStat))
			{
				return false;
			}
			
			base.SearchInfo.IsSingleTarget = true;
			base.SearchInfo.IsIgnoreEnemy = false;
			base.SearchInfo.IsIgnoreSameTeam = true;
			base.SearchInfo.MainTargetType = ActionSkillTargetType.SINGLE;
			base.SearchInfo.MainAreaType = ActionSkillAreaType.CIRCLE;
            
            // Every proto gets speed 30 and guidance on.
            foreach(String projectileID in _ProjectileIDs)
            {
                ProjectileProto proto = new ProjectileProto();
                proto.ProjectileID = projectileID;
                proto.MovingSpeed = 30.0f;
                proto.IsOnGuide = true;
                
                _projectileProtos.Add(proto);
            }

            if (!_TryGetSkillTypeData("shot_animation_name", out _shotAnimationName))
            {
                return false;
            }

            
            // Overrides the field initializer with the stat value, which defaults to 4.
            _maxHitCount = _skillStat.MaxHitCount;

            return base.TryPrepare();
        }

        protected override IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo)
		{
			CharacterModel charModel = playInfo.CharModel;
            CharacterView charView = playInfo.CharView;
            CharacterManager charMgr = playInfo.WorldStageControllable.CharacterManager;

            List<String> targetObjIDs = playInfo.TargetObjectIDs;
            _casterCharModel = charModel;

            // playInfo 데이터 검사.
            if (playInfo.TargetObjectIDs == null ||
                playInfo.TargetObjectIDs.Count == 0)
            {
                yield break;
            }

            // 1차 대상, 2차 이후 대상을 찾음.
            CharacterController targetCharCtrl;
            if(!charMgr.TryGetCtrl(targetObjIDs[0], out targetCharCtrl))
            {
                yield break;
            }
            CharacterModel targetCharModel = targetCharCtrl.CharacterModel;
            // The aim point of the first projectile, fired later from _OnProjectileCallback.
            _targetPos = targetCharModel.CurrentPosition;
            
            charView.PlaySkillAnimation(_shotAnimationName);
            ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(_skillStartingEffectID,
                                          charModel.ObjectID));
            
			yield return _StartSkillEmphasis(playInfo, "main_angry");
			yield return TimeManager.Instance.WaitForTimeSpan(0.15f);
            
			// Resetting here makes the hit count and hit list apply to each cast separately.
			_hitCount = 0;
            _alreadyHitObjIDs.Clear();

            _usingDamageModel = new DamageModel(_skillStat.SkillDamage, charModel, false);
            _usingDamageModel.SetElementalType(base.ElementalType);
            _usingDamageModel.SetDamageType(DamageType.SkillDamage);
            _usingDamageModel.SetAttackScale(_skillStat.DamageScale);

            _curTargetModel = targetCharModel;
            // The first target counts as already hit, so later jumps prefer other characters.
            _alreadyHitObjIDs.Add(targetCharModel.ObjectID);

            yield return _EndSkillEmphasis(playInfo, 0.1f);
            yield return TimeManager.Instance.WaitForTimeSpan(0.55f);
		}
        
        // 투사체 입자 생성 콜백.
        protected override void _OnProjectileCallback(Int32 trailIdx)
        {
            // trailIdx must be a valid index into _projectileProtos. _effectDelta offsets both the
            // start and end points to raise the visual.
            ProjectileProto projectileProto = _projectileProtos[trailIdx];
            Vector3 srcPos = _CharModel.CurrentPosition;
            _MakeProjectile(projectileProto, srcPos, _effectDelta, _targetPos + _effectDelta, this);
        }

        // 투사체 목표 지점 도착 콜백.
        public InteractionResultType PositionRangeMatch(IWorldStageControllable worldStageControllable, 
                                                        Vector3 sourcePosition, Vector3 targetPosition, 
                                                        String projectileObjectID)
        {
            CharacterManager charManager = worldStageControllable.CharacterManager;

            // 회피 판정.
            if (!_curTargetModel.IsDodgeSucceed())
            {
                _ApplyDamageModel(_casterCharModel, _curTargetModel, _usingDamageModel);
                _hitCount++;
                
                CharacterModel nextTargetModel;
                // Worked example: with _maxHitCount 4, hits 1 to 3 each launch a new bolt, and the
                // 4th hit makes _hitCount 4, which stops the chain. The chain also stops early
                // when no next target is found.
                if (_hitCount < _maxHitCount && _TrySelectNextTargetModel(
                    worldStageControllable.CharacterManager, _curTargetModel, 
                    _maxNextGridRange, out nextTargetModel))
                {
                    // A fallback target may already be in the list, so this guard keeps the list
                    // free of duplicates.
                    if (!_alreadyHitObjIDs.Contains(nextTargetModel.ObjectID))
                    {
                        _alreadyHitObjIDs.Add(nextTargetModel.ObjectID);
                    }

                    _curTargetModel = nextTargetModel;
                    // Starts from the arrival point with a zero offset, because targetPosition
                    // already includes _effectDelta. Every jump reuses the first proto.
                    _MakeProjectile(_projectileProtos[0], targetPosition, Vector3.zero, 
                                    nextTargetModel.CurrentPosition + _effectDelta, this);
                }
            }
            else
            {
                ObjectEventManager.RaiseEvent(new ActorDodgedObjectEvent(_curTargetModel));
            }

            // Returns HIT whether the target dodged or not.
            return InteractionResultType.HIT;
        }

        // 특정 조건(거리 & 팀 구분 & 이전 타겟 아닌 것 중 등)의 타겟 선정.
        private Boolean _TrySelectNextTargetModel(CharacterManager charManager, 
            CharacterModel prevTargetModel, Int32 maxDistance, out CharacterModel nextTargetModel)
        {
            // Scans every actor controller and keeps only those on the previous target's team,
            // excluding the previous target itself. Actors not yet hit and alive compete on
            // distance. Already-hit actors are kept only as a fallback, used when no fresh
            // candidate exists.
            IList<ActorController> actorCtrls = charManager.TotalActorControllers;

            nextTargetModel = null;

            // Starting at maxDistance means only candidates within that estimate are accepted.
            // Each accepted candidate then narrows the limit.
            Int32 dist = maxDistance;
            CharacterModel curCharModel = null; // 이전 대상이 아닌 것 중
            CharacterModel alreadyHitCharMode = null; // 이전 대상인 것 중

            foreach(ActorController actorCtrl in actorCtrls)
            {
                if (!prevTargetModel.IsTeamID(actorCtrl.ActorModel.TeamID))
                {
                    continue;
                }

                // 자신인 경우. continue;
                if(prevTargetModel.IsObjectID(actorCtrl.ActorModel.ObjectID))
                {
                    continue;
                }

                // 대상중 이전에 공격했던 대상인 경우 해당객체에 다시 맞도록한다.
                if (_alreadyHitObjIDs.Contains(actorCtrl.ActorModel.ObjectID))
                {
                    if (!prevTargetModel.IsObjectID(actorCtrl.ActorModel.ObjectID))
                    {
                        alreadyHitCharMode = actorCtrl.ActorModel as CharacterModel;
                        continue;
                    }
                }
                else if (!actorCtrl.ActorModel.IsAlive)
                {
                    continue;
                }
                    
                // Because the comparison is <=, a candidate exactly at maxDistance is accepted and
                // ties go to the later actor. For example, candidates at distances 3, 2 and 2 end
                // with the second 2.
                Int32 estimateDist = prevTargetModel.CurrentCoord.EstimateDistance(actorCtrl.ActorModel.CurrentCoord);
                if (estimateDist <= dist)
                {
                    // 거리 측정.
                    dist = estimateDist;
                    curCharModel = actorCtrl.ActorModel as CharacterModel;
                }
            } // for rof

            // A not-yet-hit candidate takes priority over the fallback.
            if (curCharModel != null)
            {
                nextTargetModel = curCharModel;
                return true;
            }
            else if (alreadyHitCharMode != null)
            {
                nextTargetModel = alreadyHitCharMode;
                return true;
            }

            return false;
        }
		#endregion // 오버라이드 함수
	}
}
