/*
 * Item model for miscellaneous items. It binds its item proto by ID from the item table, marks
 * only guide items as usable, and writes a name-with-count label and a total price label for the
 * UI.
 */
namespace Telreto.ProjectD.Content.Models
{
    using Telreto.ObjectMapper;
    using Telreto.ProjectD.Framework.Managers;
    using Telreto.ProjectD.Framework.Models;
    using Telreto.ProjectD.Framework.Protos;
    using Telreto.ProjectD.Content.Managers;
    using Telreto.ProjectD.Framework.Types;

    [Mappable]
    public class EtcItemModel : ItemModel
    {
        public override bool IsUsable
        {
            get
            {   
                if (_itemProto.ItemType == ItemType.GUIDE)
                    return true;
                
                return false;
            }
        }

        /// <summary>
        /// Unit price times the held count; for example, a price of 150 and a count of 4 gives 600.
        /// </summary>
        public int TotalPrice
        {
            get { return Price * _count; }
        }

        public override bool TryBindProtoByID(string itemID)
        {
            // The ID is stored before the lookup, so it is kept even when the table has no proto.
            // In that case the method returns false and leaves the previous proto in place.
            _itemID = itemID;
            ItemProto outItemProto = null;
            if ( TableManager.Instance.ItemTable.TryGetItemProto(itemID, out outItemProto) == false )
                return false;

            _itemProto = outItemProto;
            return true;
        }

        protected override bool _TrySyncUIView(string attrName, UIView view)
        {
            switch ( attrName )
            {
                case "NameCount":
                {
                    // Starts as the raw item ID so the label still shows something when the text
                    // table has no name for it.
                    string itemName = this.ItemID;
                    if ( TableManager.Instance.TextTable.TryGetItemName(this.ItemID,out itemName) )
                        return _TrySetLabel(view, string.Format("{0} x{1}", itemName, _count));

                    return _TrySetLabel(view, string.Format("{0} x{1}", itemName, _count));
                }
                case "TotalPrice":
                {
                    // N0 adds group separators and drops decimals.
                    string result = string.Format("{0:N0}", Price * _count);
                    return _TrySetLabel(view, result);
                }
            }
            return base._TrySyncUIView(attrName, view);
        }
    }
}
