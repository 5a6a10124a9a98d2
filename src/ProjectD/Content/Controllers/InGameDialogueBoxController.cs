/*
 * Shows a battle's character dialogue lines one at a time in a box that fades each line in and
 * out. The caller binds the battle's spot text by battle id, picks the start or win lines with
 * SetDialogue, then runs StartDialogue as a coroutine. That coroutine activates the box, looks up
 * the icon, labels and alpha tweener, and plays each line with a sound, a speaker name and an
 * icon. It always finishes by raising an end event carrying the dialogue type, even when there
 * were no lines to show.
 */
using Telreto.ProjectD.Content.Events;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Tables;
using Telreto.UI;
using System.Collections;
using UnityEngine;

namespace Telreto.ProjectD.Content.Controllers
{
    public class InGameDialogueBoxController : WindowController
    {
        UI2DSprite _charIcon;
        UILabel _charName;
        UILabel _dialogue;

        MRTweener _alphaTweener;

        /// <summary>
        /// Set by BindWorldSpotTextProto. While it is null, SetDialogue leaves _dialogues
        /// unchanged.
        /// </summary>
        WorldSpotTextProto _spotText;
        TextProto[] _dialogues;

        DialogueType _dialogueType;

        #region Binding Document
        /// <summary>
        /// Returns false when the view is missing, but StartDialogue ignores the result.
        /// </summary>
        bool _TryBindCharIcon()
        {
            UI2DSprite charIcon;
            if (false == TryFindFirstUIView("_Char", "Icon", out charIcon))
                return false;

            _charIcon = charIcon;

            return true;
        }

        bool _TryBindDialogueLabels()
        {
            UILabel charName;
            if (false == TryFindFirstUIView("_Dialogue", "Name", out charName))
                return false;

            _charName = charName;

            UILabel dialogue;
            if (false == TryFindFirstUIView("_Dialogue", "Text", out dialogue))
                return false;

            _dialogue = dialogue;

            return true;
        }

        bool _TryBindTweener()
        {
            // The alpha tweener is looked up from the UIWidget on this same object.
            var uiWidget = gameObject.GetComponent<UIWidget>();
            if (null == uiWidget)
                return false;

            _alphaTweener = MRTweenerHelper.FindTweener(uiWidget);
            if (null == _alphaTweener)
                return false;

            return true;
        }

        public void BindWorldSpotTextProto(string battleId)
        {
            var battleTable = TableManager.Instance.BattleTable;

            BattleProto battleProto;
            if (false == battleTable.TryGetProto(battleId, out battleProto))
                return;

            _spotText = battleProto.GetBattleTextProto();
            // Clears the text label reference, not the line array; StartDialogue looks the label
            // up again before using it.
            _dialogue = null;
        }

        public void SetDialogue(DialogueType dialogueType)
        {
            // The type is stored before the null check, so the end event carries it even when no
            // spot text was bound.
            _dialogueType = dialogueType;

            if (null == _spotText)
                return;

            // Only START and WIN choose a line array; any other type keeps whatever _dialogues
            // already held.
            if (_dialogueType == DialogueType.START)
            {
                _dialogues = _spotText.DialogueStart;
            }
            else if (_dialogueType == DialogueType.WIN)
            {
                _dialogues = _spotText.DialogueWin;
            }
        }

        void _SetCharacterInfo(string charID)
        {
            var charTable = TableManager.Instance.CharacterTable;

            CharacterProto charProto = null;
            charTable.TryGetCharacterProto(charID, out charProto);

            string charName = string.Empty;
            string iconPath = string.Empty;

            // The line's TextID is used as a character id. When no character matches, the
            // describer text and a fixed describer face icon are used instead.
            if (null != charProto)
            {
                charName = charProto.CharacterName;
                iconPath = charProto.ExteriorProto.IconFilePath;
            }
            else
            {
                var textTable = TableManager.Instance.TextTable;
                textTable.TryGetText("DialoguePopup.Describer", out charName);
                iconPath = "UI/Icons/Faces/face_describer_001";
            }

            _charName.text = charName;
            // The icon is cleared before loading, so a failed load leaves it empty rather than
            // showing the previous speaker.
            _charIcon.sprite2D = null;

            Sprite sprite;
            if (false
                == BehaviourSingleton<ResourceManager>.Instance
                                                     .TryLoadSprite(iconPath, out sprite))
            {
                return;
            }

            _charIcon.sprite2D = sprite;
        }

        void _StartDialogueTweener()
        {
            _alphaTweener.ResetToBeginning();
            // Fades from alpha 0 to 1 in 0.1 s; the end tween reverses this.
            _alphaTweener.SetTweenAlpha(0, 1);
            _alphaTweener.duration = 0.1f;
            _alphaTweener.PlayForward();
        }

        void _EndDialogueTweenter()
        {
            _alphaTweener.ResetToBeginning();
            _alphaTweener.SetTweenAlpha(1, 0);
            _alphaTweener.duration = 0.1f;
            _alphaTweener.PlayForward();
        }
        #endregion

        #region Presentation
        public IEnumerator StartDialogue()
        {
            // The box is activated only when there are lines; otherwise only the end event is
            // raised.
            if (null != _dialogues)
            {
                gameObject.SetActive(true);

                _TryBindCharIcon();
                _TryBindDialogueLabels();
                _TryBindTweener();

                foreach (var eachDialogue in _dialogues)
                {
                    ObjectEventManager.RaiseEvent(
                        new SoundPlayObjectEvent(
                            AppConfig.Instance.DialogueSoundID,
                            0f));

                    _SetCharacterInfo(eachDialogue.TextID);

                    _dialogue.text = eachDialogue.LocaleText;
                    _StartDialogueTweener();
                    // Each line stays 2.1 s, including its fade-in, then takes 0.1 s to fade out,
                    // about 2.2 s per line; for example, 3 lines take about 6.6 s.
                    yield return new WaitForSeconds(2.1f);

                    _EndDialogueTweenter();
                    yield return new WaitForSeconds(0.1f);
                }
            }

            // Raised after all lines, or at once when there are none, so listeners always receive
            // the end signal.
            ObjectEventManager.RaiseEvent(
                new InGameDialogueEndObjectEvent(
                    _dialogueType));
        }
        #endregion
    }
}
