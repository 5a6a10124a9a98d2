/*
 * Turns player input during a run into RunnerAttackObjectEvent raises, in one of two modes set by
 * the control_type_option preference and by ControlTypeChangeObjectEvent. In button mode, the up,
 * down, attack and skill buttons raise attacks directly. In gesture mode only attack and skill
 * work, and a press on the stick boundary anchors a virtual stick at the press point. Update then
 * follows that finger or the mouse in a centred, fixed-width UI space. It raises UP or DOWN when
 * the input moves far enough vertically, and rearms only after the input returns inside the reset
 * area.
 */
using System.Collections.Generic;
using UnityEngine;

using Telreto.UI;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Content.Events;
using Telreto.ProjectD.Content.Types;

namespace Telreto.ProjectD.Content.Controllers
{
    public class GamePadInput
    {
        public bool Ready; //입력 재인식 상태인지
        public Vector2 CurrentPosition;
    }

    /// <summary>
    /// touch 입력처리하는 구간을 하나의 큰 스틱으로 판단함
    /// 스틱의 중앙 위치가 항상 터치된 위치 (중앙 세은 스틱의 사이즈만큼 넓음)
    /// 즉 히어로 조작하려고 손가락을 대면 손이 있는 위치가 중앙이 되는 것
    /// 이후 스틱의 중앙에서 Y값으로 1.5 이상 이탈하면 다음 조작 판단 전까지 대기하다
    /// 입력
    /// </summary>
    public class RunGamePad : WindowController
    {
        /// <summary>
        /// Serialized, but overwritten from the stored preference in _OnStartSucceeded.
        /// </summary>
        [SerializeField] private bool _useButtonControl = false;
        /// <summary>
        /// Chooses mouse instead of touch tracking. Start forces it to false, so the serialized
        /// value does not take effect.
        /// </summary>
        [SerializeField] private bool _useMouseInput = false;
        /// <summary>
        /// True while a gesture may fire. It is cleared after firing and set again once the input
        /// re-enters the reset area.
        /// </summary>
        private bool _readyToMoveInput = false;
        /// <summary>
        /// Vertical distance a gesture must exceed: 1.5 times half the reset area's height. It
        /// stays 0 when _ResetArea is not found.
        /// </summary>
        private float _gestureRecognizeAmount = 0f;
        /// <summary>
        /// Finger id of the tracked touch, or -1 when none is tracked. Mouse presses also set -1.
        /// </summary>
        private int _curFingerID = -1;
        private UISprite _touchSprite;
        /// <summary>
        /// Stick centre in converted UI space, which is where the press began.
        /// </summary>
        private Vector2 _stickTouchedPos = Vector2.zero;
        /// <summary>
        /// Half-size of the reset area. While the offset from the centre is below it on both axes,
        /// the input counts as back at the centre.
        /// </summary>
        private Vector2 _stickResetSize = new Vector2(0f, 0f);

        protected override void _OnEnable()
        {
            // Registration is paired with enable and disable, so a disabled pad ignores mode
            // switches.
            ObjectEventManager.RegisterEvent<ControlTypeChangeObjectEvent>(_OnControlTypeChanged);
        }

        protected override void _OnDisable()
        {
            ObjectEventManager.UnregisterEvent<ControlTypeChangeObjectEvent>(_OnControlTypeChanged);
        }

        protected override void _OnStartSucceeded()
        {
            _useMouseInput = false;

            // The handler is bound by method name, with the attack type passed as its single
            // argument.
            BindButtonPressEvent("_InvisibleUpButton", this, "_OnPressedButton", new object[] { AttackType.UP });
            BindButtonPressEvent("_InvisibleDownButton", this, "_OnPressedButton", new object[] { AttackType.DOWN });
            BindButtonPressEvent("_AttackButton", this, "_OnPressedButton", new object[] { AttackType.DEFAULT });
            BindButtonPressEvent("_SkillButton", this, "_OnPressedButton", new object[] { AttackType.SKILL });

            BindButtonPressEvent("_InvisibleStickBoundary", this, "_OnPressStickBoundary", new object[0]);

            // Falls back to button mode when no preference is stored. The pause popup writes this
            // same key.
            _useButtonControl = PlayPrefsHelper.GetBool("control_type_option", true);
            _ChangeControlType(_useButtonControl);

            UIWidget resetArea;
            if(TryFindFirstUIView("_ResetArea", out resetArea))
            {
                _stickResetSize = resetArea.localSize / 2f;
                // For example, a 200x100 reset area gives a half-size of 100x50 and a gesture
                // threshold of 75.
                _gestureRecognizeAmount = _stickResetSize.y * 1.5f;
            }

            if (TryFindFirstUIView("_TouchSprite", out _touchSprite))
            {
                _touchSprite.gameObject.SetActive(false);
            }
        }

        private void _OnPressedButton(AttackType attackType)
        {
            // In gesture mode, up and down come only from swipes, so presses on the invisible up
            // and down buttons are dropped.
            if(_useButtonControl != true)
            {
                if(attackType == AttackType.UP || attackType == AttackType.DOWN)
                {
                    return;
                }
            }

            ObjectEventManager.RaiseEvent(new RunnerAttackObjectEvent(attackType));
        }

        private void _OnPressStickBoundary()
        {
            // The stick is only used in gesture mode.
            if(_useButtonControl)
            {
                return;
            }

            if(_useMouseInput)
            {
                // Only the frame of the first press anchors the stick; holding the button does
                // nothing here.
                if(Input.GetMouseButtonDown(0))
                {
                    _readyToMoveInput = true;
                    _stickTouchedPos = _ConvertToScreenPos(Input.mousePosition);
                    _curFingerID = -1;
                    _RepositionStickView(Input.mousePosition);
                    ChangeWidgetEnable("_StickGroup", true);
                }
                return;
            }

            //이미 인식 돼서 누른 상태면 무시
            if (_curFingerID >= 0 || Input.touches.Length <= 0)
            {
                return;
            }

            // The loop does not stop at the first match, so when several touches begin in the same
            // frame, the last one becomes the tracked finger.
            for (int i = 0; i < Input.touches.Length; i++)
            {
                Touch curTouch = Input.touches[i];
                if(curTouch.phase == TouchPhase.Began)
                {
                    _readyToMoveInput = true;
                    _stickTouchedPos = _ConvertToScreenPos(curTouch.position);
                    _curFingerID = curTouch.fingerId;
                    _RepositionStickView(curTouch.position);
                    ChangeWidgetEnable("_StickGroup", true);
                }
            }
        }

        public void BindRunnerModels(List<RunnerModel> runners)
        {
            foreach(RunnerModel runner in runners)
            {
                // Every runner is bound to the same _RunnerModel view name in turn.
                BindDocument("_RunnerModel", runner);
            }
        }

        private void _OnControlTypeChanged(ControlTypeChangeObjectEvent ev)
        {
            _useButtonControl = ev.CurrentUseButton;
            _ChangeControlType(ev.CurrentUseButton);
        }

        private void _ChangeControlType(bool buttonMode)
        {
            ChangeWidgetEnable("_ButtonTypeGroup", buttonMode);
            ChangeWidgetEnable("_StickTypeGroup", buttonMode == false);
            // The stick group is hidden on every switch. It shows again only on the next boundary
            // press in gesture mode.
            ChangeWidgetEnable("_StickGroup", false);
        }

        private void Update()
        {
            // With _useMouseInput false, as start leaves it, touch processing runs.
            if(_useMouseInput)
            {
                _UpdateMouseProcess();
            }
            else
            {
                _UpdateTouchProcess();
            }
        }
        private void _UpdateMouseProcess()
        {
            if (_useButtonControl)
            {
                return;
            }

            //취소시에 입력 무시 (화면 밖에 떼도 작농)
            if (Input.GetMouseButtonUp(0))
            {
                // On release the stick and the touch sprite are hidden. The next boundary press
                // re-anchors the stick.
                UIView view;
                if(TryFindFirstUIView("_StickGroup", out view))
                {
                    view.gameObject.SetActive(false);
                }
                if (_touchSprite != null)
                {
                    _touchSprite.gameObject.SetActive(false);
                }
            }

            // Nothing is tracked while the button is up.
            if (!Input.GetMouseButton(0))
            {
                return;
            }
            Vector2 screenSize = _ConvertToScreenPos(Input.mousePosition);

            float deltaX = Mathf.Abs(screenSize.x - _stickTouchedPos.x);
            float deltaY = Mathf.Abs(screenSize.y - _stickTouchedPos.y);
            //아직 입력 대기 상태면 영역 안에 다시 들어옴 (기본 키 입력으로 돼돌림)
            if (_stickResetSize.x > deltaX && _stickResetSize.y > deltaY)
            {
                // Inside the reset box on both axes, the stick rearms once and returns to full
                // opacity. Nothing fires while the input is centred.
                if (_readyToMoveInput == false)
                {
                    _readyToMoveInput = true;

                    UIWidget stickUI;
                    if (TryFindFirstUIView("_StickGroup", out stickUI))
                    {
                        stickUI.alpha = 1f;
                    }
                }
                return;
            }

            //현재 입력 가능하다면 검사
            if (_readyToMoveInput)
            {
                deltaY = Mathf.Abs(screenSize.y - _stickTouchedPos.y);
                // Only the sign of the offset's y is used: above the anchor gives UP, and level or
                // below gives DOWN.
                Vector2 sub = (screenSize - _stickTouchedPos).normalized;
                // Example: with the anchor at y 0 and a threshold of 75, input at y -80 gives a
                // deltaY of 80, which is above 75, and a negative sub.y, so DOWN fires once. The
                // stick then dims to 0.25 until the input comes back inside the reset box. An
                // offset past the box but under 75 does nothing.
                if (deltaY > _gestureRecognizeAmount)
                {
                    //딜레이
                    _readyToMoveInput = false;

                    UIWidget stickUI;
                    if (TryFindFirstUIView("_StickGroup", out stickUI))
                    {
                        stickUI.alpha = 0.25f;
                    }


                    ObjectEventManager.RaiseEvent(new RunnerAttackObjectEvent((sub.y > 0f) ? AttackType.UP : AttackType.DOWN));
                }
            }
        }

        private void _UpdateTouchProcess()
        {
            if (_useButtonControl)
            {
                return;
            }

            // There is nothing to track until a boundary press has set a finger id.
            if (_curFingerID < 0)
            {
                return;
            }

            // This default Touch is kept only when no touch matches, and that case is handled
            // below.
            Touch curTouch = new Touch();
            // No touches at all means the finger has lifted, so the stick is hidden and tracking
            // stops.
            if (Input.touchCount <= 0)
            {
                _curFingerID = -1;
                UIView view;
                if (TryFindFirstUIView("_StickGroup", out view))
                {
                    view.gameObject.SetActive(false);
                }
                if (_touchSprite != null)
                {
                    _touchSprite.gameObject.SetActive(false);
                }
                _curFingerID = -1;
                return;
            }
            // If the tracked finger is absent, it is dropped the same way as a cancelled touch.
            bool found = false;
            for (int i = 0; i < Input.touches.Length; i++)
            {
                if (Input.touches[i].fingerId == _curFingerID)
                {
                    curTouch = Input.touches[i];
                    found = true;
                    break;
                }
            }

            //캔슬이면 입력 중지
            if (!found || curTouch.phase == TouchPhase.Canceled)
            {
                UIView view;
                if (TryFindFirstUIView("_StickGroup", out view))
                {
                    view.gameObject.SetActive(false);
                }
                if (_touchSprite != null)
                {
                    _touchSprite.gameObject.SetActive(false);
                }
                _curFingerID = -1;
                return;
            }

            // From here the logic matches the mouse path, using the tracked finger's position.
            Vector2 screenSize = _ConvertToScreenPos(curTouch.position);

            float deltaX = Mathf.Abs(screenSize.x - _stickTouchedPos.x);
            float deltaY = Mathf.Abs(screenSize.y - _stickTouchedPos.y);
            //아직 입력 대기 상태면 영역 안에 다시 들어옴 (기본 키 입력으로 돼돌림)
            if (_stickResetSize.x > deltaX && _stickResetSize.y > deltaY)
            {
                if (_readyToMoveInput == false)
                {
                    _readyToMoveInput = true;

                    UIWidget stickUI;
                    if (TryFindFirstUIView("_StickGroup", out stickUI))
                    {
                        stickUI.alpha = 1f;
                    }
                }
                return;
            }

            //현재 입력 가능하다면 검사
            if(_readyToMoveInput)
            {
                deltaY = Mathf.Abs(screenSize.y - _stickTouchedPos.y);
                Vector2 sub = (screenSize - _stickTouchedPos).normalized;
                // Same threshold test as the mouse path. A gesture that fires disarms the stick
                // until the finger returns inside the reset box.
                if(deltaY > _gestureRecognizeAmount)
                {
                    //딜레이
                    _readyToMoveInput =  false;

                    UIWidget stickUI;
                    if (TryFindFirstUIView("_StickGroup", out stickUI))
                    {
                        stickUI.alpha = 0.25f;
                    }


                    ObjectEventManager.RaiseEvent(new RunnerAttackObjectEvent((sub.y > 0f) ? AttackType.UP : AttackType.DOWN));
                }
            }
        }

        private void _RepositionStickView(Vector2 inputPosition)
        {
            UIWidget stickView;
            if(TryFindFirstUIView("_StickGroup", out stickView))
            {
                // Placed in the same converted space as _stickTouchedPos, so the stick's centre
                // lines up with the anchor.
                stickView.transform.localPosition = _ConvertToScreenPos(inputPosition);
                stickView.alpha = 1f;
                stickView.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Maps screen pixels to a space with a fixed width, a height scaled by the screen aspect,
        /// and the origin at the centre. Example: a fixed width of 720 on a 1080x1920 screen gives
        /// a height of 1280, and a press at (810, 480) becomes (0.25, -0.25), which scales to (180,
        /// -320).
        /// </summary>
        private Vector2 _ConvertToScreenPos(Vector2 inputPosition)
        {
            int fixedWidth = AppConfig.Instance.FixedScreenWidth;
            // Integer arithmetic multiplies first and then divides, so only the final remainder is
            // truncated.
            int fixedHeight = fixedWidth * Screen.height / Screen.width;

            // Unity UI 좌표계로 변환함 (중간이 0)
            float screenScaleX = inputPosition.x / Screen.width - 0.5f;
            float screenScaleY = inputPosition.y / Screen.height - 0.5f;
            return new Vector2(fixedWidth * screenScaleX, fixedHeight * screenScaleY);
        }
    }
}
