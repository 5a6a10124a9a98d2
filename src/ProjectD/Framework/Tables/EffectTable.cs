/*
 * Indexes the mapped effect protos by EffectID so effects can be found by ID without scanning the
 * array. TryPrepare must run once after mapping and before Contains or TryGetEffectProto, because
 * those read only the index and find nothing until it is built.
 */
using Telreto.ProjectD.Framework.Protos;
using Telreto.ObjectMapper;
using System.Collections.Generic;

namespace Telreto.ProjectD.Framework.Tables
{
    [Mappable]
    public class EffectTable : BaseTable
    {
        [MappingField("effects", MappingFieldOption.Required)]
        public EffectProto[] EffectProtos;

        private Dictionary<string, EffectProto> _effectIDProtoDict = new Dictionary<string, EffectProto>();

        public EffectTable()
        {

        }

        /// <summary>
        /// Dictionary.Add throws on a repeated EffectID, so duplicate IDs in the data fail here,
        /// and a second call would throw on the first entry.
        /// </summary>
        public override bool TryPrepare()
        {
            foreach (var proto in EffectProtos)
            {
                _effectIDProtoDict.Add(proto.EffectID, proto);
            }

            return true;
        }

        public bool Contains(string effectID)
        {
            return _effectIDProtoDict.ContainsKey(effectID);
        }

        /// <summary>
        /// outEffectProto is null when the ID has no indexed entry.
        /// </summary>
        public bool TryGetEffectProto(string effectID, out EffectProto outEffectProto)
        {
            if (!_effectIDProtoDict.TryGetValue(effectID, out outEffectProto))
            {
                return false;
            }
            return true;
        }
    }
}
