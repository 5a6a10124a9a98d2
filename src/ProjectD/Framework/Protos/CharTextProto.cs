/*
 * Holds a character's localized texts mapped from a record: single texts for skin, title, name and
 * description, plus lists of death lines, boss skill lines and boss dialogue lines. Every string
 * property resolves through TextProto.LocaleText when read. The list-backed members return null
 * when their list is empty. Otherwise they pick an entry by fixed index, by wrapped index or at
 * random through UnityEngine.Random.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework;

namespace Telreto.ProjectD.Framework.Protos
{
	[Mappable]
	public class CharTextProto
	{
		#region 프로토 데이타 필드
		[MappingField("skin_id", MappingFieldOption.Optional)]
		TextProto _skinID;

		[MappingField("title", MappingFieldOption.Optional)]
		TextProto _title;

		[MappingField("name", MappingFieldOption.Required)]
		TextProto _name;

		[MappingField("description", MappingFieldOption.Optional)]
		TextProto _description;

		[MappingField("dialogue_die", MappingFieldOption.Optional)]
		List<TextProto> _dieTexts = new List<TextProto>();

		[MappingField("boss_skills", MappingFieldOption.Optional)]
		List<TextProto> _bossSkillTexts = new List<TextProto>();

		[MappingField("boss_dialogues", MappingFieldOption.Optional)]
		List<TextProto> _bossDialogueTexts = new List<TextProto>();
		#endregion
		#region 프로퍼티
		public string SkinID => _skinID.LocaleText;

		public string Title => _title.LocaleText;

		public string Name => _name.LocaleText;

		public string Description => _description.LocaleText;

		/// <summary>
		/// Always the first death line, unlike DieDialogue, which picks one at random; null when no
		/// lines were mapped.
		/// </summary>
		public string FistDieText
		{
			get
			{
				if (_dieTexts.Count == 0) return null;
				return _dieTexts[0].LocaleText;
			}
		}

		public string DieDialogue
		{
			get
			{
				if (_dieTexts.Count == 0) return null;
				// Random.Range with int arguments excludes the maximum, so rnd runs from 0 to
				// Count-1; with three lines it yields 0, 1 or 2.
				int rnd = UnityEngine.Random.Range(0, _dieTexts.Count);
				return _dieTexts[rnd].LocaleText;
			}
		}

		public string BossSkillDialogue
		{
			get
			{
				if (_bossSkillTexts.Count == 0) return null;
				int rnd = UnityEngine.Random.Range(0, _bossSkillTexts.Count);
				return _bossSkillTexts[rnd].LocaleText;
			}
		}

		public string GetBossSkillDialogue(int index)
		{
			if (_bossSkillTexts.Count == 0) return null;
			int count = _bossSkillTexts.Count;
			// The double modulo wraps any index, negative ones included, into range: with 3 texts,
			// index 7 gives 1 and index -1 gives (-1 + 3) % 3 = 2, the last text.
			return _bossSkillTexts[((index % count) + count) % count].LocaleText;
		}

		public string BossDialogue
		{
			get
			{
				if (_bossDialogueTexts.Count == 0) return null;
				int rnd = UnityEngine.Random.Range(0, _bossDialogueTexts.Count);
				return _bossDialogueTexts[rnd].LocaleText;
			}
		}
		#endregion
	}
}
