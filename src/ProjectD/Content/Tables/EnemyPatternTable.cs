/*
 * Holds the mapped enemy patterns both as an ordered array and as a dictionary keyed by PattonID,
 * and builds randomized pattern sequences whose combined PattonLength reaches a requested grid
 * size. MakePrimaryDict fills the dictionary and must run before the id lookup or
 * TryMakePatternProtoList, which read only the dictionary; the index-based methods read the array
 * directly.
 */
using System;
using System.Collections.Generic;

using Telreto.ObjectMapper;
using Telreto.ProjectD.Content.Protos;
using UnityEngine;

namespace Telreto.ProjectD.Content.Tables
{
    [Mappable]
    public class EnemyPatternTable
    {
        [MappingField("pattons", MappingFieldOption.Required)]
        private PatternProto[] _pattons;

        private Dictionary<string, PatternProto> _patternIDProtoDict = new Dictionary<string, PatternProto>();

        public void MakePrimaryDict()
        {
            foreach(var proto in _pattons)
            {
                // Add throws on a repeated PattonID.
                _patternIDProtoDict.Add(proto.PattonID, proto);
            }
        }

        public int GetProtoIndex(PatternProto proto)
        {
            int i = 0;
            foreach(var innerProto in _pattons)
            {
                if (innerProto == proto)
                {
                    return i;
                }
                ++i;
            }

            return -1;
        }

        public bool TryGetPatternProto(int index, out PatternProto outProto)
        {
            // An index at or past the end yields false and a null proto.
            if (_pattons.Length <= index)
            {
                outProto = null;
                return false;
            }

            outProto = _pattons[index];
            return true;
        }
        
        public bool TryGetPatternProto(string patternID, out PatternProto outProto)
        {
            if (_patternIDProtoDict.TryGetValue(patternID, out outProto) == false)
            {
                outProto = null;
                return false;
            }

            return true;
        }

        public bool TryMakePatternProtoList(string patternPrefix, int minimumGrid, out List<PatternProto> outList)
        {
            outList = null;

            var arr = new List<PatternProto>();
            var minimumFlag = 0;

            // Matching entries are taken in dictionary enumeration order until their summed length
            // exceeds minimumGrid; e.g. with minimumGrid 10 and lengths 4, 4, 4, the loop stops
            // after the third entry at 12.
            foreach(var kv in _patternIDProtoDict)
            {
                if (kv.Key.StartsWith(patternPrefix) == false)
                {
                    continue;
                }

                arr.Add(kv.Value);
                minimumFlag += kv.Value.PattonLength;
                if (minimumFlag > minimumGrid)
                {
                    break;
                }
            }

            if (arr.Count == 0)
            {
                return false;
            }

            RandomHelper.Shuffle(ref arr);

            if (minimumFlag > minimumGrid)
            {
                Debug.Log("MakedPatternLength : " + minimumFlag);
                outList = arr;
                return true;
            }

            // When the matching patterns fall short, the list is padded with random picks from it,
            // repeats allowed, until the sum reaches minimumGrid; e.g. lengths 3 and 3 give 6,
            // then picks bring it to 9 and then 12.
            while (minimumFlag < minimumGrid)
            {
                var randomProto = arr[UnityEngine.Random.Range(0,arr.Count)];
                minimumFlag += randomProto.PattonLength;
                arr.Add(randomProto);
            }

            Debug.Log("MakedPatternLength : " + minimumFlag);
            outList = arr;
            return true;
        }


    }
}
