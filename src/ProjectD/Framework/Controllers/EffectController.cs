/*
 * Drives a visual effect actor through OPENING, then LOOPING or CLOSING, and finally removal. Each
 * phase is timed by proto durations, or by the model's looping duration in the looping phase. Each
 * state coroutine polls _TryUpdateThinking, so a state change made elsewhere ends it early.
 * Highlight and unhighlight events move the effect between the "CharacterHighlight" and "Default"
 * layers when the effect belongs to the named actor. All other events go to the base class.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Interfaces;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.States;
using Telreto.ProjectD.Framework.Views;


namespace Telreto.ProjectD.Framework.Controllers
{
    public class EffectController : ActorController
    {
        public EffectController()
        {
        }


        #region &WorldStageControllable

        /// <summary>
        /// Effects are registered with the stage's EffectManager.
        /// </summary>
        protected override void _OnBindWorldStageControllable(IWorldStageControllable worldStageControllable)
        {
            this.BindActorManager(worldStageControllable.EffectManager);
        }

        #endregion


        #region &ActorController override method

        protected override string _OnRepresent()
        {
            return string.Join("\n", new string[] {
                "* proto:" + this.EffectProto,
            });
        }

        #endregion


        #region &EffectProto

        /// <summary>
        /// Unlike the model and view, the proto is stored only here and is not passed to the base.
        /// </summary>
        public void BindEffectProto(EffectProto effectProto)
        {
            this.EffectProto = effectProto;
        }
        public EffectProto EffectProto { get; private set; }

        #endregion


        #region &EffectModel

        public void BindEffectModel(EffectModel effectModel)
        {
            this.EffectModel = effectModel;
            this.BindActorModel(effectModel);
        }
        public EffectModel EffectModel { get; private set; }

        #endregion


        #region &EffectView

        public void BindEffectView(EffectView effectView)
        {
            this.EffectView = effectView;
            this.BindActorView(effectView);
        }
        public EffectView EffectView { get; private set; }

        #endregion


        #region &MyState

        /// <summary>
        /// Plays the opening animation and counts OpeningDuration down. The remaining time is
        /// passed by ref to WaitForCoolTime, and the loop ends only when it reaches zero or the
        /// state is left.
        /// </summary>
        protected virtual IEnumerator _OnStateOpening()
        {
            EffectView.PlayOpening();
            float openingRemainingTime = EffectProto.OpeningDuration;
            bool isOpeningFinished = false;
            while (_TryUpdateThinking(EffectState.OPENING))
            {
                if(openingRemainingTime <= 0f)
                {
                    isOpeningFinished = true;
                    break;
                }
                yield return TimeManager.Instance.WaitForCoolTime(ref openingRemainingTime);
            }
            // If the loop ended because thinking stopped or the state changed, no further
            // transition is made here.
            if(!isOpeningFinished) yield break;
            
            // Effects without a looping prefab go straight from opening to closing.
            if(EffectProto.HasLoopingPrefab)
            {
                EffectModel.ChangeState(EffectState.LOOPING);
            }
            else
            {
                EffectModel.ChangeState(EffectState.CLOSING);
            }
        }

        protected virtual IEnumerator _OnStateLooping()
        {
            EffectView.PlayLooping();
            // A positive LoopingDuration means a timed loop. Zero or less means the effect loops
            // until other code changes its state, waking every LoopingTimeSpan.
            float loopingRemainingTime = EffectModel.LoopingDuration;

            if(loopingRemainingTime > 0f)
            {
                while (_TryUpdateThinking(EffectState.LOOPING))
                {
                    // The model can request a restart, which reloads the full current
                    // LoopingDuration instead of continuing the countdown.
                    if(EffectModel.IsResetLoopingDuration())
                    {
                        loopingRemainingTime = EffectModel.LoopingDuration;
                    }
                    
                    if(loopingRemainingTime <= 0f) 
                    {
                        EffectModel.ChangeState(EffectState.CLOSING);
                        break;
                    }
                    yield return TimeManager.Instance.WaitForCoolTime(ref loopingRemainingTime);
                }
            }
            else
            {
                while (_TryUpdateThinking(EffectState.LOOPING))
                {
                    yield return TimeManager.Instance.WaitForTimeSpan(EffectProto.LoopingTimeSpan);
                }
            }
        }

        protected virtual IEnumerator _OnStateClosing()
        {
            // The view's closing routine finishes before ClosingDuration starts counting.
            yield return EffectView.OnPlayClosing();
            
            float closingRemainingTime = EffectProto.ClosingDuration;
            while (_TryUpdateThinking(EffectState.CLOSING))
            {
                if(closingRemainingTime <= 0f) break;
                yield return TimeManager.Instance.WaitForCoolTime(ref closingRemainingTime);
            }
            // Removal is reserved whether the timer ran out or the state was left early.
            _ReserveToRemoveThis();
        }

        #endregion


        #region &Event

        /// <summary>
        /// Only the two highlight event types are intercepted; every other event continues to the
        /// base class.
        /// </summary>
        public override void TransmitEvent(ObjectEvent baseEvent)
        {
            if(baseEvent is ActorHighlightEvent) {
                _OnHiglightEvent(baseEvent as ActorHighlightEvent);
            } else if(baseEvent is ActorUnhighlightEvent) {
                _OnUnHiglightEvent(baseEvent as ActorUnhighlightEvent);
            }
            else{
                base.TransmitEvent(baseEvent);
            }
        }
        
        private void _OnHiglightEvent(ActorHighlightEvent ev) 
        {
            // Reacts only when the highlighted actor is the one this effect is attached to.
            if(ev.ObjectID == EffectModel.ActorObjectID) {
                EffectView.ChangeLayer(this.transform, "CharacterHighlight", true);
            } 
        }
        
        private void _OnUnHiglightEvent(ActorUnhighlightEvent ev) 
        {
            if(ev.ObjectID == EffectModel.ActorObjectID) {
                EffectView.ChangeLayer(this.transform, "Default", true);
            } 
        }
        #endregion
    }
}
