/*
 * Controls a familiar with its own think loop. After stage making ends, the loop repeatedly runs
 * the coroutine named "_OnState" plus the PascalCase form of the model's StateID. This is how
 * SUMMONING leads to ACTIVE, DYING leads to VOID, and VOID destroys the GameObject. The view is
 * taken from the same GameObject on awake. A wounded-actor object event triggers familiar actions
 * when the master lands a default attack.
 */
using System.Collections;
using UnityEngine;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Interfaces;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.States;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Views;


namespace Telreto.ProjectD.Framework.Controllers
{
    public class FamiliarController : WorldObjectController
    {
        public FamiliarController() 
        {
        }

        #region &WorldObjectController override method

        protected override string _OnRepresent()
        {
            return string.Join("\n", new string[] {
                "* proto: FAMILIAR",
            });
        }

        protected override void _OnAwake()
        {
            // Expects a FamiliarView component on the same GameObject; StartThinking and the state
            // coroutines call _familiarView directly.
            BindProjectileView(gameObject.GetComponent<FamiliarView>());
            _RegisterEvents();
        }

        protected override void _OnDestroy()
        {
            _UnregisterEvents();
        }
        
        #endregion


        #region &FamiliarModel

        /// <summary>
        /// The view receives the model only if it is already bound; since _OnAwake binds the view,
        /// this forward depends on Awake having run first.
        /// </summary>
        public void BindFamiliarModel(FamiliarModel familiarModel)
        {
            this.FamiliarModel = familiarModel;

            if( _familiarView != null )
            {
                _familiarView.BindFamiliarModel( familiarModel );
            }
        }
        public FamiliarModel FamiliarModel {get; private set;}

        #endregion
        
        #region &StateTran

        /// <summary>
        /// Plays the summoning animation, waits a fixed 1 s, then moves to ACTIVE.
        /// </summary>
        protected IEnumerator _OnStateSummoning() 
        {
            _familiarView.PlaySummoning();
            yield return TimeManager.Instance.WaitForTimeSpan(1f);
            FamiliarModel.ChangeState(FamiliarState.ACTIVE);
        }

        protected IEnumerator _OnStateActive() 
        {
            // Keeps the view's position updated every 0.1 s while the familiar stays ACTIVE and
            // thinking.
            while (_TryUpdateThinking(FamiliarState.ACTIVE)) 
            {
                _familiarView.UpdatePosition();
                yield return TimeManager.Instance.WaitForTimeSpan(0.1f);
            }
        }

        /// <summary>
        /// Plays the dying animation, waits a fixed 1 s, then moves to VOID, whose coroutine
        /// destroys the object.
        /// </summary>
        protected IEnumerator _OnStateDying() 
        {
            _familiarView.PlayDying();
            yield return TimeManager.Instance.WaitForTimeSpan(1f);
            FamiliarModel.ChangeState(ActorState.VOID);
        }
        protected IEnumerator _OnStateVoid() 
        {
            yield return TimeManager.Instance.WaitForTimeSpan(0.1f);
            // Destroying the GameObject also ends the think loop running on it.
            Object.Destroy(gameObject);
        }
        #endregion
        #region &Event

        private void _RegisterEvents() 
        {
            ObjectEventManager.RegisterEvent<ActorWoundedObjectEvent>(_OnDefaultAttackHit);
        }

        private void _UnregisterEvents() 
        {
            ObjectEventManager.UnregisterEvent<ActorWoundedObjectEvent>(_OnDefaultAttackHit);
        }
        /// <summary>
        /// Only default attack damage (DamageType.Default) dealt by the master counts as a default
        /// attack hit. Other damage types and other givers are ignored.
        /// </summary>
        private void _OnDefaultAttackHit(ActorWoundedObjectEvent ev) 
        {
            if (!FamiliarModel.MasterCharModel.IsObjectID(ev.GiverModel.ObjectID)) 
            {
                return;
            }
            if (ev.DamageType == DamageType.Default) 
            {
                _DoAction(FamiliarActionTriggerType.PER_DEFAULT_ATTACK_HIT);
            }
        }
        
        private void _DoAction(FamiliarActionTriggerType triggerType) 
        {
            // The view plays an action only when the model accepts the trigger.
            if( FamiliarModel.TryDoAction(triggerType) )
            {
                _familiarView.PlayAction();
            }
        }

        #endregion


        #region &FamiliarView

        FamiliarView _familiarView;
        public FamiliarView FamiliarView {get{return _familiarView;}}

        /// <summary>
        /// Despite its name, this stores the FamiliarView used by every state coroutine.
        /// </summary>
        public void BindProjectileView(FamiliarView familiarView)
        {
            this._familiarView = familiarView;
        }
        #endregion
        #region &MyThink

        /// <summary>
        /// The guard keeps a second _Think loop from starting. The hook runs, and the view syncs
        /// before the loop begins.
        /// </summary>
        public void StartThinking()
        {
            if(this.IsThinking) return;
            this.IsThinking = true;
            
            _OnStartThinking();
            _familiarView.Sync();
            // _Think is started by name so StopCoroutine("_Think") can stop it. A state coroutine
            // already running ends on its own once _TryUpdateThinking sees IsThinking false.
            StartCoroutine("_Think");
        }
        protected virtual void _OnStartThinking() {}
        
        public void StopThinking()
        {
            StopCoroutine("_Think");
            _OnStopThinking();
            this.IsThinking = false;
        }
        protected virtual void _OnStopThinking() {}

        protected virtual IEnumerator _Think()
        {
            // Waits frame by frame until the stage has finished being built.
            while (WorldStageControllable.IsStageMaking)
            {
                yield return null;
            }
            while(this.IsThinking) 
            {
                // The state ID, run through StringHelper.PascalCase, must match an _OnState method
                // name in this class for that state to have behaviour.
                string stateID = FamiliarModel.StateID;
                string stateCoroutineName = "_OnState";
                stateCoroutineName += StringHelper.PascalCase(stateID);
                yield return StartCoroutine(stateCoroutineName);
            }
        }
        /// <summary>
        /// True only while thinking is on and the model is still in the given state; the state
        /// loops use this to exit.
        /// </summary>
        private bool _TryUpdateThinking(string stateID) {
            if(!this.IsThinking) {
                return false;
            }
            if(!FamiliarModel.IsStateID(stateID)) {
                return false;
            }
            return true;
        }
        public bool IsThinking {get; private set;}

        #endregion
    }
}
