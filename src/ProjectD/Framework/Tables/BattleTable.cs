/*
 * Battle prototype table holding normal, hard and assault battles plus optional
 * parallel-expedition battles, each kind mapped as an array. TryPrepare must run first: it
 * prepares each proto with its battle type and indexes it by BattleID into one dictionary per
 * kind, and every lookup reads those dictionaries. TryGetProto(string) searches the kinds in the
 * order normal, hard, assault, parallel, so an ID present in more than one kind resolves to the
 * earliest. The other lookups scan one kind by world map and spot, search only assault battles, or
 * scan parallel battles by expedition index.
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
    public class BattleTable : BaseTable
    {
        [MappingField("normal_battles", MappingFieldOption.Required)] 
        private BattleProto[] _normalBattleProtoArr;
        private Dictionary<string, BattleProto> _normalBattleDict = new Dictionary<string, BattleProto>();

        [MappingField("hard_battles", MappingFieldOption.Required)] 
        private BattleProto[] _hardBattleProtoArr;
        private Dictionary<string, BattleProto> _hardBattleDict = new Dictionary<string, BattleProto>();

        [MappingField("assault_battles", MappingFieldOption.Required)]
        private BattleProto[] _assaultBattleProtoArr;
        private Dictionary<string, BattleProto> _assaultBattleDict = new Dictionary<string, BattleProto>();

        [MappingField("parallel_expedition_battles", MappingFieldOption.Optional)]
        private ParallelBattleProto[] _parallelBattleProtoArr;
        private Dictionary<string, ParallelBattleProto> _parallelExpeditionBattleDict = new Dictionary<string, ParallelBattleProto>();

        public override bool TryPrepare()
        {
            // Each dictionary is cleared first so a repeat call starts empty, but within the
            // normal and hard arrays each BattleID must be unique, since Add throws on a repeated
            // key.
            _normalBattleDict.Clear();
            foreach (BattleProto proto in _normalBattleProtoArr)
            {
                // The result of proto.TryPrepare is not checked, so the proto is indexed whatever
                // that call returns.
                proto.TryPrepare(BattleType.NORMAL);
                _normalBattleDict.Add(proto.BattleID, proto);
            }

            _hardBattleDict.Clear();
            foreach (BattleProto proto in _hardBattleProtoArr)
            {
                proto.TryPrepare(BattleType.HARD);
                _hardBattleDict.Add(proto.BattleID, proto);
            }

            _assaultBattleDict.Clear();
            // The assault array may be null here, in which case no assault battles are indexed.
            if (_assaultBattleProtoArr != null)
            {
                foreach (BattleProto proto in _assaultBattleProtoArr)
                {
                    // A repeated assault BattleID keeps the first proto and skips later ones,
                    // where a repeat in the normal and hard loops would reach Add and throw.
                    if( _assaultBattleDict.ContainsKey(proto.BattleID) )
                    {
                        continue;
                    }                

                    // GUIDE and SOUVENIR assaults are prepared as RUINS battles and every other
                    // assault type as COLONY.
                    if ( proto.AssaultType == AssaultType.GUIDE || proto.AssaultType == AssaultType.SOUVENIR )
                        proto.TryPrepare(BattleType.RUINS);
                    else
                        proto.TryPrepare(BattleType.COLONY);

                    _assaultBattleDict.Add(proto.BattleID, proto);
                }
            }

            _parallelExpeditionBattleDict.Clear();
            // Parallel battles are optional, and the early return leaves their dictionary empty,
            // so this method returns true on every path it completes.
            if (_parallelBattleProtoArr == null)
                return true;

            foreach (ParallelBattleProto proto in _parallelBattleProtoArr)
            {
                proto.TryPrepare(BattleType.PARALLEL_EXPEDITION);
                _parallelExpeditionBattleDict.Add(proto.BattleID, proto);
            }

            return true;
        }

        /// <summary>
        /// Example: an ID found only in the hard array misses the normal dictionary, hits the hard
        /// one and returns true without checking assault or parallel battles.
        /// </summary>
        public bool TryGetProto(string battleID, out BattleProto outBattleProto)
        {
            if (_normalBattleDict.TryGetValue(battleID, out outBattleProto))
                return true;

            if (_hardBattleDict.TryGetValue(battleID, out outBattleProto))
                return true;

            if (_assaultBattleDict.TryGetValue(battleID, out outBattleProto))
                return true;

            // A parallel proto is found through a ParallelBattleProto local and then assigned to
            // the BattleProto out parameter.
            ParallelBattleProto v;
            if( _parallelExpeditionBattleDict.TryGetValue(battleID, out v))
            {
                outBattleProto = v;
                return true;
            }

            outBattleProto = null;            
            return false;
        }

        /// <summary>
        /// A linear scan over one kind's values that returns the first proto whose world map and
        /// spot indices both match. Dictionary enumeration order is unspecified, so if two protos
        /// share a spot, which one is returned is not defined.
        /// </summary>
        public bool TryGetProto(BattleType battleType, int worldMapIdx, int spotIdx, out BattleProto outBattleProto)
        {            
            outBattleProto = null;            
            switch(battleType)
            {
                case BattleType.NORMAL:
                    {
                        foreach (var proto in _normalBattleDict.Values)
                        {
                            if (proto.WorldMapIndex == worldMapIdx && proto.SpotIndex == spotIdx)
                            {
                                outBattleProto = proto;
                                return true;
                            }
                        }

                        return false;
                    }
                case BattleType.HARD:
                    {
                        foreach (var proto in _hardBattleDict.Values)
                        {
                            if (proto.WorldMapIndex == worldMapIdx && proto.SpotIndex == spotIdx)
                            {
                                outBattleProto = proto;
                                return true;
                            }
                        }

                        return false;
                    }
                // Any other battle type, such as assault or parallel, yields false with a null
                // proto.
                default:
                    break;
            }
            outBattleProto = null;            
            return false;
        }

        /// <summary>
        /// Searches only the assault dictionary, so a normal or hard battle ID returns false here.
        /// </summary>
        public bool TryGetAssaultProto(string battleID, out BattleProto outProto)
        {
            return _assaultBattleDict.TryGetValue(battleID, out outProto);
        }

        /// <summary>
        /// A linear scan that compares each ParallelExpeditionIndex to index and returns the first
        /// match in dictionary enumeration order, or null and false when none matches.
        /// </summary>
        public bool TryGetParallelExpeditionProto(int index, out ParallelBattleProto outProto)
        {
            foreach(var p in _parallelExpeditionBattleDict)
            {
                if(index.Equals(p.Value.ParallelExpeditionIndex))
                {
                    outProto = p.Value;
                    return true;
                }
            }

            outProto = null;
            return false;
        }
    }
}
