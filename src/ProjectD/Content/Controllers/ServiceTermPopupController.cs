/*
 * Shows a terms popup whose confirm button can be used only while both agreement toggles are
 * checked. When the window starts, the toggles and the button are found and hooked up. Each toggle
 * change recomputes the button state, and confirming closes the window.
 */
using Telreto.ProjectD.Framework.Controllers;
using Telreto.UI;
using UnityEngine;

namespace Telreto.ProjectD.Content.Controllers
{
    public class ServiceTermPopupController : WindowController
    {
        private UIToggle        _userAgreementToggle;
        private UIToggle        _termsOfServiceToggle;

        /// <summary>
        /// The collider is switched together with the disabled look, so a disabled button receives
        /// no clicks.
        /// </summary>
        private UIButton        _confirmButton;
        private BoxCollider2D   _confirmButtonCollider;

        #region 라이프 & 사이클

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
            _TryBindButtonsEvent();
        }
        
        #endregion

        #region 이벤트

        private void _RegisterEvents()
        {
        }

        private void _UnregisterEvents()
        {
        }

        private void _BindUIWidgets()
        {
            // 확인 버튼
            if(TryFindFirstUIView<UIButton>("_ConfirmButton", out _confirmButton))
            { 
                _confirmButtonCollider = _confirmButton.GetComponent<BoxCollider2D>();
                EventDelegate.Add(_confirmButton.onClick, _OnClickConfirm);
            }

            //이용약관 체크박스
            if (TryFindFirstUIView<UIToggle>("_UserAgreement", out _userAgreementToggle))
                EventDelegate.Add(_userAgreementToggle.onChange, _OnClickUserAgreementToggle);

            //개인정보 방침 체크박스
            if (TryFindFirstUIView<UIToggle>("_TermsOfService", out _termsOfServiceToggle))
                EventDelegate.Add(_termsOfServiceToggle.onChange, _OnClickTermsOfServiceToggle);

            // The state is set right after binding, so the button starts disabled unless both
            // toggles begin checked.
            _RefreshConfirmButtonState();
        }
        #endregion

        #region AUI Ctrl 함수

        private bool _TryBindButtonsEvent()
        {
            _BindUIWidgets();
            return true;
        }

        #endregion

        #region Callback

        private void _OnClickConfirm()
        {
            CloseWindow();
        }

        private void _OnClickUserAgreementToggle()
        {
            _RefreshConfirmButtonState();
        }

        private void _OnClickTermsOfServiceToggle()
        {
            _RefreshConfirmButtonState();
        }
        #endregion

        #region 버튼 상태

        private void _RefreshConfirmButtonState()
        {
            // Both toggles must be on. Checked plus unchecked gives Disabled with the collider
            // off; checked plus checked gives Normal with the collider on.
            bool buttonStateBoolean = _userAgreementToggle.value && _termsOfServiceToggle.value;

            if(buttonStateBoolean == true)
            {
                _confirmButton.state = UIButtonColor.State.Normal;
                _confirmButtonCollider.enabled = buttonStateBoolean;
            }
            else
            {
                _confirmButton.state = UIButtonColor.State.Disabled;
                _confirmButtonCollider.enabled = buttonStateBoolean;
            }
        }
        #endregion
    }
}
