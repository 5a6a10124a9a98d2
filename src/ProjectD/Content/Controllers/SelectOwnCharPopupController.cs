/*
 * Lists the user's characters in a grid and reports the one that is tapped. BindCharCellSelected
 * rebuilds the grid on each call and highlights the cell whose character ID equals
 * highlightedCharID. Each cell's button calls methodName on eventReceiver with that character's
 * model, then closes the popup.
 */
using System.Collections.Generic;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Framework.Api;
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
    public class SelectOwnCharPopupController : WindowController
    {
        #region WindowController

        protected override void _OnStartSucceeded()
        {
            BindButtonClickEvent("_CloseButton", CloseWindow);
        }

        #endregion

        #region AUI Ctrl 함수

        public void SetTitle(string title)
        {
            SetLabel("_Title", title);
        }

        public void BindCharCellSelected(MonoBehaviour eventReceiver, string methodName, string highlightedCharID = "")
        {
            // The grid is cleared first, so calling this again replaces the list instead of adding
            // to it.
            ClearGridCell("_OwnedChar");

            List<OutGameCharModel> charModels = ModelManager.Instance.UserModel.OutGameCharModels;
            foreach (OutGameCharModel charModel in charModels)
            {
                WindowController cellController = AddGridCell<WindowController>("_OwnedChar", "_CharModel", charModel);
                // With the default empty ID, no character with a non-empty CharID is highlighted.
                if (charModel.CharID.Equals(highlightedCharID))
                    cellController.ShowWidget("_Highlight");
                else
                    cellController.HideWidget("_Highlight");

                // Two handlers are bound to the same button: the receiver's method with the model,
                // then CloseWindow.
                cellController.BindButtonClickEvent("_CellButton", eventReceiver, methodName, charModel);
                cellController.BindButtonClickEvent("_CellButton", CloseWindow);
            }

            RefreshGrid("_OwnedChar");
            RefreshScrollPosition("_OwnedCharScroll");
        }

        #endregion
    }
}
