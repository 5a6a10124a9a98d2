/*
 * Runs a character's basic attack as a cycle of DefaultAttackProto entries. The proto in use is
 * picked by _playCount, so each Deactivate advances to the next entry and wraps around. Activate
 * opens a play window whose time advances through UpdateTimes, and IsEventTime and
 * IsFirstEventTime tell whether an animation event fell inside the latest step. A separate wait
 * delay, set by SetWaitDelay and counted down in the same update, gates the next attack through
 * IsWaitDone. BlockUpdateTicks can pause that countdown for a number of updates.
 */
using Telreto.ProjectD.Content.Protos;
using Telreto.ProjectD.Content.Tables;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Interfaces;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Views;
using System.Collections.Generic;
using UnityEngine;
#pragma warning disable 0168
#pragma warning disable 0219
#pragma warning disable 0414

namespace Telreto.ProjectD.Framework.Models
{
    public class DefaultAttackModel : Document
    {
        private List<DefaultAttackProto> _defaultAttackProtos = new List<DefaultAttackProto>();
        private int _playCount;
        private float _prevTime;
        private float _curTime;
        private int _eventSeq;
        private float _remainSkillWaitDelay;
        private bool _isActive;
        protected int _blockedTick;

        /// <summary>
        /// The index wraps with modulo: with 3 bound protos and _playCount 4, index 1 is used. With
        /// no protos this returns null, so the forwarding members below need at least one bound
        /// proto.
        /// </summary>
        private DefaultAttackProto _curDefaultAttackProto
        {
            get
            {
                if (_defaultAttackProtos == null)
                {
                    return null;
                }

                if (_defaultAttackProtos.Count == 0)
                {
                    return null;
                }

                return _defaultAttackProtos[_playCount % _defaultAttackProtos.Count];
            }
        }

        public void ResetPlayCount()
        {
            _playCount = 0;
        }

        /// <summary>
        /// IDs missing from DefaultAttackTable are skipped. Found protos are appended to any
        /// already bound, not swapped in for them. The result is true whenever the array is
        /// non-empty, even if no ID resolved. Each found proto's effects are preloaded here, so
        /// their prefabs are cached before the first attack.
        /// </summary>
        public bool TryBindDefaultAttackProtoByIDs(string[] defaultAttackIDs)
        {
            if (defaultAttackIDs == null)
            {
                return false;
            }

            if (defaultAttackIDs.Length == 0)
            {
                return false;
            }

            foreach (string indexDefaultAttackID in defaultAttackIDs)
            {
                DefaultAttackProto indexDefaultAttackProto = null;

                if (StaticSingleton<DefaultAttackTable>.Instance.
                    TryGetDefaultAttackProto(indexDefaultAttackID, out indexDefaultAttackProto) == false)
                {
                    continue;
                }

                _defaultAttackProtos.Add(indexDefaultAttackProto);

                foreach (string effectID in indexDefaultAttackProto.AllEffectIDs)
                {
                    _TryPreloadEffect(effectID);
                }
            }

            // Restarting the cycle makes the next attack use index 0 of the list.
            _playCount = 0;

            return true;
        }

        /// <summary>
        /// Applies the same grid range to every bound proto, not only the current one.
        /// </summary>
        public void SetDefaultAttackRange(int range)
        {
            foreach (DefaultAttackProto dp in _defaultAttackProtos)
            {
                dp.SetCastableGridRange(range);
            }
        }

        /// <summary>
        /// Caches the opening, looping and closing prefabs of a known effect. Unknown IDs are
        /// silently skipped, and the result is always true.
        /// </summary>
        private bool _TryPreloadEffect(string effectId)
        {
            TableManager tableManager = BehaviourSingleton<TableManager>.Instance;
            EffectTable effectTable = tableManager.EffectTable;

            EffectProto effectProto = null;
            if (effectTable.TryGetEffectProto(effectId, out effectProto))
            {
                BehaviourSingleton<ResourceManager>.Instance.
                    CachePrefab(effectProto.OpeningPrefabPath);
                BehaviourSingleton<ResourceManager>.Instance.
                    CachePrefab(effectProto.LoopingPrefabPath);
                BehaviourSingleton<ResourceManager>.Instance.
                    CachePrefab(effectProto.ClosingPrefabPath);
            }

            return true;
        }

        /// <summary>
        /// The delay is looked up with the current _playCount, so calling this before or after
        /// Deactivate selects a different entry. With instant, the lookup still happens but is
        /// discarded, and the next IsWaitDone read is true unless ticks are blocked.
        /// </summary>
        public void SetWaitDelay(CharacterModel casterModel, bool instant = false)
        {
            float delay = casterModel.GetDefaultAttackDelay(_playCount);

            _remainSkillWaitDelay = delay;

            if (instant)
            {
                _remainSkillWaitDelay = 0f;
            }
        }

        /// <summary>
        /// Advancing _playCount here moves _curDefaultAttackProto on, so from this call onward the
        /// forwarding members refer to the next attack.
        /// </summary>
        public void Deactivate()
        {
            _isActive = false;
            _playCount++;
        }

        public void UpdateTimes(float timeDelta)
        {
            _UpdatePlayTime(timeDelta);
        }

        public int CastableGridRange
        {
            get
            {
                return _curDefaultAttackProto.CastableGridRange;
            }
        }

        public bool DetectHolding(CharacterModel casterCharModel, CharacterModel targetCharModel)
        {

            return _curDefaultAttackProto.DetectHolding(casterCharModel, targetCharModel);
        }

        public bool IsInCastableRange(CharacterModel casterCharModel, ActorModel targetActorModel)
        {
            

            return _curDefaultAttackProto.IsInCastableRange(casterCharModel, targetActorModel);
        }

        public bool TryGetPredictTargets(
            IWorldStageControllable worldStageControllable,
            CharacterModel casterCharModel,
            out List<CharacterModel> targetList)
        {
            return _curDefaultAttackProto.
                TryGetPredictTargets(worldStageControllable, casterCharModel, out targetList);
        }

        public bool TryGetSuitableTargets(
            IWorldStageControllable worldStageControllable,
            CharacterModel casterCharModel,
            out List<CharacterModel> targetList)
        {
            return _curDefaultAttackProto.
                TryGetSuitableTargets(worldStageControllable, casterCharModel, out targetList);
        }


        public bool TryValidateCasterTarget(CharacterModel casterCharModel, ActorModel targetActorModel)
        {
            return _curDefaultAttackProto.TryValidateCasterTarget(casterCharModel, targetActorModel);
        }

        public void PlaySkill(
            IWorldStageControllable worldStageControllable,
            CharacterModel casterCharModel,
            CharacterView casterCharView)
        {
            _curDefaultAttackProto.PlaySkill(worldStageControllable, casterCharModel, casterCharView);
        }

        public void PlayWeaponEffect(EffectManager effectManager, CharacterView charView, int trailIndex)
        {
            _curDefaultAttackProto.MakeWeaponEffect(effectManager, charView, trailIndex);
        }

        /// <summary>
        /// Each shot gets its own new DamageModel. If the proto yields no projectile, no event is
        /// raised.
        /// </summary>
        public void ShootProjectile(CharacterModel casterCharModel, CharacterModel targetCharModel, int projectileIndex )
        {
            DamageModel damageModel = _MakeDamageModel(casterCharModel);

            ProjectileModel projectileModel =
                _curDefaultAttackProto.
                MakeProjectileModel(casterCharModel, targetCharModel, damageModel,projectileIndex);
            
            if (projectileModel == null)
            {
                return;
            }

            ObjectEventManager.RaiseEvent(new CreateProjectileObjectEvent(projectileModel));
        }

        public bool TryGetPlaySpineEventEffectId(int index, out string effectId)
        {
            return _curDefaultAttackProto.TryGetPlaySpineEventEffectId(index, out effectId);
        }

        public InteractionResultType Interact(
            IWorldStageControllable worldStageControllable,
            CharacterModel casterCharModel,
            CharacterModel targetCharModel)
        {
            DamageModel damageModel = _MakeDamageModel(casterCharModel);

            return _curDefaultAttackProto.
                Execution(worldStageControllable, casterCharModel, targetCharModel, damageModel);
        }


        /// <summary>
        /// Every model built here has no skill damage and DamageType.Default, so its base damage is
        /// the caster's attack point times the default attack scale of 1, with the caster's element
        /// attached.
        /// </summary>
        protected DamageModel _MakeDamageModel(CharacterModel casterModel)
        {
            DamageModel damageModel = new DamageModel(0f, casterModel);
            damageModel.SetElementalType(casterModel.ElementalType);
            damageModel.SetDamageType(DamageType.Default);

            return damageModel;
        }

        public string DefaultAttackID { get { return _curDefaultAttackProto.DefaultAttackID; } }

        public void Activate()
        {
            _isActive = true;
            _prevTime = 0f;
            _curTime = 0f;
            _eventSeq = 0;
        }

        /// <summary>
        /// Play time advances only while active, which keeps _prevTime.._curTime as the span of the
        /// latest step. The wait delay counts down even when inactive. Example: with a delay of
        /// 0.5, 2 blocked ticks and steps of 0.1, the first two updates only use up the block, and
        /// five more bring the delay to 0, where it is clamped.
        /// </summary>
        protected void _UpdatePlayTime(float timeDelta)
        {
            if (_isActive)
            {
                _prevTime = _curTime;
                _curTime += timeDelta;
            }

            if (_blockedTick > 0)
            {
                _blockedTick--;
            }
            else
            {
                _remainSkillWaitDelay -= timeDelta;
            }

            if (_remainSkillWaitDelay <= 0f)
            {
                _remainSkillWaitDelay = 0f;
            }
        }

        /// <summary>
        /// Reports true at most once per Activate. The first match raises _eventSeq, and later
        /// calls return false until Activate resets it.
        /// </summary>
        public bool IsFirstEventTime(float eventTime)
        {
            if (_eventSeq != 0)
            {
                return false;
            }

            if (IsEventTime(eventTime) == false)
            {
                return false;
            }

            _eventSeq++;
            return true;
        }

        /// <summary>
        /// Both ends are inclusive, so with steps 0→0.1→0.2 an event at 0.1 matches in two
        /// consecutive updates. Before any update both times are 0, so only an event at exactly 0
        /// matches.
        /// </summary>
        public bool IsEventTime(float eventTime)
        {
            if (eventTime < _prevTime)
            {
                return false;
            }

            if (eventTime > _curTime)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// True from Activate until the accumulated time passes the current proto's PlayDuration.
        /// The boundary value itself still counts as playing.
        /// </summary>
        public bool IsPlaying()
        {
            if (_isActive)
            {
            
                return _curTime <= _curDefaultAttackProto.PlayDuration;
            }

            return false;
        }

        public bool PollInteractionTime()
        {
            return _curDefaultAttackProto.PollInteractionTime(this);
        }

        public float PlayDuration { get { return _curDefaultAttackProto.PlayDuration; } }

        /// <summary>
        /// Reading this property changes state. While ticks are blocked, each read uses one up and
        /// returns false, just as an update does, so polling it from several places shortens the
        /// block.
        /// </summary>
        public bool IsWaitDone
        {
            get
            {
                if (_blockedTick > 0)
                {
                    _blockedTick--;
                    return false;
                }

                return _remainSkillWaitDelay <= 0f;
            }
        }

        public void BlockUpdateTicks(int count)
        {
            _blockedTick = count;
        }
    }

}
