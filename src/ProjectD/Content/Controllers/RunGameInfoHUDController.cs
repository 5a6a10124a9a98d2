/*
 * Shows money, score and best score on sprite number labels during a run. It keeps them current
 * through callbacks registered with InGameStatistics on start and removed on destroy. Start also
 * caches the tweener on this object, binds the pause button to open the pause popup, and sizes
 * each stat gauge's background from the dictionary given to SetGachaItems. That dictionary is read
 * only in _OnStartSucceeded, so SetGachaItems has to be called before start to affect the gauges.
 * PlayFadeOut and ResetFadeOut let other code drive the cached tweener.
 */
using Telreto.ProjectD.Content.Singletons;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.UI;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Telreto.ProjectD.Content.Controllers
{
    public class RunGameInfoHUDController : WindowController
    {
        private SpriteNumLabel _moneySpriteLabel;
        private SpriteNumLabel _scoreSpriteLabel;
        private SpriteNumLabel _BestScoreSpriteLabel;
        private MRTweener _cacehdTweener;
        /// <summary>
        /// Maps each stat to the items bought for it. It stays empty until SetGachaItems replaces
        /// it, and with no entries no gauge is resized.
        /// </summary>
        private Dictionary<RunnerStatType, List<PurchaseItemType>> _items = 
            new Dictionary<RunnerStatType, List<PurchaseItemType>>();
        /// <summary>
        /// Base background width for every stat gauge. It is 10 unless _InitGaugeSize finds the
        /// AttackStatGauge and copies its background width.
        /// </summary>
        private int _gaugeBackSizeX = 10; 

        /// <summary>
        /// Rewinds before playing, so repeated calls replay the fade from the start. Does nothing
        /// when this object has no MRTweener.
        /// </summary>
        public void PlayFadeOut()
        {
            if(_cacehdTweener != null)
            {
                _cacehdTweener.ResetToBeginning();
                _cacehdTweener.PlayForward();
            }
        }

        /// <summary>
        /// Rewinds to the start without playing.
        /// </summary>
        public void ResetFadeOut()
        {
            if(_cacehdTweener != null)
            {
                _cacehdTweener.ResetToBeginning();
            }
        }

        protected override void _OnStartSucceeded()
        {
            _cacehdTweener = gameObject.GetComponent<MRTweener>();

            _CachingUIWidgets();

            // Each subscription here is matched by a removal in OnDestroy.
            InGameStatistics.Instance.AddOnMoneyChanged(_OnMoneyChanged);
            InGameStatistics.Instance.AddOnScoreChanged(_OnScoreChanged);
            InGameStatistics.Instance.AddOnBestScoreChanged(_OnLeaderboardScoreChanged);
            BindButtonClickEvent("_PauseButton", _OnPauseButtonClicked);
            // Must run before the gauge loop below, so that _SyncStatGaugeSize scales from the
            // measured width rather than the default 10.
            _InitGaugeSize();

            // 세팅된 능력치 게이지 그리기
            System.Array statTypeArray = Enum.GetValues(typeof(RunnerStatType));
            // Stats missing from _items are skipped and keep their designed width. A stat that is
            // present gets the plain width, or 1.5 times it when MaxStat is among its items.
            foreach(RunnerStatType statType in statTypeArray)
            {
                if(_items.ContainsKey(statType))
                {
                    if(_items[statType].Contains(PurchaseItemType.MaxStat))
                    {
                        _SyncStatGaugeSize(statType, true);
                    }
                    else
                    {
                        _SyncStatGaugeSize(statType, false);
                    }
                }
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Removing the handlers stops the statistics singleton from calling into this
            // destroyed controller.
            InGameStatistics.Instance.RemoveOnMoneyChanged(_OnMoneyChanged);
            InGameStatistics.Instance.RemoveOnScoreChanged(_OnScoreChanged);
            InGameStatistics.Instance.RemoveOnBestScoreChanged(_OnLeaderboardScoreChanged);
        }

        private void _CachingUIWidgets()
        {
            UIView targetImageLabel;

            // Each label that is found is reset: money and score to 0, best score to the stored
            // best. Labels that are not found stay null, and the score handlers check for that.
            if(TryFindFirstUIView("_MoneyText", out targetImageLabel))
            {
                _moneySpriteLabel = targetImageLabel.gameObject.GetComponent<SpriteNumLabel>();
                _moneySpriteLabel.ForceSetNumber(0);
            }

            if (TryFindFirstUIView("_ScoreLabel", out targetImageLabel))
            {
                _scoreSpriteLabel = targetImageLabel.gameObject.GetComponent<SpriteNumLabel>();
                _scoreSpriteLabel.ForceSetNumber(0);
            }

            if (TryFindFirstUIView("_BestScore", out targetImageLabel))
            {
                int bestScore = InGameStatistics.Instance.BestScore;
                _BestScoreSpriteLabel = targetImageLabel.gameObject.GetComponent<SpriteNumLabel>();
                _BestScoreSpriteLabel.ForceSetNumber(bestScore);
            }
        }

        private void _OnMoneyChanged(int money)
        {
            // Money is written through SetImageLabel by view name rather than through the cached
            // _moneySpriteLabel.
            SetImageLabel("_MoneyText", money, false);
        }

        private void _OnScoreChanged(int score)
        {
            if(_scoreSpriteLabel != null)
            {
                _scoreSpriteLabel.SetNumber(score);
            }
        }

        private void _OnLeaderboardScoreChanged(int score)
        {
            if (_BestScoreSpriteLabel != null)
            {
                _BestScoreSpriteLabel.SetNumber(score);
            }
        }

        private void _OnPauseButtonClicked()
        {
            RunGamePausePopupController runGamePausePopupController;
            // Opens the popup from its resource path. The returned controller is not used further.
            if(WindowManager.TryOpenWindow<RunGamePausePopupController>("RunGame/UI/Popups/RunGamePausePopup", out runGamePausePopupController))
            {

            }
        }

        /// <summary>
        /// Overridden with an empty body, so CloseWindow calls leave this HUD open.
        /// </summary>
        public override void CloseWindow()
        {
        }

        /// <summary>
        /// Keeps the given reference as is. It is only read at start.
        /// </summary>
        public void SetGachaItems(Dictionary<RunnerStatType, List<PurchaseItemType>> items)
        {
            _items = items;
        }

        /// <summary>
        /// 능력치를 강화 해뒀다면 게이지를 더 길게 보여줌
        /// </summary>
        private void _SyncStatGaugeSize(RunnerStatType statType, bool isMaxStat)
        {
            // 케이스 룰에 맞춘다
            string typeName = StringHelper.PascalCase(statType.ToString());
            // For example, a stat whose PascalCase name is Attack looks up AttackStatGauge under
            // _ExpModel.
            string targetGuageName
                = string.Format("{0}StatGauge", typeName);
            UIProgressBar targetGauge;

            if (TryFindFirstUIView("_ExpModel", targetGuageName, out targetGauge))
            {
                if (isMaxStat == false)
                {
                    targetGauge.backgroundWidget.width = _gaugeBackSizeX;
                }
                else
                {
                    // The product is truncated to int: a base of 10 gives 15, and a base of 11
                    // gives 16 (16.5 truncated).
                    targetGauge.backgroundWidget.width = (int)(_gaugeBackSizeX * 1.5f);
                }
            }
        }

        /// <summary>
        /// 능력치 바 사이즈 정하기
        /// </summary>
        private void _InitGaugeSize()
        {
            UIProgressBar barUI;
            // Only the attack gauge is measured, and its background width becomes the base for
            // every stat gauge.
            if (TryFindFirstUIView("_ExpModel", "AttackStatGauge", out barUI))
            {
                _gaugeBackSizeX = barUI.backgroundWidget.width;
            }

        }
    }
}
