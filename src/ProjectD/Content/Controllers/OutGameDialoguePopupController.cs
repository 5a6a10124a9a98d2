/*
 * Plays the dialogue of a world map spot as a table of lines that scroll into view one at a time.
 * BindWorldSpotTextProto loads the spot text, records whether it was seen before, and builds one
 * cell per line while noting each cell's height. Enabling the window hides the close button, parks
 * the table below the view and fades the panel in; the end of the fade starts _StartAutoScroll,
 * which raises the table by each line's height in turn, waiting up to ten seconds or until Next.
 * At the end, or on Skip, the close button appears, manual scrolling is enabled and a white card
 * flash plays.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Protos;
using Telreto.UI;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Tables;

namespace Telreto.ProjectD.Content.Controllers
{
    public class OutGameDialoguePopupController : Framework.Controllers.WindowController
    {
        /// <summary>
        /// Null until a spot text has been bound.
        /// </summary>
        public Framework.Protos.TextProto[] Dialogue
        {
            get { return _spotText == null ? null : _spotText.Description; }
        }
        
        public bool IsViewed
        {
            get { return _isViewed; }
        }

        private float waitTime;
        private WorldSpotTextProto _spotText;

        private UIScrollView _scrollView;
        private UITable _table;
        private MRTweener _alphaTweener;
        private MRTweener _posTweener;
        private MRTweener _whiteTweener;

        /// <summary>
        /// One entry per dialogue cell in display order; each is how far the table is raised to
        /// bring that line in.
        /// </summary>
        private List<float> _dialogueHeightList = new List<float>();
        private bool _isViewed;

        /// <summary>
        /// Next is accepted only while _canRequestNext is true, which the position tween's finish
        /// sets; _requestNext carries an accepted press to the waiting coroutine.
        /// </summary>
        private bool _canRequestNext;
        private bool _requestNext;

        protected override Framework.Types.WindowType WindowType
        {
            get { return Framework.Types.WindowType.NORMAL; }
        }

        protected override void _OnAwake()
        {
            _BindScrollView();
            _BindButtons();
            _BindTweener();
        }

        protected override void _OnEnable()
        {
            // Stopping by name only affects coroutines started by name, which is why _OnEndFadeIn
            // starts it with the string overload.
            StopCoroutine("_StartAutoScroll");

            HideWidget("_Close");
            ShowWidget("_Skip");
            ShowWidget("_Next");
            _scrollView.enabled = false;
            _posTweener.enabled = false;
            var tablePos = _posTweener.transform.localPosition;
            // The table is placed so that its y plus the scroll view's y is -300; with the scroll
            // view at 100, the table starts at -400. The skip handler uses the same base to work
            // out how far the table has moved.
            tablePos.y = -300f - _scrollView.transform.localPosition.y;
            _posTweener.transform.localPosition = tablePos;
            _StartFadeIn();
        }

        /// <summary>
        /// Does nothing when the spot has no text. Cells are built only if the window's object is
        /// active, so this has to be called after the window is shown.
        /// </summary>
        public void BindWorldSpotTextProto(int worldMapIndex, int spotIndex)
        {
            WorldSpotTextProto worldSpotTextProto = null;
            var textTable = TableManager.Instance.TextTable;
            if (textTable.TryGetWorldSpotText(worldMapIndex, spotIndex, out worldSpotTextProto) == false)
            {
                return;
            }

            _spotText = worldSpotTextProto;
            _isViewed = _CheckViewed(worldMapIndex, spotIndex);
            _SyncDialogues();
        }

        /// <summary>
        /// Returns whether this spot's key existed before, and creates the key on the first call,
        /// so the first view reports false and every later one true. World 2, spot 5 uses the key
        /// "DIALOGUE_CHECK_VIEWED_2-5".
        /// </summary>
        private bool _CheckViewed(int worldMapIndex, int spotIndex)
        {
            var key = string.Format("DIALOGUE_CHECK_VIEWED_{0}-{1}", worldMapIndex, spotIndex);
            var value = CryptoPlayerPrefs.HasKey(key);
            if (value == false)
            {
                // 조회 카운트 증가
                CryptoPlayerPrefs.SetInt(key, 1);
            }
            return value;
        }

        #region Binding methods

        private void _BindButtons()
        {
            BindButtonClickEvent("_Close", _OnClickedCloseButton);
            BindButtonClickEvent("_Skip", _OnClickedSkipButton);
            BindButtonClickEvent("_Next", _OnClickedNextButton);
        }

        private void _BindScrollView()
        {
            UIView scrollViewPanel;
            if (this.TryFindFirstUIView("DialogueScroll", out scrollViewPanel))
            {
                _scrollView = scrollViewPanel.GetComponent<UIScrollView>();
            }
        }

        private void _BindTweener()
        {
            var panel = GetComponent<UIPanel>();
            _alphaTweener = MRTweenerHelper.FindTweener(panel);

            if (this.TryFindFirstUIView("Dialogue", out _table))
            {
                _posTweener = MRTweenerHelper.FindTweener(_table);
                // The position tween's finish is what unlocks Next for the current line.
                MRTweenerHelper.BindOnFinishedEvent(_posTweener, this, "_OnDialogueTweenEnded");
            }

            UIView whiteCard = null;
            if (this.TryFindFirstUIView("_WhiteCard", out whiteCard))
            {
                _whiteTweener = MRTweenerHelper.FindTweener(whiteCard);
                MRTweenerHelper.BindOnFinishedEvent(_whiteTweener, this, "_OnWhiteCardTweenEnded");
                // The white card stays hidden until the dialogue ends.
                _whiteTweener.gameObject.SetActive(false);
            }
        }

        #endregion

        private void _StartFadeIn()
        {
            // Earlier finish handlers are cleared so the fade-in starts the auto scroll only once
            // per run.
            _alphaTweener.onFinished.Clear();
            MRTweenerHelper.BindOnFinishedEvent(_alphaTweener, this, "_OnEndFadeIn");

            _alphaTweener.ResetToBeginning();
            _alphaTweener.SetTweenAlpha(0f, 1f);
            _alphaTweener.duration = 1f;
            _alphaTweener.PlayForward();
        }

        private IEnumerator _StartAutoScroll()
        {
            _posTweener.enabled = true;
            var tablePos = _posTweener.transform.localPosition;
            var tweenDuration = 0.5f;
            var tweenWaitTime = 10.0f;
            // The poll interval is the frame time at the start, and the ten-second timeout is
            // counted down in steps of that size rather than in actual frame times.
            var updateCycle = UnityEngine.Time.deltaTime;

            for (int i = 0; i < _dialogueHeightList.Count; i++)
            {
                ObjectEventManager.RaiseEvent(new SoundPlayObjectEvent(AppConfig.Instance.DialogueSoundID, 0f));

                var height = _dialogueHeightList[i];
                // With heights 120 and 80, the table rises 120 over half a second and waits; then
                // it rises 80, waits that half second, and the dialogue ends with no timeout wait
                // for the last line.
                var isLastDialogue = _dialogueHeightList.Count - 1 == i;

                tablePos = _posTweener.transform.localPosition;
                var tweenPos = tablePos;
                tweenPos.y += height;

                _posTweener.ResetToBeginning();
                _posTweener.SetTweenPosition(tablePos, tweenPos);
                _posTweener.duration = tweenDuration;
                _posTweener.PlayForward();

                // Next is locked until the new line's tween finishes.
                _canRequestNext = false;
                // Clearing the request here drops a Next press made before this line began to
                // move.
                _requestNext = false;

                if (isLastDialogue)
                {
                    yield return new UnityEngine.WaitForSeconds(tweenDuration);
                    break;
                }

                // 텍스트 애니 끝났는지 체크
                waitTime = tweenWaitTime;
                while (true)
                {
                    yield return new UnityEngine.WaitForSeconds(updateCycle);
                    waitTime -= updateCycle;
                    if (waitTime <= 0f)
                    {
                        break;
                    }
                    if (_requestNext)
                    {
                        _requestNext = false;
                        break;
                    }
                }
            }

            // 다이얼로그 끝
            _OnDialogueEnded();
        }

        private void _OnEndFadeIn()
        {
           StartCoroutine("_StartAutoScroll");
        }

        private void _OnDialogueEnded()
        {
            HideWidget("_Skip");
            ShowWidget("_Close");
            HideWidget("_Next");
            _scrollView.enabled = true;

            ObjectEventManager.RaiseEvent(new SoundPlayObjectEvent(AppConfig.Instance.DialogueClosingSoundID, 0f));

            // When reached from Skip, this stops a scroll still in progress.
            StopCoroutine("_StartAutoScroll");

            if (_whiteTweener != null)
            {
                _whiteTweener.gameObject.SetActive(true);
                _whiteTweener.ResetToBeginning();
                _whiteTweener.PlayForward();
            }
        }

        #region Event handler

        private void _OnClickedCloseButton()
        {
            CloseWindow();
        }

        private void _OnClickedSkipButton()
        {
            // Clearing the fade-in handlers keeps an unfinished fade-in from starting the auto
            // scroll after the skip.
            _alphaTweener.onFinished.Clear();
            _posTweener.enabled = false;
            var height = _dialogueHeightList.Sum();
            var tablePos = _posTweener.transform.localPosition;
            // curPos is how far the table has already risen above its start; adding the rest of
            // the total jumps to the end. With a total of 400, a start of -400 and a current -250,
            // curPos is 150 and the table moves to 0.
            var curPos = tablePos.y - (-300f - _scrollView.transform.localPosition.y);
            tablePos.y = tablePos.y + (height - curPos);
            _posTweener.transform.localPosition = tablePos;
            _OnDialogueEnded();
        }

        private void _OnClickedNextButton()
        {
            // A press is ignored while the current line is still moving.
            _requestNext = _canRequestNext;
        }

        private void _OnDialogueTweenEnded()
        {
            _canRequestNext = true;
        }

        private void _OnWhiteCardTweenEnded()
        {
            if (_whiteTweener != null)
            {
                _whiteTweener.gameObject.SetActive(false);
            }
        }

        #endregion

        #region Private method

        /// <summary>
        /// Side rules: the first line and every describer line go left, and the line after a
        /// describer also goes left. Otherwise, a change of speaker flips the side, while a
        /// repeated speaker keeps it. For speakers A, A, B, describer, C, D, the sides are left,
        /// left, right, left, left, right.
        /// </summary>
        private void _SyncDialogues()
        {
            if (_spotText == null) return;
            if (gameObject.activeSelf == false) return;

            ClearTableCell("Dialogue");
            _dialogueHeightList.Clear();

            var isLeft = true;
            string prevTableName = string.Empty;

            foreach (var description in _spotText.Description)
            {
                var textID = description.TextID;
                
                if (textID != prevTableName)
                {
                    if (textID == "DialoguePopup.Describer")
                    {
                        isLeft = true;
                    }
                    else if (prevTableName == "DialoguePopup.Describer")
                    {
                        isLeft = true;
                    }
                    else if (string.IsNullOrEmpty(prevTableName) == false)
                    {
                        isLeft = !isLeft;
                    }
                }

                prevTableName = textID;

                var cell = AddTableCell<OutGameDialogueCellController>("Dialogue");
                cell.SetTextProto(description, isLeft);
                // The height is read after the cell's text is set, so it reflects this line's
                // text.
                _dialogueHeightList.Add(cell.DialogueHeight);
            }
            RefreshTable("Dialogue");
        }

        #endregion
    }
}
