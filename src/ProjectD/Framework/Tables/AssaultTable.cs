/*
 * Mapped lists of assault prototypes, one for ruins and one for colonies, where
 * TryFindAssaultProto picks a list by battle type and returns the first entry whose AssaultType
 * matches.
 */
using System.Collections.Generic;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Types;

namespace Telreto.ProjectD.Framework.Tables
{
    [Mappable]
    public class AssaultTable : BaseTable
    {
        [MappingField("ruins_assault", MappingFieldOption.Required)]
        private List<AssaultProto> _ruinsAssaultList = new List<AssaultProto>();

        [MappingField("colony_assault", MappingFieldOption.Required)]
        private List<AssaultProto> _colonyAssaultList = new List<AssaultProto>();

        public bool TryFindAssaultProto(BattleType battleType, AssaultType assaultType, out AssaultProto outProto)
        {
            outProto = null;

            // Only RUINS reads the ruins list, and every other battle type, NORMAL and HARD
            // included, falls through to the colony list.
            if (battleType == BattleType.RUINS)
            {
                // List.Find returns the first match in list order, or null when nothing matches,
                // which becomes the false result.
                outProto = _ruinsAssaultList.Find(m => m.AssaultType == assaultType);
                if ( outProto == null )                
                    return false;

                return true;
            }
            else
            {
                outProto = _colonyAssaultList.Find(m => m.AssaultType == assaultType);
                if (outProto == null)
                    return false;

                return true;
            }
        }
    }
}
