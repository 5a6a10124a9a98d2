/*
 * Fills a quick-battle result popup with a table of reward sets, each holding a grid of item
 * cells, plus a separate grid of bonus items. SetRewards clears and rebuilds both, splits the
 * total exp and the user's money change evenly across the sets, and then raises a dirty flag.
 * LateUpdate sees the flag and repositions the outer "_Rewards" table once. Each background sprite
 * grows by one step for every full row of five items past the first. Its height is computed from a
 * base captured the first time, so repeated calls do not stack growth.
 */
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Tables;
using System.Collections.Generic;
using UnityEngine;

using Debug = UnityEngine.Debug;

namespace Telreto.ProjectD.Content.Controllers
{
    public class BattleQuickResultPopupController : WindowController
    {
        /// <summary>
        /// Height added to the reward background for each extra row of items; only read through
        /// .Value.
        /// </summary>
        private int? _rewardCellBaseHeight = 100;

        /// <summary>
        /// Raised by SetRewards and lowered by LateUpdate after a single reposition, so the table
        /// layout runs once, after all cells have been filled.
        /// </summary>
        private bool _isDirtyTable;
        /// <summary>
        /// The "_Rewards" table, found on first use by _RepositionTable and reused after that.
        /// </summary>
        private UITable _cachedMainTable;

        /// <summary>
        /// Reward background height as first seen; later calls size from this value, not from the
        /// already stretched sprite.
        /// </summary>
        private int? _rewardBgBaseHeight;
        private int? _bonusBgBaseHeight;

        public BattleQuickResultPopupController()
            : base() { }

        protected override void _OnAwake() { }

        protected override void _OnDestroy() { }

        protected override void _OnStartSucceeded()
        {
            BindButtonClickEvent("_OkButton", CloseWindow);
        }

        public void SetRewards(List<object> rewardData, Dictionary<string, object> bonusData, int totalGetExp)
        {
            // A null or empty list divides by 1, so there is no division by zero. Example:
            // totalGetExp 250 over 3 sets gives 83 each, and integer division drops the remainder.
            int rewardCount = (rewardData != null && rewardData.Count > 0) ? rewardData.Count : 1;
            int eachExp = totalGetExp / rewardCount;
            int eachGold = BehaviourSingleton<ModelManager>.Instance.UserModel.GetMoneyChange() / rewardCount;
            int rewardCounter = 0;
            ClearTableCell("_RewardSets");

            if (rewardData != null)
            {
                // The foreach casts each element explicitly, so every element must be a
                // Dictionary<string, object>.
                foreach (Dictionary<string, object> rewardSet in rewardData)
                {
                    rewardCounter++;
                    WindowController aCell = _AddRewardSets(rewardSet);
                    // An empty set still gets a cell, and the empty marker is shown in it instead
                    // of items.
                    if (rewardSet.Count == 0)
                    {
                        aCell.ShowWidget("_QuickRewardEmpty");
                    }
                    else
                    {
                        aCell.HideWidget("_QuickRewardEmpty");
                    }
                    // rewardCounter is incremented first, so set numbers start at 1.
                    aCell.SetLabelWithTextKey("_QuickRewardNum", "QuickBattle.Num", rewardCounter);
                    aCell.SetLabelWithTextKey("_QuickRewardExp", "QuickBattle.GetExp", eachExp);
                    aCell.SetLabelWithTextKey("_QuickRewardMoney", "QuickBattle.GetMoney", eachGold);
                }
            }
            else
            {
                // rewardDatas is null. set empty data
                _AddRewardSets(null);
            }

            RefreshTable("_RewardSets");

            ClearGridCell("_BonusItems");
            // bonusData is iterated directly inside _AddBonusItems, so it must not be null.
            _AddBonusItems(bonusData);
            _isDirtyTable = true;
        }

        private void LateUpdate()
        {
            if (_isDirtyTable == true)
            { 
                _RepositionTable();
                _isDirtyTable = false;
            }
        }

        /// <summary>
        /// Adds one "_RewardSets" cell and puts a "_RewardItems" grid cell in it for each entry
        /// whose value is a dictionary, keyed by item ID. Returns the cell so SetRewards can set
        /// its labels.
        /// </summary>
        private WindowController _AddRewardSets(Dictionary<string, object> rewardSet)
        {
            WindowController rewardSetWindowController = AddTableCell<WindowController>("_RewardSets");

            // rewardSet is null, rewardSet is empty.
            if (rewardSet == null)
            {
                // A null set leaves a blank cell and skips background sizing.
                return rewardSetWindowController;
            }

            foreach (KeyValuePair<string, object> rewardItem in rewardSet)
            {
                Dictionary<string, object> itemData = rewardItem.Value as Dictionary<string, object>;
                if (itemData == null)
                {
                    continue;
                }

                WindowController rewardItemController = rewardSetWindowController.AddGridCell<WindowController>("_RewardItems");
                // The "count" entry must exist and hold a boxed long; unboxing any other type
                // throws.
                long itemCount = (long)itemData["count"];
                string itemID = rewardItem.Key;

                rewardItemController.SetLabel("_RewardItemCount", itemCount.ToString());

                // item model
                ItemModel itemModel = null;
                ItemTable itemTable = BehaviourSingleton<TableManager>.Instance.ItemTable;
                // An unknown item ID keeps its cell with the count label set, but no model is
                // bound and no buttons are wired.
                if (!itemTable.TryGetCachedItemModel(itemID, out itemModel))
                {
                    continue;
                }
                rewardItemController.BindDocument("_ItemModel", itemModel);
                // Press goes to _OnPressItemIcon; both click and press-out go to
                // _OnReleaseItemIcon, so the release handler runs however the press ends.
                rewardItemController.BindButtonPressEvent("_RewardItemButton", this, "_OnPressItemIcon", itemID);
                rewardItemController.BindButtonClickEvent("_RewardItemButton", (MonoBehaviour)this, "_OnReleaseItemIcon", itemID);
                rewardItemController.BindButtonPressOutEvent("_RewardItemButton", this, "_OnReleaseItemIcon", itemID);
            }
            rewardSetWindowController.RefreshGrid("_RewardItems");

            // Counts every entry, skipped ones included, at five per row. With 1–5 entries this is
            // 0, with 6 it is 1, with 11 it is 2; an empty set gives (0-1)/5 = 0 because C#
            // truncates toward zero.
            int extraLineCnt = (rewardSet.Count - 1) / 5;
            UISprite rewardBackSprite = null;
            if (rewardSetWindowController.TryFindFirstUIView<UISprite>("_QuickRewardBack", out rewardBackSprite))
            {
                _rewardBgBaseHeight = _rewardBgBaseHeight ?? rewardBackSprite.height;
                // Example: base 200 and 7 entries give 200 + 1 * 100 = 300.
                rewardBackSprite.height = _rewardBgBaseHeight.Value + extraLineCnt * _rewardCellBaseHeight.Value;
            }
            return rewardSetWindowController;
        }

        /// <summary>
        /// Works like _AddRewardSets, but on this controller's own "_BonusItems" grid and its
        /// "_QuickBonusBack" sprite.
        /// </summary>
        private void _AddBonusItems(Dictionary<string, object> bonusDatas)
        {
            foreach (KeyValuePair<string, object> bonusItem in bonusDatas)
            {
                Dictionary<string, object> itemData = bonusItem.Value as Dictionary<string, object>;
                if (itemData == null)
                {
                    continue;
                }

                WindowController bonusItemController = AddGridCell<WindowController>("_BonusItems");
                long itemCount = (long)itemData["count"];
                string itemID = bonusItem.Key;

                bonusItemController.SetLabel("_BonusItemCount", itemCount.ToString());

                // item model
                ItemModel itemModel = null;
                ItemTable itemTable = BehaviourSingleton<TableManager>.Instance.ItemTable;
                if (!itemTable.TryGetCachedItemModel(itemID, out itemModel))
                {
                    continue;
                }
                bonusItemController.BindDocument("_ItemModel", itemModel);
                bonusItemController.BindButtonPressEvent("_BonusItemButton", this, "_OnPressItemIcon", itemID);
                bonusItemController.BindButtonClickEvent("_BonusItemButton", (MonoBehaviour)this, "_OnReleaseItemIcon", itemID);
                bonusItemController.BindButtonPressOutEvent("_BonusItemButton", this, "_OnReleaseItemIcon", itemID);
            }
            RefreshGrid("_BonusItems");
            int extraLineCnt = (bonusDatas.Count - 1) / 5;
            UISprite bonusBackSprite = null;
            if (TryFindFirstUIView<UISprite>("_QuickBonusBack", out bonusBackSprite))
            {
                _bonusBgBaseHeight = _bonusBgBaseHeight ?? bonusBackSprite.height;
                // The step here is the literal 100, not _rewardCellBaseHeight.
                bonusBackSprite.height = _bonusBgBaseHeight.Value + extraLineCnt * 100;
            }
        }

        /// <summary>
        /// If the table is not found, the cache stays null, so the lookup is tried again on the
        /// next reposition.
        /// </summary>
        private void _RepositionTable()
        {
            if (_cachedMainTable == null &&
                !TryFindFirstUIView<UITable>("_Rewards", out _cachedMainTable))
            {
                return;
            }

            _cachedMainTable.Reposition();
        }

        /// <summary>
        /// Both handlers are named as strings in the item button bindings, so their names must
        /// match those strings; their bodies are empty.
        /// </summary>
        private void _OnPressItemIcon(string itemID) { }

        private void _OnReleaseItemIcon(string itemID) { }
    }
}
