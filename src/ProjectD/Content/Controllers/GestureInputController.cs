/*
 * Maps each press to at most one runner attack. A release with no drag raises a DEFAULT attack.
 * The first per-frame movement longer than _DragInputThreshold picks SKILL, UP or DOWN from its
 * direction. After that movement, further drags are ignored until the next press.
 */
using System;
using Telreto.ProjectD.Content.Events;
using Telreto.ProjectD.Content.Types;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Telreto.ProjectD.Content.Controllers {
    public class GestureInputController : BaseInputController {
        private bool _noMoreInputReceive;
        private bool _dragged;

        [SerializeField] private float _DragInputThreshold = 15.0f;
        [SerializeField] private float _dragRightThreshold = 0.7f;
        [SerializeField] private float _dragLeftRestrict = -0.4f;

        protected override void _OnInputStarted(Vector2 inputPos) {
            _dragged = false;
            _noMoreInputReceive = false;
        }

        protected override void _OnInputEnded(Vector2 inputPos) {
            if (!_dragged) {
                ObjectEventManager.RaiseEvent(new RunnerAttackObjectEvent(AttackType.DEFAULT));
            }
            _noMoreInputReceive = false;
        }

        protected override void _OnInputStay(Vector2 inputPos) {
        }

        protected override void _OnInputDrag(Vector2 prevInputPos, Vector2 inputPos) {
            if (_noMoreInputReceive) {
                return;
            }
            // Any drag the base class reports cancels the tap attack on release, even one too
            // short to trigger a gesture.
            _dragged = true;
            var dragOffset = inputPos - prevInputPos;
            if (dragOffset.magnitude > _DragInputThreshold) {
                var normalizedOffset = dragOffset.normalized;
                // A frame delta of (20, 5) has length about 20.6 and normalized x about 0.97, so
                // it raises SKILL. A delta of (3, -18) has normalized x about 0.16, so y decides
                // and it raises DOWN. A normalized x at or below -0.4 raises nothing but still
                // blocks further gestures.
                if (normalizedOffset.x > _dragRightThreshold) {
                    ObjectEventManager.RaiseEvent(new RunnerAttackObjectEvent(AttackType.SKILL));
                } else if(normalizedOffset.x > _dragLeftRestrict) {
                    if (normalizedOffset.y > 0) {
                        ObjectEventManager.RaiseEvent(new RunnerAttackObjectEvent(AttackType.UP));
                    } else {
                        ObjectEventManager.RaiseEvent(new RunnerAttackObjectEvent(AttackType.DOWN));
                    }
                }
                _noMoreInputReceive = true;
            }
        }
    }
}
