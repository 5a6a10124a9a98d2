/*
 * Describes droppable pickups. A shared abstract base holds the prefab, effect and timing of a
 * drop. Two concrete kinds extend it: coins add an allowed amount range, and items add nothing.
 */
using UnityEngine;

using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Configs;

namespace Telreto.ProjectD.Framework.Protos
{
	[Mappable]
	public abstract class DropProto
	{
		[MappingField("drop_id", MappingFieldOption.Required)]
		public string DropID = "DROP0000";

		[MappingField("prefab_path", MappingFieldOption.Required)]
		public string PrefabPath = "PrefabPath";

		[MappingField("drop_effect_id", MappingFieldOption.Required)]
		public string DropEffectID = "hit_000_common_01";

		[MappingField("remove_delay", MappingFieldOption.Required)]
		public float RemoveDelay = 1.0f;

		[MappingField("delay_for_gather", MappingFieldOption.Optional)]
		public float DelayForGather = 1.0f;
	}

	[Mappable]
	public class CoinDropProto : DropProto
	{
		[MappingField("coin_min_value", MappingFieldOption.Required)]
		int _minValue;

		[MappingField("coin_max_value", MappingFieldOption.Required)]
		int _maxValue;

		/// <summary>
		/// A bound of zero or less leaves that side open: with min 10 and max 0, an amount of 5
		/// fails and an amount of 500 passes.
		/// </summary>
		public bool IsValid(int coinAmount)
		{
			if (_minValue > 0 && _minValue > coinAmount)
				return false;

			if (_maxValue > 0 && _maxValue < coinAmount)
				return false;

			return true;
		}
	}

	[Mappable]
	public class ItemDropProto : DropProto { }
}
