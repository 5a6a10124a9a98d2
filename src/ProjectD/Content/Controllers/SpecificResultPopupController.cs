/*
 * Shows the result popup after a run. On enable it clears the score labels and starts three
 * coroutines that run side by side: the score breakdown, the account level bar and the mission
 * reward step, which only waits one frame. The breakdown reveals the base score and then each
 * non-zero bonus, one per second. Each entry goes through _AddTotalScore, which animates the added
 * value, tweens the total from old to new and appends a line to the title and value lists. The
 * level coroutine fills the exp bar once per gained level, then tweens it to the current ratio.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Telreto;
using Telreto.ProjectD.Content.Configs;
using Telreto.ProjectD.Content.Controllers;
using Telreto.ProjectD.Content.Helpers;
using Telreto.ProjectD.Content.Protos;
using Telreto.ProjectD.Content.Singletons;
using Telreto.ProjectD.Content.Infos;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Content.Models;
using Telreto.UI;

namespace Telreto.ProjectD.Content.Controllers
{
    public class SpecificResultPopupController : WindowController
    {
        private RunGameMode             _curGameMode;
        private RunGameExpModel         _cachedExpModel;
        private RunGameEndModel         _cachedEndModel;

        protected override void     _OnAwake()
        {
            BindButtonClickEvent("_CloseButton", CloseWindow);
        }

        protected override void     _OnEnable()
        {
            // Base enable runs before the views are reset and the coroutines start.
            base._OnEnable();
            _InitScoreViews();
            StartCoroutine(_ShowSpecificScores());
            StartCoroutine(_ShowAccountLevel());
            StartCoroutine(_ShowMissionReward());
        }

        /// <summary>
        /// Pressing Z adds 100 account exp.
        /// </summary>
        public void Update()
        {
            if(Input.GetKeyDown(KeyCode.Z) == true)
            {
                BehaviourSingleton<RunnerOutGameInfo>.Instance.AddAccountExp(100f);
            }
        }

        private IEnumerator _ShowSpecificScores()
        {
            // Seconds between revealed entries.
            float scoreShowInterval = 1f;
            _InitScoreViews();

            // Running total, passed by ref so each _AddTotalScore tweens from the old sum to the
            // new one.
            int totalScore = 0;
            InGameStatistics statistic = StaticSingleton<InGameStatistics>.Instance;

            // One-second delay before the first entry.
            yield return new WaitForSeconds(1f);

            // The base score is always shown, even when it is zero.
            _AddTotalScore(StringHelper.GetText("SpecificResult.BaseScore"), statistic.Score, ref totalScore);

            yield return new WaitForSeconds(scoreShowInterval);

            AccountModel accountModel = BehaviourSingleton<RunnerOutGameInfo>.Instance.AccountModel;
            // 거리 점수 표시
            int addScore = statistic.GetDistanceScore();
            // A bonus of zero or less is skipped without a wait; e.g. with no stage pass score,
            // the remaining runner score follows the distance score directly.
            if (addScore > 0)
            {
                // The bonus value from the account model is formatted into the title text.
                _AddTotalScore(StringHelper.GetText("SpecificResult.DistanceScore", accountModel.DistanceBonus), addScore, ref totalScore);
        
                yield return new WaitForSeconds(scoreShowInterval);
            }

            // 스테이지 클리어 점수 표시
            addScore = statistic.GetStagePassScore();
            if (addScore > 0)
            {
                _AddTotalScore(StringHelper.GetText("SpecificResult.StagePassScore", accountModel.StagePassBonus), addScore, ref totalScore);

                yield return new WaitForSeconds(scoreShowInterval);
            }

            // 생존 러너 점수 표시
            addScore = statistic.GetRemainRunnerScore();
            if(addScore > 0)
            {
                _AddTotalScore(StringHelper.GetText("SpecificResult.RemainRunnerScore", accountModel.SurvivalBonus), addScore, ref totalScore);

                yield return new WaitForSeconds(scoreShowInterval);
            }
        }

        /// <summary>
        /// The total starts at "0" so the first total tween starts from a blank breakdown.
        /// </summary>
        private void            _InitScoreViews()
        {
            SetLabel("_ScoreTweener", string.Empty);
            SetLabel("_ScoreTitleTweener", string.Empty);
            SetLabel("_ScoreTitles", string.Empty);
            SetLabel("_ScoreValues", string.Empty);
            SetLabel("_TotalScore", "0");
            
        }

        /// <summary>
        /// prevScore is taken before the addition so the total tweens from old to new, e.g. total
        /// 1200 plus 300 tweens 1200 to 1500. Each label is updated only when found, and animated
        /// only when it has a tweener.
        /// </summary>
        private void            _AddTotalScore(string addTitle, int addScore, ref int totalScore)
        {
            int prevScore = totalScore;
            totalScore += addScore;

            UILabel label = null;
            if (TryFindFirstUIView<UILabel>("_ScoreTweener", out label) == true)
            {
                MRTweener scoreTweener = label.FindTweener();
                if (scoreTweener != null)
                {
                    label.text = addScore.ToString();
                    scoreTweener.ResetToBeginning();
                    scoreTweener.PlayForward();
                }
            }

            if(TryFindFirstUIView<UILabel>("_ScoreTitleTweener", out label) == true)
            {
                MRTweener scoreTitleTweener = label.FindTweener();
                if (scoreTitleTweener != null)
                {
                    label.text = addTitle;
                    scoreTitleTweener.ResetToBeginning();
                    scoreTitleTweener.PlayForward();
                }
            }


            if (TryFindFirstUIView<UILabel>("_TotalScore", out label) == true)
            {
                MRTweener totalTweener = label.FindTweener();
                if (totalTweener != null)
                {
                    label.text = addTitle;
                    totalTweener.ResetToBeginning();
                    totalTweener.SetTweenLabel(prevScore, totalScore, "{0}");
                    totalTweener.PlayForward();
                }
            }

            // 점수 누적 표시
            if (TryFindFirstUIView<UILabel>("_ScoreTitles", out label) == true)
            {
                // Each call appends a line break and the title; since the label starts empty, its
                // text begins with a line break.
                label.text = string.Format("{0}\n{1}", label.text, addTitle);
            }

            if(TryFindFirstUIView<UILabel>("_ScoreValues", out label) == true)
            {
                label.text = string.Format("{0}\n{1}", label.text, addScore.ToString());
            }

            SoundPlayer.PlaySound("common_bound_coins");
        }

        /// <summary>
        /// GetLevelInfo gives the levels and exp ratios before and after the run.
        /// </summary>
        private IEnumerator     _ShowAccountLevel()
        {
            AccountModel accountModel = BehaviourSingleton<RunnerOutGameInfo>.Instance.AccountModel;
            int prevLv = 0;
            int curLv = 0;
            float prevExpRatio = 0f;
            float curExpRatio = 0f;
            accountModel.GetLevelInfo(out prevLv, out curLv, out prevExpRatio, out curExpRatio);

            bool isLevelChanged = prevLv < curLv;

            SetLabel("_AccountLevel", StringHelper.GetText("Format.Level", prevLv));

            MRTweener progressTweener = null;
            UIView view;
            // The bar is set to the previous ratio before any animation.
            if(TryFindFirstUIView<UIView>("_AccountExpProgress", out view) == true)
            {
                progressTweener = view.FindTweener();
                UIProgressBar progress = view.GetComponent<UIProgressBar>();
                progress.value = prevExpRatio;
            }
                        
            yield return new WaitForSeconds(0.5f);

            // Without a tweener, the bar stays at the previous ratio and the label at the previous
            // level.
            if(progressTweener == null)
            {
                yield break;
            }

            // Each gained level fills the bar to full and the next one starts from 0. E.g. prev
            // level 3 at 0.6 and current level 5 at 0.2: 0.6 to 1 under level 3, 0 to 1 under
            // level 4, then 0 to 0.2 under level 5.
            while (prevLv < curLv)
            {
                SetLabel("_AccountLevel", StringHelper.GetText("Format.Level", prevLv));
                progressTweener.SetTweenProgressBar(prevExpRatio, 1f);
                progressTweener.ResetToBeginning();
                progressTweener.PlayForward();

                prevExpRatio = 0f;
                ++prevLv;
                // Waits for the tween to finish before the level-up sound.
                yield return new WaitForSeconds(progressTweener.duration);
                SoundPlayer.PlaySound("runner_levelup");
            }

            // With no level gained, the loop is skipped and the bar tweens from the previous ratio
            // to the current one within the same level.
            SetLabel("_AccountLevel", StringHelper.GetText("Format.Level", curLv));
            progressTweener.SetTweenProgressBar(prevExpRatio, curExpRatio);
            progressTweener.ResetToBeginning();
            progressTweener.PlayForward();
        }

        /// <summary>
        /// 미션 결과 표시
        /// </summary>
        private IEnumerator     _ShowMissionReward()
        {
            // Only waits one frame; nothing is shown.
            yield return null;
        }

    }
}
