/*
 * Mapped area-of-effect table: the mapper fills AoeProtos, then TryPrepare indexes the array by
 * AoeID so TryGetAOEProto can find entries. TryPrepare must run before any lookup.
 */
using System.Collections.Generic;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Protos;

namespace Telreto.ProjectD.Framework.Tables
{
    [Mappable]
    public class AoeTable : BaseTable
    {
        [MappingField("area_of_effect_table", MappingFieldOption.Required)]
        public AoeProto[] AoeProtos = null;
        private Dictionary<string, AoeProto> _aoeIDProtoDict = new Dictionary<string, AoeProto>();

        public override bool TryPrepare()
        {
            foreach( AoeProto proto in AoeProtos )
            {
                // Each AoeID must be unique and TryPrepare must run once, since Dictionary.Add
                // throws ArgumentException on a repeated key.
                _aoeIDProtoDict.Add(proto.AoeID, proto);
            }

            return true;
        }

        public bool TryGetAOEProto(string aoeID, out AoeProto outAOEProto)
        {
            if( !_aoeIDProtoDict.TryGetValue(aoeID, out outAOEProto) )
                return false;

            return true;
        }
    }
}
