/*
 * Mapped list of rank-up prices indexed by current rank, read by TryGetRankUpPrice.
 */
using UnityEngine;
using System.Collections.Generic;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Types;

namespace Telreto.ProjectD.Framework.Tables
{
    [Mappable]
    public class CharRankUpTable : BaseTable
    {
        [MappingField("char_rankup_infos", MappingFieldOption.Required)]
        private List<RankUpInfo> _rankUpInfos;

        public bool TryGetRankUpPrice(int curRank, out int outPrice)
        {
            // curRank is a zero-based list index, so rank 0 reads the first price. It must lie
            // within 0 to Count - 1, since the list indexer throws ArgumentOutOfRangeException
            // otherwise, and only a null entry yields false with a price of 0.
            var info = _rankUpInfos[curRank];
            if (info == null)
            {
                outPrice = 0;
                return false;
            }

            outPrice = info.Price;
            return true;
        }

        [Mappable]
        public class RankUpInfo
        {
            [MappingField("price", MappingFieldOption.Required)]
            private int _price;
            public int Price { get { return _price; } }
        }
    }
}
