/*
 * Describes one sound entry: its category, ID, one or several clip file names, sort order and an
 * optional map theme. TryPickRandomClip chooses the clip to play, and IsLoop tells from the
 * category whether playback should repeat.
 */
namespace Telreto.ProjectD.Framework.Protos
{
    using System.Collections.Generic;
    using Telreto.ObjectMapper;
    using Telreto.ProjectD.Framework.Types;
    using UnityEngine;

    [Mappable]
    public class SoundProto
    {
        [MappingField("category", MappingFieldOption.Required)]
        public SoundType SoundType;

        [MappingField("sound_id", MappingFieldOption.Required)]
        public string SoundID;

        [MappingField("sound_file_name", MappingFieldOption.Optional)]
        public string SoundFileName;

        /// <summary>
        /// When non-empty, this list takes priority over SoundFileName in TryPickRandomClip.
        /// </summary>
        [MappingField("sound_file_names", MappingFieldOption.Optional)]
        public List<string> SoundFileNames;

        [MappingField("sorting_order", MappingFieldOption.Optional)]
        public int SortingOrder;

        [MappingField("target_map_theme", MappingFieldOption.Optional)]
        public string TargetMapTheme = string.Empty;

        /// <summary>
        /// Resolves a clip name in this order: a random entry from SoundFileNames when that list
        /// has items, else SoundFileName when it is not null or empty, else false with clipName
        /// left empty.
        /// </summary>
        public bool TryPickRandomClip(out string clipName)
        {
            clipName = string.Empty;
            if (this.SoundFileNames == null || this.SoundFileNames.Count == 0)
            {
                if (!string.IsNullOrEmpty(this.SoundFileName))
                {
                    clipName = this.SoundFileName;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // The integer Random.Range excludes its upper bound, so every list index can be
                // picked with equal chance.
                clipName = this.SoundFileNames[Random.Range(0, this.SoundFileNames.Count)];
                return true;
            }
        }

        /// <summary>
        /// True only for the BGM and AMBIENT categories; all other categories play once.
        /// </summary>
        public bool IsLoop
        {
            get
            {
                if ((this.SoundType == SoundType.BGM ||
                     this.SoundType == SoundType.AMBIENT))
                {
                    return true;
                }

                return false;
            }
        }
    }
}
