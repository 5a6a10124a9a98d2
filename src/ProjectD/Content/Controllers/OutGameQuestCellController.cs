/*
 * Shows one row of the quest list. BindModel stores a quest, binds it to the row's document and
 * builds one reward grid cell per reward, showing the widget for that reward's type, shrinking it
 * when there are several rewards and writing the count. The move button jumps to content chosen by
 * the quest's LoadPopup value, but only for daily quests. BindModel must run before any click,
 * because both button handlers read _questModel.
 */
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Framework.Api;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Types;
using UnityEngine;
namespace Telreto.ProjectD.Content.Controllers
{
    public class OutGameQuestCellController : WindowController
    {
        QuestModel _questModel;

        protected override void _OnStartSucceeded()
        {
            _BindButtons();
        }

        protected override void _OnEnable()
        {
        }

        protected override void _OnDisable()
        {
        }

        private void _OnClickedMoveButton()
        {
            // Quests of any other kind ignore the move button entirely.
            if (_questModel.Kind != "daily")
            {
                return;
            }

            // LoadPopup is matched as an exact string; unlisted values open nothing.
            if (_questModel.LoadPopup == "world_map_normal")
            {
                WindowManager.OpenWindowByContentType(ContentsType.Campaign);
            }
            else if (_questModel.LoadPopup == "world_map_hard")
            {
                // The hard world map is opened as a popup and then given the hard campaign's
                // progress with BattleType.HARD. If the window fails to open, nothing is shown.
                WorldMapPopupController worldMapPopup;
                if (WindowManager.TryOpenWindow("UI/Popups/WorldMapPopup", out worldMapPopup))
                {
                    worldMapPopup.ShowWorldMap(ModelManager.Instance.UserModel.HardCampaignModel.WorldMapProgress, BattleType.HARD);
                }
            }
            else if (_questModel.LoadPopup == "search")
            {
                WindowManager.OpenWindowByContentType(ContentsType.Search);
            }
            else if (_questModel.LoadPopup == "hero_main")
            {
                WindowManager.OpenWindowByContentType(ContentsType.Character);
            }
            else if (_questModel.LoadPopup == "money_exchange")
            {
                MoneyExchangePopupController moneyExchangePopup;
                WindowManager.TryOpenWindow("UI/Popups/MoneyExchangePopup", out moneyExchangePopup);
            }
            else if (_questModel.LoadPopup == "store")
            {
                WindowManager.OpenWindowByContentType(ContentsType.Store);
            }
        }
        private void _OnClickedCompleteButton()
        {
            if (!_questModel.IsCompleted)
                return;
        }

        private void _BindButtons()
        {
            BindButtonClickEvent("QuestMoveButton", _OnClickedMoveButton);
            BindButtonClickEvent("QuestCompleteButton", _OnClickedCompleteButton);
        }

        public void BindModel(QuestModel questModel)
        {
            _questModel = questModel;

            BindDocument("_QuestModel", questModel);
            _BindRewards();
        }

        void _BindRewards()
        {
            foreach (var reward in _questModel.Rewards)
            {
                WindowController grid = AddGridCell<WindowController>("_Rewards");

                // All three reward widgets are hidden first, and then only the one named "_Reward"
                // plus the type is shown. For example, RewardType "Exp" shows "_RewardExp".
                grid.HideWidget("_RewardItem");
                grid.HideWidget("_RewardPossession");
                grid.HideWidget("_RewardExp");
                grid.ShowWidget($"_Reward{reward.RewardType}");

                switch (reward.RewardType)
                {
                    case "Item":
                        ItemModel ItemModel = null;
                        ItemTable ItemTable = BehaviourSingleton<TableManager>.Instance.ItemTable;
                        if (!ItemTable.TryGetCachedItemModel(reward.ID, out ItemModel))
                        {
                            return;
                        }
                        grid.BindDocument("_ItemModel", ItemModel);
                        // With more than one reward, the widget is scaled to 0.6 so several fit in
                        // the row. A single reward keeps its full size.
                        if (_questModel.Rewards.Count != 1)
                        {
                            UIWidget _rewardItem;
                            if (!grid.TryFindFirstUIView("_RewardItem", out _rewardItem))
                            {
                                break;
                            }
                            _rewardItem.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
                        }
                        break;
                    case "Possession":
                        UISprite icon;
                        if (!grid.TryFindFirstUIView("_PossessionIcon", out icon))
                        {
                            return;
                        }
                        icon.spriteName = reward.IconFileName;
                        if (_questModel.Rewards.Count != 1)
                        {
                            UIWidget _rewardPossession;
                            if (!grid.TryFindFirstUIView("_RewardPossession", out _rewardPossession))
                            {
                                break;
                            }
                            _rewardPossession.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
                        }
                        break;
                    case "Exp":
                        break;
                }

                UILabel rewardCount;
                if (grid.TryFindFirstUIView("_Count", out rewardCount))
                {
                    // The "#,#" format adds group separators, so 12345 becomes "12,345". A count
                    // of 0 formats to an empty string.
                    rewardCount.text = $"{reward.Count:#,#}";
                }
            }

            // The grid is refreshed once, after every reward cell has been added.
            RefreshGrid("_Rewards");
        }
    }
}
