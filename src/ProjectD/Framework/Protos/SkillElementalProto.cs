/*
 * Holds a skill's emphasis IDs for allied and enemy targets and an overlay color, all mapped from
 * data. The color is kept as text in NGUI's bracketed hex form and turned into a Unity Color only
 * when read. EmptySkillElemental hands out one shared default instance.
 */
using UnityEngine;

namespace Telreto.ProjectD.Framework.Protos
{
    using Telreto.ObjectMapper;

    [Mappable]
    public class SkillElementalProto
    {
        /// <summary>
        /// Backing field for the shared default instance, created on first read of
        /// EmptySkillElemental.
        /// </summary>
        private static SkillElementalProto _emptySkillElemental;

        [MappingField("target_allies_emphasis_id", MappingFieldOption.Required)]
        private string _targetAlliesEmphasisID = string.Empty;

        [MappingField("target_enemies_emphasis_id", MappingFieldOption.Required)]
        private string _targetEnemiesEmphasisID = string.Empty;

        [MappingField("overlay_color", MappingFieldOption.Required)]
        private string _overlayColor = "[000000]";

        public static SkillElementalProto EmptySkillElemental
        {
            get
            {
                if (_emptySkillElemental == null)
                {
                    _emptySkillElemental = new SkillElementalProto();
                }

                return _emptySkillElemental;
            }
        }

        public string TargetAlliesEmphasisID
        {
            get { return _targetAlliesEmphasisID; }
        }

        public string TargetEnemiesEmphasisID
        {
            get { return _targetEnemiesEmphasisID; }
        }

        /// <summary>
        /// Parsed again on every read; offset 1 makes NGUIText.ParseColor start after the opening
        /// bracket, and the resulting alpha is 1.
        /// </summary>
        public Color OverlayColor
        {
            get { return NGUIText.ParseColor(_overlayColor, 1); }
        }
    }
}
