/*
 * Describes an item and its localized texts. ItemProto holds the id, tier, sell price, type,
 * experience, target character and the battles that can give the item. ItemTextProto resolves name
 * and description through TextProto.LocaleText.
 */
using System.Collections.Generic;

using Telreto.ProjectD;
using Telreto.ProjectD.Framework.Types;
using Telreto.ObjectMapper;

namespace Telreto.ProjectD.Framework.Protos
{
	[Mappable]
	public class ItemProto
	{
		#region 프로토
		[MappingField("item_id", MappingFieldOption.Required)]
		protected string _itemID;

		[MappingField("tier", MappingFieldOption.Optional)]
		protected int _tier;

		[MappingField("price", MappingFieldOption.Required)]
		protected int _sellPrice;

		[MappingField("type", MappingFieldOption.Optional)]
		protected ItemType _type = ItemType.MEMORY;

		[MappingField("exp", MappingFieldOption.Optional)]
		protected int _exp;

		[MappingField("target_char", MappingFieldOption.Optional)]
		protected string _targetCharID = string.Empty;

		[MappingField("battle_ids", MappingFieldOption.Optional)]
		protected List<string> _gettableBattleIDs = new List<string>();
		#endregion


		public string ItemID => _itemID;
		public int Tier => _tier;
		public int SellPrice => _sellPrice;
		public ItemType ItemType => _type;
		public int Exp => _exp;
		public string TargetCharID => _targetCharID;
        /// <summary>
        /// AsReadOnly wraps the list without copying it, so callers cannot add or remove ids but
        /// still see any later change to it.
        /// </summary>
        public IList<string> GettableBattleIDs => _gettableBattleIDs.AsReadOnly();

		#region 메서드
		/// <summary>
		/// True when any argument equals this item's type; with no arguments the loop never runs
		/// and the result is false.
		/// </summary>
		public bool CheckItemType(params ItemType[] itemTypes)
		{
			foreach(ItemType itemType in itemTypes)
			{
				if(itemType == _type)
				{
					return true;
				}
			}
			return false;
		}
		#endregion
	}

	[Mappable]
	public class ItemTextProto
	{
		#region 텍스트 필드
		[MappingField("name", MappingFieldOption.Required)]
		TextProto _name;

		[MappingField("description", MappingFieldOption.Required)]
		TextProto _description;
		#endregion
		#region 프로퍼티
		public string Name => _name.LocaleText;

		public string Description => _description.LocaleText;
		#endregion
	}
}
