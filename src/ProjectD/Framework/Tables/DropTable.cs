/*
 * Holds the drop configuration mapped from the "drops" field: three lists of coin, lucky-coin and
 * item drop entries, and answers lookups against them. GetDropPrefabs gathers the prefab paths of
 * all entries. The coin and lucky-coin lookups pick the first entry whose IsValid accepts an
 * amount, so list order decides which entry wins when several accept the same amount. TryPrepare
 * builds nothing here, and lookups read the lists directly. Every lookup returns false, and
 * GetDropPrefabs returns an empty list, when the mapped dictionary is null.
 */
using System.Collections.Generic;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Protos;

namespace Telreto.ProjectD.Framework.Tables
{
    [Mappable]
    public class DropTable : BaseTable
    {
        [Mappable]
        private class DropTableDict
        {
            [MappingField("coins", MappingFieldOption.Required)]
            public List<CoinDropProto> CoinDropProtos = new List<CoinDropProto>();
            [MappingField("lucky_coins", MappingFieldOption.Required)]
            public List<CoinDropProto> LuckyCoinDropProtos = new List<CoinDropProto>();
            [MappingField("items", MappingFieldOption.Required)]
            public List<ItemDropProto> ItemDropProtos = new List<ItemDropProto>();
        }

        [MappingField("drops", MappingFieldOption.Required)]
        private DropTableDict _dropTableDict;

        public DropTable()
        {

        }

        public override bool TryPrepare()
        {
            return true;
        }

        /// <summary>
        /// Returns distinct prefab paths in first-seen order: coins, then lucky coins, then items.
        /// The Contains check is a linear scan, so a path shared by several entries appears once.
        /// The result is a new list each call and is never null.
        /// </summary>
        public List<string> GetDropPrefabs()
        {
            List<string> prefabPathList = new List<string>();

            if (_dropTableDict != null)
            {
                foreach (CoinDropProto coinDropProto in _dropTableDict.CoinDropProtos)
                {
                    if (!prefabPathList.Contains(coinDropProto.PrefabPath))
                    {
                        prefabPathList.Add(coinDropProto.PrefabPath);
                    }
                }

                foreach (CoinDropProto coinDropProto in _dropTableDict.LuckyCoinDropProtos)
                {
                    if (!prefabPathList.Contains(coinDropProto.PrefabPath))
                    {
                        prefabPathList.Add(coinDropProto.PrefabPath);
                    }
                }

                foreach (ItemDropProto itemDropProto in _dropTableDict.ItemDropProtos)
                {
                    if (!prefabPathList.Contains(itemDropProto.PrefabPath))
                    {
                        prefabPathList.Add(itemDropProto.PrefabPath);
                    }
                }
            }

            return prefabPathList;
        }

        /// <summary>
        /// Scans the coin entries in order and returns the first that IsValid accepts for
        /// coinAmount. outDropProto is null whenever false is returned.
        /// </summary>
        public bool TryGetCoinDropProto(int coinAmount, out CoinDropProto outDropProto)
        {
            outDropProto = null;
            if (_dropTableDict == null) return false;

            foreach (CoinDropProto dropProto in _dropTableDict.CoinDropProtos)
            {
                if (dropProto.IsValid(coinAmount))
                {
                    outDropProto = dropProto;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same first-match scan as TryGetCoinDropProto, but over the lucky-coin list.
        /// </summary>
        public bool TryGetLuckyCoinDropProto(int luckyCoinAmount, out CoinDropProto outDropProto)
        {
            outDropProto = null;
            if (_dropTableDict == null) return false;

            foreach (CoinDropProto dropProto in _dropTableDict.LuckyCoinDropProtos)
            {
                if (dropProto.IsValid(luckyCoinAmount))
                {
                    outDropProto = dropProto;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only the first item entry is ever returned, and an empty item list gives false with a
        /// null result.
        /// </summary>
        public bool TryGetItemProto(out ItemDropProto outDropProto)
        {
            outDropProto = null;
            if (_dropTableDict == null) return false;

            if (_dropTableDict.ItemDropProtos.Count > 0)
            {
                outDropProto = _dropTableDict.ItemDropProtos[0];
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
