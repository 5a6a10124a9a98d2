/*
 * Mapped text record for a parallel expedition, holding an optional index, a title and description
 * text, where Equals(int) matches a record by that index.
 */
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Types;

namespace Telreto.ProjectD.Framework.Protos
{
    [Mappable]
    public class ParallelExpeditionTextProto
    {
        [MappingField("parallel_index", MappingFieldOption.Optional)]
        private int _parallelIndex = 0;

        [MappingField("title", MappingFieldOption.Optional)]
        private TextProto _title = null;
        /// <summary>
        /// Requires the title to be present in the data, since _title stays null when the optional
        /// key is missing.
        /// </summary>
        public string Title { get { return _title.LocaleText; } }

        [MappingField("description", MappingFieldOption.Optional)]
        private TextProto[] _description;
        public TextProto[] Description { get { return _description; } }

        public bool Equals(int index)
        {
            return _parallelIndex == index;
        }
    }
}
