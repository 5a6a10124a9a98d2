/*
 * Shows the rewards of one search purchase as a grid of reward cells and reveals them one at a
 * time. The caller fills it in this order: BindSearchID, ClearRewardItems, one AddReward per
 * reward, RefreshRewardItems, SetBonusItem, BindButtonsEvent, then PlayReward. The _cells list
 * mirrors the grid cells added since the last clear, and both the timed reveal and the skip walk
 * through it. Skipping or closing stops the reveal coroutine; skipping also forces every tweener
 * to its end and shows the final buttons.
 */
using System.Collections;
using System.Collections.Generic;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Models;
using UnityEngine;
using Telreto.UI;

namespace Telreto.ProjectD.Content.Controllers
{
    public class SearchMultiResultPopupController : WindowController
    {
        /// <summary>
        /// Cells in the order AddReward created them. ClearRewardItems empties this list together
        /// with the grid, so the reveal only touches cells of the current result.
        /// </summary>
        private List<SearchRewardCellController> _cells = new List<SearchRewardCellController>();

        protected override void _OnAwake()
        {
            base._OnAwake();

            // BindButtonsEvent later clears the close binding and replaces it with the caller's
            // callback. The skip binding made here stays.
            BindButtonClickEvent("_CloseButton", CloseWindow);
            BindButtonClickEvent("_SkipButton", _SkipResult);
        }

        #region AUI Ctrl 함수

        public void BindSearchID(string searchID)
        {
            UserModel userModel = ModelManager.Instance.UserModel;
            Dictionary<string, SearchModel> searchIDModelDict = userModel.SearchIDModelDict;
            // A search ID with no model in the user's dictionary leaves the _Search document
            // unbound.
            if (searchIDModelDict.ContainsKey(searchID))
                BindDocument("_Search", searchIDModelDict[searchID]);
        }

        public void ClearRewardItems()
        {
            ClearGridCell("_SearchReward");
            _cells.Clear();
        }

        public void RefreshRewardItems()
        {
            RefreshGrid("_SearchReward");
        }

        public void AddReward(string charID, string itemID, int amount)
        {
            SearchRewardCellController resultController = AddGridCell<SearchRewardCellController>("_SearchReward");
            _cells.Add(resultController);
            // A null or empty item ID marks a character reward. Otherwise the item is shown, and
            // charID is passed along so the cell still records the character the item belongs to.
            if (string.IsNullOrEmpty(itemID))
                resultController.SetRewardChar(charID);
            else
                resultController.SetRewardItem(itemID, charID);
            // Counts of 1 or less show no number, so a single item shows just its icon. An amount
            // of 3 shows "3".
            if (amount > 1)
                resultController.SetLabel("_SearchResultCount", amount.ToString());
            else
                resultController.SetLabel("_SearchResultCount", string.Empty);

            resultController.BindWindowManager(WindowManager);
        }

        public void SetBonusItem(string itemID, int amount)
        {
            UIView bonusItemGroup;
            // Returns without touching the bonus group when the group is not found or the item ID
            // has no cached model.
            if (!TryFindFirstUIView("_BonusItemGroup", out bonusItemGroup))
                return;

            ItemModel itemModel;
            if (!TableManager.Instance.ItemTable.TryGetCachedItemModel(itemID, out itemModel))
                return;

            // The cell controller is added to the bonus group on the first call and reused after
            // that. UnbindDocuments clears what an earlier result bound before the new item is
            // set.
            SearchRewardCellController bonusCellController = bonusItemGroup.gameObject.GetComponent<SearchRewardCellController>();
            if (bonusCellController == null)
            {
                bonusCellController = bonusItemGroup.gameObject.AddComponent<SearchRewardCellController>();
                bonusCellController.BindWindowManager(WindowManager);
            }

            bonusCellController.UnbindDocuments();
            bonusCellController.SetRewardItem(itemID);

            string itemName = string.Empty;
            // When the item has no name text, the label keeps its previous text.
            if (TableManager.Instance.TextTable.TryGetItemName(itemID, out itemName))
                SetLabel("_BonusResultLabel", StringHelper.GetText("Search.BonusMessage", itemName, amount));
        }

        private void _SkipResult()
        {
            // The reveal is stopped first so it cannot hide or replay cells after they are forced
            // to their final state.
            StopAllCoroutines();

            foreach (SearchRewardCellController cell in _cells)
            {
                cell.gameObject.SetActive(true);

                MRTweener tweener = cell.gameObject.GetComponent<MRTweener>();
                // Sampling at 1.0 puts each cell's tween at its end state at once.
                tweener.Sample(1.0f, true);
            }
            // The grid is laid out again because the cells were just activated.
            RefreshGrid("_SearchReward");

            // Then every tweener under the popup, the cells' own tweeners included, is sampled at
            // its end as well.
            MRTweener[] tweeners = gameObject.GetComponentsInChildren<MRTweener>();
            foreach (MRTweener tweener in tweeners)
                tweener.Sample(1.0f, true);

            ShowWidget("_BonusGroup");
            ShowWidget("_CloseButton");
            ShowWidget("_SearchBuyButton");
            HideWidget("_SkipButton");
        }

        #endregion

        #region Reward

        public void PlayReward()
        {
            StartCoroutine(_PlayReward());
        }

        public void BindButtonsEvent(EventDelegate.Callback retryEventCallback, EventDelegate.Callback closeEventCallback)
        {
            ClearButtonClickEvent("_SearchBuyButton");
            ClearButtonClickEvent("_CloseButton");
            BindButtonClickEvent("_SearchBuyButton", retryEventCallback);
            BindButtonClickEvent("_CloseButton", closeEventCallback);
        }

        private IEnumerator _PlayReward()
        {
            ShowWidget("_SkipButton");

            // All cells start hidden so they can appear one by one after the window's own tweens.
            foreach (SearchRewardCellController cell in _cells)
                cell.gameObject.SetActive(false);
            
            HideWidget("_BonusGroup");
            HideWidget("_CloseButton");
            HideWidget("_SearchBuyButton");

            MRTweener[] tweeners = gameObject.GetComponentsInChildren<MRTweener>();
            foreach (MRTweener tweener in tweeners)
            {
                tweener.ResetToBeginning();
                tweener.PlayForward();
            }

            // Timeline: 1 s for the window tweens, then 0.5 s per cell plus any character step,
            // then 0.2 s before the bonus group and 0.2 s before the buttons. With four item cells
            // the buttons appear after 1 + 4×0.5 + 0.4 = 3.4 s.
            yield return new WaitForSeconds(1.0f);

            foreach (SearchRewardCellController cell in _cells)
            {
                // Character cells play the join sound and wait for _PlayCharReward before they
                // appear. These include item cells that carry a character ID.
                if (cell.IsCharCell())
                {
                    var playSEeventObj = new SoundPlayObjectEvent(AppConfig.Instance.CharacterJoinSound, 0.0f);
                    ObjectEventManager.RaiseEvent(playSEeventObj);

                    yield return StartCoroutine(_PlayCharReward(cell.RewardCharID));
                }

                cell.gameObject.SetActive(true);
                // The grid is laid out after each activation so it positions the newly shown cell.
                RefreshGrid("_SearchReward");

                MRTweener tweener = cell.gameObject.GetComponent<MRTweener>();
                tweener.ResetToBeginning();
                tweener.PlayForward();

                yield return new WaitForSeconds(0.5f);
            }

            yield return new WaitForSeconds(0.2f);
            ShowWidget("_BonusGroup");

            yield return new WaitForSeconds(0.2f);
            ShowWidget("_CloseButton");
            ShowWidget("_SearchBuyButton");
            HideWidget("_SkipButton");
        }

        private IEnumerator _PlayCharReward(string charID)
        {
            // Yields once, so a character reward adds one frame before its cell shows.
            yield return null;
        }

        #endregion

        #region WindowController

        public override void CloseWindow()
        {
            // Stops the reveal so it does not keep showing widgets on a closed window.
            StopAllCoroutines();

            base.CloseWindow();
        }

        #endregion
    }
}
