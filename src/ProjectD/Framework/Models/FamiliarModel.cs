/*
 * Models a summoned companion tied to a master character. The constructor picks how it ends (never
 * on its own, after a time, or after a number of actions) and the trigger that makes it act.
 * SetActionShootProjectile stores the action as a closure, and TryDoAction runs it when the
 * matching trigger arrives and counts down actions. UpdateTimes counts down time and follows the
 * master's death. Fired projectiles are bound to this familiar as their IRangeMatchable, whose
 * RangeMatch deals damage to the struck target or to non-allied characters near it.
 * BindMasterCharModel must come before UpdateTimes, firing and RangeMatch, because all of them
 * read the master.
 */
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Interfaces;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.States;
using Telreto.ProjectD.Framework.Types;
using UnityEngine;
using System;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Controllers;

namespace Telreto.ProjectD.Framework.Models
{

    public class FamiliarModel : ActorModel, IRangeMatchable
    {
        private FamiliarDieCondition _familiarDieCondition;
        private FamiliarActionTriggerType _familiarActionTriggerType;
        private FamiliarActionType _familiarActionType;

        private FamiliarProto _familiarProto;
        private float _remainDuration;
        private int _remainCount;
        private bool _isAlive;

        private CharacterModel _masterCharModel;

        private Vector3 _deltaPosition;

        private Action _cachedAction;

        private string _projectileHitEffectID;
        private bool _useAreaDamage;
        private int _areaGrid;

        public FamiliarModel(FamiliarActionTriggerType triggerType)
        {
            _familiarDieCondition = FamiliarDieCondition.UNLIMITED;
            _familiarActionTriggerType = triggerType;
            _Initialize();
        }

        public FamiliarModel(float duration, FamiliarActionTriggerType triggerType)
        {
            _remainDuration = duration;
            _familiarDieCondition = FamiliarDieCondition.TIME;
            _familiarActionTriggerType = triggerType;
            _Initialize();
        }

        public FamiliarModel(int count, FamiliarActionTriggerType triggerType)
        {
            _remainCount = count;
            _familiarDieCondition = FamiliarDieCondition.ACTION_COUNTING;
            _familiarActionTriggerType = triggerType;
            _Initialize();
        }

        private void _Initialize()
        {
            StateID = FamiliarState.SUMMONING;
            _isAlive = true;
        }

        public FamiliarProto FamiliarProto { get { return _familiarProto; } }

        public bool IsAlive { get { return _isAlive; } }

        public CharacterModel MasterCharModel { get { return _masterCharModel; } }

        /// <summary>
        /// Places the familiar on the master's position at binding time; the master's later
        /// movement is not followed here.
        /// </summary>
        public void BindMasterCharModel(CharacterModel masterModel)
        {
            _masterCharModel = masterModel;

            SetCurrentPosition(masterModel.CurrentPosition);
        }

        /// <summary>
        /// The master check runs on every update, so a familiar with any die condition starts dying
        /// once its master is dead.
        /// </summary>
        public void UpdateTimes(float deltaTime)
        {
            if (_familiarDieCondition == FamiliarDieCondition.TIME)
            {
                _remainDuration -= deltaTime;

                if (_remainDuration <= 0f)
                {
                    PrepareDie();
                }
            }

            if (MasterCharModel.IsAlive == false)
            {
                PrepareDie();
            }
        }

        /// <summary>
        /// An UNLIMITED familiar ignores this call while its master lives. The alive flag is
        /// cleared even if the switch to DYING is refused, so IsAlive becomes false either way.
        /// </summary>
        public void PrepareDie()
        {
            if (_familiarDieCondition == FamiliarDieCondition.UNLIMITED)
            {
                if (MasterCharModel.IsAlive)
                {
                    return;
                }
            }

            if (_TryChangeState(FamiliarState.DYING))
            {

            }

            _isAlive = false;
        }

        /// <summary>
        /// Unlike PrepareDie, this sets DYING directly, without the state transition check, and
        /// ignores the die condition.
        /// </summary>
        public void ForceDie()
        {
            StateID = FamiliarState.DYING;
            _isAlive = false;
        }

        public Vector3 DeltaPosition { get { return _deltaPosition; } }

        private Vector3 _shootDeltaPos
        {
            get { return new Vector3(_deltaPosition.x * MasterCharModel.FrontDirection.x, _deltaPosition.y * 2f); }
        }

        public void SetDeltaPosition(float x, float y)
        {
            _deltaPosition = new Vector3(x, y);
        }

        public void SetActionShootProjectile(
            ProjectileProto projectileProto,
            DamageModel damageModel,
            string projectileHitEffectID = "",
            bool useAreaDamage = false,
            int areaGrid = 0)
        {
            _familiarActionType = FamiliarActionType.SHOOT_PROJECTILE;
            _projectileHitEffectID = projectileHitEffectID;
            _useAreaDamage = useAreaDamage;
            _areaGrid = areaGrid;

            // The closure captures projectileProto and damageModel, so every shot reuses that same
            // DamageModel. The master's position and current target are read at the moment of
            // firing.
            _cachedAction = () =>
            {
                ProjectileModel projectileModel = new ProjectileModel();
                projectileModel.MakeObjectID(projectileProto.ProjectileID);
                projectileModel.BindProjectileProto(projectileProto);
                projectileModel.BindRangeMatchable(this);
                projectileModel.BindSourceActorModel(_masterCharModel);
                projectileModel.SetStartPosition(_masterCharModel.CurrentPosition, DeltaPosition);
                projectileModel.BindTargetActorModel(_masterCharModel.TargetActorModel);
                projectileModel.SetDamageModel(damageModel);
                projectileModel.SetSourceObjID(this.ObjectID);
                ObjectEventManager.RaiseEvent(new CreateProjectileObjectEvent(projectileModel));
            };
        }

        public void DoActionDefaultAttackHit()
        {
            TryDoAction(FamiliarActionTriggerType.PER_DEFAULT_ATTACK_HIT);
        }

        /// <summary>
        /// A call with another trigger type returns false and spends no count. For ACTION_COUNTING
        /// the count drops on each accepted call, even when no action is set. Example: a count of 3
        /// lets three actions through, and the third starts dying.
        /// </summary>
        public bool TryDoAction(FamiliarActionTriggerType triggerType)
        {
            if (IsAlive == false)
            {
                return false;
            }

            if (_familiarActionTriggerType != triggerType)
            {
                return false;
            }

            if (_cachedAction != null)
            {
                _cachedAction.Invoke();
            }

            if (_familiarDieCondition == FamiliarDieCondition.ACTION_COUNTING)
            {
                _remainCount--;

                if (_remainCount == 0)
                {
                    PrepareDie();
                }
            }

            return true;
        }

        /// <summary>
        /// Without area damage, only the struck target is hit. With area damage, every
        /// CharacterModel outside the master's team whose estimated distance from the struck target
        /// is at most _areaGrid is hit. With _areaGrid 1 that means non-allies at distance 0 or 1.
        /// Each target gets a damage event with the same DamageModel and, if a hit effect ID was
        /// set, an effect at its position. The result is always HIT.
        /// </summary>
        public InteractionResultType RangeMatch(
            IWorldStageControllable worldStageControllable,
            string casterObjectID,
            string projectileObjectID,
            DamageModel damageModel,
            CharacterModel targetCharModel)
        {
            System.Collections.Generic.List<CharacterModel> targetList = 
                new System.Collections.Generic.List<CharacterModel>();

            if (_useAreaDamage==false)
            {

                targetList.Add(targetCharModel);
                
            }
            else
            {
                CharacterManager characterManager = worldStageControllable.CharacterManager;

                foreach (ActorController actorController in characterManager.TotalActorControllers)
                {
                    ActorModel actorModel = actorController.ActorModel;
                    
                    if (actorModel is CharacterModel)
                    {
                        if (actorModel.IsTeamID(_masterCharModel.TeamID))
                        {
                            continue;
                        }
                        int dist = targetCharModel.CurrentCoord.EstimateDistance(actorModel.CurrentCoord);

                        if (dist <= _areaGrid)
                        {
                            targetList.Add(actorModel as CharacterModel);
                        }
                    }
                }
            }


            foreach (CharacterModel targetModel in targetList)
            {
                ObjectEventManager.RaiseEvent(new ActionSkillDamageObjectEvent(casterObjectID, string.Empty, targetModel.ObjectID, damageModel));

                if (string.IsNullOrEmpty(_projectileHitEffectID) == false)
                {
                    ObjectEventManager.RaiseEvent(new CreateEffectObjectEvent(_projectileHitEffectID, targetModel.CurrentPosition));
                }
            }

            return InteractionResultType.HIT;
        }
    }
}
