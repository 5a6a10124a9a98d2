/*
 * Looks up trait definitions from the optional trait_table section by a string key. When the
 * section is absent the dictionary stays null and every lookup returns false.
 */
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Protos;
using System.Collections.Generic;

namespace Telreto.ProjectD.Framework.Tables
{
    [Mappable]
    public class TraitTable : BaseTable
    {
		#region FIELD_C
		[MappingField("trait_table", MappingFieldOption.Optional)]
        Dictionary<string, TraitProto> _traitDict;
		#endregion

		public TraitTable() : base()
        {
        }
        
        public bool TryGetTraitProto(string charID, out TraitProto traitProto)
        {
            // The field has no initializer, so without this check a missing section would make
            // TryGetValue throw.
            if (_traitDict == null)
            {
                traitProto = null;
                return false;
            }
            
            if (_traitDict.TryGetValue(charID, out traitProto))
            {
                return true;
            }
            
            traitProto = null;
            return false;
        }
    }
}
