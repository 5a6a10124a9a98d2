/*
 * Bundles a skill's localized texts. Each property reads LocaleText from its TextProto, so the
 * language follows the global setting in TextProto. Growth has a fixed fallback text, and
 * SkillWord picks one of several lines at random on every read.
 */
namespace Telreto.ProjectD.Framework.Protos
{
    using System.Collections.Generic;
    using Telreto.ObjectMapper;
    using UnityEngine;

    [Mappable]
    public class SkillTextProto
    {
        [MappingField("skill_names", MappingFieldOption.Required)]
        private TextProto _skillName;

        [MappingField("skill_descriptions", MappingFieldOption.Required)]
        private TextProto _description;

        [MappingField("skill_abilities", MappingFieldOption.Required)]
        private TextProto _ability;

        /// <summary>
        /// Optional, so it can be null after mapping; Growth checks for that.
        /// </summary>
        [MappingField("skill_growth", MappingFieldOption.Optional)]
        private TextProto _growth;

        /// <summary>
        /// Starts empty, so a missing "skill_words" entry yields an empty list rather than null.
        /// </summary>
        [MappingField("skill_words", MappingFieldOption.Optional)]
        private List<TextProto> _skillWords = new List<TextProto>();

        public string SkillName
        {
            get
            {
                return _skillName.LocaleText;
            }
        }

        public string Description
        {
            get
            {
                return _description.LocaleText;
            }
        }

        public string Ability
        {
            get
            {
                return _ability.LocaleText;
            }
        }

        /// <summary>
        /// When no growth text was mapped, a fixed three-line text is returned in place of a
        /// localized one.
        /// </summary>
        public string Growth
        {
            get
            {
                if (_growth != null)
                {
                    return _growth.LocaleText;
                }
                else
                {
                    return "stat +1\nstat +2\nstat +3";
                }
            }
        }

        /// <summary>
        /// Returns null when there are no words, so callers must handle a missing word.
        /// </summary>
        public string SkillWord
        {
            get
            {
                int listCount = _skillWords.Count;
                if (listCount == 0)
                {
                    return null;
                }
                else
                {
                    // Unity's integer Random.Range excludes its upper bound: with 3 words the
                    // index is 0, 1 or 2, so each read may return a different word.
                    int pickIdx = Random.Range(0, listCount);
                    return _skillWords[pickIdx].LocaleText;
                }
            }
        }
    }
}
