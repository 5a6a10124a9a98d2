/*
 * Holds one condition's table data as filled in by the object mapper: its ID, stacking limits,
 * category, effect and animation names, ban types, icon and an optional affect descriptor. Each
 * field is private and exposed through a read-only getter. The only logic is GetRelationType,
 * which looks up how this condition relates to another category and falls back to ADD when no
 * relation is listed. ConditionAffect is nested mapped data held in _conditionAffect, and that
 * field stays null when the source omits it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Content.Protos;
using Telreto.ProjectD.Framework.Models;

namespace Telreto.ProjectD.Content.Protos
{
    [Mappable]
    public class ConditionProto
    {
        /// <summary>
        /// The only required field of ConditionProto; ConditionTable uses this value as its
        /// dictionary key, so it must be unique within a loaded file.
        /// </summary>
        [MappingField("condition_id", MappingFieldOption.Required)]
        private string _conditionID = string.Empty;
        [MappingField("overlap_name", MappingFieldOption.Optional)]
        private string _overlapName = string.Empty;
        /// <summary>
        /// Left at 0 when the source has no overlap_max_count entry.
        /// </summary>
        [MappingField("overlap_max_count", MappingFieldOption.Optional)]
        private int _overlapMaxCount = 0;
        [MappingField("category", MappingFieldOption.Optional)]
        private string _category = string.Empty;
        [MappingField("category_relations", MappingFieldOption.Optional)]
        private Dictionary<string, ConditionCategoryRelationType> _categoryRelationDict = new();
        [MappingField("opening_effect_id", MappingFieldOption.Optional)]
        private string _openingEffectID = string.Empty;
        [MappingField("looping_effect_id", MappingFieldOption.Optional)]
        private string _loopingEffectID = string.Empty;
        /// <summary>
        /// When effect_delta_pos is absent, the offset defaults to (0, 0, 0.8).
        /// </summary>
        [MappingField("effect_delta_pos", MappingFieldOption.Optional)]
        private Vector3 _effectDeltaNormalPos = new Vector3(0.0f, 0.0f, 0.8f);
        [MappingField("looping_ani_sub_name", MappingFieldOption.Optional)]
        private string _loopingAniSubName = string.Empty;
        [MappingField("intro_ani_sub_name", MappingFieldOption.Optional)]
        private string _introAniSubName = string.Empty;
        [MappingField("outro_ani_sub_name", MappingFieldOption.Optional)]
        private string _outroAniSubName = string.Empty;
        [MappingField("ban_types", MappingFieldOption.Optional)]
        private List<ConditionBanType> _conditionBanTypes = new();
        /// <summary>
        /// Stays null when condition_affect is omitted, so readers of ConditionAffect must handle
        /// null.
        /// </summary>
        [MappingField("condition_affect", MappingFieldOption.Optional)]
        private ConditionAffect _conditionAffect = null;
        [MappingField("icon_file_name", MappingFieldOption.Optional)]
        private string _iconFileName = string.Empty;

        public string ConditionID { get { return _conditionID; } }
        public string OverlapName { get { return _overlapName; } }
        public int OverlapMaxCount { get { return _overlapMaxCount; } }
        public string Category { get { return _category; } }
        public string OpeningEffectID { get { return _openingEffectID; } }
        public string LoopingEffectID { get { return _loopingEffectID; } }
        public Vector3 EffectDeltaNormalPos { get { return _effectDeltaNormalPos; } }
        public string LoopingAniSubName { get { return _loopingAniSubName; } }
        public string IntroAniSubName { get { return _introAniSubName; } }
        public string OutroAniSubName { get { return _outroAniSubName; } }
        public List<ConditionBanType> ConditionBanTypes { get { return _conditionBanTypes; } }
        /// <summary>
        /// True as soon as at least one ban type was mapped; an omitted ban_types key keeps the
        /// empty default list and gives false.
        /// </summary>
        public bool HasBanType { get { return _conditionBanTypes.Count != 0; } }
        public ConditionAffect ConditionAffect { get { return _conditionAffect; } }
        public string IconFileName { get { return _iconFileName; } }

        /// <summary>
        /// Returns the configured relation for targetCategory, and ADD for any category missing
        /// from category_relations. For example, with relations {"poison": X}, asking for "burn"
        /// gives ADD. A null category makes the dictionary lookup throw ArgumentNullException.
        /// </summary>
        public ConditionCategoryRelationType GetRelationType(string targetCategory)
        {
            if (_categoryRelationDict.ContainsKey(targetCategory))
            {
                return _categoryRelationDict[targetCategory];
            }
            return ConditionCategoryRelationType.ADD;
        }
    }

    [Mappable]
    public class ConditionAffect
    {
        /// <summary>
        /// affect_type is required; the optional enum fields keep their default (zero) value when
        /// their keys are absent.
        /// </summary>
        [MappingField("affect_type", MappingFieldOption.Required)]
        private ConditionAffectType _type;
        [MappingField("affect_trigger", MappingFieldOption.Optional)]
        private ConditionActiveTrigger _activeTrigger;
        [MappingField("affect_rel_type", MappingFieldOption.Optional)]
        private ConditionRelativeType _relativeType;
        [MappingField("affect_elemental_type", MappingFieldOption.Optional)]
        private ElementalType _elementalType;

        public ConditionAffectType Type { get { return _type; } }
        public ConditionActiveTrigger ActiveTrigger { get { return _activeTrigger; } }
        public ConditionRelativeType RelativeType { get { return _relativeType; } }
        public ElementalType ElementalType { get { return _elementalType; } }
    }
}
