/*
 * Answers how much memory a character needs to join, and how much memory and price each star-up
 * step costs. Both come from ordered lists where entry rank-1 holds the requirement for that rank.
 * The character join lookup gets the character's BaseStar from the CharacterTable through
 * TableManager.Instance and uses it as the rank.
 */
using Telreto.ObjectMapper;
using System.Collections.Generic;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Protos;

namespace Telreto.ProjectD.Framework.Tables
{
    [Mappable]
    public class MemoryRequireTable : BaseTable
    {
        /// <summary>
        /// One requirement step. Price is optional and stays 0 when the data leaves it out.
        /// </summary>
        [Mappable]
        private class MemoryRequireInfo
        {
            [MappingField("memory", MappingFieldOption.Required)]
            public int MemoryRequire;
            [MappingField("price", MappingFieldOption.Optional)]
            public int Price;
        }

        [MappingField("join_requires", MappingFieldOption.Required)]
        private List<MemoryRequireInfo> _joinMemoryRequires;
        [MappingField("starup_requires", MappingFieldOption.Required)]
        private List<MemoryRequireInfo> _starupMemoryRequires;

        public MemoryRequireTable()
        {

        }

        /// <summary>
        /// Ranks are 1-based. Example: with three entries, rank 3 reads index 2, while rank 0 or
        /// rank 4 returns false with a requirement of 0.
        /// </summary>
        public bool TryGetJoinRequire(int rank, out int requireImpression)
        {
            requireImpression = 0;

            if (rank < 1)
            {
                return false;
            }

            if (rank <= _joinMemoryRequires.Count)
            {
                requireImpression = _joinMemoryRequires[rank - 1].MemoryRequire;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Accepts ranks from 1 up to one less than the list's count. Example: with five entries,
        /// ranks 1 to 4 read indices 0 to 3 and rank 5 returns false. Both outputs stay 0 when
        /// false is returned.
        /// </summary>
        public bool TryGetStarUpRequire(int rank, out int requireImpression, out int requirePrice)
        {
            requireImpression = 0;
            requirePrice = 0;

            if (rank < 1)
            {
                return false;
            }

            if (rank < _starupMemoryRequires.Count)
            {
                MemoryRequireInfo outInfo = _starupMemoryRequires[rank - 1];
                requireImpression = outInfo.MemoryRequire;
                requirePrice = outInfo.Price;
                return true;
            }

            return false;
        }

        /// <summary>
        /// An unknown character ID returns false with 0. Otherwise the result comes from
        /// TryGetJoinRequire for the character's BaseStar.
        /// </summary>
        public bool TryGetCharacterJoinRequire(string charID, out int requireImpression)
        {
            requireImpression = 0;
            CharacterTable table = TableManager.Instance.CharacterTable;
            CharacterProto proto = null;
            if (!table.TryGetCharacterProto(charID, out proto))
            {
                return false;
            }

            int rank = proto.BaseStar;
            return TryGetJoinRequire(rank, out requireImpression);
        }
    }
}
