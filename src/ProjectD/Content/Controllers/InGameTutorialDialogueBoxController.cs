using UnityEngine;
using Telreto.UI;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Content.Events;
using Telreto.ProjectD.Framework.Controllers;

namespace Telreto.ProjectD.Content.Controllers
{
    /// <summary>
    /// 인게임 튜토리얼 다이얼로그 박스의 컨트롤러입니다.
    /// </summary>
    public class InGameTutorialDialogueBoxController : WindowController
    {
        /// <summary>
        /// 캐릭터 아이콘 UI 의 참조
        /// </summary>
        private UI2DSprite _charIcon;

        /// <summary>
        /// 대화 레이블의 참조
        /// </summary>
        private UILabel _dialogue;

        /// <summary>
        /// 튜토리얼 스프라이트 팝업의 컨트롤러입니다
        /// </summary>
        private InGameTutorialSpritePopupController _spritePopup;

        protected override WindowType WindowType
        {
            get { return WindowType.INGAME_HUD; }
        }

        protected override void _OnAwake()
        {
            // References are found once on awake; a missing view leaves its field null and later
            // setters skip it.
            this._TryBindCharIcon();
            this._TryBindDialogueLabels();
            this.BindButtonClickEvent("_Next", _OnClickedNextButton);
        }

        /// <summary>
        /// 인게임 튜토리얼의 스프라이트 팝업을 바인드합니다.
        /// </summary>
        /// <param name="popupCtrl">인게임 튜토리얼 스프라이트 팝업 컨트롤러.</param>
        public void BindSpritePopup(InGameTutorialSpritePopupController popupCtrl)
        {
            this._spritePopup = popupCtrl;
        }

        /// <summary>
        /// 캐릭터 아이콘을 바인드합니다.
        /// </summary>
        /// <returns><c>true</c>, if bind char icon was tryed, <c>false</c> otherwise.</returns>
        private bool _TryBindCharIcon()
        {
            UI2DSprite icon;
            if (!this.TryFindFirstUIView("_Char", "Icon", out icon))
            {
                return false;
            }

            this._charIcon = icon;
            return true;
        }

        /// <summary>
        /// 대화 레이블들을 바인드합니다.
        /// </summary>
        /// <returns>바인드 성공 여부.</returns>
        private bool _TryBindDialogueLabels()
        {
            UILabel dialogue;
            if (!this.TryFindFirstUIView("_Dialogue", "Text", out dialogue))
            {
                return false;
            }

            this._dialogue = dialogue;
            return true;
        }

        /// <summary>
        /// 대화 텍스트를 설정합니다.
        /// </summary>
        /// <param name="dialogueText">다이얼로그 텍스트.</param>
        public void SetDialogueText(string dialogueText)
        {
            // Does nothing when the dialogue label was not found on awake.
            if (this._dialogue == null)
            {
                return;
            }

            this._dialogue.text = dialogueText;
        }

        /// <summary>
        /// 다음 버튼 클릭 이벤트 핸들러입니다.
        /// </summary>
        private void _OnClickedNextButton()
        {
            this.CloseWindow();

            // BindSpritePopup must be called before the next button is pressed, since _spritePopup
            // is used without a null check.
            this._spritePopup.CloseWindow();
            // Raising the DIALOG step after closing lets the tutorial flow open the next step.
            ObjectEventManager.RaiseEvent(new InGameTutorialStepObjectEvent(Types.InGameTutorialStepType.DIALOG));
        }
    }
}
