/*
 * Maps titan definitions from the titan_table section and indexes them by TitanID for lookup.
 * TryPrepare builds that index, so lookups made before it find nothing.
 */
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Protos;
using System.Collections.Generic;

namespace Telreto.ProjectD.Framework.Tables
{
    [Mappable]
    public class TitanTable : BaseTable
    {
		#region FIELD_C
		[MappingField("titan_table", MappingFieldOption.Required)]
        public TitanProto[] TitanProtos;
        Dictionary<string, TitanProto> _titanIDProtoDict = new Dictionary<string, TitanProto>();
        #endregion

        public TitanTable() : base()
        {
        }

        public override bool TryPrepare()
        {
            foreach (var p in TitanProtos)
            {
                // Dictionary.Add throws ArgumentException on a repeated TitanID, so the IDs in the
                // data must be unique.
                _titanIDProtoDict.Add(p.TitanID, p);
            }

            return true;
        }

        public bool TryGetTitanProto(string titanID, out TitanProto outTitanProto)
        {
            return _titanIDProtoDict.TryGetValue(titanID, out outTitanProto);
        }

        public bool ContainTitanID(string titanID)
        {
            return _titanIDProtoDict.ContainsKey(titanID);
        }
    }
}
