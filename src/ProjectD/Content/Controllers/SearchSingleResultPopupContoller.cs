/*
 * Shows the result of a search that gave one reward, with a message chosen by reward kind, a bonus
 * item and a short timed reveal. The caller calls BindSearchID, SetReward, SetBonusItem and
 * BindButtonsEvent before PlayReward. SetReward stores the character ID, which the reveal later
 * reads to decide whether to play the character step first. Closing stops the reveal coroutine
 * before the window closes.
 */
using System.Collections;
using System.Collections.Generic;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Types;
using Telreto.UI;
using UnityEngine;

namespace Telreto.ProjectD.Content.Controllers
{
    public class SearchSingleResultPopupContoller : WindowController
    {
        /// <summary>
        /// Set by SetReward and read by _PlayReward. It is empty when the reward has no character.
        /// </summary>
        private string _rewardCharID = string.Empty;

        protected override void _OnAwake()
        {
            base._OnAwake();

            // BindButtonsEvent clears this binding and replaces it with the caller's close
            // callback.
            BindButtonClickEvent("_CloseButton", CloseWindow);
        }

        #region AUI Ctrl 함수

        public void BindSearchID(string searchID)
        {
            UserModel userModel = ModelManager.Instance.UserModel;
            Dictionary<string, SearchModel> searchIDModelDict = userModel.SearchIDModelDict;
            if (searchIDModelDict.ContainsKey(searchID))
                BindDocument("_Search", searchIDModelDict[searchID]);
        }

        public void SetReward(string charID, string itemID, int amount)
        {
            string resultText = string.Empty;
            // The character ID is stored before the icon group lookup, so the reveal still sees it
            // if the group is missing and the method returns early.
            _rewardCharID = charID;
            
            UIView iconGroup = null;
            if (!TryFindFirstUIView("_IconGroup", out iconGroup))
                return;

            SearchRewardCellController resultController = iconGroup.gameObject.GetComponent<SearchRewardCellController>();
            if (resultController == null)
            {
                resultController = iconGroup.gameObject.AddComponent<SearchRewardCellController>();
                resultController.BindWindowManager(WindowManager);
            }

            resultController.UnbindDocuments();

            // Three cases. No item ID means a character reward, shown with the character's name
            // and no amount. An item without a character uses the item name. An item with a
            // character uses that character's base star and the amount.
            if (string.IsNullOrEmpty(itemID))
            {
                resultController.SetRewardChar(charID);
                HideWidget("_ItemAmount");

                CharTextProto charText = null;
                if (TableManager.Instance.TextTable.TryGetCharText(charID, out charText))
                    resultText = StringHelper.GetText("Search.CharRewardMessage", charText.Name);
            }
            else
            {
                resultController.SetRewardItem(itemID, charID);
                ShowWidget("_ItemAmount");
                SetLabel("_ItemAmount", amount.ToString());
                
                // The amount is shown only above 1; an amount of 1 hides it.
                if (amount > 1)
                    ShowWidget("_ItemAmount");
                else
                    HideWidget("_ItemAmount");

                if (string.IsNullOrEmpty(charID))
                {
                    TextTable textTable = TableManager.Instance.TextTable;
                    string itemName = string.Empty;
                    if (textTable.TryGetItemName(itemID, out itemName))
                        resultText = StringHelper.GetText("Search.ItemRewardMessage", itemName);
                }
                else
                {
                    CharacterTable charTable = TableManager.Instance.CharacterTable;
                    CharacterProto charProto;
                    if (charTable.TryGetCharacterProto(charID, out charProto))
                        resultText = StringHelper.GetText("Search.MemoryRewardMessage", charProto.BaseStar, amount);
                }
            }

            // When no text lookup succeeds, the label is set to an empty string.
            SetLabel("_SearchResultLabel", resultText);
        }

        /// <summary>
        /// Works like the multi popup's version: it stops early when the group or the item model is
        /// missing, and it reuses the cell controller added on the first call.
        /// </summary>
        public void SetBonusItem(string itemID, int amount)
        {
            UIView bonusItemGroup;
            if (!TryFindFirstUIView("_BonusItemGroup", out bonusItemGroup))
                return;

            ItemModel itemModel;
            if (!TableManager.Instance.ItemTable.TryGetCachedItemModel(itemID, out itemModel))
                return;

            SearchRewardCellController bonusCellController = bonusItemGroup.gameObject.GetComponent<SearchRewardCellController>();
            if (bonusCellController == null)
            {
                bonusCellController = bonusItemGroup.gameObject.AddComponent<SearchRewardCellController>();
                bonusCellController.BindWindowManager(WindowManager);
            }

            bonusCellController.UnbindDocuments();
            bonusCellController.SetRewardItem(itemID);

            string itemName = string.Empty;
            if (TableManager.Instance.TextTable.TryGetItemName(itemID, out itemName))
                SetLabel("_BonusResultLabel", StringHelper.GetText("Search.BonusMessage", itemName, amount));
        }

        public void BindButtonsEvent(EventDelegate.Callback retryEventCallback, EventDelegate.Callback closeEventCallback)
        {
            ClearButtonClickEvent("_SearchBuyButton");
            ClearButtonClickEvent("_CloseButton");
            BindButtonClickEvent("_SearchBuyButton", retryEventCallback);
            BindButtonClickEvent("_CloseButton", closeEventCallback);
        }

        #endregion

        #region Reward

        public void PlayReward()
        {
            StartCoroutine(_PlayReward());
        }

        private IEnumerator _PlayReward()
        {
            //전부 hide
            HideWidget("_SearchResultLabel");
            HideWidget("_BonusGroup");
            HideWidget("_CloseButton");
            HideWidget("_SearchBuyButton");
            HideWidget("_IconGroup");

            // A reward with a character waits for _PlayCharReward before the icon appears.
            if (!string.IsNullOrEmpty(_rewardCharID))
                yield return StartCoroutine(_PlayCharReward(_rewardCharID));

            ShowWidget("_IconGroup");

            // Every child tweener restarts forward together. After that, the label, the bonus
            // group and the buttons appear at 1.0 s, 1.2 s and 1.4 s.
            MRTweener[] tweeners = gameObject.GetComponentsInChildren<MRTweener>();
            foreach (MRTweener tweener in tweeners)
            {
                tweener.ResetToBeginning();
                tweener.PlayForward();
            }

            yield return new WaitForSeconds(1.0f);
            ShowWidget("_SearchResultLabel");

            yield return new WaitForSeconds(0.2f);
            ShowWidget("_BonusGroup");

            yield return new WaitForSeconds(0.2f);
            ShowWidget("_CloseButton");
            ShowWidget("_SearchBuyButton");
        }

        private IEnumerator _PlayCharReward(string charID)
        {
            // Yields once, so a character reward delays the icon by one frame.
            yield return null;
        }
        #endregion

        #region WindowController

        public override void CloseWindow()
        {
            // Stops the reveal so it cannot show widgets after the window closes.
            StopAllCoroutines();

            base.CloseWindow();
        }

        #endregion
    }
}
