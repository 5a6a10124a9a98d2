/*
 * Extends the single-item sell popup so the player can choose how many of a stacked item to sell,
 * from 1 up to the item's Count. BindItemModel runs the base binding, adds the maximum, increase
 * and decrease buttons (increase and decrease also react to holding), and resets the count to 1.
 * Each count change goes through _RefreshWidgets, which runs the base refresh (and so this class's
 * _RefreshLabels) and then enables or disables the count buttons. Selling sends the chosen count
 * through the base's _RequestSellItems.
 */
namespace Telreto.ProjectD.Content.Controllers
{
    using Telreto.ProjectD.Framework.Managers;
    using Telreto.ProjectD.Framework.Models;
    using UnityEngine;

    public class ItemMultiSellPopupController : ItemSellPopupController
    {
        #region Member Variables

        private string _setMaxBtnName = "_SetMaximum";

        private string _incBtnName = "_IncreaseCount";

        private string _decBtnName = "_DecreaseCount";

        /// <summary>
        /// Always kept between 1 and the item's Count by the clamps in the count handlers, and
        /// reset to 1 for each newly bound item.
        /// </summary>
        private int _currentCount = 1;

        #endregion Member Variables

        #region Methods

        public override void BindItemModel(ItemModel itemModel)
        {
            if (itemModel == null)
            {
                return;
            }

            base.BindItemModel(itemModel);

            // 판매개수 증감 버튼
            this.BindButtonClickEvent(this._setMaxBtnName, this._OnClickedSetMaximum);
            this.BindButtonClickEvent(this._incBtnName, this._OnClickedIncreaseCount);
            this.BindButtonClickEvent(this._decBtnName, this._OnClickedDecreaseCount);
            this.BindButtonPressingEvent(this._incBtnName, this, "_OnClickedIncreaseCount", 1.0f, 0.1f);
            this.BindButtonPressingEvent(this._decBtnName, this, "_OnClickedDecreaseCount", 1.0f, 0.1f);

            this._currentCount = 1;
            this._RefreshWidgets();
        }

        protected override void _OnClickedSellItem()
        {
            if (this._itemModel == null)
            {
                return;
            }

            this._RequestSellItems(this._itemModel, this._currentCount);
        }

        private void _OnClickedSetMaximum()
        {
            if (this._itemModel == null)
            {
                return;
            }

            this._currentCount = this._itemModel.Count;
            this._RefreshWidgets();
        }

        /// <summary>
        /// Clamping keeps the count in range. For example, with Count 5 and the current count at 5,
        /// 6 is clamped back to 5. With the current count at 1, decreasing clamps 0 back up to 1.
        /// </summary>
        private void _OnClickedIncreaseCount()
        {
            if (this._itemModel == null)
            {
                return;
            }

            this._currentCount = Mathf.Clamp(this._currentCount + 1, 1, this._itemModel.Count);
            this._RefreshWidgets();
        }

        private void _OnClickedDecreaseCount()
        {
            if (this._itemModel == null)
            {
                return;
            }

            this._currentCount = Mathf.Clamp(this._currentCount - 1, 1, this._itemModel.Count);
            this._RefreshWidgets();
        }

        protected override void _RefreshWidgets()
        {
            if (this._itemModel == null)
            {
                return;
            }

            base._RefreshWidgets();
            this._RefreshCountButtonState();
        }

        /// <summary>
        /// The out parameter overwrites itemName even on failure, so the ItemID fallback has to be
        /// assigned again. The total is the chosen count times the unit price, e.g. 3 × 50 shows
        /// 150. The count label reads "3 / 7" for 3 of 7 held.
        /// </summary>
        protected override void _RefreshLabels()
        {
            UILabel label;

            var itemName = this._itemModel.ItemID;
            if (TableManager.Instance.TextTable.TryGetItemName(this._itemModel.ItemID, out itemName) == false)
            {
                itemName = this._itemModel.ItemID;
            }

            if (this.TryFindFirstUIView("_TotalPrice", out label))
            {
                label.text = string.Format("{0}", this._currentCount * this._itemModel.Price);
            }

            if (this.TryFindFirstUIView("_SellCount", out label))
            {
                label.text = string.Format("{0} / {1}", this._currentCount, this._itemModel.Count);
            }

            if (this.TryFindFirstUIView("_SellInfo", out label))
            {
                var format = StringHelper.GetText("ItemSellPopup.MultiDescription");
                label.text = string.Format(format, this._currentCount, itemName);
            }
        }

        /// <summary>
        /// Decrease is disabled at 1, increase is disabled at the maximum, and the maximum button
        /// is disabled once the count already equals Count.
        /// </summary>
        private void _RefreshCountButtonState()
        {
            this.ChangeButtonEnable(this._decBtnName, this._currentCount > 1, true);
            this.ChangeButtonEnable(this._incBtnName, this._currentCount < this._itemModel.Count, true);
            this.ChangeButtonEnable(this._setMaxBtnName, this._currentCount != this._itemModel.Count, true);
        }

        #endregion Methods
    }
}
