/*
 * Maps each elemental type to a SkillElementalProto read from "skill_elemental_table".
 */
using Telreto.ProjectD.Framework.Types;
using Telreto.ObjectMapper;
using System.Collections.Generic;
using Telreto.ProjectD.Framework.Protos;

namespace Telreto.ProjectD.Framework.Tables
{
    [Mappable]
    public class SkillElementalTable : BaseTable
    {
        [MappingField("skill_elemental_table", MappingFieldOption.Required)]
        private Dictionary<ElementalType, SkillElementalProto> _skillElementalTypeProtoDict = new Dictionary<ElementalType, SkillElementalProto>();

        public SkillElementalTable()
        {

        }

        /// <summary>
        /// A type with no entry gets the shared SkillElementalProto.EmptySkillElemental instead of
        /// null, so callers need no separate check for a missing entry.
        /// </summary>
        public SkillElementalProto GetSkillElementalProto(ElementalType elementalType)
        {
            SkillElementalProto proto = null;

            if (_skillElementalTypeProtoDict.TryGetValue(elementalType, out proto) == false)
            {
                proto = SkillElementalProto.EmptySkillElemental;
            }

            return proto;
        }
    }
}
