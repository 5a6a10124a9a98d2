/*
 * Plays full-screen coloured sprite overlays when action skills or boss sequences start, and
 * raises character-highlight on and off events around them. Skill overlay requests arrive as
 * window events and are queued by elemental type. The queue is drained one entry at a time, from
 * the request handler and from each Update, with at least 0.5 s between plays tracked by one
 * shared timer. Each skill play ends in OnComplete, which raises the highlight-off event once the
 * queue is empty. Boss start and end events play a fourth overlay forward and then in reverse,
 * finishing in OnBossDirectionEnd.
 */
using System.Collections.Generic;
using UnityEngine;

using Telreto.ProjectD.Content.Events;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Functors;

namespace Telreto.ProjectD.Content.Controllers
{
    public class InGameSkillLandscapeOverlayController : BaseBehaviour
    {
        /// <summary>
        /// Tint for each elemental type, chosen in _PlayNextSkillOverlay. Any other type falls back
        /// to black.
        /// </summary>
        [SerializeField] Color _fireColor = new Color(0.1f, 0.0f, 0.0f);
        [SerializeField] Color _forestColor = new Color(0.0f, 0.1f, 0.0f);
        [SerializeField] Color _waterColor = new Color(0.0f, 0.0f, 0.1f);
        [SerializeField] Color _darkColor = new Color(0.1f, 0.0f, 0.1f);
        [SerializeField] Color _lightColor = new Color(0.1f, 0.1f, 0.0f);

        /// <summary>
        /// These are assigned in the inspector and used without null checks from _OnStartSucceeded
        /// on. Type 1 plays skill overlays and type 4 the boss sequence. Type 2 is only stopped and
        /// hidden, and type 3 is only hidden at start.
        /// </summary>
        [SerializeField] SpriteRendererGlitter _overlayType1 = null;
        [SerializeField] SpriteRendererGlitter _overlayType2 = null;
        [SerializeField] SpriteRendererGlitter _overlayType3 = null;
        [SerializeField] SpriteRendererGlitter _overlayType4 = null;
        /// <summary>
        /// Seconds since the last skill overlay started or was stopped, advanced in Update. It
        /// starts at 0, so even the first request waits until 0.5 s of frame time has accumulated.
        /// </summary>
        float _lastOverlayPlayedTime;
        bool _isTargetSelecting;

        /// <summary>
        /// Pending elemental types, one per landscape overlay request, played in arrival order.
        /// </summary>
        Queue<ElementalType> _playElementals = new Queue<ElementalType>();
        List<string> _skillObjectIDs = new List<string>();

        Transform _cameraTransform = null;

        protected override void _OnAwake()
        {
            _RegisterEvents();
        }

        protected override void _OnDestroy()
        {
            _UnregisterEvents();
        }

        protected override void _OnStartSucceeded()
        {
            _overlayType1.gameObject.SetActive(false);
            _overlayType2.gameObject.SetActive(false);
            _overlayType3.gameObject.SetActive(false);
            _overlayType4.gameObject.SetActive(false);
        }

        /// <summary>
        /// Completion callback of overlay type 1. The highlight-off event is skipped while requests
        /// are still queued, so no off event is raised between back-to-back skills.
        /// </summary>
        public void OnComplete()
        {
            _overlayType1.gameObject.SetActive(false);
            _overlayType2.gameObject.SetActive(false);

            if (_playElementals.Count == 0)
            {
                var searchInfo = new ActionSkillModel.ActionSkillTargetSearchInfo();
                searchInfo.IsSingleTarget = false;

                ObjectEventManager.RaiseEvent(new CharHighLightObjectEvent(false, "SkillUse", string.Empty, searchInfo));
            }
        }

        /// <summary>
        /// Reverse-play callback of the boss overlay. It raises the off counterpart of the
        /// "BossCutaine" highlight raised in _StartPlayType4.
        /// </summary>
        public void OnBossDirectionEnd()
        {
            _overlayType4.gameObject.SetActive(false);

            var searchInfo = new ActionSkillModel.ActionSkillTargetSearchInfo();
            searchInfo.IsSingleTarget = false;
            ObjectEventManager.RaiseEvent(new CharHighLightObjectEvent(false, "BossCutaine", string.Empty, searchInfo));
        }

        private void _RegisterEvents()
        {
            WindowEventManager.RegisterEvent<Framework.Events.ActionSkillOverlayWindowEvent>(_OnPlayingActionSkillOverlay);
            ObjectEventManager.RegisterEvent<BossOverlayStartObjectEvent>(_OnBossOverlayStartObjectEvent);
            ObjectEventManager.RegisterEvent<BossOverlayEndObjectEvent>(_OnBossOverlayEndObjectEvent);
        }

        private void _UnregisterEvents()
        {
            WindowEventManager.UnregisterEvent<Framework.Events.ActionSkillOverlayWindowEvent>(_OnPlayingActionSkillOverlay);
            ObjectEventManager.UnregisterEvent<BossOverlayStartObjectEvent>(_OnBossOverlayStartObjectEvent);
            ObjectEventManager.UnregisterEvent<BossOverlayEndObjectEvent>(_OnBossOverlayEndObjectEvent);
        }

        private void _OnBossOverlayStartObjectEvent(BossOverlayStartObjectEvent ev)
        {
            _StartPlayType4();
        }

        /// <summary>
        /// The boss overlay is reactivated in black and played backwards, ending in
        /// OnBossDirectionEnd.
        /// </summary>
        private void _OnBossOverlayEndObjectEvent(BossOverlayEndObjectEvent ev)
        {
            _overlayType4.SetColor(Color.black);
            _overlayType4.gameObject.SetActive(true);
            _overlayType4.PlayReverse(OnBossDirectionEnd);
        }

        public void _StartPlayType4()
        {
            var searchInfo = new ActionSkillModel.ActionSkillTargetSearchInfo();
            searchInfo.IsSingleTarget = false;
            ObjectEventManager.RaiseEvent(new CharHighLightObjectEvent(true, "BossCutaine", string.Empty, searchInfo));

            _overlayType4.SetColor(Color.black);
            _overlayType4.gameObject.SetActive(true);
            _overlayType4.Reset();
            _overlayType4.Play(null);
        }

        /// <summary>
        /// Only requests flagged for the landscape overlay count. Each one raises the "SkillUse"
        /// highlight-on event at once, even when its overlay must wait in the queue.
        /// </summary>
        private void _OnPlayingActionSkillOverlay(Framework.Events.ActionSkillOverlayWindowEvent ev)
        {
            if (ev.IsPlayLandscapeOverlay)
            {
                var searchInfo = new ActionSkillModel.ActionSkillTargetSearchInfo();
                searchInfo.IsSingleTarget = false;
                ObjectEventManager.RaiseEvent(new CharHighLightObjectEvent(true, "SkillUse", string.Empty, searchInfo));

                _playElementals.Enqueue(ev.ElementalType);
                _PlayNextSkillOverlay();
            }
        }

        public void BindCamera(Transform camera)
        {
            _cameraTransform = camera;
        }

        public void Update()
        {
            // Advancing the timer before draining the queue lets a request blocked by the 0.5 s
            // gap play on a later frame without a new event.
            _lastOverlayPlayedTime += BehaviourSingleton<TimeManager>.Instance.GetFrameTimeDelta();

            if (_playElementals.Count != 0)
            {
                _PlayNextSkillOverlay();
            }

            // Follows the bound camera horizontally by copying its local x into this transform,
            // leaving y and z untouched.
            if (_cameraTransform != null)
            {
                var localPos = transform.localPosition;
                localPos.x = _cameraTransform.localPosition.x;
                transform.localPosition = localPos;
            }
        }

        /// <summary>
        /// Example: two requests arrive in one frame with the timer at 0.7 s. The first stops any
        /// running overlay, is dequeued and plays, and the timer resets to 0. The second stays
        /// queued, and Update plays it once the timer passes 0.5 s, stopping the first through
        /// _StopSkillOverlay.
        /// </summary>
        private void _PlayNextSkillOverlay()
        {
            if (_playElementals.Count == 0)
            {
                return;
            }

            // 최소 0.5초 이후 재생..
            if (_lastOverlayPlayedTime < 0.5f)
            {
                return;
            }

            _StopSkillOverlay();

            var elementalType = _playElementals.Dequeue();

            var playColor = Color.black;
            switch (elementalType)
            {
                case ElementalType.Fire:
                    playColor = _fireColor;
                    break;
                case ElementalType.Water:
                    playColor = _waterColor;
                    break;
                case ElementalType.Forest:
                    playColor = _forestColor;
                    break;
                case ElementalType.Light:
                    playColor = _lightColor;
                    break;
                case ElementalType.Dark:
                    playColor = _darkColor;
                    break;
                default:
                    break;
            }

            _lastOverlayPlayedTime = 0.0f;

            _overlayType1.SetColor(playColor);
            _overlayType1.gameObject.SetActive(true);
            _overlayType1.Reset();
            _overlayType1.Play(OnComplete);
        }

        private void _StopSkillOverlay()
        {
            _overlayType2.Stop();
            _overlayType1.Stop();
            _lastOverlayPlayedTime = 0.0f;
        }
    }
}
