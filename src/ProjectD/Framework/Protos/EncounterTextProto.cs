/*
 * Holds the localized texts of an encounter: the lines spoken on appearance and two selections,
 * each paired with its own list of follow-up choice lines.
 */
using System.Collections.Generic;
using UnityEngine;
using Telreto.ObjectMapper;
using fastJSON;

namespace Telreto.ProjectD.Framework.Protos
{
	[Mappable]
	public class EncounterTextProto
	{
		#region 프로토 데이타 필드
		[MappingField("appear_dialogue", MappingFieldOption.Required)]
		List<TextProto> _dialogues;

		public List<TextProto> Dialogues => _dialogues;

		[MappingField("selection_1", MappingFieldOption.Required)]
		TextProto _selection_1;

		[MappingField("selection_2", MappingFieldOption.Required)]
		TextProto _selection_2;

		[MappingField("choice_1", MappingFieldOption.Required)]
		List<TextProto> _choice_1 = new List<TextProto>();

		[MappingField("choice_2", MappingFieldOption.Required)]
		List<TextProto> _choice_2 = new List<TextProto>();
		#endregion

		/// <summary>
		/// selection_1 serves as the negative option and selection_2 as the positive one; the
		/// choice getters pair up the same way with choice_1 and choice_2.
		/// </summary>
		public string GetNagativeSelection()
		{
			return _selection_1.LocaleText;
		}

		public string GetPositiveSelection()
		{
			return _selection_2.LocaleText;
		}

		/// <summary>
		/// Returns the mapped list itself, not a copy, so any change a caller makes persists in
		/// this proto.
		/// </summary>
		public List<TextProto> GetNagativeChoice()
		{
			return _choice_1;
		}

		public List<TextProto> GetPositiveChoice()
		{
			return _choice_2;
		}
	}
}
