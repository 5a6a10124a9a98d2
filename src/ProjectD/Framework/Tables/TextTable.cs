/*
 * Holds localized game text loaded by the object mapper from named data sections, and answers
 * lookups by ID, index or type. Most sections map straight into dictionaries or lists. The general
 * texts array is copied into a dictionary only when MakePrimaryDict runs, so TryGetText and UI
 * syncing find nothing until then. Lookups follow a Try pattern: on a miss they return false with
 * a null, empty or fallback out value. Several build display strings by passing numbers into a
 * localized format string, and two hard-coded word lists back simple substring checks.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Models;

namespace Telreto.ProjectD.Framework.Tables
{
    [Mappable]
    public class TextTable : Document, ITextFindable
    {
		#region FIELD_C
		[MappingField("texts", MappingFieldOption.Required)]
		public TextProto[] TextProtos;
        /// <summary>
        /// Not mapped from data; filled from TextProtos by MakePrimaryDict.
        /// </summary>
        Dictionary<string, TextProto> _textIDProtoDict = new Dictionary<string, TextProto>();

        /// <summary>
        /// Indexed by world map index in TryGetWorldMapTitle, so the order of entries in the data
        /// matters.
        /// </summary>
        [MappingField("world_map_texts", MappingFieldOption.Required)]
        TextProto[] _worldMapTitles;

        [MappingField("world_spot_texts", MappingFieldOption.Required)]
        WorldSpotTextProto[] _worldSpotTexts;

        /// <summary>
        /// Optional sections stay null when absent from the data, which the assault and parallel
        /// expedition lookups check for.
        /// </summary>
        [MappingField("assault_texts", MappingFieldOption.Optional)]
        WorldSpotTextProto[] _assaultTexts;

        [MappingField("parallel_expedition_texts", MappingFieldOption.Optional)]
        ParallelExpeditionTextProto[] _parallelExpeditionTexts;

        [MappingField("char_texts", MappingFieldOption.Required)]
        Dictionary<string, CharTextProto> _charIDTextProtoDict = new Dictionary<string, CharTextProto>();

        [MappingField("monster_texts", MappingFieldOption.Required)]
        Dictionary<string, CharTextProto> _monsterIDTextProtoDict = new Dictionary<string, CharTextProto>();

        [MappingField("item_texts", MappingFieldOption.Required)]
        Dictionary<string, ItemTextProto> _itemIDTextProtoDict = new Dictionary<string, ItemTextProto>();

		[MappingField("skill_texts", MappingFieldOption.Required)]
		Dictionary<string, SkillTextProto> _skillIDTextProtoDict = new Dictionary<string, SkillTextProto>();
        
		[MappingField("skill_type_effect_texts", MappingFieldOption.Required)]
		List<TextProto> _skillTypeEffectTexts = new List<TextProto>();
		
		[MappingField("condition_effect_texts", MappingFieldOption.Required)]
		List<ConditionEffectTextProto> _conditionEffectTexts = new List<ConditionEffectTextProto>();

		[MappingField("condition_balloon_texts", MappingFieldOption.Required)]
		List<TextProto> _conditionBalloonTexts = new List<TextProto>();

		[MappingField("encounter_texts", MappingFieldOption.Required)]
		Dictionary<string, EncounterTextProto> _encounterIDTextDict = new Dictionary<string, EncounterTextProto>();

		[MappingField("encounterer_texts", MappingFieldOption.Required)]
		Dictionary<string, CharTextProto> _encountererIDTextProtoDict = new Dictionary<string, CharTextProto>();

		/// <summary>
		/// Hard-coded rather than mapped; read by CheckContainSlang and CheckContainReserveWord
		/// respectively.
		/// </summary>
		List<string> _slangsList = new List<string>() { "fuck" };
		List<string> _reservedList = new List<string>() { "telreto", "admin" };

		[MappingField("quest_type_texts", MappingFieldOption.Required)]
		public List<QuestTypeTextProto> _questTypeTexts = new List<QuestTypeTextProto>();

		[MappingField("trait_texts", MappingFieldOption.Required)]
		Dictionary<string, string> _traitTextTable = new Dictionary<string, string>();

		[MappingField("gear_names", MappingFieldOption.Required)]
		Dictionary<string, TextProto> _gearNameTextTable = new Dictionary<string, TextProto>();
		#endregion

		public TextTable() : base()
        {
        }
        
        public void MakePrimaryDict()
        {
            // Duplicate TextIDs are skipped, so the first entry in the array wins, and running
            // this again adds nothing for IDs already present.
            foreach (var t in TextProtos)
            {
                if (_textIDProtoDict.ContainsKey(t.TextID))
                {
                    continue;
                }
                _textIDProtoDict.Add(t.TextID, t);
            }
        }

        public bool TryGetText(string textID, out string outText)
        {
            TextProto textProto;
            if (!_textIDProtoDict.TryGetValue(textID, out textProto))
            {
                // On a miss the ID itself is handed back, so callers can display the raw ID as a
                // fallback.
                outText = textID;
                return false;
            }
            outText = textProto.LocaleText;
            return true;
        }
        
        public bool TryGetCharText(string charID, out CharTextProto outProto)
        {
            if (!_charIDTextProtoDict.ContainsKey(charID))
            {
                outProto = null;
                return false;
            }
            outProto = _charIDTextProtoDict[charID];
            return true;
        }
        
        public bool TryGetMonsterText(string monsterID, out CharTextProto outProto)
        {
            if (!_monsterIDTextProtoDict.ContainsKey(monsterID))
            {
                outProto = null;
                return false;
            }
            outProto = _monsterIDTextProtoDict[monsterID];
            return true;
        }

        public bool TryGetItemText(string itemID, out ItemTextProto outProto)
        {
            if (!_itemIDTextProtoDict.ContainsKey(itemID))
            {
                outProto = null;
                return false;
            }
            outProto = _itemIDTextProtoDict[itemID];
            return true;
        }

        public bool TryGetItemName(string itemID, out string outName)
        {
            if (!_itemIDTextProtoDict.ContainsKey(itemID))
            {
                // Item name and description misses yield null, unlike the empty string returned by
                // the formatted-text lookups.
                outName = null;
                return false;
            }

            outName = _itemIDTextProtoDict[itemID].Name;
            return true;
        }
        
        public bool TryGetItemDescription(string itemID, out string outDesc)
        {
            if (!_itemIDTextProtoDict.ContainsKey(itemID))
            {
                outDesc = null;
                return false;
            }

            outDesc = _itemIDTextProtoDict[itemID].Description;
            return true;
        }

		public bool TryGetSkillText(string skillID, out SkillTextProto outProto)
		{
			if (!_skillIDTextProtoDict.ContainsKey(skillID))
			{
				outProto = null;
				return false;
			}

			outProto = _skillIDTextProtoDict[skillID];
			return true;
		}

		public bool TryGetSkillEffectText(string skillType, float baseSkillPoint, float subSkillPoint, out string outString)
		{
            // Linear search where the first entry whose TextID equals the skill type is used. The
            // localized string takes the base points as {0} and the sub points as {1}.
            var proto = _skillTypeEffectTexts.Find(t => t.TextID == skillType);
            if (proto != null)
            {
                outString = string.Format(proto.LocaleText, baseSkillPoint, subSkillPoint);
                return true;
            }
            outString = string.Empty;
            return false;
		}

		public bool TryGetConditionEffectText(string conditionID, float conditionDuration, float condiitonValue, bool conditionIsTimeLimited, out string outString)
		{
			// Matches on both the ID and the time-limited flag, so one condition can have separate
			// timed and untimed wordings. In the format string, {0} is the duration and {1} the
			// value.
			var proto = _conditionEffectTexts.Find(t => t.TextID == conditionID && t.IsTimeLimited == conditionIsTimeLimited);
			if (proto != null)
			{
				outString = string.Format(proto.LocaleText, conditionDuration, condiitonValue);
				return true;
			}
			outString = string.Empty;
			return false;
		}

		public bool TryGetConditionBalloonText(string conditionID, out string outString)
		{
            var proto = _conditionBalloonTexts.Find(t => t.TextID == conditionID);
            if (proto != null)
            {
                outString = proto.LocaleText;
                return true;
            }
            outString = string.Empty;
            return false;
        }

		public bool TryGetWorldMapTitle(int worldMapIndex, out string worldMapTitle)
		{
			worldMapTitle = string.Empty;
            // Indices at or past the end of the title array return false with an empty title.
            if (worldMapIndex < _worldMapTitles.Length)
            {
                worldMapTitle = _worldMapTitles[worldMapIndex].LocaleText;
                return true;
            }
            return false;
		}

		public bool TryGetWorldSpotText(int worldMapIndex, int spotIndex, out WorldSpotTextProto worldSpotTextProto)
		{
            foreach (var spotTextProto in _worldSpotTexts)
            {
				// The first entry matching both the map index and the spot index wins.
				if (spotTextProto.Equals(worldMapIndex, spotIndex))
				{
                    worldSpotTextProto = spotTextProto;
					return true;
				}
            }
            worldSpotTextProto = null;
            return false;
        }
        
        /// <summary>
        /// Assault texts are optional in the data; returns false when they were absent, like the
        /// parallel expedition lookup.
        /// </summary>
        public bool TryGetAssaultTextProto(AssaultType assaultType, int phase, out WorldSpotTextProto outProto)
        {
            if (_assaultTexts == null)
            {
                outProto = null;
                return false;
            }

            // The first entry whose EqualAssault matches both type and phase is returned.
            foreach (var t in _assaultTexts)
            {
                if (t.EqualAssault(assaultType, phase))
                {
                    outProto = t;
                    return true;
                }
            }
            outProto = null;
            return false;
        }
        
        public bool TryGetParallelExpeditionTextProto(int index, out ParallelExpeditionTextProto outProto)
        {
            if (_parallelExpeditionTexts == null)
            {
                outProto = null;
                return false;
            }

            // Linear scan that returns the first proto whose Equals(index) holds.
            foreach (var t in _parallelExpeditionTexts)
            {
                if (t.Equals(index))
                {
                    outProto = t;
                    return true;
                }
            }
            outProto = null;
            return false;
        }

		public bool TryGetEncounterTextProto(string encounterID, out EncounterTextProto outTextProto)
		{
			if(_encounterIDTextDict.ContainsKey(encounterID))
			{
				outTextProto = _encounterIDTextDict[encounterID];
				return true;
			}

			outTextProto = null;
			return false;
		}

		public bool TryGetEncountererText(string charID, out CharTextProto outProto)
		{
			if (!_encountererIDTextProtoDict.ContainsKey(charID))
			{
				outProto = null;
				return false;
			}
			
			outProto = _encountererIDTextProtoDict[charID];
			return true;
		}

        public bool CheckContainSlang(string text)
        {
            foreach (var x in _slangsList)
            {
                // Plain string.Contains test, which is ordinal and case-sensitive. Differently
                // cased spellings do not match, while a listed word inside a longer word does.
                if (text.Contains(x))
                {
                    return true;
                }
            }

            return false;
        }

		public bool CheckContainReserveWord(string text)
        {
			foreach (var x in _reservedList)
			{
				// Same case-sensitive substring test as CheckContainSlang, run against the
				// reserved list.
				if (text.Contains(x))
				{
					return true;
				}
			}

			return false;
		}
		
        public bool TryQuestTypeText(string questType, int questTypeValue1, int questTypeValue2, int questMaxProgress, out string outString)
        {
            var proto = _questTypeTexts.Find(t => t.TextID == questType);
            if (proto != null)
            {
                // For protos flagged IsPlusOne, both values are shown one higher, e.g. 0 and 2
                // become 1 and 3 in {0} and {1}. The max progress in {2} is passed unchanged, and
                // only the local parameter copies are incremented.
                if (proto.IsPlusOne)
                {
                    questTypeValue1++;
                    questTypeValue2++;
                }
                outString = string.Format(proto.LocaleText, questTypeValue1, questTypeValue2, questMaxProgress);
                return true;
            }
            outString = string.Empty;
            return false;
        }

        protected override bool _TrySyncUIView(string attrName, UIView view)
        {
            UILabel label;
            // Only label widgets are filled. The method reports true whether or not a label was
            // found or the text resolved.
            if (this._TryGetUIWidget<UILabel>(view, out label))
            {
                string outText;
                if (TryGetText(attrName, out outText))
                {
                    label.text = outText;
                }
                else
                {
                    // Unresolved IDs are shown as they are, which also happens for every ID until
                    // MakePrimaryDict has run.
                    label.text = attrName;
                }
            }
            return true;
        }
        
        public bool TryGetTraitText(string traitId, out string traitText)
        {
            // Trait texts map straight to strings, so a miss leaves the out value null, as
            // Dictionary.TryGetValue sets it to default.
            return _traitTextTable.TryGetValue(traitId, out traitText);
        }

		public bool TryGetGearName(string gearID, out string gearName)
        {
			TextProto proto = null;
            if (_gearNameTextTable.TryGetValue(gearID, out proto))
            {
				gearName = proto.LocaleText;
				return true;
            }
			// A miss gives an empty name rather than null.
			gearName = string.Empty;
			return false;
        }
    }
}
