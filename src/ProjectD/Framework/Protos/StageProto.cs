/*
 * Builds the runtime battle setup for one stage from mapped data: party characters, cloned enemy
 * models for each wave, team models, and the gold and items the enemies carry. BindBattleID should
 * come first, since TryPrepare and the reward step look the battle up in the battle table by that
 * ID. TryPrepare loads prerequisite JSON (teams, party coordinates, starting action points),
 * places and binds the party, clones and places each wave's enemies, prepares the teams and
 * finally spreads the battle's reward money over the enemies. Its work runs once; later calls
 * return true at once. TryGetWaveModelQueue hands out the waves ordered by trigger position.
 */
namespace Telreto.ProjectD.Framework.Protos
{
    using System.Collections.Generic;
    using System.Linq;
    using Telreto.ObjectMapper;
    using Telreto.ProjectD.Framework.Configs;
    using Telreto.ProjectD.Framework.Managers;
    using Telreto.ProjectD.Framework.Models;
    using Telreto.ProjectD.Framework.States;
    using Telreto.ProjectD.Framework.Types;
    using UnityEngine;
    using Telreto.ProjectD.Content.Managers;

    [Mappable]
    public class StageProto
    {
        /// <summary>
        /// Set only by BindBattleID; read by TryPrepare, _SetCharacterPossession and
        /// _GetRewardItemOwnerObjectID.
        /// </summary>
        private string _battleID = string.Empty;

        /// <summary>
        /// Filled by BindBattleID from the battle's map theme, or a fixed fallback name when the
        /// battle is not in the table.
        /// </summary>
        private string _mapFileName = string.Empty;

        /// <summary>
        /// Filled by TryPrepare from AppConfig for the battle type; it stays 0 until then.
        /// </summary>
        private int _stageTimeLimit;

        /// <summary>
        /// Set before any preparation work so that a second TryPrepare call skips all of it.
        /// </summary>
        private bool _isInited;

        /// <summary>
        /// Counter behind _GenerateObjectID; TryPrepare resets it to 0 before cloning enemies.
        /// </summary>
        private int _objectIDIndex;

        [MappingField("waves_list", MappingFieldOption.Required)]
        protected List<WaveModel> _waveList;

        /// <summary>
        /// Keyed by party slot; TryPrepare uses the same key for positions, action points and the
        /// "MAIN" object ID, and key "0" names the human team leader.
        /// </summary>
        [MappingField("party_characters", MappingFieldOption.Required)]
        private Dictionary<string, CharacterModel> _partyMemberCharModels = new Dictionary<string, CharacterModel>();

        // Key is slot_tag, load character by these key;
        [MappingField("enemies", MappingFieldOption.Required)]
        private Dictionary<string, object> _usingEnemyModels = new Dictionary<string, object>();

        /// <summary>
        /// Replaced wholesale by the "teams" entry of the prerequisite JSON when that entry exists.
        /// </summary>
        private List<TeamModel> _teamModels = new List<TeamModel>();

        // Key : Character id
        private Dictionary<string, Vector3> _humanTeamInitPositions = new Dictionary<string, Vector3>();

        /// <summary>
        /// Key: party slot, as in _partyMemberCharModels; value is the action point delta applied
        /// to that character.
        /// </summary>
        private Dictionary<string, float> _initialActionPointDict = new Dictionary<string, float>();

        /// <summary>
        /// Key: generated object ID. Rebuilt by TryPrepare with only the enemies that passed
        /// preparation.
        /// </summary>
        private Dictionary<string, CharacterModel> _enemyModels = new Dictionary<string, CharacterModel>();

        // Key is ObjectID
        private Dictionary<string, string> _enemyWaveDict = new Dictionary<string, string>();

        public string BattleID
        {
            get { return _battleID; }
        }

        public Dictionary<string, string> EnemyWaveDict
        {
            get { return _enemyWaveDict; }
        }

        public Dictionary<string, CharacterModel> EnemyModels
        {
            get { return _enemyModels; }
        }

        public List<WaveModel> WaveList
        {
            get { return _waveList; }
        }

        /// <summary>
        /// Resolved through AppConfig on every read, so it reflects the map name bound most
        /// recently.
        /// </summary>
        public string MapPrefabPath
        {
            get
            {
                return StaticSingleton<AppConfig>.Instance.GetMapPrefabPath(_mapFileName);
            }
        }

        public List<TeamModel> TeamModels
        {
            get { return _teamModels; }
        }

        public Dictionary<string, CharacterModel> PartyMemberCharModels
        {
            get { return _partyMemberCharModels; }
        }

        public int StageLimitTime
        {
            get { return _stageTimeLimit; }
        }

        /// <summary>
        /// Order matters: the prerequisite data must load before the party loop uses positions and
        /// action points, enemies must exist before teams prepare, and possession comes last
        /// because it needs every enemy model and slot name.
        /// </summary>
        public bool TryPrepare()
        {
            if (_isInited == true)
            {
                return true;
            }

            _isInited = true;

            _PrepareRequireDatas();

            _objectIDIndex = 0;

            var battleTable = BehaviourSingleton<TableManager>.Instance.BattleTable;
            BattleProto battleProto;
            if (!battleTable.TryGetProto(_battleID, out battleProto))
            {
                battleProto = null;
            }

            // A battle missing from the table is prepared as NORMAL for both the time limit and
            // the character setup.
            BattleType battleType = battleProto != null ? battleProto.BattleType : BattleType.NORMAL;

            _stageTimeLimit = StaticSingleton<AppConfig>.Instance.GetGameTime(battleType);

            // First team flagged as human; null when the prerequisite data defines none.
            TeamModel humanTeamModel = this.TeamModels.Find((m) => { return m.IsHumanTeam; });

            foreach (var kvPair in this._partyMemberCharModels)
            {
                var charModel = kvPair.Value;
                // Party object IDs are "MAIN" plus the slot key, e.g. slot "0" becomes "MAIN0", so
                // they never collide with the "OBJ" IDs given to enemies.
                string objID = string.Format("MAIN{0}", kvPair.Key);
                Vector3 initPos = Vector3.zero;
                // A slot with no coordinate stays at Vector3.zero, since TryGetValue writes the
                // default on a miss.
                this._humanTeamInitPositions.TryGetValue(kvPair.Key, out initPos);
                // Set ap delta from stageData
                float deltaActionPoint;
                if (this._initialActionPointDict.TryGetValue(kvPair.Key, out deltaActionPoint))
                {
                    charModel.SetDeltaActionPoint(deltaActionPoint);
                }
                // All party members face along +X.
                charModel.InitObjectID(objID, initPos, new Vector3(1f, 0f, 0f));
                charModel.BindTeamModel(humanTeamModel);
                // Does anything only in parallel expeditions, where it restores the member's
                // remaining HP.
                _PrepareUserCharacter(battleType, ref charModel);
                charModel.ChangeState(CharacterState.MOVING);
            }

            TeamModel enemyTeamModel = this.TeamModels.Find((m) => { return m.IsHumanTeam == false; });

            _enemyModels.Clear();
            _enemyWaveDict.Clear();

            // Each enemy assignment clones its own model from raw slot data, so two assignments of
            // one slot become separate characters with separate object IDs.
            foreach (var waveModel in _waveList)
            {
                waveModel.Prepare();
                foreach (var enemyInfo in waveModel.EnemyAssignList)
                {
                    CharacterModel enemyModel;
                    if (this._TryCloneEnemyModel(enemyInfo.EnemySlot, out enemyModel))
                    {
                        enemyModel.InitObjectID(this._GenerateObjectID(), enemyInfo.Position, enemyInfo.Direction);
                        // Written back so the wave can find the object it spawned; this happens
                        // even for an enemy that is then left out below.
                        enemyInfo.ObjectID = enemyModel.ObjectID;
                        enemyModel.BindTeamModel(enemyTeamModel);
                        // Enemies for which this returns false (expedition enemies with no HP
                        // left) are kept out of _enemyModels and _enemyWaveDict.
                        if (_TryPrepareEnemyCharacter(battleProto, enemyInfo.EnemySlot, ref enemyModel))
                        {
                            enemyModel.ChangeState(ActorState.RESTING);
                            this._enemyModels.Add(enemyModel.ObjectID, enemyModel);
                            this._enemyWaveDict.Add(enemyModel.ObjectID, waveModel.WaveName);
                        }
                    }
                }
            }

            // Teams are prepared only after every character has been bound to its team.
            foreach (var teamModel in this._teamModels)
            {
                teamModel.Prepare();

                if (teamModel.IsHumanTeam)
                {
                    // The human team leader is always the party member keyed "0"; the indexer
                    // expects that key to exist.
                    teamModel.LeaderID = _partyMemberCharModels["0"].ObjectID;
                }
            }

            _SetCharacterPossession();

            return true;
        }

        /// <summary>
        /// Splits the battle's reward money across the enemies by the gold weight of their slots. A
        /// random enemy gets the user's lucky bonus money instead, and the item owner chosen by
        /// _GetRewardItemOwnerObjectID also gets the division remainder and every reward item ID.
        /// Returns without changes when the battle is not in the table.
        /// </summary>
        private void _SetCharacterPossession()
        {
            var battleTable = BehaviourSingleton<TableManager>.Instance.BattleTable;
            BattleProto battleProto;
            if (!battleTable.TryGetProto(_battleID, out battleProto))
            {
                return;
            }

            var rewardItems = BehaviourSingleton<ModelManager>.Instance.UserModel.RewardItemModels;
            int totalGoldPoint = battleProto.BattleReward.RewardMoney;
            int multipliedGold = 0;
            int leftOverGold = 0;
            string itemOwnerObjID = _GetRewardItemOwnerObjectID();

            var luckyMoney = BehaviourSingleton<ModelManager>.Instance.UserModel.LuckyBonusMoney;
            // Picked before the lucky money check, with Unity's exclusive upper bound giving each
            // enemy an equal chance.
            var luckyEnemyModel = this._enemyModels.Values.ToList()[Random.Range(0, _enemyModels.Count)];
            if (luckyMoney > 0)
            {
                luckyEnemyModel.SetLuckyMoney(luckyMoney);
            }

            var candidateItems = new List<string>();
            foreach (var itemModel in rewardItems)
            {
                candidateItems.Add(itemModel.ItemID);
            }

            // Maps slot name to gold weight; each slot must appear once in the battle's enemy
            // list, since Dictionary.Add rejects duplicates.
            var enemyInfoDict = new Dictionary<string, int>();
            foreach (var enemyData in battleProto.Enemies)
            {
                enemyInfoDict.Add(enemyData.EnemySlot, enemyData.GoldWeight);
            }

            // Despite its name, this sums gold weights, not enemies: two weight-2 enemies and one
            // weight-1 enemy give 5.
            var noLuckyEnemyCount = 0;
            foreach (var enemyModel in _enemyModels.Values)
            {
                if (enemyModel.LuckyMoney > 0)
                {
                    continue;
                }
                int weight;
                if (enemyInfoDict.TryGetValue(enemyModel.SlotName, out weight))
                {
                    noLuckyEnemyCount += weight;
                }
            }

            // Integer division: 103 gold over total weight 5 gives 20 per weight unit and 103 -
            // 100 = 3 left over.
            multipliedGold = totalGoldPoint / noLuckyEnemyCount; // Amount per gold weight
            leftOverGold = totalGoldPoint - multipliedGold * noLuckyEnemyCount; // Bonus for Enemy

            // Same lucky-money skip and weight lookup as the summing loop, so the shares add up to
            // the total: weights 2 and 3 get 40 and 60, and the item owner adds the remainder of
            // 3.
            foreach (var kvPair in _enemyModels)
            {
                int classPoint = 0;
                var enemyModel = kvPair.Value;
                if (enemyModel.LuckyMoney > 0)
                {
                    continue;
                }
                if (enemyInfoDict.TryGetValue(enemyModel.SlotName, out classPoint))
                {
                    int glodPerClass = classPoint * multipliedGold;
                    // Only the item owner receives the candidate items; all other enemies get null
                    // for items.
                    if (enemyModel.IsObjectID(itemOwnerObjID))
                    {
                        enemyModel.SetPossession(
                            glodPerClass + leftOverGold,
                            candidateItems
                        );
                    }
                    else
                    {
                        enemyModel.SetPossession(
                            glodPerClass,
                            null
                        );
                    }
                }
            }
        }

        /// <summary>
        /// Picks the enemy that carries the reward items: the first boss, else the last enemy of
        /// the battle's typical slot, else the last enemy overall. First and last follow the
        /// enumeration order of _enemyModels.
        /// </summary>
        private string _GetRewardItemOwnerObjectID()
        {
            // has normal boss, return boss object id.
            var bosses = _enemyModels.Values.Where(enemyModel => enemyModel.IsBoss);
            if (bosses.Count() > 0)
            {
                return bosses.First().ObjectID;
            }

            // not exist normal boss but spect enemy exist, return spec object id.
            var battleTable = BehaviourSingleton<TableManager>.Instance.BattleTable;
            BattleProto battleProto = null;
            if (battleTable.TryGetProto(_battleID, out battleProto))
            {
                var typicalEnemy = battleProto.Enemies.Find((info) => { return info.IsTypical; });
                if (typicalEnemy != null)
                {
                    var typicalSlotName = typicalEnemy.EnemySlot;
                    var typicalModels = _enemyModels.Values.Where(enemyModel => enemyModel.SlotName.Equals(typicalSlotName));
                    if (typicalModels.Count() > 0)
                    {
                        // With several enemies in the typical slot, the last one enumerated is
                        // chosen.
                        return typicalModels.Last().ObjectID;
                    }
                }
            }

            // others, return last enemy model's name.
            return _enemyModels.Values.Last().ObjectID;
        }

        private static void Shuffle<T>(ref List<T> list)
        {
            var random = new System.Random();
            int index = list.Count;
            while (index > 1)
            {
                --index;
                int randomIndex = random.Next(index + 1);
                T item = list[randomIndex];
                list[randomIndex] = list[index];
                list[index] = item;
            }
        }

        /// <summary>
        /// Must run before TryPrepare, which looks the battle up by this ID; it also chooses the
        /// map file.
        /// </summary>
        public void BindBattleID(string battleID)
        {
            this._battleID = battleID;
            BattleProto battleProto;
            var battleTable = BehaviourSingleton<TableManager>.Instance.BattleTable;
            if (!battleTable.TryGetProto(battleID, out battleProto))
            {
                this._mapFileName = "pav_map_01";
                return;
            }
            this._mapFileName = battleProto.MapThemeID;
        }

        /// <summary>
        /// Reads the JSON at AppConfig's prerequisite path. Each of "teams", "human_party_coord"
        /// and "initial_action_point" is optional; a missing key, or a failed load, leaves the
        /// current value of its field.
        /// </summary>
        private void _PrepareRequireDatas()
        {
            var appConfig = StaticSingleton<AppConfig>.Instance;
            string datapath = appConfig.InGamePrerequisiteDataPath;
            string jsonData = string.Empty;

            if (BehaviourSingleton<ResourceManager>.Instance.TryLoadText(datapath, out jsonData))
            {
                var stageData = JsonObjectMapper.Deserialize<Dictionary<string, object>>(jsonData);
                if (stageData.ContainsKey("teams"))
                {
                    this._teamModels = ObjectMapperHelper.Unmarshall<List<TeamModel>>(stageData["teams"]);
                }

                if (stageData.ContainsKey("human_party_coord"))
                {
                    var humanPartyCoordDict = ObjectMapperHelper.Unmarshall<Dictionary<string, Vector3>>(stageData["human_party_coord"]);
                    // Tranform basecoordinate grid like below.
                    // |         |         |
                    //     (0,2)     (2,2)
                    // |        <a(1,1)>    |
                    //     (0,0)     (2,0)
                    // |    (-1,-1)      (1,-1)    |
                    //
                    this._humanTeamInitPositions.Clear();
                    foreach (var charSetKVPair in humanPartyCoordDict)
                    {
                        Vector3 outputVec = charSetKVPair.Value;
                        // Only x and y are used, truncated to ints by the cast (1.7 becomes 1); z
                        // is dropped and the world position comes from the hex grid.
                        HexCoord2 hexGrid = new HexCoord2((int)outputVec.x, (int)outputVec.y);
                        Vector3 hexMapPos = hexGrid.ExtractPosition3();
                        this._humanTeamInitPositions.Add(charSetKVPair.Key, hexMapPos);
                    }
                }

                if (stageData.ContainsKey("initial_action_point"))
                {
                    this._initialActionPointDict =
                        ObjectMapperHelper.Unmarshall<Dictionary<string, float>>(stageData["initial_action_point"]);
                }
            }
        }

        /// <summary>
        /// 웨이브 모델들을 웨이브 발동 위치 순으로 정렬 후 큐에 담아서 전달하는 함수
        /// </summary>
        public bool TryGetWaveModelQueue(out Queue<WaveModel> outWaveModelQueue)
        {
            // Sorts _waveList in place, ascending by TriggerPosition, so WaveList shows the same
            // order afterwards.
            this._waveList.Sort((WaveModel a, WaveModel b) => { return a.TriggerPosition.CompareTo(b.TriggerPosition); });
            Queue<WaveModel> waveQueue = new Queue<WaveModel>();
            foreach (var model in this._waveList)
            {
                waveQueue.Enqueue(model);
            }
            outWaveModelQueue = waveQueue;

            // An empty wave list still gives a non-null empty queue, but returns false.
            if (waveQueue.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 모델 구축단계에서 사용하는 캐릭터들을 슬롯데이터를 참고, 메모리에 생성하는 함수
        /// </summary>
        private bool _TryCloneEnemyModel(string enemyTag, out CharacterModel model)
        {
            object fromDictionary = null;
            if (this._usingEnemyModels.TryGetValue(enemyTag, out fromDictionary))
            {
                // A fresh unmarshal on each call is what gives every assignment its own
                // CharacterModel instance.
                model = ObjectMapperHelper.Unmarshall<CharacterModel>(fromDictionary);
                // The slot name is what _SetCharacterPossession and _GetRewardItemOwnerObjectID
                // later match against the battle's enemy data.
                model.SetSlotName(enemyTag);
                return true;
            }
            else
            {
                model = null;
                return false;
            }
        }

        /// <summary>
        /// Pre-increments, so the first ID after TryPrepare's reset is "OBJ0001"; D4 pads to at
        /// least four digits, and the 10000th ID is "OBJ10000".
        /// </summary>
        private string _GenerateObjectID()
        {
            this._objectIDIndex++;
            return string.Format("OBJ{0:D4}", this._objectIDIndex);
        }

        /// <summary>
        /// Changes a party member only in parallel expeditions, and only when the expedition holds
        /// info for its character ID; then the member starts with its saved remaining HP.
        /// </summary>
        private void _PrepareUserCharacter(BattleType battleType, ref CharacterModel charModel)
        {
            if (battleType == BattleType.PARALLEL_EXPEDITION)
            {
                ParallelExpeditionChar characterInfo;
                var expedition = BehaviourSingleton<ModelManager>.Instance.UserModel.ParallelExpeditionModel;
                if (expedition.TryGetOwnCharacterInfo(charModel.CharacterID, out characterInfo))
                {
                    _BindCharacterProto(charModel);
                    charModel.TryPrepare(characterInfo.RemainHp);
                }
            }
        }

        /// <summary>A character prepares from its table proto, so it is bound before an expedition's TryPrepare.</summary>
        private static void _BindCharacterProto(CharacterModel charModel)
        {
            CharacterProto charProto;
            // When the character ID is not in the table, nothing is bound and the caller's
            // TryPrepare still runs.
            if (BehaviourSingleton<TableManager>.Instance.CharacterTable.TryGetCharacterProto(charModel.CharacterID, out charProto))
                charModel.BindCharacterProto(charProto);
        }

        /// <summary>
        /// Returns true, meaning the enemy stays in the battle, unless this is a parallel
        /// expedition with saved info for the slot and its remaining HP is 0 or less. In that case
        /// the enemy is still bound and prepared but left out by TryPrepare.
        /// </summary>
        private bool _TryPrepareEnemyCharacter(BattleProto battleProto, string enemySlot, ref CharacterModel charModel)
        {
            if (battleProto != null &&
                battleProto.BattleType == BattleType.PARALLEL_EXPEDITION)
            {
                ParallelBattleProto parallelBattle = battleProto as ParallelBattleProto;
                var expeditionIndex = parallelBattle.ParallelExpeditionIndex;
                ParallelExpeditionInfo expeditionInfo;
                var expedition = BehaviourSingleton<ModelManager>.Instance.UserModel.ParallelExpeditionModel;
                ParallelExpeditionInfo.ParallelEnemyInfo parallelInfo;
                if (expedition.TryGetParallelExpeditionInfo(expeditionIndex, out expeditionInfo) &&
                    expeditionInfo.ParallelEnemyDict.TryGetValue(enemySlot, out parallelInfo))
                {
                    _BindCharacterProto(charModel);
                    charModel.TryPrepare(parallelInfo.RemainHP);
                    return parallelInfo.RemainHP > 0f;
                }
            }

            return true;
        }
    }
}
