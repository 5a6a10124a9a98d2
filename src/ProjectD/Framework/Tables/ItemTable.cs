/*
 * Keeps the mapped item protos in a list and builds item models from them on demand.
 * TryGetItemProto finds a proto by linear search. TryGetCachedItemModel uses that proto's item
 * type to pick a model class, binds the model by ID and caches it. Later requests for the same ID
 * reuse the cached model instead of building a new one.
 */
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ObjectMapper;
using System.Collections.Generic;
using Telreto.ProjectD.Framework.Types;

namespace Telreto.ProjectD.Framework.Tables
{
    [Mappable]
    public class ItemTable : BaseTable
    {
        [MappingField("items", MappingFieldOption.Required)]
        private List<ItemProto> _itemProtoList;

        /// <summary>
        /// Maps item ID to model. Every caller shares this cache, so repeated requests for an ID
        /// return the same ItemModel instance.
        /// </summary>
        private Dictionary<string, ItemModel> _cachedItemModels = new Dictionary<string, ItemModel>();

        public ItemTable()
        {

        }

        /// <summary>
        /// Linear scan in list order, so the first proto with a matching ItemID wins. The cost
        /// grows with the length of the list.
        /// </summary>
        public bool TryGetItemProto(string itemID, out ItemProto outProto)
        {
            outProto = null;
            foreach (var itemProto in _itemProtoList)
            {
                if (itemProto.ItemID == itemID)
                {
                    outProto = itemProto;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds and caches a model only on the first request for an ID, and the ID must match a
        /// proto whose type the switch handles.
        /// </summary>
        public bool TryGetCachedItemModel(string itemID, out ItemModel itemModel)
        {
            itemModel = null;

            if (_cachedItemModels.ContainsKey(itemID) == false)
            {
                ItemProto itemProto = null;
                if (TryGetItemProto(itemID, out itemProto) == false)
                {
                    return false;
                }

                // MEMORY and INGREDIENT get their own model classes, while SOUVENIR and GUIDE
                // share EtcItemModel. Any other type returns false and adds nothing to the cache.
                switch (itemProto.ItemType)
                {
                    case ItemType.MEMORY:
                        MemoryItemModel memoryItemModel = new MemoryItemModel();
                        _cachedItemModels.Add(itemID, memoryItemModel);
                        break;
                    case ItemType.INGREDIENT:
                        IngredientItemModel ingredientItemModel = new IngredientItemModel();
                        _cachedItemModels.Add(itemID, ingredientItemModel);
                        break;
                    case ItemType.SOUVENIR:
                    case ItemType.GUIDE:
                        EtcItemModel etcItemModel = new EtcItemModel();
                        _cachedItemModels.Add(itemID, etcItemModel);
                        break;
                    default:
                        return false;
                }

                if (_cachedItemModels[itemID].TryBindProtoByID(itemID) == false)
                {
                    return false;
                }
            }

            itemModel = _cachedItemModels[itemID];
            return true;
        }

        public List<ItemProto> ItemProtoList
        {
            get { return _itemProtoList; }
        }
    }
}
