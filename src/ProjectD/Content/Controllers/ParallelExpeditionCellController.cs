/*
 * Drives one row of the parallel expedition list. Given an expedition index, it copies that entry
 * from the user's expedition model, fills in the title, reward amount and boss model, and switches
 * the row between its cleared and not-cleared layouts. The pursue button opens the battle info
 * popup for the row's battle. The reward button sends a receive_money request and opens the reward
 * popup on success. A row shows nothing until BindParallelExpedition finds an entry, because
 * _SyncUIViews returns while the stored info is null. Buttons are bound once on start, and each
 * later bind only re-syncs the views.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Content.Controllers;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Api;
using Telreto.UI;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework;

namespace Telreto.ProjectD.Content.Controllers
{
    public class ParallelExpeditionCellController : WindowController
    {
        /// <summary>
        /// Widgets whose whole subtree _ApplyTint turns back to white after greying, so the action
        /// buttons and the cleared mark keep full color on a greyed row.
        /// </summary>
        private string[] _tintIgnoreWidgetList = { "_PursuitButton", "_GetRewardButton", "_Cleared" };
        /// <summary>
        /// Set only by a successful BindParallelExpedition; both click handlers and _SyncUIViews
        /// read from it.
        /// </summary>
        private ParallelExpeditionInfo _parallelExpeditionInfo;
        
        protected override void _OnStartSucceeded()
        {
            _BindButtons();
        }

        private void _BindButtons()
        {
            BindButtonClickEvent("_PursuitButton", _OnClickedPursuitButton);
            BindButtonClickEvent("_GetRewardButton", _OnClickedGetRewardButton);
        }

        /// <summary>
        /// Looks the index up in the user model; on a miss, the previously bound info and views are
        /// left as they were.
        /// </summary>
        public void BindParallelExpedition(int index)
        {
            var model = ModelManager.Instance.UserModel.ParallelExpeditionModel;
            ParallelExpeditionInfo info;
            if (!model.TryGetParallelExpeditionInfo(index, out info))
	            return;

            _parallelExpeditionInfo = info;
            _SyncUIViews();
        }

        private void _OnClickedPursuitButton()
        {
            ParallelBattleProto battleProto;
            // The battle proto is looked up by the expedition index, not by ParallelBattleID; if
            // no proto exists, the click does nothing.
            if (!TableManager.Instance.BattleTable.TryGetParallelExpeditionProto(_parallelExpeditionInfo.Index, out battleProto))
                return;

            BattleInfoPopupController battleInfoPopup;
            if (WindowManager.TryOpenWindow("UI/Popups/BattleInfoPopup", out battleInfoPopup))
                battleInfoPopup.BindBattleProto(battleProto);
        }

        private void _OnClickedGetRewardButton()
        {
            // A reward already marked as received is never requested again from this row.
            if (_parallelExpeditionInfo.IsReceivedMoney)
                return;

            var requestParameter = new Dictionary<string, object>();
            requestParameter.Add("parallel_expedition_idx", _parallelExpeditionInfo.Index);
            var apiManager = ApiManager.Instance;
            // On success the reward popup shows what was received (the list popup updates through
            // its session change handler); a failed claim can be sent again on a later visit.
            apiManager.CallApi("parallel_expedition.receive_money", requestParameter, (Dictionary<string, object> data) => {
                ParallelExpeditionRewardPopupController rewardPopup;
                if (WindowManager.TryOpenWindow("UI/Popups/ParallelExpeditionRewardPopup", out rewardPopup))
                    rewardPopup.Represent(_parallelExpeditionInfo);
            }, (int e, string m, Dictionary<string, object> p) => {
                // 일단은 실패해도 상관없다. 다음에 접근하면 다시 보냄.
            });
        }

        private void _SyncUIViews()
        {
            if (_parallelExpeditionInfo == null)
                return;

            var userModel = ModelManager.Instance.UserModel;
            var model = userModel.ParallelExpeditionModel;

            var textTable = TableManager.Instance.TextTable;
            var battleTable = TableManager.Instance.BattleTable;

            var index = _parallelExpeditionInfo.Index;
            var battleID = _parallelExpeditionInfo.ParallelBattleID;

            ParallelExpeditionTextProto textProto;
            // The title text comes from the text table by index; when it is absent, the raw battle
            // ID is shown instead.
            if (textTable.TryGetParallelExpeditionTextProto(_parallelExpeditionInfo.Index, out textProto))
            {
                SetLabel("_BattleName", textProto.Title);
            }
            else
            {
                SetLabel("_BattleName", battleID);
            }

            // 현재는 서브 타이틀이 없으므로 삭제
            string subTitle = string.Empty;
            SetLabel("_BattleSubName", subTitle);

            SetLabel("_RewardMoney", _parallelExpeditionInfo.RewardMoney.ToString());

            BattleProto battleProto;
            // Shows the first enemy that is a boss and has a character ID. The loop breaks after
            // that enemy even when TryPrepare fails, so later bosses are never tried and whatever
            // model was bound before stays bound.
            if (battleTable.TryGetProto(_parallelExpeditionInfo.ParallelBattleID, out battleProto))
            {
                foreach (var info in battleProto.Enemies)
                {
                    if (!info.IsBoss)
                        continue;

                    if (string.IsNullOrEmpty(info.CharID))
                        continue;

                    var charModel = new OutGameCharModel(info);
                    if (charModel.TryPrepare())
                    {
                        BindDocument("_CharModel", charModel);
                    }
                    break;
                }
            }

            // Cleared rows pick their layout from IsReceivedMoney; rows not yet cleared are gated
            // on the row before them.
            if (_parallelExpeditionInfo.IsCleared)
            {
                _SetCellCleared(_parallelExpeditionInfo.IsReceivedMoney);
            }
            else
            {
                // Index 0 (or below) is always open; any other row opens only when the previous
                // index exists and IsCompleted. Example: index 3 is available when entry 2 is
                // completed, and locked when entry 2 is missing or incomplete.
                bool available = true;

                var prevIndex = index - 1;
                if (index <= 0)
                {
                    available = true;
                }
                else
                {
                    ParallelExpeditionInfo prev;
                    if (model.TryGetParallelExpeditionInfo(prevIndex, out prev))
                    {
                        available = prev.IsCompleted;
                    }
                    else
                    {
                        available = false;
                    }
                }

                _SetCellNotCleared(available);
            }
        }

        /// <summary>
        /// Cleared layout: the pursue button is hidden and exactly one of the reward button (not
        /// yet received) or the cleared mark (received) is shown, with the row greyed.
        /// </summary>
        private void _SetCellCleared(bool isRewardReceived)
        {
            ChangeWidgetEnable("_CatchedMark", true);
            ChangeWidgetEnable("_InfoMark", false);

            ChangeWidgetEnable("_PursuitButton", false);
            ChangeWidgetEnable("_Cleared", isRewardReceived);
            ChangeWidgetEnable("_GetRewardButton", !isRewardReceived);
            _ApplyTint(true);
        }

        /// <summary>
        /// Not-cleared layout: the pursue button follows availability, the reward button and
        /// cleared mark are hidden, and the row keeps its normal color.
        /// </summary>
        private void _SetCellNotCleared(bool available)
        {
            ChangeWidgetEnable("_CatchedMark", false);
            ChangeWidgetEnable("_InfoMark", true);

            ChangeWidgetEnable("_PursuitButton", available);
            ChangeWidgetEnable("_Cleared", false);
            ChangeWidgetEnable("_GetRewardButton", false);
            _ApplyTint(false);
        }

        /// <summary>
        /// Colors every child widget grey or white, then whitens the ignore-list subtrees. The
        /// second pass must come after the first, or the buttons would stay grey too. Names not
        /// found in the view are skipped.
        /// </summary>
        private void _ApplyTint(bool tint)
        {
            Color tintColor = Color.grey;
            var widgetList = this.GetComponentsInChildren<UIWidget>();
            foreach (var widget in widgetList)
            {
                widget.color = tint ? tintColor : Color.white;
            }

            foreach (var ignoreWidget in _tintIgnoreWidgetList)
            {
                UIWidget findWidget;
                if (this.TryFindFirstUIView(ignoreWidget, out findWidget))
                {
                    var children = findWidget.GetComponentsInChildren<UIWidget>();
                    foreach (var widget in children)
                    {
                        widget.color = Color.white;
                    }
                }
            }
        }
    }
}
