/*
 * Drives the presentation around an action skill's emphasis phase in response to object events. On
 * start it plays a face, creates an effect, may show a shout balloon, focuses the camera and slows
 * in-game time. On progress it removes the slow-down, and on end and on explosion it blinks and
 * shakes the camera. A flag set while a skill target is being chosen suppresses start handling. A
 * list of "objectID.skillID" keys tracks emphases still open, so the camera is unfocused only once
 * the last one ends.
 */
using System.Collections.Generic;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Views;

namespace Telreto.ProjectD.Framework.Managers
{
    public class ActionSkillEmphasisManager : WorldObjectManager
    {
        /// <summary>
        /// True from a skill selection until the next ground click; while true, emphasis starts are
        /// dropped.
        /// </summary>
        private bool _isTargetSelecting = false;

        /// <summary>
        /// Emphases that have started and not ended, keyed "objectID.skillID". The list may hold
        /// the same key twice, and each end event removes one occurrence.
        /// </summary>
        private List<string> _emphasisingSkillStack = new List<string>();

        /// <summary>
        /// Every handler registered here must be unregistered with the same delegate in
        /// _UnregisterEvents, or it keeps firing after teardown.
        /// </summary>
        protected override void _RegisterEvents()
        {
            base._RegisterEvents();

            ObjectEventManager.RegisterEvent<ActionSkillEmphasisStartEvent>(_OnEmphasisStarted);
            ObjectEventManager.RegisterEvent<ActionSkillEmphasisProgressEvent>(_OnEmphasisProgressed);
            ObjectEventManager.RegisterEvent<ActionSkillEmphasisEndEvent>(_OnEmphasisEnded);

            ObjectEventManager.RegisterEvent<ActionSkillExplosionEvent>(_OnExploded);

            ObjectEventManager.RegisterEvent<ActionSkillSelectedObjectEvent>(_OnActionSkillSelected);
            ObjectEventManager.RegisterEvent<GroundClickedObjectEvent>(_OnGroundClicked);
        }

        protected override void _UnregisterEvents()
        {
            base._UnregisterEvents();

            ObjectEventManager.UnregisterEvent<ActionSkillEmphasisStartEvent>(_OnEmphasisStarted);
            ObjectEventManager.UnregisterEvent<ActionSkillEmphasisProgressEvent>(_OnEmphasisProgressed);
            ObjectEventManager.UnregisterEvent<ActionSkillEmphasisEndEvent>(_OnEmphasisEnded);

            ObjectEventManager.UnregisterEvent<ActionSkillExplosionEvent>(_OnExploded);

            ObjectEventManager.UnregisterEvent<ActionSkillSelectedObjectEvent>(_OnActionSkillSelected);
            ObjectEventManager.UnregisterEvent<GroundClickedObjectEvent>(_OnGroundClicked);
        }

        private void _OnActionSkillSelected(ActionSkillSelectedObjectEvent ev)
        {
            _isTargetSelecting = true;
        }

        private void _OnGroundClicked(GroundClickedObjectEvent ev)
        {
            _isTargetSelecting = false;
        }

        private void _OnEmphasisStarted(ActionSkillEmphasisStartEvent ev)
        {
            // This returns before the key is pushed, so the matching end event's Remove finds
            // nothing and the stack stays consistent.
            if (_isTargetSelecting == true)
            {
                return;
            }

            var playInfo = ev.ActionSkillPlayInfo;
            var charView = playInfo.CharView;
            CharacterModel charModel = playInfo.CharModel;
            var appConfig = StaticSingleton<AppConfig>.Instance;

            ActionSkillModel skillModel;
            // An unknown skill ID skips all effects, the slow-down and the stack push.
            if (charModel.TryFindActionSkillModel(ev.ActionSkillID, out skillModel) == false)
            {
                return;
            }

            charView.PlayFace(ev.FaceID, true);

            // Create emphasis effect.
            ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(ev.EmphasisID, charModel.ObjectID));

            if (skillModel.SkillWord != null)
            {
                // Create skill word balloon.
                var balloonModel = new BalloonModel()
                {
                    BalloonType = BalloonType.CharShout,
                    BalloonText = skillModel.SkillWord
                };

                WindowEventManager.RaiseEvent(new CreateBalloonWindowEvent(charModel, balloonModel));
            }

            playInfo.WorldStageControllable.WorldCameraController.Focus(charView.transform);

            // The slow-down uses the skill ID alone as its key, and _OnEmphasisProgressed removes
            // it by that same ID.
            BehaviourSingleton<TimeManager>.Instance.AddInGameTimeScale(0.2f, ev.ActionSkillID);

            _emphasisingSkillStack.Add(ev.ObjectID + "." + ev.ActionSkillID);
        }

        private void _OnEmphasisProgressed(ActionSkillEmphasisProgressEvent ev)
        {
            BehaviourSingleton<TimeManager>.Instance.RemoveInGameTimeScale(ev.ActionSkillID);
        }

        private void _OnEmphasisEnded(ActionSkillEmphasisEndEvent ev)
        {
            var playInfo = ev.ActionSkillPlayInfo;
            var cameraController = playInfo.WorldStageControllable.WorldCameraController;

            // The key is built exactly as in _OnEmphasisStarted. Remove is a no-op when the start
            // was skipped.
            _emphasisingSkillStack.Remove(ev.ObjectID + "." + ev.ActionSkillID);

            // With overlapping emphases, for example two characters starting before either ends,
            // the camera stays focused until both keys are gone.
            if (_emphasisingSkillStack.Count == 0)
            {
                cameraController.Unfocus(0.2f);
            }

            // Blink and shake run on every end event, including ones whose start was suppressed.
            cameraController.Blink(0.02f);
            cameraController.Shake(0.05f);
        }

        private void _OnExploded(ActionSkillExplosionEvent ev)
        {
            // This reads the camera from the manager's own WorldStageControllable rather than from
            // play info. The explosion shake of 0.5 is ten times the shake used at emphasis end.
            var cameraController = WorldStageControllable.WorldCameraController;

            cameraController.Blink(0.02f);
            cameraController.Shake(0.5f);
        }
    }
}
