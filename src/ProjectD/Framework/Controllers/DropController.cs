/*
 * Runs a dropped item through two timed states: DROPING waits out the proto's gather delay, then
 * GATHERING raises a removal window event and waits out the rest of the proto's remove delay.
 * After that, it marks the model VOID and asks the drop manager to remove it. The Bind methods
 * store typed references to the proto, model, view and pool, and all except the proto also pass
 * them to the ActorController base. Both state coroutines poll in 0.1-second steps and stop early
 * if _TryUpdateThinking reports a change.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Interfaces;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Pools;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.States;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Views;


namespace Telreto.ProjectD.Framework.Controllers
{
    public class DropController : ActorController
    {
        public DropController() 
        {
        }
        
        #region &WorldStageControllable

        /// <summary>
        /// Drops are registered with the stage's DropManager, not with a general actor manager.
        /// </summary>
        protected override void _OnBindWorldStageControllable(IWorldStageControllable worldStageControllable)
        {
            BindActorManager(worldStageControllable.DropManager);
        }

        #endregion


        #region &Monobehaviuor

        public override void Awake()
        {
            // Init runs before the base awake hook.
            Init();
            base._OnAwake();
        }

        public override void OnDestroy()
        {
            base._OnDestroy();
        }

        #endregion


        #region &ActorController override method

        /// <summary>
        /// Debug text shows only the bound proto.
        /// </summary>
        protected override string _OnRepresent()
        {
            return string.Join("\n", new string[] {
                "* proto:" + this.DropProto,
            });
        }

        #endregion


        #region &DropPool

        /// <summary>
        /// Keeps the typed pool and also hands it to the base as the generic object pool.
        /// </summary>
        public void BindDropPool(DropPool dropPool)
        {
            this.DropPool = dropPool;
            this.BindObjectPool(dropPool);
        }
        public DropPool DropPool { get; private set; }

        #endregion


        #region &DropProto

        public void BindDropProto(DropProto dropProto)
        {
            this.DropProto = dropProto;
        }
        public DropProto DropProto { get; private set; }

        #endregion


        #region &DropModel

        public void BindDropModel(DropModel dropModel)
        {
            this.DropModel = dropModel;
            this.BindActorModel(dropModel);
        }
        public DropModel DropModel { get; private set; }

        #endregion


        #region &DropView

        public void BindDropView(DropView dropView)
        {
            this.DropView = dropView;
            this.BindActorView(dropView);
        }
        public DropView DropView { get; private set; }

        #endregion


        #region &State Change

        /// <summary>
        /// Snaps to the model's position, then counts DelayForGather down in 0.1 s waits. For
        /// example, 0.35 takes four waits (0.25, 0.15, 0.05, -0.05).
        /// </summary>
        protected IEnumerator _OnStateDroping()
        {
            this.transform.localPosition = DropModel.CurrentPosition;

            float thinkingSpan = 0.1f;
            float removeDelay = DropProto.DelayForGather;
            while (_TryUpdateThinking(DropState.DROPING))
            {
                yield return TimeManager.Instance.WaitForTimeSpan(thinkingSpan);
                removeDelay -= thinkingSpan;
                if(removeDelay <= 0f) {
                    break;
                }
            }
            // Runs however the loop ended, including when thinking stopped or the state changed
            // first.
            DropModel.ChangeState(DropState.GATHERING);
        }

        protected IEnumerator _OnStateGathering()
        {
            float thinkingSpan = 0.1f;
            // Time left after the gather delay: RemoveDelay 3 with DelayForGather 1 gives 2 s. A
            // negative result, such as 1 - 2, falls back to 1 s.
            float removeDelay = DropProto.RemoveDelay - DropProto.DelayForGather;
            if(removeDelay < 0f) {
                removeDelay = 1f;
            }
            
            // The window event fires at the start of gathering and carries the drop's world
            // position.
            WindowEventManager.RaiseEvent(new DropRemovedWindowEvent(DropModel, this.transform.position));
            while (_TryUpdateThinking(DropState.GATHERING))
            {
                yield return TimeManager.Instance.WaitForTimeSpan(thinkingSpan);
                removeDelay -= thinkingSpan;
                if(removeDelay <= 0f) {
                    break;
                }
            }
            // The model goes VOID before removal is reserved by its ObjectID.
            DropModel.ChangeState(ActorState.VOID);
            ActorManager.ReserveToRemoveObjectByID(DropModel.ObjectID);
        }

        #endregion


        #region &Methods

        /// <summary>
        /// Returns the first camera whose culling mask contains this transform's layer bit, or
        /// null. For example, layer 5 gives mask 1 &lt;&lt; 5 = 32.
        /// </summary>
        Camera _GetRenderCamera(Transform transform)
        {
            foreach(Camera camera in Camera.allCameras)
            {
                int layerMask = 1 << transform.gameObject.layer;
                if((camera.cullingMask & layerMask) != 0){
                    return camera;
                }
            }
            return null;
        }

        #endregion
    }
}
