/*
 * Runs the stage-clear popup. It binds the navigation buttons, caches the labels, fills the reward
 * item table and the party hero grid, then plays a staged presentation. The _popupState field
 * steps through the rank, growth, reward and navigation phases. Each phase is a coroutine started
 * by name that calls _ChangeNextState when it finishes. A tap on the touch blocker skips the
 * current phase, either by shortening its waits or by stopping its coroutine and advancing early.
 * The navigation buttons queue windows in the app model's window cache, may add the adventurer
 * level-up popup, and then additively load the OutGameBridge scene.
 */
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Types;
using Telreto.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Telreto.ProjectD.Content.Controllers
{
    /// <summary>
    /// InGameClearPopupController
    /// </summary>
    public class InGameClearPopupController : WindowController
    {
        /// <summary>
        /// Phases in the order _ChangeNextState walks them: OnStart falls into its default branch
        /// and becomes RankPresentation, and PresentationEnded is terminal.
        /// </summary>
        public enum PopupState
        {
            OnStart,
            RankPresentation,
            GrowthPresentation,
            RewardPresentation,
            CommonPresentation,
            PresentationEnded,
        }

        UILabel _advntLevel;
        UILabel _advntRewardExp;
        UILabel _rewardMoney;

        /// <summary>
        /// Filled during binding and used later to start or skip each cell's own presentation.
        /// </summary>
        List<InGameClearItemCellController> _rewardItemCellCtrl = new List<InGameClearItemCellController>();
        List<InGameClearHeroCellController> _partyHeroCellCtrl = new List<InGameClearHeroCellController>();

        int _rewardCharExp;
        int _rewardAdvntExp;

        /// <summary>
        /// Caps how many rank stars are cloned. The check runs after each clone, so a rank of 0
        /// still shows the first star.
        /// </summary>
        int _clearRank;
        Dictionary<string, OutGameCharModel> _prevPartyDict;
        PopupState _popupState;
        /// <summary>
        /// Base wait step for the rank phase, which waits five steps (0.5 s) between stars. The
        /// rank skip sets it to 0.
        /// </summary>
        float _timeSpan = 0.1f;

        MRTweener _levelLabelTweener;
        MRTweener _rewardExpTweener;
        MRTweener _rewardMoneyTweener;

        #region WindowController Methods
        /// <summary>
        /// Views are cached before the documents are bound because binding writes to _advntLevel,
        /// _advntRewardExp and _rewardMoney. The presentation starts last so it hides groups that
        /// are already filled.
        /// </summary>
        protected override void _OnStartSucceeded()
        {
            _BindButtons();
            _CachedViews();
            _BindDocuments();
            _StartPresentation();
        }
        #endregion

        #region Buttons
        void _BindButtons()
        {
            BindButtonClickEvent("_ComeBackLobby", _OnClickedComeBackLobbyButton);
            BindButtonClickEvent("_RetryCurrentStage", _OnClickedRetryCurrentStageButton);
            BindButtonClickEvent("_GoNextStage", _OnClickedGoNextStage);
            BindButtonClickEvent("_CharcterList", _OnClickCharList);
            BindButtonClickEvent("_TotalDealGraph", _OnClickTotalDealGraph);
            // The full-screen touch blocker routes every tap to the phase skip.
            BindButtonClickEvent("_BlockTouch", _OnSkipState);
        }

        void _OnClickedComeBackLobbyButton()
        {
            // 1. ResetCachedWindow
            var appModel = ModelManager.Instance.AppModel;
            // Clearing the cache first means the lobby receives only what
            // _CheckAndReserveAdvLevelPopup adds afterwards.
            appModel.ResetCachedWindows();

            // 2. Adv Level change check
            _CheckAndReserveAdvLevelPopup();
            // 3. Go OutGame
            _GoOutGameScene();
        }

        /// <summary>
        /// Nothing is reset or queued here, so the window cache keeps whatever it already holds,
        /// plus the level-up popup if that applies.
        /// </summary>
        void _OnClickedRetryCurrentStageButton()
        {
            _CheckAndReserveAdvLevelPopup();
            _GoOutGameScene();
        }

        void _OnClickCharList()
        {
            // 1. ResetCachedWindow
            var appModel = ModelManager.Instance.AppModel;
            appModel.ResetCachedWindows();

            // 2. CharacterWindowCreate
            appModel.CachingWindow(new WindowMetaModel { Type = typeof(CharactersPopupController), ApiName = string.Empty, ApiRequest = null });

            // 3. Adv Level change check
            _CheckAndReserveAdvLevelPopup();
            // 4. Go OutGame
            _GoOutGameScene();
        }

        /// <summary>
        /// Only the four navigation buttons lose their handlers, so another tap cannot start a
        /// second scene load. The graph and skip buttons stay bound.
        /// </summary>
        void _GoOutGameScene()
        {
            ClearButtonClickEvent("_ComeBackLobby");
            ClearButtonClickEvent("_RetryCurrentStage");
            ClearButtonClickEvent("_GoNextStage");
            ClearButtonClickEvent("_CharcterList");

            // Additive load: the bridge scene is added on top and this popup is not unloaded here.
            UnityEngine.Application.LoadLevelAdditiveAsync("OutGameBridge");
        }

        void _OnClickTotalDealGraph()
        {
            WindowManager.TryOpenWindow("UI/Popups/TotalDealGraphPopup", out TotalDealGraphPopupController graphPopup);
        }

        void _OnClickedGoNextStage()
        {
            var appModel = ModelManager.Instance.AppModel;
            BattleProto battleProto = null;

            // With an unknown battle id the method returns before touching the window cache or
            // leaving the scene.
            if (!TableManager.Instance.BattleTable.TryGetProto(
                appModel.CurBattleID,
                out battleProto))
            {
                return;
            }

            var worldMapIndex = battleProto.WorldMapIndex;
            var isLastSpot = TableManager
                             .Instance
                             .WorldMapTable
                             .CheckLastSpot(worldMapIndex, battleProto.SpotIndex);
            // If the battle's spot is the last one on its map, the world map opens on the
            // following map; for example, the last spot of map 2 opens map 3.
            if (isLastSpot)
            {
                worldMapIndex += 1;
            }

            // The cache is reset and then given only the world map entry, with no spot
            // highlighted.
            appModel.ResetCachedWindows();
            appModel.CachingWindow(new WorldWindowMetaModel
            {
                Type = typeof(WorldMapPopupController),
                ApiName = string.Empty,
                ApiRequest = null,
                WorldMapIndex = worldMapIndex,
                BattleType = battleProto.BattleType,
                IsHighlightSpot = false,
                HighlightedSpotIndex = 0
            });

            _CheckAndReserveAdvLevelPopup();
            _GoOutGameScene();
        }

        /// <summary>
        /// Only appends an entry and never resets the flag. It must run after any
        /// ResetCachedWindows in the caller, or the entry would be cleared, and each caller here
        /// calls it after resetting.
        /// </summary>
        void _CheckAndReserveAdvLevelPopup()
        {
            var userModel = ModelManager.Instance.UserModel;

            if (userModel.IsAdventurerLevelChanged)
            {
                // Adddition MetaWindowModel For LobbyMain
                var appModel = ModelManager.Instance.AppModel;
                appModel.CachingWindow(new WindowMetaModel
                {
                    Type = typeof(AdventurerLevelUpPopupController),
                    ApiName = string.Empty,
                    ApiRequest = null
                });
            }
        }
        #endregion

        #region Bind Documents
        /// <summary>
        /// The lookup results are ignored, so later code assumes all three labels exist.
        /// </summary>
        void _CachedViews()
        {
            TryFindFirstUIView("_AdvntLevel", out _advntLevel);

            TryFindFirstUIView("_AdvntRewardExp", out _advntRewardExp);

            TryFindFirstUIView("_RewardMoney", out _rewardMoney);
        }

        /// <summary>
        /// Pre-battle party snapshot. It must be set before the window starts, because
        /// _BindPartyHeroes iterates it during start.
        /// </summary>
        public void SetPartyCharIDModelsDict(Dictionary<string, OutGameCharModel> prevPartyDict)
        {
            _prevPartyDict = prevPartyDict;
        }

        /// <summary>
        /// Must be set before the rank phase reads it.
        /// </summary>
        public void SetClearRank(int clearRank)
        {
            _clearRank = clearRank;
        }

        /// <summary>
        /// Must be set before start, because the hero cells copy the character exp and the growth
        /// phase reads the adventurer exp.
        /// </summary>
        public void SetRewardExps(int rewardAdvntExp, int rewardCharExp)
        {
            _rewardAdvntExp = rewardAdvntExp;
            _rewardCharExp = rewardCharExp;
        }

        void _BindDocuments()
        {
            _BindAdventurer();
            _BindRewards();
            _BindPartyHeroes();
        }

        void _BindAdventurer()
        {
            var adventurerModel = ModelManager.Instance.UserModel.BefAdventurerModel;
            // Shows the level from before the battle; the growth phase counts the label up to the
            // current level.
            _advntLevel.text = StringHelper.GetText("Format.Level", adventurerModel.Level);
        }

        void _BindRewards()
        {
            var userModel = ModelManager.Instance.UserModel;

            // The exp label starts at 0 and the money label is left blank; the growth and reward
            // phases fill in the real values.
            _advntRewardExp.text = StringHelper.GetText("Format.RewardExp", 0);
            _rewardMoney.text = string.Empty;

            var items = userModel.RewardItemModels;

            foreach (var it in items)
            {
                var itemCellCtrl
                    = AddTableCell<InGameClearItemCellController>(
                        "_RewardItems",
                        "_ItemModel",
                        it);
                // Kept so the reward phase can start each item cell one by one.
                _rewardItemCellCtrl.Add(itemCellCtrl);
            }

            RefreshTable("_RewardItems");
        }

        void _BindPartyHeroes()
        {
            // Each party member from the pre-battle snapshot gets a grid cell bound to its old
            // model and the shared character exp reward.
            foreach (var pair in _prevPartyDict)
            {
                var charModel = pair.Value;
                var heroCellController
                    = AddGridCell<InGameClearHeroCellController>(
                        "_Heroes",
                        "_CharModel",
                        charModel);

                heroCellController.BindCharModel(charModel);
                heroCellController.BindViewControll();
                heroCellController.SetRewardCharExp(_rewardCharExp);
                _partyHeroCellCtrl.Add(heroCellController);
            }

            RefreshGrid("_Heroes");
            // The grid stays disabled until the growth phase reveals it.
            ChangeWidgetEnable("_Heroes", false);
        }
        #endregion

        #region Presentation
        /// <summary>
        /// ContextMenu also lets the presentation be rerun from the Unity inspector.
        /// </summary>
        [ContextMenu("START_PRESENTATION")]
        void _StartPresentation()
        {
            // OnStart reaches the default branch of _ChangeNextState, which starts the rank phase.
            _popupState = PopupState.OnStart;

            // All four groups are rewound and hidden so that each phase reveals only its own
            // group.
            _PrepareMRTweenersInGroup("_RankGroup");
            _PrepareMRTweenersInGroup("_GrowthGroup");
            _PrepareMRTweenersInGroup("_RewardGroup");
            _PrepareMRTweenersInGroup("_NavigationGroup");
            ChangeWidgetEnable("_RankGroup", false);
            ChangeWidgetEnable("_GrowthGroup", false);
            ChangeWidgetEnable("_RewardGroup", false);
            ChangeWidgetEnable("_NavigationGroup", false);

            _ChangeNextState();
        }

        void _ChangeNextState()
        {
            // After the last phase, further calls do nothing.
            if (_popupState == PopupState.PresentationEnded)
            {
                return;
            }

            // The next state is set before its coroutine starts, so a skip during that phase sees
            // the right state. Starting by name lets StopCoroutine(string) stop it later.
            switch (_popupState)
            {
                case PopupState.RankPresentation:
                    _popupState = PopupState.GrowthPresentation;
                    StartCoroutine("_AsyncPresentationGrowth");
                    break;
                case PopupState.GrowthPresentation:
                    _popupState = PopupState.RewardPresentation;
                    StartCoroutine("_AsyncPresentationReward");
                    break;
                case PopupState.RewardPresentation:
                    _popupState = PopupState.CommonPresentation;
                    StartCoroutine("_AsyncPresentationCommon");
                    break;
                case PopupState.CommonPresentation:
                    _popupState = PopupState.PresentationEnded;
                    break;
                default:
                    _popupState = PopupState.RankPresentation;
                    StartCoroutine("_AsyncPresentationRank");
                    break;
            }
        }

        void _OnSkipState()
        {
            // OnStart, CommonPresentation and PresentationEnded ignore taps.
            switch (_popupState)
            {
                case PopupState.OnStart:
                    break;
                case PopupState.RankPresentation:
                    _SkipRankPresentation();
                    break;
                case PopupState.GrowthPresentation:
                    _SkipGrowthPresentation();
                    break;
                case PopupState.RewardPresentation:
                    _SkipRewardsPresentation();
                    break;
            }
        }

        #region Common tween group process
        /// <summary>
        /// Returns the MRTweeners under the named view whose tweenGroup equals 10, or an empty list
        /// when the view is not found.
        /// </summary>
        List<MRTweener> _GetCommonPresentationTweeners(string widgetName)
        {
            UIView cachedObject;
            if (!TryFindFirstUIView(widgetName, out cachedObject))
            {
                return new List<MRTweener>();
            }

            var tweeners = cachedObject.transform.GetComponentsInChildren<MRTweener>().ToList();

            if (0 < tweeners.Count)
            {
                tweeners.RemoveAll(tweener => tweener.tweenGroup != 10);
                return tweeners;
            }

            return new List<MRTweener>();
        }

        void _PlayMRTweenersInGroup(string groupName)
        {
            var mrTweeners = _GetCommonPresentationTweeners(groupName);

            foreach (var tw in mrTweeners)
            {
                tw.enabled = true;
                // Each tweener is enabled, rewound and played from its start values.
                tw.ResetToBeginning();
                tw.PlayForward();
            }
        }

        void _PrepareMRTweenersInGroup(string groupName)
        {
            var mrTweeners = _GetCommonPresentationTweeners(groupName);

            foreach (var tw in mrTweeners)
            {
                // Each tweener is rewound and disabled so it rests at its start values until
                // played.
                tw.ResetToBeginning();
                tw.enabled = false;
            }
        }
        #endregion

        #region Present Rank
        IEnumerator _AsyncPresentationRank()
        {
            _timeSpan = 0.1f;
            // This first quarter-second wait is fixed and not shortened by a skip.
            yield return new WaitForSeconds(0.25f);

            ChangeWidgetEnable("_RankGroup", true);
            _PlayMRTweenersInGroup("_RankGroup");

            UIWidget _rankStarEffect = null;
            if (TryFindFirstUIView("_RankEffect", out _rankStarEffect))
            {
                _rankStarEffect.gameObject.SetActive(false);
            }

            List<UIWidget> _rankStarBgs = new List<UIWidget>();
            // Looks up _RankStar1 to _RankStar3 and skips any that are not found.
            for (int i = 0; i < 3; i++)
            {
                UIWidget _rankStarBg = null;

                if (TryFindFirstUIView(string.Format("_RankStar{0}", (i + 1)), out _rankStarBg))
                {
                    _rankStarBgs.Add(_rankStarBg);
                }
            }

            yield return new WaitForSeconds(_timeSpan * 5);
            int idx = 0;

            foreach (var bg in _rankStarBgs)
            {
                // Each star background is cloned under the _RankEffect transform and placed at its
                // origin.
                Transform newStarTransform = CloningHelper.Clone(bg.transform, _rankStarEffect.transform);
                newStarTransform.localPosition = Vector3.zero;

                newStarTransform.gameObject.SetActive(true);

                yield return new WaitForSeconds(_timeSpan * 5);

                // Pre-increment: with a clear rank of 2, the loop breaks after the second clone,
                // so the third star is never cloned.
                if (++idx >= _clearRank)
                {
                    break;
                }
            }

            _ChangeNextState();
        }

        /// <summary>
        /// Only zeroes the remaining waits. A wait already in progress finishes as created, and the
        /// coroutine itself still advances the state.
        /// </summary>
        void _SkipRankPresentation()
        {
            _timeSpan = 0.0f;
        }
        #endregion

        #region Present Growth
        /// <summary>
        /// These tweeners are cached when the growth coroutine starts, which runs up to its first
        /// yield at once, so they are set before any growth skip can use them.
        /// </summary>
        void _CacheAdvntPresentationComponents()
        {
            _levelLabelTweener = _advntLevel.GetComponent<MRTweener>();
            _rewardExpTweener = _advntRewardExp.GetComponent<MRTweener>();
        }

        IEnumerator _AsyncPresentationGrowth()
        {
            _timeSpan = 0.1f;

            _CacheAdvntPresentationComponents();

            ChangeWidgetEnable("_GrowthGroup", true);
            _PlayMRTweenersInGroup("_GrowthGroup");

            _advntRewardExp.text = string.Empty;

            // The hero grid is hidden for the first second while the group tweens play, then
            // shown.
            UIGrid grid;
            if (TryFindFirstUIView("_Heroes", out grid))
            {
                grid.gameObject.SetActive(false);
            }

            var userModel = ModelManager.Instance.UserModel;
            var prevAdvnt = userModel.BefAdventurerModel;
            var curAdvnt = userModel.AdventurerModel;
            // Levels gained in the battle; for example, level 3 to level 6 gives 3.
            int levelUpCount = curAdvnt.Level - prevAdvnt.Level;

            float totalDuration = AppConfig.Instance.ExpPTTime;
            float leveUpDuration = AppConfig.Instance.LevelUpPTTime;
            Vector3 bounceScale = AppConfig.Instance.BounceScale;

            yield return new WaitForSeconds(1.0f);

            if (TryFindFirstUIView("_Heroes", out grid))
            {
                grid.gameObject.SetActive(true);
            }


            _rewardExpTweener.duration = totalDuration;
            _levelLabelTweener.duration = leveUpDuration;

            int tweenCount = 1;
            int expPercent = prevAdvnt.ExpPercent;

            // Sets up the exp label tween with a start of 0, the adventurer exp reward and the
            // reward format. It runs over the full exp time alongside the level bounces.
            _rewardExpTweener.SetTweenLabel(
                0,
                _rewardAdvntExp,
                StringHelper.GetText("Format.RewardExp"));
            _rewardExpTweener.ResetToBeginning();
            _rewardExpTweener.PlayForward();

            if (levelUpCount > 0)
            {
                // Bounces the label once per level from +1 up to levelUpCount. For example,
                // going from level 3 to 6 shows 4, 5 and then 6.
                while (tweenCount <= levelUpCount)
                {
                    _advntLevel.text = StringHelper.GetText("Format.Level", prevAdvnt.Level + tweenCount);

                    _levelLabelTweener.SetTweenScale(Vector3.one, bounceScale);
                    _levelLabelTweener.ResetToBeginning();
                    _levelLabelTweener.PlayForward();

                    // Each level bounce waits one level-up duration, so three levels take three
                    // times LevelUpPTTime.
                    yield return new WaitForSeconds(_levelLabelTweener.duration);

                    expPercent = 0;
                    tweenCount++;
                }
            }
            else
            {
                // With no level gained, the coroutine waits the whole exp time instead.
                yield return new WaitForSeconds(totalDuration);
            }

            // Hero cells start only after the level bounces or the exp wait, then one more exp
            // time passes before the reward phase.
            foreach (var heroCell in _partyHeroCellCtrl)
                heroCell.StartPresentation();

            yield return new WaitForSeconds(totalDuration);

            _ChangeNextState();
        }

        void _SkipGrowthPresentation()
        {
            // The coroutine is stopped first so it cannot advance the state a second time. The
            // advance then starts the reward coroutine at once.
            StopCoroutine("_AsyncPresentationGrowth");
            _ChangeNextState();

            UIGrid grid;
            if (TryFindFirstUIView("_Heroes", out grid))
            {
                grid.gameObject.SetActive(true);
            }

            var growthMRTweenerList = _GetCommonPresentationTweeners("_GrowthGroup");

            var curAdvnt = ModelManager.Instance.UserModel.AdventurerModel;
            // The labels jump to the final level and the full exp reward.
            _advntLevel.text = StringHelper.GetText("Format.Level", curAdvnt.Level);
            _advntRewardExp.text = StringHelper.GetText("Format.RewardExp", _rewardAdvntExp);
            _rewardExpTweener.ResetToBeginning();
            _rewardExpTweener.PlayForward();

            // Hero cells finish over the shorter configured skip time.
            foreach (var heroCell in _partyHeroCellCtrl)
                heroCell.SkipPresentation(AppConfig.Instance.ExpPTSkipTime);
        }
        #endregion

        #region Present Reward
        void _CacheCommonRewardsPresentationComponents()
        {
            // Cached before the reward coroutine's first yield, so the reward skip can use it.
            _rewardMoneyTweener = _rewardMoney.GetComponent<MRTweener>();
        }

        IEnumerator _AsyncPresentationReward()
        {
            ChangeWidgetEnable("_RewardGroup", true);
            _PlayMRTweenersInGroup("_RewardGroup");

            // Money is blanked and the item table hidden until the money icon tween has finished.
            _rewardMoney.text = string.Empty;

            UITable table;
            if (TryFindFirstUIView("_RewardItems", out table))
            {
                table.gameObject.SetActive(false);
            }

            _CacheCommonRewardsPresentationComponents();

            // Defaults to 1 s. If _MoneyTweenIcon has an MRTweener, the wait is its delay plus
            // duration; for example, 0.3 plus 0.5 gives 0.8 s.
            var moneyShowDelay = 1f;

            UIView tweenIcon;
            if (TryFindFirstUIView("_MoneyTweenIcon", out tweenIcon))
            {
                var moneyIconTweener = tweenIcon.GetComponent<MRTweener>();
                if (null != moneyIconTweener)
                {
                    moneyShowDelay = moneyIconTweener.delay + moneyIconTweener.duration;
                }
            }

            yield return new WaitForSeconds(moneyShowDelay);
            if (TryFindFirstUIView("_RewardItems", out table))
            {
                table.gameObject.SetActive(true);
            }

            float moneyCountDuration = AppConfig.Instance.ExpPTTime;
            float itemOpenGap = AppConfig.Instance.ItemPTTime;

            _rewardMoneyTweener.duration = AppConfig.Instance.ExpPTTime;
            // The money label tween starts at 0 and ends at the user's money change, with the plus
            // format, over ExpPTTime.
            _rewardMoneyTweener.SetTweenLabel(
                0,
                ModelManager.Instance.UserModel.GetMoneyChange(),
                StringHelper.GetText("Format.Plus"));
            _rewardMoneyTweener.ResetToBeginning();
            _rewardMoneyTweener.PlayForward();

            // Waits one frame before the item cells start opening.
            yield return null;

            foreach (var eachItem in _rewardItemCellCtrl)
            {
                eachItem.StartPresentation();
                // The items open itemOpenGap apart; for example, 4 items with a 0.2 s gap take 0.8
                // s.
                yield return new WaitForSeconds(itemOpenGap);
            }

            _ChangeNextState();
        }

        void _SkipRewardsPresentation()
        {
            StopCoroutine("_AsyncPresentationReward");
            // Advancing here starts the navigation phase at once.
            _ChangeNextState();

            var moneyGap = ModelManager.Instance.UserModel.GetMoneyChange();
            _rewardMoney.text = StringHelper.GetText("Format.Plus", moneyGap);

            UITable table;
            if (TryFindFirstUIView("_RewardItems", out table))
            {
                table.gameObject.SetActive(true);
            }

            _rewardMoneyTweener.duration = AppConfig.Instance.ExpPTSkipTime;

            // Calls StartPresentation on every cell, including ones the coroutine had already
            // started.
            foreach (var eachItem in _rewardItemCellCtrl)
            {
                eachItem.StartPresentation();
            }
        }
        #endregion

        #region Common
        IEnumerator _AsyncPresentationCommon()
        {
            ChangeWidgetEnable("_NavigationGroup", true);
            _PlayMRTweenersInGroup("_NavigationGroup");

            // One frame after the navigation group appears, the state becomes PresentationEnded.
            yield return null;

            _ChangeNextState();
        }

        void _SkipCommonPresentation()
        {
            //Do Nothing
        }
        #endregion
        #endregion
    }
}
