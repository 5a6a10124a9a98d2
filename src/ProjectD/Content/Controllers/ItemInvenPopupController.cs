/*
 * Shows the player's inventory as a full-size window with tabs for all items, memory, rune,
 * ingredient and other items, and it sells, uses or inspects the selected item. Each tab handler
 * records the tab in _currentTab and passes a sorted list to _RefreshTabToggled. That method
 * rebuilds the "_Items" table, picks a selected item and binds it through _BindItemModel, which
 * fills the item panel, the action buttons and the description label. The table reposition is
 * deferred through _reserveReposition to LateUpdate. Inventory-change events rebuild whichever tab
 * is current and keep the selection by _selectItemID when that item still exists.
 */
namespace Telreto.ProjectD.Content.Controllers
{
    using Telreto.ProjectD.Content.Managers;
    using Telreto.ProjectD.Content.Models;
    using Telreto.ProjectD.Framework.Controllers;
    using Telreto.ProjectD.Framework.Events;
    using Telreto.ProjectD.Framework.Interfaces;
    using Telreto.ProjectD.Framework.Managers;
    using Telreto.ProjectD.Framework.Models;
    using Telreto.ProjectD.Framework.Protos;
    using Telreto.ProjectD.Framework.Tables;
    using Telreto.ProjectD.Framework.Types;
    using System.Collections.Generic;
    using UnityEngine;

    public class ItemInvenPopupController : WindowController, IRestorableWindow
    {
        #region Member Variables

        /// <summary>
        /// Holds the "all" tab toggle found in _OnStartSucceeded. It stays null until then, which
        /// is how _OnEnable tells whether the view is ready to be refreshed.
        /// </summary>
        private UIToggle _showAllToggle = null;

        private StoreItemModel _storeItemModel = null;

        /// <summary>
        /// ItemID of the item shown in the detail panel, or empty when nothing is shown.
        /// _RefreshTabToggled reselects this item after a rebuild, so an inventory event keeps the
        /// selection while a tab switch clears it first.
        /// </summary>
        private string _selectItemID = string.Empty;

        /// <summary>
        /// Set by _BindItemModels and consumed once by the next LateUpdate.
        /// </summary>
        private bool _reserveReposition = false;

        private UIScrollView _scrollView = null;

        private UILabel _itemDesc = null;

        /// <summary>
        /// Defaults to ALL, the enum's zero value, until a tab handler sets it.
        /// </summary>
        private CurrentTab _currentTab;

        #endregion Member Variables

        #region Backing Fields

        /// <summary>
        /// Describes this window for restoring: it records only the window type, with no API name
        /// or request.
        /// </summary>
        public WindowMetaModel MakeWindowMeta()
        {
            WindowMetaModel meta = new WindowMetaModel();
            meta.Type = this.GetType();
            meta.ApiName = string.Empty;
            meta.ApiRequest = null;
            return meta;
        }

        public void BindWindowMeta(WindowMetaModel meta)
        {
        }

        public void BindApiResult(object result)
        {
        }

        protected override WindowType WindowType
        {
            get
            {
                return WindowType.FULLSIZE;
            }
        }

        protected override void _OnAwake()
        {
            this._RegisterEvents();
            base._OnAwake();
        }

        protected override void _OnDestroy()
        {
            this._UnregisterEvents();
            base._OnDestroy();
        }

        /// <summary>
        /// _BindScrollView runs before the first tab selection because _RefreshItemDescription
        /// writes to _itemDesc, which that method looks up.
        /// </summary>
        protected override void _OnStartSucceeded()
        {
            this._BindButtons();
            this._BindScrollView();
            this.gameObject.SetActive(true);

            if (this.TryFindFirstUIView("_AllToggle", out this._showAllToggle))
            {
                this._showAllToggle.value = true;
                this._SelectedAllItemToggle();
            }
        }

        /// <summary>
        /// Every re-enable returns the window to the "all" tab. This is skipped until
        /// _OnStartSucceeded has found the toggle.
        /// </summary>
        protected override void _OnEnable()
        {
            if (this._showAllToggle != null)
            {
                this._showAllToggle.value = true;
                this._SelectedAllItemToggle();
            }
        }

        #endregion Backing Fields

        #region Methods

        /// <summary>
        /// 리포지션은 중첩 호출을 방지하기 위해 LateUpdate에서 처리한다.
        /// </summary>
        private void LateUpdate()
        {
            // Refreshes the "_Items" table and moves the scroll view back to its start, then
            // clears the flag so this runs only once per rebuild.
            if (this._reserveReposition)
            {
                this.RefreshTable("_Items");
                if (this._scrollView != null)
                {
                    this._scrollView.ResetPosition();
                }
                this._reserveReposition = false;
                return;
            }
        }

        /// <summary>
        /// Paired with _UnregisterEvents in _OnDestroy, so the handler stays registered for the
        /// whole lifetime of the component.
        /// </summary>
        private void _RegisterEvents()
        {
            WindowEventManager.RegisterEvent<UserInventoryWindowEvent>(this._OnUserInventoryChanged);
        }

        private void _UnregisterEvents()
        {
            WindowEventManager.UnregisterEvent<UserInventoryWindowEvent>(this._OnUserInventoryChanged);
        }

        /// <summary>
        /// Only the toggle that turns on acts, so one tab switch triggers one rebuild. Clearing
        /// _selectItemID makes the new tab select its first item instead of the previous one.
        /// </summary>
        private void _OnChangedAllItemToggle(UIToggle sender)
        {
            if (sender.value == false)
            {
                return;
            }
            this._selectItemID = string.Empty;
            this._SelectedAllItemToggle();
        }

        private void _OnChangeMemoryToggle(UIToggle sender)
        {
            if (sender.value == false)
            {
                return;
            }
            this._selectItemID = string.Empty;
            this._SelectedMemoryItemToggle();
        }

        private void _OnChangeRuneToggle(UIToggle sender)
        {
            if (sender.value == false)
            {
                return;
            }
            this._selectItemID = string.Empty;
            this._SelectedRuneItemToggle();
        }

        private void _OnChangeIngredientItemToggle(UIToggle sender)
        {
            if (sender.value == false)
            {
                return;
            }
            this._selectItemID = string.Empty;
            this._SelectedIngredientItemToggle();
        }

        private void _OnChangeEtcItemToggle(UIToggle sender)
        {
            if (sender.value == false)
            {
                return;
            }
            this._selectItemID = string.Empty;
            this._SelectedEtcItemToggle();
        }

        private void _OnClickedItemCell(ItemModel sender)
        {
            this._BindItemModel(sender);
        }

        /// <summary>
        /// A stack of one or fewer opens the single-sell popup. Larger stacks open the multi-sell
        /// popup, where the player picks how many to sell, e.g. Count 5 gives the multi popup.
        /// </summary>
        private void _OnClickedSellButton(ItemModel sender)
        {
            if (sender == null)
            {
                return;
            }

            if (sender.Count <= 1)
            {
                ItemSellPopupController sellPopup;
                if (this.WindowManager.TryOpenWindow("UI/Popups/ItemSellPopup", out sellPopup))
                {
                    sellPopup.BindItemModel(sender);
                }
            }
            else
            {
                ItemMultiSellPopupController multiSellPopup;
                if (this.WindowManager.TryOpenWindow("UI/Popups/ItemMultiSellPopup", out multiSellPopup))
                {
                    multiSellPopup.BindItemModel(sender);
                }
            }
        }

        private void _OnClickedDetailButton(ItemModel sender)
        {
            ItemDetailViewPopupController detailPopup;
            if (this.WindowManager.TryOpenWindow("UI/Popups/ItemDetailViewPopup", out detailPopup))
            {
                detailPopup.ShowItemDetails(sender);
            }
        }

        /// <summary>
        /// Only guide items open a popup here, and they pass the item to the guidebook popup.
        /// Memory items and all other types do nothing.
        /// </summary>
        private void _OnClickedUseButton(ItemModel sender)
        {
            if (sender == null)
            {
                return;
            }

            if (sender.ItemType == ItemType.GUIDE)
            {
                UseGuidebookPopupController guidebookPopup;
                if (this.WindowManager.TryOpenWindow("UI/Popups/UseGuidebookPopup", out guidebookPopup))
                {
                    guidebookPopup.BindGuideItemModel(sender);
                }
            }
            else if (sender.ItemType == ItemType.MEMORY)
            {
            }
        }

        /// <summary>
        /// Changes arriving while the window is hidden are ignored, because _OnEnable rebuilds the
        /// "all" tab anyway. _selectItemID is not cleared here, so the same item stays selected
        /// after the rebuild if the user still has it.
        /// </summary>
        private void _OnUserInventoryChanged(UserInventoryWindowEvent ev)
        {
            if (this.gameObject.activeInHierarchy == false)
            {
                return;
            }

            switch (this._currentTab)
            {
                case CurrentTab.ALL:
                default:
                    this._SelectedAllItemToggle();
                    break;

                case CurrentTab.MEMORY:
                    this._SelectedMemoryItemToggle();
                    break;

                case CurrentTab.RUNE:
                    this._SelectedRuneItemToggle();
                    break;

                case CurrentTab.INGREDIENT:
                    this._SelectedIngredientItemToggle();
                    break;

                case CurrentTab.ETC:
                    this._SelectedEtcItemToggle();
                    break;
            }
        }

        /// <summary>
        /// The scroll view is optional and stays null if "_ItemView" is missing. LateUpdate checks
        /// for that before resetting.
        /// </summary>
        private void _BindScrollView()
        {
            UIView itemView;
            if (this.TryFindFirstUIView("_ItemView", out itemView))
            {
                this._scrollView = itemView.GetComponent<UIScrollView>();
            }

            if (this.TryFindFirstUIView("_ItemDesc", out this._itemDesc))
            {
                this._itemDesc.text = string.Empty;
            }
        }

        private void _BindButtons()
        {
            this.BindToggleChangedEvent("_AllToggle", this._OnChangedAllItemToggle);
            this.BindToggleChangedEvent("_MemoryToggle", this._OnChangeMemoryToggle);
            this.BindToggleChangedEvent("_IngredientToggle", this._OnChangeIngredientItemToggle);
            this.BindToggleChangedEvent("_RuneToggle", this._OnChangeRuneToggle);
            this.BindToggleChangedEvent("_EtcToggle", this._OnChangeEtcItemToggle);
        }

        /// <summary>
        /// Joins memory, then ingredient, then other items. Each group keeps its own sort order,
        /// and rune items are not included.
        /// </summary>
        private void _SelectedAllItemToggle()
        {
            this._currentTab = CurrentTab.ALL;
            var targetItemList = new List<ItemModel>();
            targetItemList.AddRange(this._GetMemoryItems());
            targetItemList.AddRange(this._GetIngredientItems());
            targetItemList.AddRange(this._GetEtcItems());
            this._RefreshTabToggled(targetItemList);
        }

        private void _SelectedRuneItemToggle()
        {
            this._currentTab = CurrentTab.RUNE;
            this._RefreshTabToggled(null);
        }

        private void _SelectedMemoryItemToggle()
        {
            this._currentTab = CurrentTab.MEMORY;
            this._RefreshTabToggled(this._GetMemoryItems());
        }

        private void _SelectedIngredientItemToggle()
        {
            this._currentTab = CurrentTab.INGREDIENT;
            this._RefreshTabToggled(this._GetIngredientItems());
        }

        private void _SelectedEtcItemToggle()
        {
            this._currentTab = CurrentTab.ETC;
            this._RefreshTabToggled(this._GetEtcItems());
        }

        /// <summary>
        /// Clears the table before the null check, so a null list leaves an empty table with the
        /// empty-text widget shown and no item selected. A non-null list fills the table and sets
        /// the localized empty text. It then either shows that text for an empty list, or hides it
        /// and selects the item matching _selectItemID in the user model, falling back to the
        /// list's first item.
        /// </summary>
        private void _RefreshTabToggled(List<ItemModel> itemList)
        {
            this.ClearTableCell("_Items");

            if (itemList == null)
            {
                this._BindItemModel(null);
                this.ShowWidget("_InventoryEmptyText");
                return;
            }

            this._BindItemModels(itemList);

            bool inventoryEmpty = itemList.Count == 0;
            UILabel emptyText;
            if (this.TryFindFirstUIView("_InventoryEmptyText", out emptyText))
            {
                emptyText.text = StringHelper.GetText("Inventory.Empty");
            }

            if (inventoryEmpty == true)
            {
                this._BindItemModel(null);
                this.ShowWidget("_InventoryEmptyText");
            }
            else
            {
                this.HideWidget("_InventoryEmptyText");
                UserModel userModel = ModelManager.Instance.UserModel;
                ItemModel selectedItemModel;
                if (userModel.TryGetItemModel(this._selectItemID, out selectedItemModel))
                {
                    this._BindItemModel(selectedItemModel);
                }
                else
                {
                    this._BindItemModel(itemList[0]);
                }
            }
        }

        /// <summary>
        /// Adds the table and one cell per model, then only marks the reposition. The actual layout
        /// happens in LateUpdate.
        /// </summary>
        private void _BindItemModels(List<ItemModel> itemModels)
        {
            this.AddTable("_Items");
            foreach (var itemModel in itemModels)
            {
                this._MakeInventoryItemCell(itemModel);
            }
            // 리포지션은 중첩 호출을 방지하기 위해 LateUpdate에서 처리한다.
            this._reserveReposition = true;
        }

        /// <summary>
        /// Each cell's button calls _OnClickedItemCell by name with the cell's own model, so the
        /// method name and this string must stay in step.
        /// </summary>
        private void _MakeInventoryItemCell(ItemModel itemModel)
        {
            var itemCell = this.AddTableCell<WindowController>("_Items", "_ItemModel", itemModel);
            itemCell.BindButtonClickEvent("_ItemCellButton", this, "_OnClickedItemCell", itemModel);
        }

        /// <summary>
        /// Passing null hides name, price and count and clears the icon sprite. It still runs the
        /// button and description updates, so the buttons end up disabled and the description
        /// empty.
        /// </summary>
        private void _BindItemModel(ItemModel itemModel)
        {
            this._selectItemID = itemModel == null ? string.Empty : itemModel.ItemID;

            if (itemModel == null)
            {
                this.HideWidget("_ItemModel", "Name");
                this.HideWidget("_ItemModel", "Price");
                this.HideWidget("_ItemModel", "Count");
                UI2DSprite icon = null;
                if (this.TryFindFirstUIView("_ItemModel", "Icon", out icon))
                {
                    icon.sprite2D = null;
                }
            }
            else
            {
                this.ShowWidget("_ItemModel", "Name");
                this.ShowWidget("_ItemModel", "Price");
                this.ShowWidget("_ItemModel", "Count");
                this.BindDocument("_ItemModel", itemModel);
            }

            this._BindUtilButtons(itemModel);
            this._RefreshItemDescription(itemModel);
        }

        /// <summary>
        /// Clicks are cleared first so that handlers bound for an earlier selection do not remain.
        /// Details needs only a selected item, Use needs IsUsable, and Sell needs a price above
        /// zero, so an item with Price 0 can be viewed but not sold.
        /// </summary>
        private void _BindUtilButtons(ItemModel itemModel)
        {
            this.ClearButtonClickEvent("_DetailView");
            this.ClearButtonClickEvent("_UseItem");
            this.ClearButtonClickEvent("_ItemSell");

            if (itemModel != null)
            {
                this.BindButtonClickEvent("_DetailView", this, "_OnClickedDetailButton", itemModel);
                this.BindButtonClickEvent("_UseItem", this, "_OnClickedUseButton", itemModel);
                this.BindButtonClickEvent("_ItemSell", this, "_OnClickedSellButton", itemModel);
            }

            this.ChangeButtonEnable("_DetailView", itemModel != null, true);
            this.ChangeButtonEnable("_UseItem", itemModel != null && itemModel.IsUsable, true);
            this.ChangeButtonEnable("_ItemSell", itemModel != null && itemModel.Price > 0, true);
        }

        /// <summary>
        /// The label is emptied before dispatching, so every path that returns early leaves the
        /// description blank. Memory and other-item models get their own formatting. Any other type
        /// uses the text table's description, or the raw ItemID when no description exists.
        /// </summary>
        private void _RefreshItemDescription(ItemModel itemModel)
        {
            this._itemDesc.text = string.Empty;
            this._itemDesc.text = string.Empty;

            if (itemModel == null)
            {
                return;
            }

            if (itemModel.IsSameOrSubItemModel(typeof(MemoryItemModel)))
            {
                this._RefreshMemoryItemDesc(itemModel as MemoryItemModel);
            }
            else if (itemModel.IsSameOrSubItemModel(typeof(EtcItemModel)))
            {
                this._RefreshEtcItemDesc(itemModel as EtcItemModel);
            }
            else
            {
                string desc = string.Empty;
                if (TableManager.Instance.TextTable.TryGetItemDescription(itemModel.ItemID, out desc))
                {
                    this._itemDesc.text = desc;
                }
                else
                {
                    this._itemDesc.text = itemModel.ItemID;
                }
            }
        }

        /// <summary>
        /// Builds a hint about collecting memories for the item's target character. It shows
        /// nothing if that character is not in the character table. The name falls back to the
        /// character ID when no text entry exists.
        /// </summary>
        private void _RefreshMemoryItemDesc(MemoryItemModel itemModel)
        {
            MemoryRequireTable memoryRequireTable = TableManager.Instance.MemoryRequireTable;
            CharacterTable charTable = TableManager.Instance.CharacterTable;
            TextTable textTable = TableManager.Instance.TextTable;
            UserModel userModel = ModelManager.Instance.UserModel;

            string charID = itemModel.TargetCharID;

            string desc = string.Empty;

            OutGameCharModel charModel;
            CharacterProto charProto;

            if (charTable.TryGetCharacterProto(charID, out charProto) == false)
            {
                return;
            }

            string charName = charID;
            CharTextProto charText = null;
            if (textTable.TryGetCharText(charID, out charText))
            {
                charName = charText.Name;
            }

            // For an owned character, the requirement comes from the current star. For example, a
            // requirement of 10 with 7 held gives a lack of 3, so "RequireRankup" is shown with 3,
            // the name and CurStar+1. With 10 or more held, "SufficientRankup" is shown. When no
            // requirement exists for that star, "MaxRank" is shown.
            if (userModel.TryGetCharModel(charID, out charModel))
            {
                int requireCount;
                int maxGradeReqCount;
                if (memoryRequireTable.TryGetStarUpRequire(charModel.CurStar, out requireCount, out maxGradeReqCount))
                {
                    int lackOfCount = requireCount - itemModel.Count;
                    if (lackOfCount > 0)
                    {
                        desc = StringHelper.GetText("Inventory.RequireRankup", lackOfCount, charName, charModel.CurStar + 1);
                    }
                    else
                    {
                        desc = StringHelper.GetText("Inventory.SufficientRankup", charModel.CurStar + 1);
                    }
                }
                else
                {
                    desc = StringHelper.GetText("Inventory.MaxRank");
                }
            }
            else
            {
                // For a character the user does not own yet, the join requirement is looked up by
                // the proto's base star. If it is missing, the description stays empty.
                int joinReqCount;
                if (memoryRequireTable.TryGetJoinRequire(charProto.BaseStar, out joinReqCount) == false)
                {
                    return;
                }

                int lackOfCount = joinReqCount - itemModel.Count;
                if (lackOfCount > 0)
                {
                    desc = StringHelper.GetText("Inventory.RequireJoin", lackOfCount, charName);
                }
                else
                {
                    desc = StringHelper.GetText("Inventory.SufficientJoin");
                }
            }

            this._itemDesc.text = desc;
        }

        /// <summary>
        /// Souvenirs highlight their price and guides highlight their Exp. The highlighted value is
        /// substituted into the type's format string. Other types return, leaving the cleared label
        /// empty.
        /// </summary>
        private void _RefreshEtcItemDesc(EtcItemModel itemModel)
        {
            string descFormat = string.Empty;
            string descParam = string.Empty;

            switch (itemModel.ItemType)
            {
                case ItemType.SOUVENIR:
                    descFormat = StringHelper.GetText("DetailView.SouvenirDescription");
                    descParam = StringHelper.GetText("Inventory.HighlightedValue", itemModel.Price);
                    break;

                case ItemType.GUIDE:
                    descFormat = StringHelper.GetText("DetailView.GuideDescription");
                    descParam = StringHelper.GetText("Inventory.HighlightedValue", itemModel.Exp);
                    break;

                default:
                    return;
            }

            this._itemDesc.text = string.Format(descFormat, descParam);
        }

        private List<ItemModel> _GetMemoryItems()
        {
            List<MemoryItemModel> memoryItemModels = ModelManager.Instance.UserModel.MemoryItemModels;

            List<ItemModel> itemModels = new List<ItemModel>();

            foreach (MemoryItemModel itemModel in memoryItemModels)
            {
                itemModels.Add(itemModel);
            }

            // Memory items sort by ItemID in ascending order.
            itemModels.Sort((a, b) =>
            {
                return a.ItemID.CompareTo(b.ItemID);
            });

            return itemModels;
        }

        private List<ItemModel> _GetIngredientItems()
        {
            List<IngredientItemModel> ingredientItemModels = ModelManager.Instance.UserModel.IngredientItemModels;

            List<ItemModel> itemModels = new List<ItemModel>();

            foreach (IngredientItemModel itemModel in ingredientItemModels)
            {
                itemModels.Add(itemModel);
            }

            // Orders by NowComposable in descending order (b compared to a), and breaks ties by
            // ItemID in ascending order.
            itemModels.Sort((a, b) =>
            {
                var aIngredient = a as IngredientItemModel;
                var bIngredient = b as IngredientItemModel;

                if (aIngredient.NowComposable == bIngredient.NowComposable)
                {
                    return a.ItemID.CompareTo(b.ItemID);
                }
                else
                {
                    return bIngredient.NowComposable.CompareTo(aIngredient.NowComposable);
                }
            });

            return itemModels;
        }

        private List<ItemModel> _GetEtcItems()
        {
            List<EtcItemModel> etcItemModels = ModelManager.Instance.UserModel.EtcItemModels;

            List<ItemModel> itemModels = new List<ItemModel>();

            foreach (EtcItemModel itemModel in etcItemModels)
            {
                itemModels.Add(itemModel);
            }

            // Groups other items by ItemType in the enum's order, then sorts by ItemID within each
            // type.
            itemModels.Sort((a, b) =>
            {
                if (a.ItemType == b.ItemType)
                {
                    return a.ItemID.CompareTo(b.ItemID);
                }

                return a.ItemType.CompareTo(b.ItemType);
            });

            return itemModels;
        }

        #endregion Methods

        #region Inner Classes

        /// <summary>
        /// Remembers the open tab so that _OnUserInventoryChanged rebuilds the same one.
        /// </summary>
        protected enum CurrentTab
        {
            ALL = 0,
            MEMORY,
            INGREDIENT,
            RUNE,
            ETC
        }

        #endregion Inner Classes
    }
}
