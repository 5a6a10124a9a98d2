/*
 * Nickname entry popup. The input is prefilled with a hint text on awake and again on each enable.
 * The change button validates the label text for length, slang, reserved words and allowed
 * characters. A valid name is saved to user config and the popup closes; an invalid one shows its
 * reason in "_InvalidNameNotice".
 */
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Types;
using System.Text.RegularExpressions;
using UnityEngine;

using Debug = UnityEngine.Debug;

namespace Telreto.ProjectD.Content.Controllers
{
    public class ChangeNicknamePopupController : WindowController
    {
        /// <summary>
        /// Becomes the input's characterLimit once the hint has been written.
        /// </summary>
        private readonly int _MAX_NICKNAME_LENGTH = 10;

        private UIInput _cachedInput;

        public ChangeNicknamePopupController()
            : base() { }

        protected override void _OnAwake()
        {
            UIView inputViewWidget;
            if (TryFindFirstUIView<UIView>("_Input", out inputViewWidget))
            {
                _cachedInput = inputViewWidget.gameObject.GetComponent<UIInput>();
                // The limit is lifted to 0 while the hint is written, so a hint longer than the
                // limit is not cut; the limit is restored right after.
                _cachedInput.characterLimit = 0;
                _cachedInput.value = StringHelper.GetText("ChangeNickname.Hint");
                SetLabel("_Input", _cachedInput.value);
                _cachedInput.characterLimit = _MAX_NICKNAME_LENGTH;
            }
            SetLabel("_InvalidNameNotice", StringHelper.GetText("ChangeNicknameInvalidCode"));
            BindButtonsEvent();
        }

        /// <summary>
        /// Uses _cachedInput without a null check, so _OnAwake must have found "_Input".
        /// </summary>
        protected override void _OnEnable()
        {
            SetLabel("_InvalidNameNotice", string.Empty);
            _cachedInput.characterLimit = 0;
            _cachedInput.value = StringHelper.GetText("ChangeNickname.Hint");
            SetLabel("_Input", _cachedInput.value);
            _cachedInput.characterLimit = _MAX_NICKNAME_LENGTH;
        }

        private void BindButtonsEvent()
        {
            BindButtonClickEvent("_ChangeNickname", _OnClickedChangeNickname);
            BindButtonClickEvent("_CloseButton", CloseWindow);
        }

        private void _OnClickedChangeNickname()
        {
            // The label's text is what gets checked and saved, not _cachedInput.value.
            string userInput = _cachedInput.label.text;
            string invalidNickNameReason;
            if (_CheckValidNickname(userInput, out invalidNickNameReason))
            {
                SetLabel("_InvalidNameNotice", string.Empty);
                UserConfig.SetString(UserSetting.DUMMY_NICKNAME, _cachedInput.label.text);
                CloseWindow();
            }
            else
            {
                SetLabel("_InvalidNameNotice", invalidNickNameReason);
            }
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure sets the reason. For example, "a" is
        /// reported as too short before the slang check ever runs.
        /// </summary>
        private bool _CheckValidNickname(string nickName, out string reason)
        {
            reason = string.Empty;

            // check empty
            if (string.IsNullOrEmpty(nickName) || nickName.Length < 2 || nickName == StringHelper.GetText("ChangeNickname.Hint"))
            {
                reason = StringHelper.GetText("InvalidNickname.Short");
                return false;
            }

            TextTable textTable = BehaviourSingleton<TableManager>.Instance.TextTable;

            // slang
            if (textTable.CheckContainSlang(nickName))
            {
                reason = StringHelper.GetText("InvalidNickname.ContainSlang");
                return false;
            }

            // reserved word.
            if (textTable.CheckContainReserveWord(nickName))
            {
                reason = StringHelper.GetText("InvalidNickname.ReservedName");
                return false;
            }

            // check valid character
            if (!_CheckValidChars(nickName))
            {
                reason = StringHelper.GetText("InvalidNickname.InvalidChar");
                return false;
            }

            return true;
        }

        private bool _CheckValidChars(string nickName)
        {
            // Accepts one or more Hangul syllables, ASCII letters or digits and nothing else.
            // "Kael1" passes, while "Kael_1" fails at the underscore.
            Regex regex = new Regex("^[가-힣a-zA-Z0-9]+$");
            return regex.Match(nickName).Success;
        }
    }
}
