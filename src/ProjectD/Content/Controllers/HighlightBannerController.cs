/*
 * Shows score banners: a combo preview in the _Common widget and a bonus impact in the _Impact
 * widget, each played by its own tweener. Every play method hides the other widget, so only one
 * banner shows at a time. _curPlayedScore holds the score of the banner now showing. A request
 * with a lower computed score is dropped, while a higher or equal one replaces it. Either tweener
 * finishing resets the score to 0 and hides its widget.
 */
using Telreto.ProjectD.Framework.Controllers;
using Telreto.UI;

namespace Telreto.ProjectD.Content.Controllers {
    public class HighlightBannerController : WindowController {
        private MRTweener _oneShotTweener;
        private MRTweener _previewScoreTween;

        private int _curPlayedScore;

        protected override void _OnAwake() {
            UIWidget widget;
            if (this.TryFindFirstUIView("_Impact", out widget)) {
                _oneShotTweener = widget.gameObject.GetComponent<MRTweener>();
                // The finish handler clears the score gate so any later banner can play, whatever
                // its score.
                EventDelegate.Set(_oneShotTweener.onFinished, delegate() {
                    _curPlayedScore = 0;
                    this.HideWidget("_Impact");
                });
            }
            // Both widgets start hidden; these calls run whether or not the lookup found a
            // tweener.
            this.HideWidget("_Impact");
            if (this.TryFindFirstUIView("_Common", out widget)) {
                _previewScoreTween = widget.gameObject.GetComponent<MRTweener>();
                EventDelegate.Set(_previewScoreTween.onFinished, delegate () {
                    _curPlayedScore = 0;
                    this.HideWidget("_Common");
                });
            }
            this.HideWidget("_Common");
        }

        public void PlayPreviewScore(int defaultScore, int combo) {
            // A combo of 0 or 1 shows nothing. Example: defaultScore 100 with combo 3 computes
            // 300, which plays unless a banner worth more than 300 is still running.
            if (combo <= 1) {
                return;
            }
            if(_curPlayedScore > defaultScore * combo) {
                return;
            }
            _curPlayedScore = defaultScore * combo;

            this.HideWidget("_Impact");
            this.ShowWidget("_Common");
            SetImageLabel("_CommonScore", defaultScore);
            if (combo <= 1) {
                ClearImageLabel("_CommonCombo");
            } else {
                SetImageLabel("_CommonCombo", combo);
            }
            
            if (_previewScoreTween != null) {
                _previewScoreTween.ResetToBeginning();
                _previewScoreTween.PlayForward();
            }
        }

        public void PlayOneShot(int defaultScore) {
            // The overkill bonus uses a fixed multiplier of 2, so defaultScore 150 yields a score
            // of 300.
            int curScore = defaultScore * 2;
            if (_curPlayedScore > curScore) {
                return;
            }
            _curPlayedScore = curScore;
            this.HideWidget("_Common");
            this.ShowWidget("_Impact");
            // Without an impact tweener the widget is shown, but its sprite and labels keep
            // whatever they held before.
            if (_oneShotTweener != null) {
                this.SetSprite("_ImpactSprite", "font_bonus_text_overkill");
                SetImageLabel("_ImpactDefaultScore", defaultScore);
                SetImageLabel("_ImpactMultiplier", 2);
                _oneShotTweener.ResetToBeginning();
                _oneShotTweener.PlayForward();
            }
        }
        
        public void PlayMaxCombo(int defaultScore, int combo) {
            // The max-combo multiplier is one more than the combo: combo 4 with defaultScore 100
            // gives multiplier 5 and score 500.
            int curCombo = combo + 1;
            int curScore = defaultScore * curCombo;
            if (_curPlayedScore > curScore) {
                return;
            }
            _curPlayedScore = curScore;
            this.HideWidget("_Common");
            this.ShowWidget("_Impact");
            if (_oneShotTweener != null) {
                this.SetSprite("_ImpactSprite", "font_bonus_text_maxcombo");
                SetImageLabel("_ImpactDefaultScore", defaultScore);
                SetImageLabel("_ImpactMultiplier", curCombo);
                _oneShotTweener.ResetToBeginning();
                _oneShotTweener.PlayForward();
            }
        }

        public void PlayPunish(int defaultScore, int combo) {
            // Punish doubles the combo for its multiplier: combo 3 gives 6, so defaultScore 100
            // scores 600.
            int curCombo = combo * 2;
            int curScore = defaultScore * curCombo;
            if (_curPlayedScore > defaultScore * curCombo) {
                return;
            }
            _curPlayedScore = curScore;
            this.HideWidget("_Common");
            this.ShowWidget("_Impact");
            if (_oneShotTweener != null) {
                this.SetSprite("_ImpactSprite", "font_bonus_text_punish");
                SetImageLabel("_ImpactDefaultScore", defaultScore);
                SetImageLabel("_ImpactMultiplier", curCombo);
                _oneShotTweener.ResetToBeginning();
                _oneShotTweener.PlayForward();
            }
        }

        public void PlayLucky(int defaultScore, int combo) {
            // Lucky triples the combo: combo 3 gives multiplier 9 and, with defaultScore 100, a
            // score of 900.
            int curCombo = combo * 3;
            int curScore = defaultScore * curCombo;
            if (_curPlayedScore > defaultScore * curCombo) {
                return;
            }
            _curPlayedScore = curScore;
            this.HideWidget("_Common");
            this.ShowWidget("_Impact");
            if (_oneShotTweener != null) {
                this.SetSprite("_ImpactSprite", "font_bonus_text_lucky");
                SetImageLabel("_ImpactDefaultScore", defaultScore);
                SetImageLabel("_ImpactMultiplier", curCombo);
                _oneShotTweener.ResetToBeginning();
                _oneShotTweener.PlayForward();
            }
        }

        /// <summary>
        /// Overridden without calling the base, so closing requests leave the banner in place.
        /// </summary>
        public override void CloseWindow() {
            // do nothing
        }
    }
}
