/*
 * Runs a projectile actor that keeps the pool, proto, model and view it is bound to and moves
 * through a ProjectileMover. Its state coroutines run WAITING, polled every 0.05 until the model's
 * wait is done, then MOVING, which starts the mover and checks every 0.02 whether the projectile
 * has arrived. Arrival applies the hit in _Stop. The projectile then lingers for the proto's
 * RemoveDelay before reserving its removal. Highlight events for the actor that fired it move it
 * between the CharacterHighlight and Default layers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Telreto;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Interfaces;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Pools;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.States;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Views;

namespace Telreto.ProjectD.Framework
{
    public class ProjectileController : ActorController
    {
        Vector3 _projectileDeltaPosition;
        Transform _projectileCachedTransform;
        float _stopTimer;

        /// <summary>
        /// Null when the mover is some other type, which _TryStartMoving checks for.
        /// </summary>
        public ProjectileMover ProjectileMover { get { return _mover as ProjectileMover; } }

        protected override string _OnRepresent()
        {
            return string.Join("\n", new string[]
            {
                "* proto:" + ProjectileProto
            });
        }

        public override void Awake()
        {
            _mover = this.GetOrAddComponent<ProjectileMover>();
            // Subscribed in Awake and removed in OnDestroy, so the mover keeps no handlers of a
            // destroyed controller.
            _mover.OnCurrentPositionUpdated += _OnCurrentPositionUpdated;
            _mover.OnTargetDirectionUpdated += _OnTargetDirectionUpdated;
        }

        public override void OnDestroy()
        {
            _mover.OnTargetDirectionUpdated -= _OnTargetDirectionUpdated;
            _mover.OnCurrentPositionUpdated -= _OnCurrentPositionUpdated;
        }

        protected override void _OnStartThinking()
        {
            Vector3 dp = ProjectileModel.DeltaPosition;
            // Model y and z are swapped before reaching the mover: (1, 2, 3) becomes (1, 3, 2).
            Vector3 modelDeltaPos = new Vector3(dp.x, dp.z, dp.y);
            this.ProjectileMover.CachingLocalTransform(modelDeltaPos);
            this.ProjectileMover.InitPosition(ProjectileModel.CurrentPosition);
        }
        
        public override void TransmitEvent(ObjectEvent baseEvent)
        {
            // Highlight events are handled here and not passed on; every other event goes to the
            // base.
            if (baseEvent is ActorHighlightEvent)
            {
                _OnActorHighlightEvent(baseEvent as ActorHighlightEvent);
            }
            else if (baseEvent is ActorUnhighlightEvent)
            {
                _OnActorUnhighlightEvent(baseEvent as ActorUnhighlightEvent);
            }
            else
            {
                base.TransmitEvent(baseEvent);
            }
        }

        void _OnActorHighlightEvent(ActorHighlightEvent ev)
        {
            // Only highlights of the projectile's source actor apply, so the projectile follows
            // its shooter's highlight.
            if (ev.ObjectID != ProjectileModel.SourceObjectID)
                return;
            
            ProjectileView.ChangeLayer(transform, "CharacterHighlight", true);
        }
        
        void _OnActorUnhighlightEvent(ActorUnhighlightEvent ev)
        {
            if (ev.ObjectID != ProjectileModel.SourceObjectID)
                return;

            ProjectileView.ChangeLayer(transform, "Default", true);
        }

        public void BindProjectilePool(ProjectilePool projectilePool)
        {
            this.ProjectilePool = projectilePool;
            // Each Bind method stores the typed reference and passes the same object to the
            // matching base binder.
            BindObjectPool(projectilePool);
        }

        public ProjectilePool ProjectilePool { get; private set; }

        public void BindProjectileProto(ProjectileProto projectileProto)
        {
            this.ProjectileProto = projectileProto;
        }

        public ProjectileProto ProjectileProto { get; private set; }

        public void BindProjectileModel(ProjectileModel projectileModel)
        {
            this.ProjectileModel = projectileModel;
            BindActorModel(projectileModel);
        }

        public ProjectileModel ProjectileModel { get; private set; }

        public void BindProjectileView(ProjectileView projectileView)
        {
            this.ProjectileView = projectileView;
            BindActorView(projectileView);
        }

        public ProjectileView ProjectileView { get; private set; }

        protected override void _OnBindWorldStageControllable(IWorldStageControllable worldStageControllable)
        {
            // Projectiles use the stage's projectile manager as their actor manager.
            BindActorManager(worldStageControllable.ProjectileManager);
        }
        
        protected virtual IEnumerator _OnStateWaiting()
        {
            while (_TryUpdateThinking(ProjectileState.WAITING) == true)
            {
                // The wait is counted in fixed 0.05 steps, added after each pause, and the state
                // changes to MOVING once the model reports WaitDone.
                yield return TimeManager.Instance.WaitForTimeSpan(0.05f);

                if (ProjectileModel.WaitDone == true)
                {
                    ProjectileModel.ChangeState(ProjectileState.MOVING);
                }
                else
                {
                    ProjectileModel.UpdateWaitTime(0.05f);
                }
            }
        }

        protected virtual IEnumerator _OnStateMoving()
        {
            // If movement cannot start, the projectile goes straight to _Stop and still runs its
            // match and removal.
            if (_TryStartMoving() == true)
            {
                while (_TryUpdateThinking(ProjectileState.MOVING) == true)
                {
                    if (_TryUpdateMoving() == true)
                    {
                        yield return TimeManager.Instance.WaitForTimeSpan(0.02f);
                    }
                    else
                    {
                        // Arrival or a failed retarget leaves the loop.
                        break;
                    }
                }
            }
            
            _Stop();

            while (_TryUpdateThinking(ProjectileState.STOP) == true)
            {
                // Holds the projectile for RemoveDelay, counted down by Time.deltaTime on each
                // check.
                if (_TryUpdateStop() == true)
                {
                    yield return TimeManager.Instance.WaitForTimeSpan(0.02f);
                }
                else
                {
                    break;
                }
            }
            
            _ReserveToRemoveThis();
        }
        
        protected bool _TryStartMoving()
        {
            if (this.ProjectileMover == null)
                return false;
            
            this.ProjectileMover.ResetPosition();
            
            ProjectileModel.StartMoving();
            
            ProjectileProto projectileProto = ProjectileModel.ProjectileProto;
            // A positive MaxHeight gives the mover a local vertical offset with its own easing, on
            // top of the main path.
            if(projectileProto.MaxHeight > 0.0f)
            {
                this.ProjectileMover.SetLocalMoving(new Vector3(0f, projectileProto.MaxHeight, 0f), projectileProto.LocalHeightEasingType);
            }

            // Position-targeted shots fly to TargetPosition; all others fly to FinalPosition.
            Vector3 targetPos = ProjectileModel.IsPositionTarget ? ProjectileModel.TargetPosition : ProjectileModel.FinalPosition;
            if (this.ProjectileMover.TryStartMoving(targetPos, ProjectileModel.MovingSpeed, this.ProjectileProto.EasingType) == false)
                return false;

            return true;
        }
        
        protected bool _TryUpdateMoving()
        {
            // Three cases: a living target actor, a fixed target point, or the final position;
            // returning false ends the move.
            if (ProjectileModel.IsAliveTargetActorModel == true)
            {
                ActorModel targetActorModel = ProjectileModel.TargetActorModel;
                if (_IsArrived(targetActorModel.CurrentPosition) == true)
                    return false;
                
                // Guided projectiles re-aim every tick at the target's current position, and a
                // failed retarget ends the move.
                if (ProjectileProto.IsOnGuide == true)
                {
                    ProjectileModel.SetTargetPosition(targetActorModel.CurrentPosition);
                    ProjectileModel.UpdateFinalPosition();
                    if (_mover.TryChangeTargetPosition(ProjectileModel.FinalPosition) == false)
                        return false;
                }
            }
            else if (ProjectileModel.IsPositionTarget == true)
            {
                if (_IsArrived(ProjectileModel.TargetPosition) == true)
                    return false;
            }
            else
            {
                if (_IsArrived(ProjectileModel.FinalPosition) == true)
                    return false;
            }

            return true;
        }
        
        bool _IsArrived(Vector3 targetPos)
        {
            // Any one of three conditions counts as arrival: the mover detects piercing of the
            // point, the projectile is within HitRadius of it, or it has left the
            // MaxMovingDistance circle around its source. With a range of 10, being 12 from the
            // source ends the flight even far from the target.
            if (_mover.DetectPiercing(targetPos) == true)
                return true;
            
            if (Vector3Helper.IsInCircle(targetPos, ProjectileModel.CurrentPosition, ProjectileModel.HitRadius) == true)
                return true;
            
            if (Vector3Helper.IsInCircle(ProjectileModel.SourcePosition, ProjectileModel.CurrentPosition, ProjectileModel.MaxMovingDistance) == false)
                return true;

            return false;
        }
        
        protected bool _TryUpdateStop()
        {
            _stopTimer -= Time.deltaTime;
            // Returns false once the countdown drops below zero.
            if (_stopTimer < 0f)
                return false;

            return true;
        }

        void _Stop()
        {
            // A living target gets a range match against that actor; otherwise a position-based
            // match is made from the source and target positions.
            if (ProjectileModel.IsAliveTargetActorModel == true)
            {
                if (ProjectileModel.RangeMatchable != null)
                {
                    InteractionResultType interactionResult = ProjectileModel.RangeMatchable.RangeMatch(WorldStageControllable, ProjectileModel.SourceObjectID, ProjectileModel.ObjectID, ProjectileModel.DamageModel, ProjectileModel.TargetActorModel as CharacterModel);
                }
            }
            else
            {
                if (ProjectileModel.PositionRangeMatchable != null)
                {
                    InteractionResultType interactionResult = ProjectileModel.PositionRangeMatchable.PositionRangeMatch(WorldStageControllable, ProjectileModel.SourcePosition, ProjectileModel.TargetPosition, ProjectileModel.ObjectID);
                }
            }

            // The mover stops and the removal delay starts after the match; StateID becomes STOP,
            // the state that the removal loop in _OnStateMoving polls for.
            _mover.StopMoving();

            _stopTimer = ProjectileProto.RemoveDelay;
            ProjectileModel.StateID = ProjectileState.STOP;
        }
    }
}
