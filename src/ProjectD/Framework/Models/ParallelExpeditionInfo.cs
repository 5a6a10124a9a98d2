using System;
using Telreto.ObjectMapper;

using System.Collections.Generic;
using System.Linq;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Types;

namespace Telreto.ProjectD.Framework.Models
{
    /// <summary>
    /// One parallel expedition battle. Index and battle ID are not mapped and stay unset until
    /// TryPrepare runs.
    /// </summary>
    [Mappable]
    public class ParallelExpeditionInfo
    {
        private int _index;
        public int Index => _index;

        private string _battleID;
        public string ParallelBattleID => _battleID;

        [MappingField("is_cleared", MappingFieldOption.Optional)]
        private bool _isCleared;
        public bool IsCleared
        {
            get
            {
                return _isCleared;
            }
        }
        //보상획득 했는지 확인
        //이 평행보물선 전투 관련 보상을 받은 상태(보수돈 수령)
        [MappingField("is_received_money", MappingFieldOption.Optional)]
        private bool _isReceivedMoney;
        public bool IsReceivedMoney
        {
            get
            {
                return _isReceivedMoney;
            }
        }
        
        /// <summary>
        /// Completed means both cleared and paid out. A cleared battle whose money has not been
        /// received is still not complete.
        /// </summary>
        public bool IsCompleted => _isCleared && _isReceivedMoney;
        
        
        [MappingField("reward_money", MappingFieldOption.Optional)]
        private int _rewardMoney;
        public int RewardMoney => _rewardMoney;

        [Mappable]	
        public class ParallelReward
        {
            /// <summary>
            /// Not mapped; TryPrepare fills it from the dictionary key, so it is empty before that.
            /// </summary>
            public string ItemID;
            
            [MappingField("type", MappingFieldOption.Required)]
            public ItemType ItemType;
            
            [MappingField("count", MappingFieldOption.Required)]
            public int Count;
        }

        [MappingField("rewards", MappingFieldOption.Optional)]
        private Dictionary<string, ParallelReward> _rewards;
        /// <summary>
        /// Builds a new list on each call; it is empty if "rewards" was absent, because the optional
        /// field has no default dictionary.
        /// </summary>
        public List<string> RewardItemIDs => _rewards == null ? new List<string>() : _rewards.Keys.ToList();
    
        // 적 캐릭터들을 들고있는 딕셔너리
        [MappingField("enemies", MappingFieldOption.Optional)]
        private Dictionary<string, ParallelEnemyInfo> _enemiesDict;
        public Dictionary<string, ParallelEnemyInfo> ParallelEnemyDict => _enemiesDict;

        [Mappable]	
        public class ParallelEnemyInfo
        {
            [MappingField("id", MappingFieldOption.Required)]
            public string CharID;           //캐릭터 아이디

            [MappingField("slot", MappingFieldOption.Required)]
            public string Slot;             //파티슬롯 인덱스

            [MappingField("star", MappingFieldOption.Required)]
            public int Star;                //별 갯수

            [MappingField("rank", MappingFieldOption.Required)]
            public int Rank;                //계급

            [MappingField("lv", MappingFieldOption.Required)]
            public int Level;               //레벨
            
            [MappingField("remain_hp", MappingFieldOption.Required)]
            public float RemainHP;          //남은 HP

            [MappingField("max_hp", MappingFieldOption.Optional)]
            public float MaxHP;             //최대 HP
        }
        
        /// <summary>
        /// Sets the index first, because the table lookup and TryApplyParallelExpedition both
        /// depend on it.
        /// </summary>
        public bool TryPrepare(int index)
        {
            _index = index;
            
            var tableManager = BehaviourSingleton<TableManager>.Instance;
            var battleTable = tableManager.BattleTable;

            // Copies each reward's key into its ItemID so a reward can be used without its
            // dictionary. The loop is skipped when "rewards" was absent, since _rewards is then null.
            if (_rewards != null)
            foreach (var reward in _rewards)
            {
                reward.Value.ItemID = reward.Key;
            }

            // With no table entry for this index, the battle ID stays unset and the method still
            // returns true.
            if (battleTable.TryGetParallelExpeditionProto(_index, out var parallelBattleProto))
            {
                _battleID = parallelBattleProto.BattleID;
                parallelBattleProto.TryApplyParallelExpedition(this);
            }

            return true;
        }
    }
}
