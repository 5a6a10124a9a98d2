/*
 * Character table mapped from a characters array and from optional star-up stat lists for each
 * character. TryPrepare prepares every proto, returning false at the first failure, then indexes
 * the protos by CharacterID, keeping the first proto for a repeated ID. Lookups read that index,
 * TryGetUnColleagueCharModel builds and caches an OutGameCharModel for a known ID on first
 * request, and TryGetCharacterLevelStat maps a one-based star count onto a stat list.
 */
using System.Collections.Generic;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Protos;

namespace Telreto.ProjectD.Framework.Tables
{
    [Mappable]
    public class CharacterTable : BaseTable
    {
        [MappingField("characters", MappingFieldOption.Required)]
        public CharacterProto[] CharacterProtos = null;
        private Dictionary<string, CharacterProto> _charIDProtoDict = new Dictionary<string, CharacterProto>();
        private Dictionary<string, OutGameCharModel> _charDummyModels = new Dictionary<string, OutGameCharModel>();

        [MappingField("starup_tables", MappingFieldOption.Optional)]
        private Dictionary<string, List<CharStarUpStats>> _charStarUpStatDict;

        public override bool TryPrepare()
        {
            // Every proto is prepared before any is indexed, so a failure returns false before the
            // ID dictionary is touched.
            foreach (CharacterProto proto in CharacterProtos)
            {
                if( !proto.TryPrepare() )
                    return false;
            }

            foreach (CharacterProto proto in CharacterProtos)
            {
                // A repeated CharacterID keeps the first proto, so indexing does not throw on
                // duplicates or on a second TryPrepare call.
                if (!_charIDProtoDict.ContainsKey(proto.CharacterID))
                    _charIDProtoDict.Add(proto.CharacterID, proto);
            }

            return true;
        }

        public bool TryGetCharacterProto(string charID, out CharacterProto outCharacterProto)
        {
            if (!_charIDProtoDict.TryGetValue(charID, out outCharacterProto))
                return false;

            return true;
        }

        public bool Contains(string charID)
        {
            return _charIDProtoDict.ContainsKey(charID);
        }

        public bool TryGetUnColleagueCharModel(string charID, out OutGameCharModel outModel)
        {
            // A cached model is returned with true without running its TryPrepare again.
            if (_charDummyModels.ContainsKey(charID))
            {
                outModel = _charDummyModels[charID];
                return true;
            }

            if (_charIDProtoDict.ContainsKey(charID))
            {
                // The model is cached before its TryPrepare runs, so later calls return it with
                // true whatever this first call returned.
                var newModel = new OutGameCharModel();
                newModel.BindCharID(charID);
                _charDummyModels.Add(charID, newModel);
                outModel = newModel;
                return outModel.TryPrepare();
            }

            outModel = null;
            return false;
        }

        /// <summary>
        /// star is one-based, so star 1 reads index 0. Example: with three stats, star 3 reads
        /// index 2, while star 4 fails because 3 &gt; 3 is false. A star of 0 or less passes the
        /// count check but gives a negative index, and the list indexer then throws.
        /// </summary>
        public bool TryGetCharacterLevelStat(string charID, int star, out CharStarUpStats stat)
        {
            stat = null;

            if (_charStarUpStatDict == null)
                return false;

            if (_charStarUpStatDict.TryGetValue(charID, out var stats))
            {
                if (stats.Count > star - 1)
                {
                    stat = stats[star - 1];
                    return true;
                }
                else
                {
                    return false; 
                }
            }
            else
            {
                return false;
            }
        }
        
        /// <summary>
        /// Returns a new list of the indexed IDs, so changing it leaves the table alone, with order
        /// following dictionary enumeration.
        /// </summary>
        public List<string> GetAllCharIds()
        {
            return new List<string>(_charIDProtoDict.Keys);
        }
    }

    /// <summary>
    /// Growth values for one star level, held in public fields that mapping fills directly.
    /// </summary>
    [Mappable]
    public class CharStarUpStats
    {
        [MappingField("health_point", MappingFieldOption.Required)]
        public float HealthPointGrowth;

        [MappingField("attack_point", MappingFieldOption.Required)]
        public float AttackPointGrowth;

        [MappingField("defence_point", MappingFieldOption.Required)]
        public float DefencePointGrowth;
    }
}
