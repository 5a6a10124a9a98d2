/*
 * Describes one gear entry: id, category, price, level limit, rank, tier, image file names and
 * crafting ingredients. Only file names are stored for images. The path properties build full
 * paths through AppConfig each time they are read.
 */
using System.Collections.Generic;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Configs;

namespace Telreto.ProjectD.Framework.Protos
{
	[Mappable]
	public class GearProto
	{
		#region 프로토 데이타 필드
		[MappingField("gear_id", MappingFieldOption.Required)]
		string _gearID = "GearID";

		public string GearID => _gearID;

		[MappingField("gear_category", MappingFieldOption.Required)]
		string _gearCategory = string.Empty;

		public string GearCategory => _gearCategory;

		[MappingField("price", MappingFieldOption.Required)]
		int _price = 0;

		public int Price => _price;

		[MappingField("level_limit", MappingFieldOption.Required)]
		int _levelLimit = 0;

		public int LevelLimit => _levelLimit;

		[MappingField("rank", MappingFieldOption.Required)]
		int _rank = 0;

		public int Rank => _rank;

		[MappingField("tier", MappingFieldOption.Required)]
		int _tier = 0;

		public int Tier => _tier;

		[MappingField("icon_file_name", MappingFieldOption.Optional)]
		string _iconFileName = string.Empty;

		public string IconFilePath => StaticSingleton<AppConfig>.Instance.GetGearIconPath(_iconFileName);

		[MappingField("cover_file_name", MappingFieldOption.Optional)]
		string _coverFileName = string.Empty;

		/// <summary>
		/// Cover and background both resolve through GetThumbBgPath; only the file name passed in
		/// differs.
		/// </summary>
		public string CoverFilePath => StaticSingleton<AppConfig>.Instance.GetThumbBgPath(_coverFileName);

		[MappingField("bg_file_name", MappingFieldOption.Optional)]
		string _bgFileName = string.Empty;

		public string BgFilePath => StaticSingleton<AppConfig>.Instance.GetThumbBgPath(_bgFileName);


		/// <summary>
		/// Each entry pairs an item id with a count; Ingredients hands out this list by reference,
		/// not as a copy.
		/// </summary>
		[MappingField("ingredients", MappingFieldOption.Optional)]
		List<IngredientInfo> _ingredients = new List<IngredientInfo>();

		public List<IngredientInfo> Ingredients => _ingredients;
		#endregion
	}

	/// <summary>
	/// One ingredient requirement: an item id and how many of it are needed, both required keys.
	/// </summary>
	[Mappable]
	public class IngredientInfo
	{
		[MappingField("item_id", MappingFieldOption.Required)]
		string _itemID = "item_001";

		public string ItemID => _itemID;

		[MappingField("count", MappingFieldOption.Required)]
		int _count;

		public int Count => _count;
	}
}
