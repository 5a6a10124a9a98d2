/*
 * Full-size list of parallel expeditions built from the user's expedition model. Each enable
 * subscribes to "parallel_expedition" session changes, sets the refresh buttons from the remaining
 * reset count, rebuilds the cells and scrolls toward the incomplete entries. The session handler
 * repeats the rebuild and scroll, so a change to expedition data refreshes the open list; the
 * subscription is dropped on disable. The refresh button calls parallel_expedition.reset and
 * afterwards updates only the two refresh buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Content.Controllers;


using Telreto.ProjectD.Framework;

using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Protos;

using Telreto.ProjectD.Framework.Api;
using Telreto.ProjectD.Framework.Types;

using Telreto.ProjectD.Content.Models;

namespace Telreto.ProjectD.Content.Controllers
{
    public class ParallelExpeditionPopupController : WindowController
    {
        protected override WindowType WindowType { get { return WindowType.FULLSIZE; } }

        /// <summary>
        /// Pool of cells indexed by position and reused across rebuilds; cells beyond the current
        /// entry count are deactivated, not removed.
        /// </summary>
        private List<ParallelExpeditionCellController> _expeditionCellList = new List<ParallelExpeditionCellController>();

        protected override void _OnStartSucceeded()
        {
            _BindButtons();
        }

        protected override void _OnEnable()
        {
            // 데이터 갱신 바인딩
            ApiManager.RegisterToSession(1, _OnChangeParallelExpedition, "parallel_expedition");

            var userModel = ModelManager.Instance.UserModel;
            var parallelExpeditionModel = userModel.ParallelExpeditionModel;

            // 초기화 정보
            bool availableResetCount = true;
            // With no model, the count check is skipped and the usable refresh button stays shown.
            if (parallelExpeditionModel != null)
                availableResetCount = parallelExpeditionModel.RemainResetCount > 0;
            ChangeWidgetEnable("_RefreshButton", availableResetCount);
            ChangeWidgetEnable("_RefreshBlockedButton", !availableResetCount);

            // 초기화
            _BindContents();

            _ScrollProgressParallelExpedition();
        }

        /// <summary>
        /// Scrolls so completed rows sit above the view, using offset = -(completed × cell size −
        /// cell size). Example: cell size 370 and 3 completed gives -(1110 − 370) = -740, so the
        /// view moves; with 0 or 1 completed the offset is 370 or 0, which is not negative, so
        /// nothing moves.
        /// </summary>
        protected void _ScrollProgressParallelExpedition()
        {
            var userModel = ModelManager.Instance.UserModel;
            var parallelExpeditionModel = userModel.ParallelExpeditionModel;
            if (parallelExpeditionModel == null)
                return;

            float scrollOffsetYForFirstIncompleteCell = 0f;
            float contentCellHeight = 0f;

            UIGrid grid;
            // The size is read from the grid's cellWidth, and 370 is used when no _Contents grid
            // is found.
            if (this.TryFindFirstUIView("_Contents", out grid))
                contentCellHeight = grid.cellWidth;
            else
                contentCellHeight = 370f;

            // Counts completed entries across the whole dictionary, whatever their order or
            // position.
            foreach (var pair in parallelExpeditionModel.ParallelExpeditions)
            {
                if (pair.Value.IsCompleted == true)
                    scrollOffsetYForFirstIncompleteCell += contentCellHeight;
            }

            scrollOffsetYForFirstIncompleteCell -= contentCellHeight;
            scrollOffsetYForFirstIncompleteCell *= -1f;

            if (scrollOffsetYForFirstIncompleteCell < 0f)
            {
                ScrollViewReposition("ContentsScroll", scrollOffsetYForFirstIncompleteCell, true);
            }
        }

        protected override void _OnDisable()
        {
            // Pairs with the registration in _OnEnable so a hidden popup stops rebuilding on
            // session changes.
            ApiManager.UnregisterFromSession(_OnChangeParallelExpedition);
        }

        private void _BindButtons()
        {
            BindButtonClickEvent("_RefreshButton", _OnClickedRefreshButton);
            BindButtonClickEvent("_RefreshBlockedButton", _OnClickedRefreshBlockedButton);
            BindButtonClickEvent("_CloseButton", CloseWindow);
        }

        private void _BindContents()
        {
            var userModel = ModelManager.Instance.UserModel;
            var parallelExpeditionModel = userModel.ParallelExpeditionModel;
            // With no model, the grid is emptied and nothing else runs.
            if (parallelExpeditionModel == null)
            {
                ClearGridCell("_Contents");
                return;
            }

            var parallelExpeditionInfoDict = userModel.ParallelExpeditionModel.ParallelExpeditions;

            // Keys are sorted ascending so row i shows the i-th smallest index, in line with the
            // cell rule that an entry unlocks after index − 1.
            var indexList = parallelExpeditionInfoDict.Keys.ToList();
            indexList.Sort(delegate(int idx1, int idx2)
            {
                return idx1.CompareTo(idx2);
            });

            for (int i = 0; i < indexList.Count; ++i)
            {
                var index = indexList[i];

                ParallelExpeditionCellController cellController;
                // Reuses the pooled cell at this position and reactivates it in case an earlier
                // rebuild hid it.
                if (i < _expeditionCellList.Count)
                {
                    cellController = _expeditionCellList[i];
                    cellController.gameObject.SetActive(true);
                }
                else
                {
                    // New cells receive this popup's window manager, which they use to open the
                    // battle info and reward popups.
                    cellController = AddGridCell<ParallelExpeditionCellController>("_Contents");
                    cellController.BindWindowManager(WindowManager);
                    _expeditionCellList.Add(cellController);
                }

                cellController.BindParallelExpedition(index);
            }

            // Example: with a pool of 5 and 3 entries, cells 0–2 are rebound and cells 3–4 are
            // hidden.
            for (int i = indexList.Count; i < _expeditionCellList.Count; ++i)
            {
                _expeditionCellList[i].gameObject.SetActive(false);
            }

            // Grid layout and scroll position are refreshed once, after every cell has been bound
            // and toggled.
            RefreshGrid("_Contents");

            RefreshScrollPosition("ContentsScroll");
        }

        private void _OnClickedRefreshButton()
        {
            // 갱신 Api
            var requestParameter = new Dictionary<string, object>();
            var apiManager = ApiManager.Instance;
            // Sends an empty request. On success it only recomputes the two refresh buttons, and
            // the cell list is rebuilt only when _OnChangeParallelExpedition fires. Errors are
            // ignored.
            apiManager.CallApi("parallel_expedition.reset", requestParameter, (Dictionary<string, object> data) =>
            {
                // 버튼 상태 갱신
                var userModel = ModelManager.Instance.UserModel;
                var parallelExpeditionModel = userModel.ParallelExpeditionModel;

                bool availableResetCount = true;
                if (parallelExpeditionModel != null)
                    availableResetCount = parallelExpeditionModel.RemainResetCount > 0;
                ChangeWidgetEnable("_RefreshButton", availableResetCount);
                ChangeWidgetEnable("_RefreshBlockedButton", !availableResetCount);
            }, (int e, string m, Dictionary<string, object> p) => {
                // 일단 패스
            });
        }

        /// <summary>
        /// This handler has no body, so pressing the blocked button does nothing.
        /// </summary>
        private void _OnClickedRefreshBlockedButton()
        {
        }
        /// <summary>
        /// Both dictionaries are ignored; any change triggers a full rebind from the model,
        /// followed by the scroll.
        /// </summary>
        private void _OnChangeParallelExpedition(Dictionary<string, object> previous, Dictionary<string, object> changed)
        {
            _BindContents();
            _ScrollProgressParallelExpedition();
        }
    }
}
