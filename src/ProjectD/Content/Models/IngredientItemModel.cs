/*
 * Item model for ingredient items: it binds its item proto by ID from the item table and shows a
 * localized composable text while NowComposable is true.
 */
namespace Telreto.ProjectD.Content.Models
{
    using Telreto.ObjectMapper;
    using Telreto.ProjectD.Framework.Managers;
    using Telreto.ProjectD.Framework.Models;
    using Telreto.ProjectD.Framework.Protos;


    [Mappable]
    public class IngredientItemModel : ItemModel
    {
        /// <summary>
        /// The setter is protected, so only this class or a derived one can change it.
        /// </summary>
        public bool NowComposable { get; protected set; }

        public override bool TryBindProtoByID(string itemID)
        {
            _itemID = itemID;
            ItemProto outItemProto = null;
            if (TableManager.Instance.ItemTable.TryGetItemProto(itemID, out outItemProto) == false)
                return false;

            _itemProto = outItemProto;
            return true;
        }

        protected override bool _TrySyncUIView(string attrName, UIView view)
        {
            switch ( attrName )
            {
                case "Composable":
                {
                    // When the item is not composable, the label is set to an empty string,
                    // clearing any text shown before.
                    var composable = NowComposable ? StringHelper.GetText("Inventory.Composable") : string.Empty;
                    return _TrySetLabel(view, composable);
                }
            }
            return base._TrySyncUIView(attrName, view);
        }
    }
}
