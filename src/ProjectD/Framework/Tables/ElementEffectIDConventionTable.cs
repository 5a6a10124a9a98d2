/*
 * Maps each elemental type to a convention name read from the "element_effect_id_convention" field
 * and answers lookups by type.
 */
using Telreto.ProjectD.Framework.Protos;
using Telreto.ObjectMapper;
using System.Collections.Generic;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Managers;

namespace Telreto.ProjectD.Framework.Tables
{
    [Mappable]
    public class ElementEffectIDConventionTable : BaseTable
    {
        /// <summary>
        /// One convention name per elemental type. Types absent from the data have no entry and
        /// make TryGetElementEffectIDConvention return false.
        /// </summary>
        [MappingField("element_effect_id_convention", MappingFieldOption.Required)]
        private Dictionary<ElementalType, string> _elementEffectIDConventionDict = new Dictionary<ElementalType, string>();

        private Dictionary<string, EffectProto> _effectIDProtoDict = new Dictionary<string, EffectProto>();

        public ElementEffectIDConventionTable()
        {

        }

        /// <summary>
        /// outEffectProto is null when the ID has no entry in the dictionary.
        /// </summary>
        public bool TryGetEffectProto(string effectID, out EffectProto outEffectProto)
        {
            if (!_effectIDProtoDict.TryGetValue(effectID, out outEffectProto))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// On a miss, conventionName is set to string.Empty instead of staying null, so callers can
        /// use the string even when false is returned.
        /// </summary>
        public bool TryGetElementEffectIDConvention(ElementalType elementalType, out string conventionName)
        {
            if (!_elementEffectIDConventionDict.TryGetValue(elementalType, out conventionName))
            {
                conventionName = string.Empty;
                return false;
            }
            return true;
        }
    }
}
