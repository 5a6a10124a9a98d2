/*
 * Holds the player's parallel expedition state mapped from a document: the remaining reset count,
 * the player's characters keyed by character ID, and expedition entries keyed by integer index.
 * After mapping, TryPrepare must run so each entry learns its own index and battle data, because
 * the index exists only as the dictionary key. Lookups then go from an index to an expedition, and
 * from that expedition to an enemy by slot key.
 */
using System.Collections.Generic;
using Telreto.ObjectMapper;

using System.Linq;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Types;

namespace Telreto.ProjectD.Framework.Models
{
    [Mappable]
    public class ParallelExpeditionModel : Document
    {
        [MappingField("remain_reset_count", MappingFieldOption.Optional)]
        private int _remainResetCount;
        
        /// <summary>
        /// Both dictionaries start empty, so the accessors and lookups work before any data is
        /// mapped.
        /// </summary>
        [MappingField("characters", MappingFieldOption.Optional)] 
        private Dictionary<string, ParallelExpeditionChar> _parallelExpeditionChars =
            new Dictionary<string, ParallelExpeditionChar>();

        [MappingField("parallel_expeditions", MappingFieldOption.Optional)]
        private Dictionary<int, ParallelExpeditionInfo> _parallelExpeditions = 
            new Dictionary<int, ParallelExpeditionInfo>();

        public ParallelExpeditionModel()
        {
        }
        
        public bool TryPrepare()
        {
            // Hands each key to its entry's TryPrepare; the per-entry results are not checked, and
            // this method returns true regardless.
            foreach (var expeditionInfo in _parallelExpeditions)
            {
                expeditionInfo.Value.TryPrepare(expeditionInfo.Key);
            }
            return true;
        }
        
        
        public int RemainResetCount
        {
            get { return _remainResetCount; }
        }
        /// <summary>
        /// Counts characters whose RemainHp is above zero, the same test as
        /// ParallelExpeditionChar.Available; an empty dictionary gives 0.
        /// </summary>
        public int AvailableCharCount => _parallelExpeditionChars.Where(info => info.Value.RemainHp > 0.0f).Count();
        
        //플레이어가 보유한 캐릭터들
        public Dictionary<string, ParallelExpeditionChar> ParallelExpeditionCharDict
        {
            get { return _parallelExpeditionChars;}
        }

        public Dictionary<int, ParallelExpeditionInfo> ParallelExpeditions
        {
            get { return _parallelExpeditions; }
        }
        
        
        //index에 해당하는 평행보물선 전투 정보를 가져온다.
        public bool TryGetParallelExpeditionInfo(int index, out ParallelExpeditionInfo parallelExpeditionInfo)
        {
            return _parallelExpeditions.TryGetValue(index, out parallelExpeditionInfo);
        }
        
        //charID에 해당하는 플레이어 캐릭터 정보를 가져온다.
        public bool TryGetOwnCharacterInfo(string characterID, out ParallelExpeditionChar info)
        {
            return _parallelExpeditionChars.TryGetValue(characterID, out info);
        }

        //index에 해당하는 평행보물선 전투에 만나게 될 적캐릭터 정보를 가져온다.
        public bool TryGetEnemyCharacterInfo(int index, string enemySlot, out ParallelExpeditionInfo.ParallelEnemyInfo info)
        {
            // Two-stage lookup: a missing index sets info to null and returns false before the
            // enemy dictionary is touched; otherwise the slot key decides the result.
            if (TryGetParallelExpeditionInfo(index, out var expeditionInfo) == false)
            {
                info = null;
                return false;
            }
            return expeditionInfo.ParallelEnemyDict.TryGetValue(enemySlot, out info);
        }
    }
}
