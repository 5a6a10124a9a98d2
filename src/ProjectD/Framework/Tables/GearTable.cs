/*
 * Indexes the mapped gear protos by GearID once TryPrepare has run, and resolves upgrade chains
 * inside a gear category. The next gear in a chain is the one with the same GearCategory and a
 * Rank one higher. Lookups read only the index, so they return false until TryPrepare has been
 * called.
 */
using System.Collections.Generic;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Protos;

namespace Telreto.ProjectD.Framework.Tables
{
    [Mappable]
    public class GearTable : BaseTable
    {
        [MappingField("gear_table", MappingFieldOption.Required)]
        public GearProto[] GearProtos;

        private Dictionary<string, GearProto> _gearIDProtoDict = new Dictionary<string, GearProto>();

        public GearTable()
        {

        }

        /// <summary>
        /// Dictionary.Add throws on a repeated GearID, so duplicate IDs in the data fail here.
        /// </summary>
        public override bool TryPrepare()
        {
            foreach (var proto in GearProtos)
            {
                _gearIDProtoDict.Add(proto.GearID, proto);
            }

            return true;
        }

        public bool TryFindGearProto(string gearID, out GearProto outProto)
        {
            outProto = null;

            if (!_gearIDProtoDict.ContainsKey(gearID))
            {
                return false;
            }

            outProto = _gearIDProtoDict[gearID];
            return true;
        }

        /// <summary>
        /// Resolves the current gear first, then scans every indexed proto. Example: a rank 2 gear
        /// looks for a proto of rank 3 in the same category. An unknown ID, or a gear with no
        /// higher rank, gives false with a null result.
        /// </summary>
        public bool TryFindNextGearProto(string gearID, out GearProto outProto)
        {
            outProto = null;

            GearProto thisProto = null;
            if (TryFindGearProto(gearID, out thisProto) == false)
            {
                return false;
            }

            foreach (var pair in _gearIDProtoDict)
            {
                GearProto proto = pair.Value;
                if (proto.GearCategory == thisProto.GearCategory
                    && proto.Rank == (thisProto.Rank + 1))
                {
                    outProto = proto;
                    return true;
                }
            }

            return false;
        }
    }
}
