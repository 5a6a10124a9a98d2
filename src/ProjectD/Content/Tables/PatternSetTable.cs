/*
 * Maps a key to several candidate lists of pattern IDs and hands out one list, picked at random
 * and in shuffled order.
 */
using System;
using System.Collections.Generic;

using Telreto.ObjectMapper;

namespace Telreto.ProjectD.Content.Tables
{
    [Mappable]
    public class PatternSetTable
    {
        [MappingField("pattern_set_table", MappingFieldOption.Required)]
        private Dictionary<string,List<List<string>>> _patternSetDict = new Dictionary<string,List<List<string>>>();

        public bool TryGetPatternIDList(string key ,out List<string> patternIDList)
        {
            List<List<String>> patternSetAr;

            if (_patternSetDict.TryGetValue(key, out patternSetAr) == false)
            {
                patternIDList = new List<string>();
                return false;
            }            
            if (patternSetAr.Count < 1) {
                patternIDList = new List<string>();
                return false;
            }

            // Random.Range with int arguments excludes the upper bound, so every stored set can be
            // chosen and no index falls past the end.
            var innerSetAr = patternSetAr[UnityEngine.Random.Range(0, patternSetAr.Count)];

            if (innerSetAr.Count < 1)
            {
                patternIDList = new List<string>();
                return false;
            }

            // The copy is shuffled so the stored set keeps its order; every failure path returns
            // an empty list, not null.
            patternIDList = new List<string>(innerSetAr);

            RandomHelper.Shuffle(ref patternIDList);

            return true;
        }        
    }
}
