/*
 * Displays one reward thumbnail, either an item or a character, and remembers which item and
 * character it shows. Setting a character clears the item ID, while setting an item together with
 * a character keeps both. IsCharCell is therefore true for character rewards and for items tied to
 * a character, and the popups use it to decide whether to play the character step.
 */
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Framework.Configs;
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
    public class SearchRewardCellController : WindowController
    {
        private string _rewardItemID = string.Empty;
        private string _rewardCharID = string.Empty;

        public string RewardCharID
        {
            get { return _rewardCharID; }
        }

        public void SetRewardItem(string rewardItemID, string charID)
        {
            ShowWidget("_ItemThumb");
            HideWidget("_CharThumb");
            _rewardItemID = rewardItemID;
            _rewardCharID = charID;

            SetRewardItem(rewardItemID);
        }

        /// <summary>
        /// This overload only stores and binds the item model. It does not switch thumbnails or
        /// change the character ID, so the bonus cell keeps whichever thumbnail its view already
        /// shows.
        /// </summary>
        public void SetRewardItem(string rewardItemID)
        {
            _rewardItemID = rewardItemID;

            TableManager tableManager = TableManager.Instance;
            ItemTable itemTable = tableManager.ItemTable;

            ItemModel rewardModel;
            // An item ID with no cached model leaves the previous document bound.
            if (itemTable.TryGetCachedItemModel(rewardItemID, out rewardModel))
                BindDocument("_ItemModel", rewardModel);
        }

        public void SetRewardChar(string rewardCharID)
        {
            ShowWidget("_CharThumb");
            HideWidget("_ItemThumb");
            _rewardItemID = string.Empty;
            _rewardCharID = rewardCharID;

            OutGameCharModel rewardCharModel;
            CharacterTable charTable = TableManager.Instance.CharacterTable;
            if (charTable.TryGetUnColleagueCharModel(rewardCharID, out rewardCharModel))
                BindDocument("_CharModel", rewardCharModel);
        }

        public bool IsCharCell() 
        {
            if (string.IsNullOrEmpty(_rewardCharID))
                return false;
            return true;
        }

        #region Callback

        private void OnPress(bool isDown)
        {
        }

        private void OnDragStart()
        {
        }
        #endregion
    }
}
