/*
 * Text entry that adds an optional "is_plus_one" flag to TextProto; the flag stays false when
 * absent.
 */
namespace Telreto.ProjectD.Framework.Protos
{
    using Telreto.ObjectMapper;

    [Mappable]
    public class QuestTypeTextProto : TextProto
    {
        [MappingField("is_plus_one", MappingFieldOption.Optional)]
        private bool _isPlusOne;

        public bool IsPlusOne
        {
            get { return _isPlusOne; }
        }
    }
}
