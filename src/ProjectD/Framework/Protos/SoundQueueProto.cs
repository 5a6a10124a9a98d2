/*
 * Holds the playback limits for one sound category: the minimum interval, the maximum number of
 * plays at once and whether recent plays are preferred. IsEqualSoundType matches a SoundProto to
 * these limits by category.
 */
namespace Telreto.ProjectD.Framework.Protos
{
    using Telreto.ObjectMapper;
    using Telreto.ProjectD.Framework.Types;

    [Mappable]
    public class SoundQueueProto
    {
        [MappingField("category", MappingFieldOption.Required)]
        public SoundType SoundType;

        [MappingField("min_interval", MappingFieldOption.Required)]
        public float MinInterval;

        [MappingField("once_max_play", MappingFieldOption.Required)]
        public int OncePlayMax;

        [MappingField("prefer_recent", MappingFieldOption.Required)]
        public bool PreferRecentPlay;

        public bool IsEqualSoundType(SoundProto soundProto)
        {
            return this.SoundType == soundProto.SoundType;
        }
    }
}
