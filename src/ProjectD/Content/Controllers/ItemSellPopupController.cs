/*
 * Shows a confirmation popup for selling one unit of an item and sends the sale to the server.
 * BindItemModel must be called after the window opens. It stores the model that every other method
 * reads, binds the document and the sell and close buttons, and refreshes the labels.
 * _OnClickedSellItem, _RefreshWidgets and _RefreshLabels are virtual so that a subclass can sell a
 * chosen count and show different labels, while _RequestSellItems is the shared path to the
 * "item.sell" API.
 */
namespace Telreto.ProjectD.Content.Controllers
{
    using Telreto.ProjectD.Framework.Api;
    using Telreto.ProjectD.Framework.Controllers;
    using Telreto.ProjectD.Framework.Managers;
    using Telreto.ProjectD.Framework.Models;
    using Telreto.ProjectD.Framework.Types;
    using System.Collections.Generic;

    public class ItemSellPopupController : WindowController
    {
        #region Member Variables

        /// <summary>
        /// Null until BindItemModel receives a non-null item. The click and refresh methods return
        /// early while it is null.
        /// </summary>
        protected ItemModel _itemModel = null;

        #endregion Member Variables

        #region Backing Fields

        protected override WindowType WindowType
        {
            get
            {
                return WindowType.NORMAL;
            }
        }

        #endregion Backing Fields

        #region Methods

        public virtual void BindItemModel(ItemModel itemModel)
        {
            if (itemModel == null)
            {
                return;
            }

            this._itemModel = itemModel;
            this.BindDocument("_ItemModel", this._itemModel);
            this.BindButtonClickEvent("_SellItem", this._OnClickedSellItem);
            this.BindButtonClickEvent("_ClosePopup", this._OnClickedClosePopup);

            this._RefreshWidgets();
        }

        protected virtual void _OnClickedSellItem()
        {
            if (this._itemModel == null)
            {
                return;
            }
            this._RequestSellItems(this._itemModel, 1);
        }

        /// <summary>
        /// Closes the popup before the request, so neither callback depends on this window still
        /// being open. The callbacks capture the item and count, and on success they report the
        /// count and the total price, e.g. Price 30 × 4 gives 120.
        /// </summary>
        protected void _RequestSellItems(ItemModel itemModel, int count)
        {
            this._OnClickedClosePopup();

            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("item_id", itemModel.ItemID);
            param.Add("item_count", count);

            BehaviourSingleton<ApiManager>.Instance.CallApi("item.sell", param,
                delegate (Dictionary<string, object> data)
                {
                    this._ShowItemSellSucceedPopup(count, itemModel.Price * count);
                }, delegate (int code, string msg, Dictionary<string, object> failedParam)
                {
                    this._ShowItemSellFailedPopup();
                });
        }

        protected void _OnClickedClosePopup()
        {
            this.CloseWindow();
        }

        protected virtual void _RefreshWidgets()
        {
            if (this._itemModel == null)
            {
                return;
            }

            this._RefreshLabels();
        }

        /// <summary>
        /// itemName is reassigned on failure because the out parameter replaces its initial ItemID
        /// value. The total shows the price of a single unit.
        /// </summary>
        protected virtual void _RefreshLabels()
        {
            UILabel label;

            var itemName = this._itemModel.ItemID;
            if (TableManager.Instance.TextTable.TryGetItemName(this._itemModel.ItemID, out itemName) == false)
            {
                itemName = this._itemModel.ItemID;
            }

            if (this.TryFindFirstUIView("_TotalPrice", out label))
            {
                label.text = string.Format("{0}", this._itemModel.Price);
            }

            if (this.TryFindFirstUIView("_SellInfo", out label))
            {
                var format = StringHelper.GetText("ItemSellPopup.SingleDescription");
                label.text = string.Format(format, itemName);
            }
        }

        protected void _ShowItemSellSucceedPopup(int sellCount, int totalPrice)
        {
        }

        protected void _ShowItemSellFailedPopup()
        {
        }

        #endregion Methods
    }
}
