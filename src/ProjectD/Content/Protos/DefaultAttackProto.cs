/*
 * Describes a basic attack loaded from table data and runs it: caster animation and effects, hit
 * resolution on a target, and target selection and range checks on a hex grid. Execution applies
 * damage at once when no projectiles are configured; otherwise it returns PENDING, and
 * MakeProjectileModel builds projectile models that carry this object as their IRangeMatchable.
 * RangeMatch looks the caster up again by object ID and reaches the same _ApplyDamage path. Every
 * effect is created through _MakeEffect, which queues an EffectModel on the effect manager. Range
 * checks combine CastableGridRange, a fixed holdable margin and a fixed approach angle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Types;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Views;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Interfaces;
using CharacterController = Telreto.ProjectD.Framework.Controllers.CharacterController;

namespace Telreto.ProjectD.Content.Protos
{
    [Mappable]
    public class DefaultAttackProto : IRangeMatchable
    {
        /// <summary>
        /// DefaultAttackTable keys its lookup dictionary on this ID.
        /// </summary>
        [MappingField("default_attack_id", MappingFieldOption.Required)]
        protected string _defaultAttackID = "BASE";
        /// <summary>
        /// A delay of 0 makes PollInteractionTime report the interaction as ready at once.
        /// </summary>
        [MappingField("interact_delay", MappingFieldOption.Optional)]
        protected float _interactDelay = 0;
        /// <summary>
        /// When null, PlayDuration is 0 and PlaySkill does nothing.
        /// </summary>
        [MappingField("part_play", MappingFieldOption.Optional)]
        protected BaseSkillPartInfo _playPartInfo = null;
        [MappingField("effect_weapon_ids", MappingFieldOption.Optional)]
        protected List<SkillEffectInfo> _weaponEffectInfos = new();
        [MappingField("effect_target", MappingFieldOption.Optional)]
        protected SkillEffectInfo _targetEffectInfo = null; // For target effect binding right after the projectile or damage.
        /// <summary>
        /// A non-empty list switches Execution into projectile mode, which returns PENDING instead
        /// of applying damage directly.
        /// </summary>
        [MappingField("projectile_ids", MappingFieldOption.Optional)]
        protected List<ProjectileProto> _projectileProtos = new();
        [MappingField("hit_count", MappingFieldOption.Optional)]
        protected int _hitCount = 1;

        /// <summary>
        /// Not mapped from data: it starts at 2 and changes only through SetCastableGridRange. Both
        /// IsInCastableRange and DetectHolding read it.
        /// </summary>
        protected int _castableGridRange = 2;
        /// <summary>
        /// DetectHolding adds these grid cells to CastableGridRange before comparing distance.
        /// </summary>
        protected readonly int _holdableMargin = 2; //hard coded
        /// <summary>
        /// Passed as the angle limit to HexHelper.IsInAngle in IsInCastableRange.
        /// </summary>
        float _approachableAngle = 30; //hard coded

        /// <summary>
        /// One played part of the attack. Duration doubles as the looping duration of the caster
        /// effect in _MakeSkillPartEffect, and AniEventEffectId is read by index in
        /// TryGetPlaySpineEventEffectId.
        /// </summary>
        [Mappable]
        public class BaseSkillPartInfo
        {
            [MappingField("duration", MappingFieldOption.Required)]
            public float Duration;
            [MappingField("effect_id", MappingFieldOption.Optional)]
            public string EffectId = string.Empty;
            [MappingField("ani_sub_name", MappingFieldOption.Optional)]
            public string AniSubName = string.Empty;
            [MappingField("effect_ani_event_ids", MappingFieldOption.Optional)]
            public List<string> AniEventEffectId = new();
        }

        [Mappable]
        public class SkillEffectInfo
        {
            [MappingField("effect_id", MappingFieldOption.Required)]
            public string EffectId = string.Empty;
        }

        #region PROPERTY
        public string DefaultAttackID { get { return _defaultAttackID; } }
        public int HitCount { get { return _hitCount; } }
        public float PlayDuration { get { return (_playPartInfo != null) ? _playPartInfo.Duration : 0.0f; } }
        #endregion

        #region METHOD
        /// <summary>
        /// Builds a new list on each call: the weapon effect IDs in order, then the target effect
        /// ID if one is set. For example, weapons A and B with target T give [A, B, T]. The target
        /// character's own hit effect is not included.
        /// </summary>
        public List<string> AllEffectIDs
        {
            get
            {
                List<string> outIDs = new();
                foreach (var effectInfo in _weaponEffectInfos)
                    outIDs.Add(effectInfo.EffectId);
                if (_targetEffectInfo != null)
                    outIDs.Add(_targetEffectInfo.EffectId);
                return outIDs;
            }
        }

        public int CastableGridRange { get { return _castableGridRange; } }

        /// <summary>
        /// Stores the value as given, with no range check.
        /// </summary>
        public void SetCastableGridRange(int range)
        {
            _castableGridRange = range;
        }

        public void PlaySkill(IWorldStageControllable worldStageControllable, CharacterModel casterCharModel, CharacterView casterCharView)
        {
            _PlaySkillPart(worldStageControllable, casterCharModel, casterCharView, _playPartInfo);
        }

        /// <summary>
        /// Returns PENDING without touching the target when projectiles are configured, because the
        /// hit is resolved later through RangeMatch.
        /// </summary>
        public InteractionResultType Execution(IWorldStageControllable worldStageControllable, CharacterModel casterCharModel, CharacterModel targetCharModel, DamageModel damageModel)
        {
            if (_projectileProtos != null && _projectileProtos.Count > 0)
                return InteractionResultType.PENDING; // This skill uses those projectiles.
            return _ApplyDamage(worldStageControllable, casterCharModel, targetCharModel, damageModel);
        }

        /// <summary>
        /// If no controller exists for casterObjectID, the result is MISS and no damage is set.
        /// </summary>
        public InteractionResultType RangeMatch(IWorldStageControllable worldStageControllable, string casterObjectID,
            string projectileObjectID, DamageModel damageModel, CharacterModel targetCharModel)
        {
            var charManager = worldStageControllable.CharacterManager;

            CharacterController casterHeroCtrl = null;
            if (!charManager.TryGetCtrl(casterObjectID, out casterHeroCtrl))
                return InteractionResultType.MISS;

            var casterCharModel = casterHeroCtrl.CharacterModel;
            return _ApplyDamage(worldStageControllable, casterCharModel, targetCharModel, damageModel);
        }

        /// <summary>
        /// Resolves a single hit in this order. A null or dead target gives MISS. A successful
        /// dodge raises an ActorDodgedObjectEvent and gives MISS. Otherwise the damage model is
        /// handed to the target's DamageController, target effects play, and the model is
        /// refreshed, giving HIT. The damage model is only set on the controller here, not applied.
        /// </summary>
        InteractionResultType _ApplyDamage(IWorldStageControllable worldStageControllable, CharacterModel casterCharModel, CharacterModel targetCharModel, DamageModel damageModel)
        {
            var charManager = worldStageControllable.CharacterManager;
            var effectManager = worldStageControllable.EffectManager;

            if (targetCharModel == null || targetCharModel.IsAlive == false)
                return InteractionResultType.MISS;

            // The dodge check comes before the damage model is attached, so a dodged hit leaves
            // the target's damage controller untouched.
            if (targetCharModel.IsDodgeSucceed())
            {
                ObjectEventManager.RaiseEvent(new Framework.Events.ActorDodgedObjectEvent(targetCharModel));
                return InteractionResultType.MISS;
            }
            
            CharacterController targetHeroCtrl = null;
            if (charManager.TryGetCtrl(targetCharModel.ObjectID, out targetHeroCtrl))
                targetHeroCtrl.DamageController.SetDamageModel(damageModel);
            // Target effects need the controller's view, so they play only when it was found.
            if (targetHeroCtrl != null)
                MakeTargetEffect(effectManager, targetHeroCtrl.CharacterView);
            // Runs on every hit path, even when no controller was found; HIT is returned in that
            // case as well.
            targetCharModel.Refresh();
            return InteractionResultType.HIT;
        }

        /// <summary>
        /// Returns null when no projectiles are configured. Otherwise it builds a projectile from
        /// the proto at the clamped index, bound to the caster, the target, this attack and the
        /// damage model.
        /// </summary>
        public ProjectileModel MakeProjectileModel(CharacterModel casterCharModel, CharacterModel targetCharModel, 
            DamageModel damageModel, int projectileIndex)
        {
            if (_projectileProtos == null || _projectileProtos.Count == 0)
                return null;

            // An out-of-range index is clamped rather than rejected: with 3 projectiles, index 5
            // becomes 2 and -1 becomes 0.
            projectileIndex = Mathf.Clamp(projectileIndex, 0, _projectileProtos.Count - 1);

            var attackPoint = casterCharModel.AttackPoint;
            var sourcePos = casterCharModel.CurrentPosition;
            // Shifts the launch point forward by ShootPos.x along the caster's facing. For
            // example, a caster at x=1 facing +1 with ShootPos.x 0.5 launches from x=1.5.
            sourcePos.x += casterCharModel.ShootPos.x * casterCharModel.FrontDirection.x;
            // If the shifted point has already passed the target along the facing direction, the
            // launch starts at the target's position. For example, with a launch x of 1.5, a
            // target at x=1.2 and facing +1, (1.5 − 1.2) × 1 = 0.3 > 0, so the target position is
            // used.
            if ((sourcePos.x - targetCharModel.CurrentPosition.x) * casterCharModel.FrontDirection.x > 0.0f)
                sourcePos = targetCharModel.CurrentPosition;

            // Only ShootPos.z goes into the delta; x is already part of the launch position, and y
            // is not used.
            var deltaNormPos = Vector3.zero;
            deltaNormPos.z += casterCharModel.ShootPos.z;

            var projectileModel = new ProjectileModel();
            projectileModel.MakeObjectID(_projectileProtos[projectileIndex].ProjectileID);
            projectileModel.BindProjectileProto(_projectileProtos[projectileIndex]);
            projectileModel.BindRangeMatchable(this);
            projectileModel.BindSourceActorModel(casterCharModel);
            projectileModel.BindTargetActorModel(targetCharModel);
            projectileModel.SetShootPosition(sourcePos);
            projectileModel.SetDeltaPosition(deltaNormPos);
            projectileModel.SetDamageModel(damageModel);
            return projectileModel;
        }

        /// <summary>
        /// With no delay the result is always true; otherwise the attack model decides from the
        /// delay whether its first event time has come.
        /// </summary>
        public bool PollInteractionTime(DefaultAttackModel defaultAttackModel)
        {
            if (_interactDelay == 0.0f)
                return true;
            return defaultAttackModel.IsFirstEventTime(_interactDelay);
        }

        /// <summary>
        /// Returns false with an empty string when part info is missing or the index is at or past
        /// the end of AniEventEffectId.
        /// </summary>
        public bool TryGetPlaySpineEventEffectId(int index, out string effectId)
        {
            if (_playPartInfo != null && index < _playPartInfo.AniEventEffectId.Count)
            {
                effectId = _playPartInfo.AniEventEffectId[index];
                return true;
            }

            effectId = string.Empty;
            return false;
        }

        /// <summary>
        /// Plays the configured target effect first, then the target character's own hit effect.
        /// Both are skipped when no target effect is configured, and an empty ID is dropped inside
        /// _MakeEffect.
        /// </summary>
        public void MakeTargetEffect(EffectManager effectManager, CharacterView targetCharView)
        {
            if (_targetEffectInfo == null)
                return;
            _MakeTargetBindEffect(effectManager, _targetEffectInfo.EffectId, targetCharView);
            _MakeTargetBindEffect(effectManager, targetCharView.CharacterProto.HitEffectID, targetCharView);
        }

        /// <summary>
        /// The trail index is clamped to the list, as in MakeProjectileModel, so any integer picks
        /// a valid weapon effect.
        /// </summary>
        public void MakeWeaponEffect(EffectManager effectManager, CharacterView casterCharView, int trailIndex)
        {
            if (_weaponEffectInfos == null || _weaponEffectInfos.Count == 0)
                return;

            trailIndex = Mathf.Clamp(trailIndex, 0, _weaponEffectInfos.Count - 1);
            _MakeTargetBindEffect(effectManager, _weaponEffectInfos[trailIndex].EffectId, casterCharView);
        }

        /// <summary>
        /// The animation plays only when a sub name is set, but the part's effect is still
        /// attempted either way.
        /// </summary>
        protected void _PlaySkillPart(IWorldStageControllable worldStageControllable, CharacterModel casterCharModel, CharacterView casterCharView, BaseSkillPartInfo skillPartInfo)
        {
            if (skillPartInfo == null)
                return;

            if (string.IsNullOrEmpty(skillPartInfo.AniSubName) == false)
                casterCharView.PlaySkillAnimation(skillPartInfo.AniSubName);
            _MakeSkillPartEffect(worldStageControllable.EffectManager, casterCharView, skillPartInfo);
        }

        /// <summary>
        /// The effect follows the caster's transform and loops for the part's Duration.
        /// </summary>
        protected void _MakeSkillPartEffect(EffectManager effectManager, CharacterView casterCharView, BaseSkillPartInfo skillPartInfo, bool rightDirection = true)
        {
            if (skillPartInfo == null)
                return;

            _MakeEffect(effectManager, skillPartInfo.EffectId, casterCharView.ActorModel.ObjectID,
                casterCharView.transform, casterCharView.BodyScale, skillPartInfo.Duration, rightDirection);
        }

        /// <summary>
        /// Target-bound effects get no looping duration and face right only when the target's
        /// FrontDirection.x is positive; zero or negative faces left.
        /// </summary>
        protected void _MakeTargetBindEffect(EffectManager effectManager, string effectID, CharacterView targetCharView)
        {
            _MakeEffect(effectManager, effectID, targetCharView.ActorModel.ObjectID, targetCharView.transform,
                targetCharView.BodyScale, null, targetCharView.CharacterModel.FrontDirection.x > 0.0f);
        }

        /// <summary>
        /// A null manager, an empty effect ID or a null transform means nothing is queued;
        /// otherwise the effect is added asynchronously.
        /// </summary>
        protected void _MakeEffect(EffectManager effectManager, string effectID, string targetObjID,
            Transform targetTransform, Vector3 deltaScale, float? loopingDuration, bool rightDirection = true)
        {
            if (effectManager == null)
                return;
            if (string.IsNullOrEmpty(effectID))
                return;
            if (targetTransform == null)
                return;

            var effectModel = new EffectModel();
            effectModel.MakeObjectID(effectID);
            effectModel.BindTargetTransform(targetTransform);
            effectModel.BindActorObjectID(targetObjID);
            effectModel.SetDeltaPositionScale(deltaScale);
            effectModel.InitFrontDirection(rightDirection ? Vector3.right : Vector3.left);

            // The looping duration is set only when a value was passed, so target-bound effects
            // keep whatever default EffectModel has.
            if (loopingDuration.HasValue)
                effectModel.SetLoopingDuration(loopingDuration.Value);
            effectManager.AsyncAddEffect(effectModel);
        }

        /// <summary>
        /// Candidate filtering is delegated to the character manager, which uses
        /// _TryValidateTeamTarget as the predicate.
        /// </summary>
        public bool TrySearchTeamTargetCandidates(CharacterModel casterCharModel, CharacterManager charManager, out List<CharacterModel> outCharModels)
        {
            return charManager.TryFindAllActorModels(casterCharModel, out outCharModels, _TryValidateTeamTarget);
        }

        /// <summary>
        /// Any actor that is not a CharacterModel is rejected before the caster rules run.
        /// </summary>
        public bool TryValidateCasterTarget(CharacterModel casterCharModel, ActorModel candidateActorModel)
        {
            CharacterModel candidateCharModel = candidateActorModel as CharacterModel;
            if (candidateCharModel == null)
                return false;
            return _TryValidateCasterTarget(casterCharModel, candidateCharModel);
        }

        /// <summary>
        /// A candidate passes only if it is not the caster, not resting, alive and on a team the
        /// caster's team counts as an enemy.
        /// </summary>
        protected bool _TryValidateCasterTarget(CharacterModel casterCharModel, CharacterModel candidateCharModel)
        {
            //자기 자신인지 체크
            if (candidateCharModel.IsObjectID(casterCharModel.ObjectID))
                return false;
            //후보 측이 쉬는 중인지 체크
            if (candidateCharModel.IsStateID(Framework.States.ActorState.RESTING))
                return false;
            //전투 불가 상태인지 체크
            if (candidateCharModel.IsAlive == false)
                return false;
            //적군인지 체크
            if (casterCharModel.TeamModel.IsEnemyTeamID(candidateCharModel.TeamID) == false)
                return false;
            return true;
        }

        /// <summary>
        /// Keeps living members of the caster's own team ID; the caster itself is not excluded, so
        /// it qualifies while alive.
        /// </summary>
        protected bool _TryValidateTeamTarget(CharacterModel casterCharModel, CharacterModel candidateCharModel)
        {
            //전투 불가 상태인지 체크
            if (candidateCharModel.IsAlive == false)
                return false;
            //아군인지 체크
            if (casterCharModel.TeamModel.TeamID != candidateCharModel.TeamID)
                return false;
            return true;
        }

        /// <summary>
        /// Prediction uses exactly the same selection as TryGetSuitableTargets.
        /// </summary>
        public bool TryGetPredictTargets(IWorldStageControllable worldStageControllable, CharacterModel casterCharModel, out List<CharacterModel> targetList)
        {
            return TryGetSuitableTargets(worldStageControllable, casterCharModel, out targetList);
        }

        /// <summary>
        /// Always returns true with a one-element list holding the caster's current target cast to
        /// CharacterModel. That element is null when the caster has no target or the target is not
        /// a CharacterModel.
        /// </summary>
        public bool TryGetSuitableTargets(IWorldStageControllable worldStageControllable, CharacterModel casterCharModel, out List<CharacterModel> targetList)
        {
            var charManager = worldStageControllable.CharacterManager;
            List<CharacterModel> candidateCharModels = new();

            bool hit = false;

            candidateCharModels = new();
            candidateCharModels.Add(casterCharModel.TargetActorModel as CharacterModel);
            hit = true;

            targetList = candidateCharModels;
            return hit;
        }

        public bool DetectHolding(CharacterModel casterCharModel, CharacterModel targetCharModel)
        {
            //자신의 사거리와 공유 가능한 사거리를 포함하여 대상과의 거리 비교
            //예를 들어 원거리 기본 공격중인 대상에게 근거리 기본 공격자의 경우,
            //holdableMargin의 값보다 작은 범위에 들어오면 malus 없이 대상과 싸울 수 있음.
            int casterBAR = casterCharModel.DefaultAttackRange;
            int targetBAR = targetCharModel.DefaultAttackRange;
            // Uses the estimated hex distance, not the exact Distance that IsInCastableRange also
            // checks.
            int distance = casterCharModel.CurrentCoord.EstimateDistance(targetCharModel.CurrentCoord);
            //시전 범위에 보정치를 더함.
            if (distance > CastableGridRange + _holdableMargin)
                return false;
            // With CastableGridRange 2 and margin 2, any distance up to 4 reaches this point. A
            // caster with BAR 3 against a target with BAR 1 holds. With equal BAR, only a
            // human-team caster holds, and a smaller caster BAR never does.
            if (casterBAR > targetBAR)
                return true;
            //만약 Caster측의 DefaultAttackRange가 크면 무조건 맞붙는다는 의미.
            //근데 원거리 vs 원거리, 혹은 근거리 vs 근거리의 경우에는
            //여기까지 온 전초전을 무조건 맞붙어주는게 아님.
            //만약 같은 크기라면, 거리 비율에 따라 Human 측에게 유리한 확률을 던져야하는지 따짐.
            //같은 크기의 BAR이고 Human 측이 공격한다면,
            //Human 측은 회피도 VS Enemy 측의 근거리 공격 명중탄을 힘겹게 완화시키는게 아니라
            //회피도를 어느 정도 우선시 할 수 있는 기회를 제공 받음.
            else if (casterBAR == targetBAR && casterCharModel.TeamModel.IsHumanTeam)
                return true;
            return false;
        }

        /// <summary>
        /// A target must pass three checks in turn: estimated distance within CastableGridRange,
        /// exact distance within CastableGridRange, and the approach angle. For example, with range
        /// 2 a target at distance 3 fails at the first check.
        /// </summary>
        public bool IsInCastableRange(CharacterModel casterCharModel, ActorModel targetActorModel)
        {
            HexCoord2 casterPos = casterCharModel.CurrentCoord;
            HexCoord2 targetPos = targetActorModel.CurrentCoord;

            var estimateDistance = casterPos.EstimateDistance(targetPos);
            if (estimateDistance > CastableGridRange)
                return false;

            var distance = casterPos.Distance(targetPos);
            if (distance > CastableGridRange)
                return false;

            return HexHelper.IsInAngle(casterPos, targetPos, _approachableAngle);
        }
        #endregion
    }
}
