/*
 * Describes one store product: item ID, amount, price type, price and whether it can still be
 * bought. TryPrepare looks up the item's ItemProto in the item table and caches it. ItemType,
 * SellPrice, Exp and TargetCharID, plus the Rank, TierGlow and TierBg attributes, all read that
 * cache, so TryPrepare must succeed before any of them is used. StoreModel.TryPrepare calls it for
 * each product. _TrySyncUIView turns attribute names into labels, sprites and on/off visibility.
 */
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Types;

namespace Telreto.ProjectD.Content.Models
{
    [Mappable]
    public class StoreItemModel : Document
    {
        [MappingField("id", MappingFieldOption.Required)]
        private string _productID;
        
        [MappingField("item_id", MappingFieldOption.Required)]
        private string _itemID;

        [MappingField("amount", MappingFieldOption.Required)]
        private int _amount;

        [MappingField("price_type", MappingFieldOption.Required)]
        private string _priceType;
        
        [MappingField("price", MappingFieldOption.Required)]
        private int _price;

        /// <summary>
        /// True shows the "Stock" view and false shows "SoldOut". Each case sets only its own view,
        /// and the two are opposites.
        /// </summary>
        [MappingField("enabled", MappingFieldOption.Required)]
        private bool _selable;

        // 참조 캐싱
        private ItemProto _itemProto; 

        public string ProductID { get { return this._productID; } }

        public string ItemID { get { return this._itemID; } }

        /// <summary>
        /// Reads the cached proto. Before TryPrepare succeeds the cache is null, and this throws
        /// NullReferenceException.
        /// </summary>
        public ItemType ItemType { get { return this._itemProto.ItemType; } }

        public int SellPrice { get { return this._itemProto.SellPrice; } }

        public int Exp { get { return this._itemProto.Exp; } }

        public string TargetCharID { get { return this._itemProto.TargetCharID; } }

        /// <summary>
        /// Built from the item ID through AppConfig, so it works without TryPrepare.
        /// </summary>
        public string IconFileName { get { return StaticSingleton<AppConfig>.Instance.GetItemIconPath(this._itemID); } }

        /// <summary>
        /// If the lookup fails, returns false and leaves any earlier cached proto in place.
        /// </summary>
        public bool TryPrepare()
        {
            ItemProto itemProto = null;
            if (!TableManager.Instance.ItemTable.TryGetItemProto(this._itemID, out itemProto))
                return false;
            this._itemProto = itemProto;

            return true;
        }

        protected override bool _TrySyncUIView(string attrName, UIView view)
        {
            if (string.IsNullOrEmpty(attrName))
            {
                return true;
            }

            switch (attrName)
            {
                case "Icon":
                    return _TrySet2DSprite(view, this.IconFileName);
                
                case "Count":
                    // Prefixes the amount with "x", so an amount of 3 shows "x3".
                    return _TrySetLabel(view, string.Format("x{0}", this._amount));
				
                case "Rank":
                {
                    UISprite rankSprite = null;
                    // Returns false when the view has no UISprite widget.
                    if (!_TryGetUIWidget<UISprite>(view, out rankSprite))
                    {
                        return false;
                    }
                    int spriteHeight = rankSprite.GetAtlasSprite().height;
                    // Height is tier times the atlas sprite's height. For example, tier 3 with a
                    // 20-pixel sprite gives 60, and tier 0 gives 0.
                    rankSprite.height = this._itemProto.Tier * spriteHeight;
                    
                    return true;
                }

                case "SoldOut":
                {
                    view.gameObject.SetActive(!this._selable);
                    return true;
                }
            
                case "Stock":
                {
                    view.gameObject.SetActive(this._selable);
                    return true;
                }
            
                case "Name":
                {
                    string name = this._itemID;
                    // The out parameter replaces the item-ID default. On a failed lookup the label
                    // falls back to the item ID explicitly.
                    if(TableManager.Instance.TextTable.TryGetItemName(this._itemID, out name))
                    {
                        return _TrySetLabel(view, name);
                    }
                    else
                    {
                        return _TrySetLabel(view, this._itemID);
                    }
                }

                case "PriceIcon":
                {
                    UISprite priceSprite = null;
                    if (!_TryGetUIWidget<UISprite>(view, out priceSprite))
                    {
                        return false;
                    }
                    priceSprite.spriteName = _GetPriceIconName();
                    
                    return true;
                }

                case "Price":
                    // Plain ToString with no thousands separators, unlike the search and exchange
                    // prices.
                    return _TrySetLabel(view, this._price.ToString());

                case "TierGlow":
                {
                    // Tier 0 hides the glow, but the glow path is still fetched and set on the
                    // hidden view.
                    view.gameObject.SetActive(this._itemProto.Tier == 0 ? false : true);
                    string glowPath = StaticSingleton<AppConfig>.Instance.GetItemGlowPath(this._itemProto.Tier);
                    return _TrySet2DSprite(view, glowPath);
                }

                case "TierBg":
                {
                    string bgPath = StaticSingleton<AppConfig>.Instance.GetItemBackGround(this._itemProto.Tier);
                    return _TrySet2DSprite(view, bgPath);
                }

                default:
                    return base._TrySyncUIView(attrName, view);
            }
        }

        /// <summary>
        /// Same mapping as SearchModel: "money" and "cash" get sprites, and anything else gets an
        /// empty name.
        /// </summary>
        private string _GetPriceIconName()
        {
            switch (this._priceType)
            {
                case "money" : return "common_goods_silvercoin";
                case "cash" : return "common_goods_gem";
                default: return string.Empty;
            }
        }

    }
}
