/*
 * One dialogue line in the out-game dialogue table. SetTextProto picks the left or right speech
 * group and fills the speaker icon, name and text. DialogueHeight then reports how tall the cell
 * is, so the popup can scroll by that amount. Speaker data comes from the character table, with a
 * describer name and icon used when the text ID names no character.
 */
using System;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Protos;

namespace Telreto.ProjectD.Content.Controllers
{
    public class OutGameDialogueCellController : Framework.Controllers.WindowController
    {
        private UI2DSprite _charIcon;
        private UILabel _charName;
        private UILabel _dialogueText;

        /// <summary>
        /// The larger of the cell's widget height and the text's bottom edge, taking the absolute
        /// local y of the text as its distance from the top. With a box of 200 and text at y -60, a
        /// text height of 100 gives 160, so 200 is returned; a height of 180 gives 240. It is 0
        /// until a group has been bound.
        /// </summary>
        public float DialogueHeight
        {
            get
            {
                if (_dialogueText == null) return 0f;

                var dialogueBoxHeight = GetComponent<UIWidget>().localSize.y;
                var topMostPosition = Math.Abs(_dialogueText.transform.localPosition.y);
                var textHeight = _dialogueText.GetComponent<UILabel>().localSize.y;
                if (topMostPosition + textHeight < dialogueBoxHeight)
                {
                    return dialogueBoxHeight;
                }
                else
                {
                    return topMostPosition + textHeight;
                }
            }
        }

        public void SetTextProto(TextProto textProto, bool isLeft)
        {
            // Must run first, since it chooses which group's icon, name and text views the fields
            // below refer to.
            _BindDiaglogueGroup(isLeft);

            var characterTable = TableManager.Instance.CharacterTable;

            CharacterProto characterProto = null;
            // The line's TextID is used as the character ID; when no character matches, the line
            // is shown as the describer.
            characterTable.TryGetCharacterProto(textProto.TextID, out characterProto);

            var charName = string.Empty;
            var charIconPath = string.Empty;

            if (characterProto != null)
            {
                charName = characterProto.CharacterName;
                charIconPath = characterProto.ExteriorProto.IconFilePath;
            }
            else // for desciber
            {
                var textTable = TableManager.Instance.TextTable;
                textTable.TryGetText("DialoguePopup.Describer", out charName);
                charIconPath = "UI/Icons/Faces/face_describer_001";
            }

            _charName.text = charName;
            UnityEngine.Sprite charIcon = null;
            // A failed sprite load clears the icon rather than keeping the one from an earlier
            // line.
            if (BehaviourSingleton<ResourceManager>.Instance.TryLoadSprite(charIconPath, out charIcon) == false)
            {
                _charIcon.sprite2D = null;
            }
            else
            {
                _charIcon.sprite2D = charIcon;
            }

            _dialogueText.text = textProto.LocaleText;
        }

        /// <summary>
        /// Both side groups must exist; otherwise it returns without switching sides or rebinding
        /// the fields.
        /// </summary>
        private void _BindDiaglogueGroup(bool isLeft)
        {
            UIWidget leftDialogueWidget = null;
            if (this.TryFindFirstUIView("LeftDialogue", out leftDialogueWidget) == false) return;

            UIWidget rightDialogueWidget = null;
            if (this.TryFindFirstUIView("RightDialogue", out rightDialogueWidget) == false) return;

            var pathPrefix = string.Empty;
            if (isLeft == true)
            {
                leftDialogueWidget.gameObject.SetActive(true);
                rightDialogueWidget.gameObject.SetActive(false);
                pathPrefix = "_LeftDialogue";
            }
            else
            {
                leftDialogueWidget.gameObject.SetActive(false);
                rightDialogueWidget.gameObject.SetActive(true);
                pathPrefix = "_RightDialogue";
            }

            if (this.TryFindFirstUIView(pathPrefix, "Icon", out _charIcon) == false) return;
            if (this.TryFindFirstUIView(pathPrefix, "Name", out _charName) == false) return;
            if (this.TryFindFirstUIView(pathPrefix, "Text", out _dialogueText) == false) return;
        }
    }
}
