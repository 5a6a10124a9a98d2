/*
 * Shows a normal window with a quest's rewards and closes it on OK. BindModel binds the quest
 * document, clears the reward grid and adds one cell per reward. Each cell shows only the widget
 * for its reward type, with the count written via plain ToString, and the grid is refreshed once
 * at the end. A failed item lookup or a missing icon leaves that cell partly filled rather than
 * stopping the loop.
 */
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Types;
using UnityEngine;

namespace Telreto.ProjectD.Content.Controllers
{
    public class OutGameQuestRewardPopupController : WindowController
    {
        private QuestModel _questModel;

        protected override WindowType WindowType => WindowType.NORMAL;

        protected override void _OnStartSucceeded()
        {
            BindButtonClickEvent("_OkButton", _OnClickedOkButton);
        }

        private void _OnClickedOkButton()
        {
            CloseWindow();
        }

        public void BindModel(QuestModel questModel)
        {
            _questModel = questModel;

            BindDocument("_QuestModel", questModel);

            // Clearing first lets BindModel be called again on the same window without duplicating
            // cells.
            ClearGridCell("_Rewards");
            foreach (var reward in questModel.Rewards)
            {
                WindowController grid = AddGridCell<WindowController>("_Rewards");
                
                switch (reward.RewardType)
                {
                    case "Item":
                        grid.ShowWidget("_RewardItem");
                        grid.HideWidget("_RewardExp");
                        grid.HideWidget("_RewardPossession");

                        ItemModel ItemModel = null;
                        ItemTable ItemTable = BehaviourSingleton<TableManager>.Instance.ItemTable;
                        // If the item is not in the cache, the cell still shows the item widget,
                        // but with no bound model and no count label set.
                        if (ItemTable.TryGetCachedItemModel(reward.ID, out ItemModel))
                        {
                            grid.BindDocument("_ItemModel", ItemModel);
                            // ToString writes the count without separators, so 12345 shows as
                            // "12345", unlike the "#,#" format used in the quest list rows.
                            grid.SetLabel("_RewardItemCount", reward.Count.ToString());
                        }
                        break;
                    case "Possession":
                        grid.ShowWidget("_RewardPossession");
                        grid.HideWidget("_RewardItem");
                        grid.HideWidget("_RewardExp");

                        grid.SetLabel("_RewardPossessionValue", reward.Count.ToString());

                        UISprite icon;
                        if (grid.TryFindFirstUIView("_PossessionIcon", out icon))
                        {
                            icon.spriteName = reward.IconFileName;
                        }
                        break;
                    case "Exp":
                        grid.ShowWidget("_RewardExp");
                        grid.HideWidget("_RewardItem");
                        grid.HideWidget("_RewardPossession");
                        grid.SetLabel("_RewardExpValue", reward.Count.ToString());
                        break;
                    // An unrecognised reward type still gets a cell, with its three widgets left
                    // in whatever state the cell template has.
                    default:
                        break;
                }
            }

            RefreshGrid("_Rewards");
        }
    }
}
