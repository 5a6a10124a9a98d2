/*
 * Indexes the mapped quest protos by QuestID so quests can be found by ID. TryPrepare must run
 * once after mapping and before TryGetQuestProto, which reads only the index.
 */
using Telreto.ProjectD.Framework.Protos;
using Telreto.ObjectMapper;
using System.Collections.Generic;

namespace Telreto.ProjectD.Framework.Tables
{
    [Mappable]
    public class QuestTable : BaseTable
    {
        [MappingField("quests", MappingFieldOption.Required)]
        public QuestProto[] QuestProtos;

        private Dictionary<string, QuestProto> _questIDProtoDict = new Dictionary<string, QuestProto>();

        public QuestTable()
        {

        }

        /// <summary>
        /// Dictionary.Add throws on a repeated QuestID, so duplicates in the data, or a second
        /// call, fail here.
        /// </summary>
        public override bool TryPrepare()
        {
            foreach (var proto in QuestProtos)
            {
                _questIDProtoDict.Add(proto.QuestID, proto);
            }

            return true;
        }

        /// <summary>
        /// outQuestProto is null when the ID has no indexed entry.
        /// </summary>
        public bool TryGetQuestProto(string questID, out QuestProto outQuestProto)
        {
            if (!_questIDProtoDict.TryGetValue(questID, out outQuestProto))
            {
                return false;
            }
            return true;
        }
    }
}
