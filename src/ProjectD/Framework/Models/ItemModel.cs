/*
 * Holds an item's count and received type as mapped data and binds an item id to an ItemProto from
 * the item table. That proto backs the tier, type, price, experience and battle-source properties.
 * _TrySyncUIView fills UI parts by attribute name, reading the text table, app config paths and
 * the user's item counts. Subclasses can override Price, IsUsable and the binding.
 */
using System;
using System.Collections.Generic;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Models;

namespace Telreto.ProjectD.Framework.Models
{
    [Mappable]
    public class ItemModel : Document
    {
        [MappingField("count", MappingFieldOption.Optional)]
        protected int _count = 0;
        [MappingField("type", MappingFieldOption.Optional)]
        protected ItemType _receivedItemType;

        /// <summary>
        /// Not mapped; set only by TryBindProtoByID.
        /// </summary>
        protected string _itemID = string.Empty;
        protected ItemProto _itemProto;

        public ItemModel() { }

        #region Properties
        public ItemType ReceivedItemType { get {  return _receivedItemType; } }
        public string IconFileName
        {
            get { return StaticSingleton<AppConfig>.Instance.GetItemIconPath(_itemID); }
        }
        public string ItemID { get { return _itemID; } }
        public int Count { get { return _count; } }
        /// <summary>
        /// These proto-backed properties need a successful bind and dereference null without one;
        /// IconFileName needs only the id.
        /// </summary>
        public int Tier { get { return _itemProto.Tier; } }
        public ItemType ItemType {  get { return _itemProto.ItemType; } }
        public virtual int Price { get { return _itemProto.SellPrice; } }
        public int Exp { get { return _itemProto.Exp; } }
        public virtual bool IsUsable { get { return false; } }
        #endregion

        #region Public Methods
        public IList<string> GettableBattleIDs
        {
            get { return _itemProto.GettableBattleIDs; }
        }

        public void BindProtoByID(string itemID)
        {
            // The bool result is dropped; TryBindProtoByID tells whether the id was found.
            this.TryBindProtoByID(itemID);
        }

        public virtual bool TryBindProtoByID(string itemID)
        {
            // Stored before the lookup, so a failed lookup still changes ItemID while _itemProto
            // keeps its earlier value, null on a new model.
            this._itemID = itemID;

            ItemProto itemProto = null;
            if (!TableManager.Instance.ItemTable.TryGetItemProto(itemID, out itemProto)) return false;

            this._itemProto = itemProto;
            return true;
        }

        public bool IsSameOrSubItemModel(Type type)
        {
            // True for the exact type or any derived class; an interface type gives false, since
            // IsSubclassOf covers only class inheritance.
            if (this.GetType() == type) return true;
            if (this.GetType().IsSubclassOf(type)) return true;
            return false;
        }
        #endregion

        protected override bool _TrySyncUIView(string attrName, UIView view)
        {
            switch (attrName)
            {
                case "Name":
                    string name = this.ItemID;
                    // Falls back to the raw item id when the text table has no name.
                    if (TableManager.Instance.TextTable.TryGetItemName(this.ItemID, out name))
                        return _TrySetLabel(view, name);
                    else
                        return _TrySetLabel(view, this.ItemID);
                case "Price":
                    // "N0" adds group separators and no decimals, e.g. 12345 shows as "12,345"
                    // under an English culture.
                    string priceText = string.Format("{0:N0}", Price);
                    return _TrySetLabel(view, priceText);
                case "Icon":
                    return _TrySet2DSprite(view, IconFileName);
                // Composable is always shown blank.
                case "Composable":
                    return _TrySetLabel(view, string.Empty);
                case "Rank":
                    UISprite rankUIWidget;
                    if (!this._TryGetUIWidget<UISprite>(view, out rankUIWidget)) return false;
                    rankUIWidget.height = 0;
                    return true;
                case "Desc":
                    string description = string.Empty;
                    if(!TableManager.Instance.TextTable.TryGetItemDescription(this.ItemID, out description))
                    {
                        description = this.ItemID;
                    }
                    return _TrySetLabel(view, description);
                case "RequireLevel":
                    view.gameObject.SetActive(false);
                    return true;
                case "GearRank":
                    view.gameObject.SetActive(false);
                    return true;
                case "Count":
                    return _TrySetLabel(view, Count.ToString());
                case "InvenCount":   //현재 몇개 가지고 있는지.
                    int itemCount = 0;
                    UserModel userModel = ModelManager.Instance.UserModel;
                    // The bool result is not checked; the count written out is formatted into the
                    // possession text.
                    userModel.TryGetItemCount(ItemID, out itemCount);
                    string acquiredItemString = StringHelper.GetText("BattleInfoSummary.ItemPossess", itemCount);
                    return _TrySetLabel(view, acquiredItemString);
                case "Box":
                    UISprite boxSpriteWidget;
                    // When the view has no UISprite the box is left unchanged and true is still
                    // returned.
                    if(this._TryGetUIWidget<UISprite>(view, out boxSpriteWidget))
                    {
                        _SelectRewardBoxIcon(Tier, boxSpriteWidget);
                    }                    
                    return true;
                case "TierGlow":
                    // A tier of 0 hides the glow, but the sprite path is still set.
                    view.gameObject.SetActive(Tier != 0);
                    string itemGlowPath = StaticSingleton<AppConfig>.Instance.GetItemGlowPath(Tier);
                    return _TrySet2DSprite(view, itemGlowPath);
                case "TierBg":
                    string itemBgPath = StaticSingleton<AppConfig>.Instance.GetItemBackGround(Tier);
                    return _TrySet2DSprite(view, itemBgPath);
                default:
                    break;
            }
            // Unknown names return true here without going to the base class.
            return true;
        }

        /// <summary>
        /// Maps tier to a sprite: 3 to grade b, 4 to a, 5 to s; 1, 2 and every other value use
        /// grade c.
        /// </summary>
        void _SelectRewardBoxIcon(int rank, UISprite boxSprite)
        {
            string spriteName = string.Empty;
            switch (rank)
            {
                case 1:
                case 2:
                    spriteName = "rewardbox_smallicon_grade_c";
                    break;
                case 3:
                    spriteName = "rewardbox_smallicon_grade_b";
                    break;
                case 4:
                    spriteName = "rewardbox_smallicon_grade_a";
                    break;
                case 5:
                    spriteName = "rewardbox_smallicon_grade_s";
                    break;
                default:
                    spriteName = "rewardbox_smallicon_grade_c";
                    break;
            }
            boxSprite.spriteName = spriteName;
        }
    }
}
