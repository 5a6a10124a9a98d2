/*
 * Maps each immunity type to an ImmuneProto read from "immune_table". TryPrepare lets each proto
 * prepare itself after mapping, and lookups by type return the matching proto.
 */
using Telreto.ProjectD.Framework.Protos;
using Telreto.ObjectMapper;
using System.Collections.Generic;
using Telreto.ProjectD.Framework.Types;

namespace Telreto.ProjectD.Framework.Tables
{
    [Mappable]
    public class ImmuneTable : BaseTable
    {
        [MappingField("immune_table", MappingFieldOption.Required)]
        private Dictionary<ImmuneType, ImmuneProto> _immuneDict;

        public ImmuneTable()
        {

        }

        /// <summary>
        /// The result of each proto's own TryPrepare is discarded, so this method returns true
        /// whatever those calls report.
        /// </summary>
        public override bool TryPrepare()
        {
            foreach (var immune in _immuneDict.Values)
            {
                immune.TryPrepare();
            }

            return true;
        }

        /// <summary>
        /// ImmuneType.None is rejected before any lookup, so it never resolves even if the data
        /// holds an entry for it. Every false path leaves proto null.
        /// </summary>
        public bool TryGetImmuneProto(ImmuneType immuneType, out ImmuneProto proto)
        {
            proto = null;

            if (immuneType.Equals(ImmuneType.None))
            {
                return false;
            }

            if (_immuneDict == null)
            {
                return false;
            }

            if(_immuneDict.TryGetValue(immuneType, out proto))
            {
                return true;
            }

            return false;
        }
    }
}
