/*
 * Mapped animation table keyed by animation type string, where each entry gives an animation name,
 * a duration and a looping flag.
 */
using UnityEngine;
using System.Collections.Generic;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Types;

namespace Telreto.ProjectD.Framework.Tables
{
    [Mappable]
    public class AniDataTable : BaseTable
    {
        [MappingField("ani_data_table", MappingFieldOption.Required)]
        private Dictionary<string, AniData> _aniTypeDataDict = new Dictionary<string, AniData>();
        /// <summary>
        /// Uses ContainsKey and then the indexer, so a hit costs two lookups, and outData is null
        /// with a false result on a miss.
        /// </summary>
        public bool TryFindAniData(string aniType, out AniData outData)
        {
            outData = null;
            if (!_aniTypeDataDict.ContainsKey(aniType))
                return false;
            outData = _aniTypeDataDict[aniType];
            return true;
        }
    }

    [Mappable]
    public class AniData
    {
        [MappingField("duration", MappingFieldOption.Required)]
        private float _duration;
        public float Duration { get { return _duration; } }
        [MappingField("ani_name", MappingFieldOption.Required)]
        private string _aniName = string.Empty;
        public string AniName { get { return _aniName; } }
        /// <summary>
        /// The default of true applies only until mapping fills the required looping key.
        /// </summary>
        [MappingField("looping", MappingFieldOption.Required)]
        private bool _isLoop = true;
        public bool IsLoop { get { return _isLoop; } }
    }
}
