/*
 * Extends TextProto with one optional flag, read through IsTimeLimited, that marks the condition
 * effect as time-limited.
 */
using UnityEngine;
using Telreto.ObjectMapper;
using fastJSON;

namespace Telreto.ProjectD.Framework.Protos
{
	[Mappable]
	public class ConditionEffectTextProto : TextProto
	{
		[MappingField("is_time_limited", MappingFieldOption.Optional)]
		bool _isTimeLimited;

		public bool IsTimeLimited => _isTimeLimited;
	}
}
