/*
 * Turns mapped enemy containers into per-category lookups for the base proto, level stats,
 * map-specific skins and infinite-mode growth, then assembles enemies from them. TryGetEnemyProto
 * combines a skin with a stat chosen by level, while TryGetInfModeEnemyProto combines a skin with
 * stats computed from growth values at a given level. Both return the single EnemyProto stored for
 * the category and change it in place, so a proto returned earlier shows the values of the latest
 * call for that category. MakePrimaryDict must run before either.
 */
using System;
using System.Collections.Generic;

using Telreto.ProjectD.Content.Protos;
using Telreto.ObjectMapper;

namespace Telreto.ProjectD.Content.Tables
{
    [Mappable]
    public class EnemyTable
    {
        [MappingField("enemies", MappingFieldOption.Required)]
        private EnemyProtoContainer[] _enemyProtoContainer;

        private Dictionary<string, EnemyProto> _categoryProtoDict = new Dictionary<string, EnemyProto>();
        private Dictionary<string, List<EnemyStat>> _categoryStatListDict = new Dictionary<string, List<EnemyStat>>();
        private Dictionary<string, EnemyGrowthStat> _infModeStatDict = new Dictionary<string, EnemyGrowthStat>();

        //For Diff. sprite
        private Dictionary<string, Dictionary<string, EnemySkin>> _categoryMapSkinDict = new Dictionary<string, Dictionary<string, EnemySkin>>();

        public void MakePrimaryDict()
        {
            _categoryStatListDict.Clear();
            _categoryMapSkinDict.Clear();


            if(_enemyProtoContainer.Length == 0)
            {
                return;
            }


            foreach (var protoBench in _enemyProtoContainer)
            {
                var category = protoBench.EnemyCategory;
                var proto = new EnemyProto() { EnemyCategory = category};

                // Each category must appear only once; Add throws on a repeat.
                _categoryProtoDict.Add(category, proto);
                _categoryStatListDict.Add(category, protoBench.StatList);
                _categoryMapSkinDict.Add(category, protoBench.MapSkinDict);
                _infModeStatDict.Add(category, protoBench.InfiniteStat);
            }
        }

        public bool TryGetEnemyProto(string enemyCategory, string mapFullName, int enemyLv, out EnemyProto outEnemyProto)
        {
            outEnemyProto = null;

            // Levels are 1-based; 0 or below fails with a null proto.
            if (enemyLv < 1) { return false; }

            EnemyProto proto = null;
            EnemyStat stat = null;
            EnemySkin skin = null;

            if (_categoryProtoDict.TryGetValue(enemyCategory, out proto) == false) { return false;  }
            List<EnemyStat> statList = null;
            if (_categoryStatListDict.TryGetValue(enemyCategory, out statList) == false) { return false; }

            // Levels above the list length clamp to its last entry; e.g. with 5 stats, level 3
            // uses index 2 and level 8 uses index 4.
            if (statList.Count < enemyLv) { stat = statList[statList.Count - 1]; }
            else { stat = statList[enemyLv - 1]; }

            Dictionary<string, EnemySkin> skinDict = null;
            if (_categoryMapSkinDict.TryGetValue(enemyCategory, out skinDict) == false) { return false; }
            // The first skin key found as a substring of mapFullName wins, in dictionary
            // enumeration order; with no match the "default" skin is used, then "pav", otherwise
            // the lookup fails.
            foreach(var kv in skinDict)
            {
                if (mapFullName.Contains(kv.Key))
                {
                    skin = kv.Value;
                    break;
                }
            }
            if (skin == null && skinDict.TryGetValue("default", out skin) == false && skinDict.TryGetValue("pav", out skin) == false) { return false; }


            proto.SetEnemyInfo(skin,stat);
            outEnemyProto = proto;
            return true;
        }

        public bool TryGetInfModeEnemyProto(string enemyCategory, string mapFullName,int infModeLevel, out EnemyProto outEnemyProto)
        {
            var proto = _MakeNoStatProto(enemyCategory, mapFullName);
            // The output is assigned before the null check, so a failed lookup also leaves it
            // null.
            outEnemyProto = proto;
            if (proto == null){ return false; }
            // A category without growth data keeps a default-constructed EnemyStat.
            var stat = new EnemyStat();

            EnemyGrowthStat growthStat;
            if(_infModeStatDict.TryGetValue(enemyCategory, out growthStat))
            {
                stat.MaxHp = growthStat.MaxHp.GetTotal(infModeLevel);
                stat.MovingSpeed = growthStat.MovingSpeed.GetTotal(infModeLevel);
                stat.Exp = growthStat.Exp.GetTotal(infModeLevel);
                // DropMoney and Score are cast to int, unlike the other stats.
                stat.DropMoney = (int)growthStat.DropMoney.GetTotal(infModeLevel);
                stat.Score = (int)growthStat.Score.GetTotal(infModeLevel);
                stat.AttackDefenseRate = growthStat.AttackDefenseRate.GetTotal(infModeLevel);
                stat.SkillDefenseRate = growthStat.SkillDefenseRate.GetTotal(infModeLevel);
            }
            proto.SetEnemyStat(stat);


            return true;
        }

        /// <summary>
        /// Resolves the category proto and its map skin using the same substring and fallback rules
        /// as TryGetEnemyProto, but sets only the skin; returns null when the category or a usable
        /// skin is missing.
        /// </summary>
        private EnemyProto _MakeNoStatProto(string enemyCategory, string mapFullName)
        {
            EnemyProto proto = null;
            EnemySkin skin = null;


            if (_categoryProtoDict.TryGetValue(enemyCategory, out proto) == false) { return null; }

            Dictionary<string, EnemySkin> skinDict = null;
            if (_categoryMapSkinDict.TryGetValue(enemyCategory, out skinDict) == false) { return null; }
            foreach (var kv in skinDict)
            {
                if (mapFullName.Contains(kv.Key))
                {
                    skin = kv.Value;
                    break;
                }
            }
            if (skin == null && skinDict.TryGetValue("default", out skin) == false && skinDict.TryGetValue("pav", out skin) == false) { return null; }

            proto.SetEnemySkin(skin);
            return proto;
        }
    }
}
