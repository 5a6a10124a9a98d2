/*
 * Runs the search purchase screen: one search cell per configured document, a buy request to the
 * server, an animated battle scene, then a result popup. _OnAwake binds each cell's buy button to
 * _RequestSearchBuy for its search ID. A reply carrying search_rewards starts _PlayResult, which
 * locks the screen, sets up the enemies and reward box from per-search config, plays the hero
 * walking in and both enemies dying, then passes the raw reward data to _TryShowResult. The
 * popup's buttons call _ResetResultPlay to restore the idle screen, and its buy button repeats the
 * request. While the window is enabled, a session listener on "search" data refreshes the cells.
 */
using System.Collections;
using System.Collections.Generic;
using Telreto.ProjectD.Framework.Api;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Content.Controllers;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Models;
using UnityEngine;
using Telreto.UI;

namespace Telreto.ProjectD.Content.Controllers
{
    public partial class SearchPopupController : WindowController
    {
        /// <summary>
        /// Resource paths passed to WindowManager.TryOpenWindow: one for a single reward, one for
        /// several rewards.
        /// </summary>
        private const string SEARCH_SINGLE_RESULT_POPUP_PATH = "UI/Popups/SearchSingleResultPopup";
        private const string SEARCH_MULTI_RESULT_POPUP_PATH = "UI/Popups/SearchMultiResultPopup";

        /// <summary>
        /// Skeleton animations of the hero and the two enemies. They are found once in _OnAwake and
        /// reused by every result play and reset.
        /// </summary>
        private SkeletonAnimation _charAni;
        /// <summary>
        /// The hero's resting position. The scene moves the hero 780 units right; _ResetResultPlay
        /// and _OnDisable both put it back here.
        /// </summary>
        private Vector3 _charOriginPos;
        private SkeletonAnimation _mon1Ani;
        private SkeletonAnimation _mon2Ani;
        private MRTweener _searchCoverTweer;
        /// <summary>
        /// Enemy model bound to both enemy documents for the current result.
        /// </summary>
        private OutGameCharModel _enemyModel;

        protected override WindowType WindowType
        {
            get { return WindowType.FULLSIZE; }
        }

        protected override void _OnAwake()
        {
            base._OnAwake();

            // These fields must be cached before any result plays, because _PlayResult and
            // _ResetResultPlay use them without looking them up again.
            _CachingAni();
            _CachingTweener();

            // The lock cover and the battle scene start hidden and are shown only while a result
            // plays.
            HideWidget("_LockCover");
            HideWidget("_Actor");

            Dictionary<string, string> searchDocNameConfig = AppConfig.Instance.SearchDocName;
            // The config keys are search IDs and the values are the document names of their cells.
            // A document that is not found in this window is skipped.
            foreach (KeyValuePair<string, string> pair in searchDocNameConfig)
            {
                SearchCellController cellController;
                if (_TryAddCellController(pair.Value, out cellController))
                {
                    // Copied to a local so each button's closure keeps its own search ID.
                    string searchID = pair.Key;
                    cellController.BindSearchID(pair.Key);
                    cellController.BindButtonClickEvent("_SearchBuyButton", () =>
                    {
                        _RequestSearchBuy(searchID);
                    });
                }
            }
        }

        private void _CachingAni()
        {
            UIWidget widget;
            // The start position is read only when the hero view is found. Any animation field
            // whose view is missing stays null.
            if (TryFindFirstUIView("_Char", "Body", out widget))
            {
                _charAni = widget.GetComponent<SkeletonAnimation>();
                _charOriginPos = _charAni.transform.localPosition;
            }
            if (TryFindFirstUIView("_Mon1", "Body", out widget))
                _mon1Ani = widget.GetComponent<SkeletonAnimation>();

            if (TryFindFirstUIView("_Mon2", "Body", out widget))
                _mon2Ani = widget.GetComponent<SkeletonAnimation>();
        }

        private void _CachingTweener()
        {
            UIPanel searchCoverPanel;
            if (TryFindFirstUIView("_SearchCover", out searchCoverPanel))
                _searchCoverTweer = searchCoverPanel.GetComponent<MRTweener>();
        }

        #region WindowController

        protected override void _OnEnable()
        {
            // Changes under the "search" session key redraw the cells while the window is enabled.
            // _OnDisable removes the same handler.
            ApiManager.RegisterToSession(SessionType.OutGame, _OnChangedSearch, "search");
            _Refresh();
        }

        protected override void _OnDisable()
        {
            ApiManager.UnregisterFromSession(_OnChangedSearch);


            // Puts the hero back in case the window was disabled partway through a result play.
            _charAni.transform.localPosition = _charOriginPos;
        }

        #endregion

        #region DataChanged

        /// <summary>
        /// Both data snapshots are ignored; any change simply refreshes every cell.
        /// </summary>
        private void _OnChangedSearch(Dictionary<string, object> prevData, Dictionary<string, object> curData)
        {
            _Refresh();
        }

        #endregion

        #region UIWidget

        private void _Refresh()
        {
            Dictionary<string, string> searchDocNameConfig = AppConfig.Instance.SearchDocName;
            foreach (KeyValuePair<string, string> pair in searchDocNameConfig)
            {
                SearchCellController cellController;
                // _TryAddCellController returns the controller already added in _OnAwake, so this
                // only finds it again.
                if (_TryAddCellController(pair.Value, out cellController))
                    cellController.Refresh();
            }
        }

        #endregion

        #region Search

        private void _RequestSearchBuy(string searchID)
        { 
            var postData = new Dictionary<string, object>();
            // The server receives the ID under "search_id". On success, the reply's
            // "search_rewards" value is passed on without parsing.
            postData["search_id"] = searchID;

            ApiManager.Instance.CallApi
            (
                "search.buy", postData,
                (Dictionary<string, object> data) =>
                {
                    // A reply without search_rewards starts nothing, so the screen stays idle.
                    if (data.ContainsKey("search_rewards"))
                        StartCoroutine(_PlayResult(searchID, data["search_rewards"]));
                },
                (int code, string msg, Dictionary<string, object> param) =>
                {
                    ApiErrorHelper.TryProcessError(WindowManager, code, msg, param);
                }
            );
        }

        #endregion

        #region Result

        private IEnumerator _SetActors(string searchID, object searchRewardObject)
        {
            TableManager tableManager = TableManager.Instance;
            CharacterTable charTable = tableManager.CharacterTable;

            // Per-search settings are read from config by search ID with no check that the entry
            // exists.
            string charID = AppConfig.Instance.SearchEnemyID[searchID];
            Vector3 charScale = AppConfig.Instance.SearchEnemyScale[searchID];

            // Both enemies show the same model at the same scale. If the model lookup fails, they
            // keep whatever they showed before.
            if (charTable.TryGetUnColleagueCharModel(charID, out _enemyModel))
            {
                BindDocument("_Mon2", _enemyModel);
                _mon2Ani.transform.localScale = charScale;
                BindDocument("_Mon1", _enemyModel);
                _mon1Ani.transform.localScale = charScale;
            }

            UISprite boxIcon;
            if (TryFindFirstUIView("_RewardBox", out boxIcon))
                boxIcon.spriteName = AppConfig.Instance.SearchBoxIconName[searchID];

            // A zero-second wait still yields, so the caller resumes on a later frame.
            yield return new WaitForSeconds(0.0f);
        }

        private IEnumerator _PlayResult(string searchID, object searchRewardObject)
        {
            // The cover, the hidden search groups and the disabled close button stay in place
            // until _ResetResultPlay undoes them.
            ShowWidget("_LockCover");
            ShowWidget("_Actor");

            HideWidget("_NormalSingle");
            HideWidget("_NormalMulti");
            HideWidget("_PremiumSingle");
            HideWidget("_PremiumMulti");

            SetButtonEnabled("_CloseButton", false, true);
            // The HUD depth is switched for the scene and switched back just before the result
            // popup opens.
            WindowManager.SetOutGameHudDepth(this, false);
            
            yield return StartCoroutine(_SetActors(searchID, searchRewardObject));

            if (_searchCoverTweer != null)
            {
                // When its tweener exists, the cover fades from alpha 1 to 0.
                _searchCoverTweer.SetTweenAlpha(1.0f, 0.0f);
                _searchCoverTweer.ResetToBeginning();
                _searchCoverTweer.PlayForward();

                yield return new WaitForSeconds(0.0f);
            }

            // From here: the hero walks 780 units right over 2.1 s. The first enemy dies at 0.7 s
            // and the second at 1.4 s. The hero switches to its clearing animation at 2.1 s, and
            // the popup opens at 2.8 s.
            yield return new WaitForSeconds(0.5f);
            
            MRTweener tweener = _charAni.GetComponent<MRTweener>();
            Vector3 pos = _charAni.transform.localPosition;
            Vector3 targetPos = pos;
            targetPos.x += 780;
            tweener.duration = 2.1f;
            tweener.SetTweenPosition(pos, targetPos);
            tweener.ResetToBeginning();
            tweener.PlayForward();

            // The walk animation loops for the whole move.
            _charAni.state.SetAnimation(0, "human_onehanded_moving_1", true);

            yield return new WaitForSeconds(0.7f);

            string dyingAni = AppConfig.Instance.SearchEnemyDyingAniName[searchID];
            string deadAni = AppConfig.Instance.SearchEnemyDeadAniName[searchID];
            string dieSound = AppConfig.Instance.SearchEnemyDieSound[searchID];

            // The dying clip plays once, and the dead clip is queued to follow it on the same
            // track with no delay.
            _mon1Ani.state.SetAnimation(0, dyingAni, false);
            _mon1Ani.state.AddAnimation(0, deadAni, false, 0.0f);

            ObjectEventManager.RaiseEvent(new SoundPlayObjectEvent(dieSound, 0.0f));

            GameObject effect;
            if (ResourceManager.Instance.TryLoadPrefab("hit_explosion", out effect))
            {
                // A copy of the hit effect is made for the first enemy and given the hero's
                // sorting order when both have a setter. It is raised 100 units and destroyed
                // after 0.7 s, which matches the wait before the second hit.
                Transform newEffect = CloningHelper.Clone(_mon1Ani.transform, effect.transform);
                SortingLayerSetter targetLayer = _charAni.GetComponent<SortingLayerSetter>();
                SortingLayerSetter effectLayer = newEffect.GetComponent<SortingLayerSetter>();
                if (targetLayer != null && effectLayer != null)
                {
                    effectLayer.SortingOrder = targetLayer.SortingOrder;
                }

                Vector3 localPos = newEffect.transform.localPosition;
                localPos.y += 100.0f;
                newEffect.transform.localPosition = localPos;

                Destroy(newEffect.gameObject, 0.7f);
            }

            yield return new WaitForSeconds(0.7f);

            _mon2Ani.state.SetAnimation(0, dyingAni, false);
            _mon2Ani.state.AddAnimation(0, deadAni, false, 0.0f);

            ObjectEventManager.RaiseEvent(new SoundPlayObjectEvent(dieSound, 0.0f));

            // effect is non-null only when the prefab loaded above, so the second hit reuses it
            // without loading again.
            if (effect != null)
            {
                Transform newEffect = CloningHelper.Clone(_mon2Ani.transform, effect.transform);
                SortingLayerSetter targetLayer = _charAni.GetComponent<SortingLayerSetter>();
                SortingLayerSetter effectLayer = newEffect.GetComponent<SortingLayerSetter>();
                if (targetLayer != null && effectLayer != null)
                {
                    effectLayer.SortingOrder = targetLayer.SortingOrder;
                }

                Vector3 localPos = newEffect.transform.localPosition;
                localPos.y += 100.0f;
                newEffect.transform.localPosition = localPos;

                Destroy(newEffect.gameObject, 0.7f);
            }

            yield return new WaitForSeconds(0.7f);

            _charAni.state.SetAnimation(0, "human_common_clearing_1", true);

            yield return new WaitForSeconds(0.7f);
            
            WindowManager.SetOutGameHudDepth(this, true);
            // When the popup cannot be shown, the screen goes straight back to idle, since no
            // popup button exists to do it.
            if (!_TryShowResult(searchID, searchRewardObject))
                _ResetResultPlay();
        }

        private void _ResetResultPlay()
        {
            // Returns the scene objects to their start state, brings back the search groups and
            // the close button, and refreshes the cells so they show the data after the purchase.
            _searchCoverTweer.ResetToBeginning();

            _charAni.transform.localPosition = _charOriginPos;
            _charAni.Reset();
            _charAni.state.SetAnimation(0, "human_onehanded_waiting_1", true);

            _mon1Ani.Reset();
            _mon2Ani.Reset();

            HideWidget("_LockCover");
            HideWidget("_Actor");

            ShowWidget("_NormalSingle");
            ShowWidget("_NormalMulti");
            ShowWidget("_PremiumSingle");
            ShowWidget("_PremiumMulti");

            _Refresh();

            SetButtonEnabled("_CloseButton", true, true);
        }

        /// <summary>
        /// Returns false when the data is not a dictionary or has no rewards list; the out values
        /// then keep their defaults. Missing bonus keys leave an empty ID and 0.
        /// </summary>
        private bool _TryParseRewardDataToDict(object searchRewardObject, out List<object> rewards, out string bonusItemID, out int bonusItemAmount)
        {
            rewards = null;
            bonusItemID = string.Empty;
            bonusItemAmount = 0;

            var dictRewards = searchRewardObject as Dictionary<string, object>;
            if (dictRewards == null)
                return false;

            if (dictRewards.ContainsKey("rewards"))
                rewards = dictRewards["rewards"] as List<object>;

            if (dictRewards.ContainsKey("bonus_reward_id"))
                bonusItemID = dictRewards["bonus_reward_id"] as string;

            // Convert.ToInt32 accepts any boxed numeric type, so a long 5 from parsed data becomes
            // 5.
            if (dictRewards.ContainsKey("bonus_reward_amount"))
                bonusItemAmount = System.Convert.ToInt32(dictRewards["bonus_reward_amount"]);

            if (rewards == null)
                return false;

            return true;
        }

        /// <summary>
        /// One reward opens the single result popup, any other count the multi result popup, with
        /// the bonus item set and the reveal played. Returns false when the data does not parse or
        /// the popup cannot be opened. The popup's close button closes it and puts this window back
        /// to idle; its buy button does the same and buys the same search again.
        /// </summary>
        private bool _TryShowResult(string searchID, object searchRewardObject)
        {
            List<object> rewards;
            string bonusItemID;
            int bonusItemAmount;
            if (!_TryParseRewardDataToDict(searchRewardObject, out rewards, out bonusItemID, out bonusItemAmount))
                return false;

            string charID;
            string itemID;
            int amount;
            // An empty reward list falls through to the multi popup, which then shows an empty
            // grid.
            if (rewards.Count == 1)
            {
                SearchSingleResultPopupContoller singlePopup;
                if (!WindowManager.TryOpenWindow(SEARCH_SINGLE_RESULT_POPUP_PATH, out singlePopup))
                    return false;

                singlePopup.BindSearchID(searchID);
                _ParseReward(rewards[0], out charID, out itemID, out amount);
                singlePopup.SetReward(charID, itemID, amount);
                singlePopup.SetBonusItem(bonusItemID, bonusItemAmount);
                // Buy-again closes the popup and resets the screen before sending the next
                // request, so the new scene starts from idle.
                singlePopup.BindButtonsEvent(
                    () => { singlePopup.CloseWindow(); _ResetResultPlay(); _RequestSearchBuy(searchID); },
                    () => { singlePopup.CloseWindow(); _ResetResultPlay(); });
                singlePopup.PlayReward();
                return true;
            }

            SearchMultiResultPopupController multiPopup;
            if (!WindowManager.TryOpenWindow(SEARCH_MULTI_RESULT_POPUP_PATH, out multiPopup))
                return false;

            multiPopup.BindSearchID(searchID);
            // Clearing first drops cells left over from any earlier result.
            multiPopup.ClearRewardItems();
            foreach (object rewardObject in rewards)
            {
                _ParseReward(rewardObject, out charID, out itemID, out amount);
                multiPopup.AddReward(charID, itemID, amount);
            }
            // The grid is laid out once, after all cells are added.
            multiPopup.RefreshRewardItems();
            multiPopup.SetBonusItem(bonusItemID, bonusItemAmount);
            multiPopup.BindButtonsEvent(
                () => { multiPopup.CloseWindow(); _ResetResultPlay(); _RequestSearchBuy(searchID); },
                () => { multiPopup.CloseWindow(); _ResetResultPlay(); });
            multiPopup.PlayReward();
            return true;
        }

        /// <summary>
        /// A reward entry is {"char_id", "item_id", "amount"}: a character alone, an item alone, or
        /// an item that belongs to a character (its memory). Absent keys give an empty ID and 1.
        /// </summary>
        private void _ParseReward(object rewardObject, out string charID, out string itemID, out int amount)
        {
            charID = string.Empty;
            itemID = string.Empty;
            amount = 1;

            // Anything that is not a dictionary yields the defaults. A non-string ID value becomes
            // null through the as cast.
            var dictReward = rewardObject as Dictionary<string, object>;
            if (dictReward == null)
                return;

            if (dictReward.ContainsKey("char_id"))
                charID = dictReward["char_id"] as string;

            if (dictReward.ContainsKey("item_id"))
                itemID = dictReward["item_id"] as string;

            if (dictReward.ContainsKey("amount"))
                amount = System.Convert.ToInt32(dictReward["amount"]);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Finds the widget for doc and returns its SearchCellController, adding one on first use
        /// so later calls get the same controller. Returns false only when the widget is not found.
        /// </summary>
        private bool _TryAddCellController(string doc, out SearchCellController cellController)
        {
            cellController = null;
            UIWidget widget;
            if (!TryFindFirstUIView(doc, out widget))
                return false;

            cellController = widget.gameObject.GetComponent<SearchCellController>();
            if (cellController != null)
                return true;

            cellController = widget.gameObject.AddComponent<SearchCellController>();
            return true;
        }

        #endregion
    }
}
