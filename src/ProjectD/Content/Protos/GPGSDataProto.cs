/*
 * Holds the JSON-mapped data types for a player's save snapshot, mission and enemy-pattern
 * definitions, localized text picked at random, and runner configuration. GPGSDataProto is the
 * saved state: Marshall turns it into UTF-8 JSON bytes, and Unmarshall reads them back. Version
 * checking is left to the caller through IsValidVersion. GPGSMutableData is filled from another
 * proto through InitByProto, which calls CopyFormProto. It then changes currency, action points
 * and runner ownership in place before being marshalled again. DividedValue splits each amount
 * into a free part and a purchased part. Cash spends the purchased part first, while action points
 * spend the free part first.
 */
using UnityEngine;
using Telreto.ObjectMapper;
using System.Collections.Generic;
using System.Text;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Content;
using Telreto.ProjectD.Content.Managers;

namespace Telreto.ProjectD.Content.Protos
{
    /// <summary>
    /// The fields are protected, so only GPGSMutableData can change them. The base type offers
    /// reads, copying out and serialization.
    /// </summary>
    [Mappable]
    public class GPGSDataProto
    {
        /// <summary>
        /// This is the only code IsValidVersion accepts. The constructor stamps it on every new
        /// instance, including the fallback Unmarshall returns for empty input.
        /// </summary>
        public const string CURRENT_VERSION_CODE = "1.0.0";
        [MappingField("version_code", MappingFieldOption.Required)]
        protected string _versionCode = string.Empty;
        [MappingField("account_level", MappingFieldOption.Optional)]
        protected SecureInt _accountLevel = new SecureInt(1);
        [MappingField("account_exp", MappingFieldOption.Optional)]
        protected float _accountExp = 0f;
        [MappingField("game_money", MappingFieldOption.Required)]
        protected SecureInt _gameMoney = new SecureInt();
        [MappingField("game_cash", MappingFieldOption.Required)]
        protected DividedValue _gameCash = new DividedValue();

        /// <summary>
        /// Each game mode has its own action-point pool, split into free and purchased parts.
        /// </summary>
        [MappingField("normal_ap", MappingFieldOption.Required)]
        protected DividedValue _normalModeAP = new DividedValue();
        [MappingField("infitite_ap", MappingFieldOption.Required)]
        protected DividedValue _infiniteModeAP = new DividedValue();

        [MappingField("unlocked_runner", MappingFieldOption.Required)]
        protected List<string> _unlockedRunnerIDs = new List<string>();
        /// <summary>
        /// Maps a runner ID to its remaining rental uses. An entry stays in the dictionary at zero,
        /// so "opened for rent" and "usable now" are different checks.
        /// </summary>
        [MappingField("rental_runner", MappingFieldOption.Required)]
        protected Dictionary<string, int> _rentalRunnerDict = new Dictionary<string, int>();
        [MappingField("complete_mission_count", MappingFieldOption.Optional)]
        protected int _completedMissionCount = 0;

        /// <summary>
        /// Re-assigns every field the initializers already set. Each mode starts with 5 free action
        /// points and no purchased ones, and 5 is also the cap AddAP puts on free points.
        /// </summary>
        public GPGSDataProto()
        { 
            _versionCode = CURRENT_VERSION_CODE;            
            _accountLevel = new SecureInt (1);
            _accountExp = 0f;
            _gameMoney = new SecureInt ();
            _gameCash = new DividedValue ();
            _normalModeAP = new DividedValue (5, 0);
            _infiniteModeAP = new DividedValue (5, 0);
            _unlockedRunnerIDs = new List<string>();
            _rentalRunnerDict = new Dictionary<string, int> ();
        }

        /// <summary>
        /// This is an exact string comparison. Any stored code other than CURRENT_VERSION_CODE
        /// reads as invalid.
        /// </summary>
        public bool IsValidVersion
		{
			get { return _versionCode == CURRENT_VERSION_CODE; }
		}

        public int CompleteMissionCount
        {
            get { return _completedMissionCount; }
        }

        public int AccountLevel
        {
            get { return _accountLevel.Value; }
        }

        public float AccountExp
        {
            get { return _accountExp; }
        }

        /// <summary>
        /// Writes this snapshot into the caller's existing objects instead of handing out its own.
        /// The wrapped values are set through Value or through the DividedValue setters, and those
        /// setters create a missing part on demand.
        /// </summary>
        public void CopyFormProto(ref SecureInt accountLevel, ref float accountExp, 
                                  ref SecureInt gameMoney, ref DividedValue gameCash, 
                                  ref DividedValue normalModeAP, ref DividedValue infiniteModeAP,
                                  ref List<string> unlockedRunnerIDs, ref Dictionary<string, int> rentalRunnerDict, 
                                  ref int completeMissionCount)
        {
            accountLevel.Value = _accountLevel.Value;
            accountExp = _accountExp;
            gameMoney.Value = _gameMoney.Value;
            gameCash.SetFreeValue (_gameCash.FreeValue);
            gameCash.SetPurchasedValue (_gameCash.PurchasedValue);
            normalModeAP.SetFreeValue (_normalModeAP.FreeValue);
            normalModeAP.SetPurchasedValue (_normalModeAP.PurchasedValue);
            infiniteModeAP.SetFreeValue (_infiniteModeAP.FreeValue);
            infiniteModeAP.SetPurchasedValue (_infiniteModeAP.PurchasedValue);

            // The target collections are cleared and then refilled, so this snapshot fully
            // replaces their contents. If the target is the same instance as the source, Clear
            // empties both, and the copy adds nothing back.
            unlockedRunnerIDs.Clear();
            unlockedRunnerIDs.AddRange (_unlockedRunnerIDs);
            rentalRunnerDict.Clear();
            // The dictionary was just cleared, so Add cannot hit a duplicate key here.
            foreach (var each in _rentalRunnerDict)
            {
                rentalRunnerDict.Add (each.Key, each.Value);
            }

            completeMissionCount = _completedMissionCount;
        }

        /// <summary>
        /// Forwards Update to each SecureInt-backed value, including both parts of every
        /// DividedValue. Account exp, the runner collections and the mission count are plain fields
        /// and are skipped.
        /// </summary>
        public void Update()
        {
            _accountLevel.Update();
            _gameMoney.Update();
            _gameCash.Update();
            _normalModeAP.Update();
            _infiniteModeAP.Update();
        }

        public string ConvertToString()
        {
            return Telreto.ObjectMapper.JsonObjectMapper.Serialize(this);
        }

        /// <summary>
        /// The instance and static forms produce identical bytes: the mapper's JSON text, encoded
        /// as UTF-8.
        /// </summary>
        public byte[] Marshall()
        {
            string serializedStr = ConvertToString();
            return Encoding.UTF8.GetBytes(serializedStr);
        }

        public static byte[] Marshall(GPGSDataProto protoData)
        {
            string serializedStr = protoData.ConvertToString();
            return Encoding.UTF8.GetBytes(serializedStr);
        }

        /// <summary>
        /// A null or empty array gives a fresh default instance with the current version code, not
        /// null. This lets a first-time load proceed with starting values.
        /// </summary>
        public static GPGSDataProto Unmarshall(byte[] byteArr)
        {
            if(null == byteArr || 0 == byteArr.Length)
            {
                Debug.LogWarning("Serialization of zero sized array!");
                return new GPGSDataProto();
            }

            // Bytes are decoded as UTF-8 to match Marshall before JSON mapping. What comes back
            // for malformed text is whatever the mapper's Deserialize returns.
            string deserializeStr = Encoding.UTF8.GetString(byteArr);
            return Telreto.ObjectMapper.JsonObjectMapper.Deserialize<GPGSDataProto>(deserializeStr);
        }

        public static string ConvertToString(GPGSDataProto proto)
        {
            return proto.ConvertToString();
        }

        /// <summary>
        /// Unlike the byte overload, this one has no empty-input guard and hands the string
        /// straight to the mapper.
        /// </summary>
        public static GPGSDataProto Unmarshall(string dataStr)
        {
            return Telreto.ObjectMapper.JsonObjectMapper.Deserialize<GPGSDataProto>(dataStr);
        }
    }
    
    /// <summary>
    /// Stores one amount as a free part and a purchased part, each in its own SecureInt. This lets
    /// spending rules choose which part to draw from.
    /// </summary>
    [Mappable]
    public class DividedValue
    {
        [MappingField("free_value", MappingFieldOption.Required)]
        private SecureInt _freeValue = null;
        [MappingField("purchased_value", MappingFieldOption.Required)]
        private SecureInt _purchasedValue = null;

        public DividedValue()
        {
            _freeValue = new SecureInt(0);
            _purchasedValue = new SecureInt(0);
        }

        public DividedValue(int freeVal, int purchasedVal)
        {
            _freeValue = new SecureInt (freeVal);
            _purchasedValue = new SecureInt (purchasedVal);
        }

        /// <summary>
        /// Returns 0 when the part is null, so reads never throw even if a part was never created.
        /// </summary>
        public int FreeValue
        {
            get 
            {
                if (null != _freeValue) {
                    return _freeValue.Value;
                }

                return 0;
            }
        }

        public int PurchasedValue
        {
            get 
            {
                if (null != _purchasedValue) {
                    return _purchasedValue.Value;
                }

                return 0;
            }
        }

        /// <summary>
        /// Sums the two parts through the null-safe getters. For example, free 3 and purchased 7
        /// give 10.
        /// </summary>
        public int TotalValue
        {
            get { return FreeValue + PurchasedValue; }
        }

        public void Update()
        {
            if (null != _freeValue) { _freeValue.Update(); }
            if(null != this._purchasedValue) { _purchasedValue.Update();}
        }

        /// <summary>
        /// Creates the part lazily when it is null, then assigns it. Calling this always leaves a
        /// non-null part holding the given value.
        /// </summary>
        public void SetFreeValue(int value)
        {
            if (null == _freeValue) {
                _freeValue = new SecureInt (value);
            }

            _freeValue.Value = value;
        }

        public void SetPurchasedValue(int value)
        {
            if (null == _purchasedValue) {
                _purchasedValue = new SecureInt (value);
            }

            _purchasedValue.Value = value;
        }
    }

    /// <summary>
    /// A mission definition with plain public fields and no behaviour. Rewards that are absent keep
    /// their initializer value of 0.
    /// </summary>
    [Mappable]
    public class MissionProto
    {
        [MappingField("mission_id", MappingFieldOption.Required)]
        public string MissionID = string.Empty;
        [MappingField("mission_type", MappingFieldOption.Required)]
        public MissionType MissionType = MissionType.NONE;
        [MappingField("mission_main_goal", MappingFieldOption.Required)]
        public int MissionMainGoal = 0;
        [MappingField("mission_sub_goal", MappingFieldOption.Optional)]
        public int MissionSubGoal = 0;
        [MappingField("title_text_key", MappingFieldOption.Required)]
        public string TitleTextKey = string.Empty;
        [MappingField("reward_cash", MappingFieldOption.Optional)]
        public int RewardCash = 0;
        [MappingField("reward_money", MappingFieldOption.Optional)]
        public int RewardGameMoney = 0;
        [MappingField("reward_ap", MappingFieldOption.Optional)]
        public int RewardAp = 0;
    }

    /// <summary>
    /// The editable form of the save snapshot. Every mutator works directly on the inherited
    /// protected fields, and the result can be marshalled like the base type.
    /// </summary>
    [Mappable]
    public class GPGSMutableData : GPGSDataProto
    {
        public GPGSMutableData() : base()
        {
        }

        public int GameMoney
        {
            get { return _gameMoney.Value; }
            set { _gameMoney.Value = value; }
        }

        public int TotalCash
        {
            get { return _gameCash.TotalValue; }
        }

        /// <summary>
        /// Only InitByProto sets this to true. It never goes back to false.
        /// </summary>
        public bool IsInit
        {
            get;
            private set;
        }

        /// <summary>
        /// Counts every rental entry, including ones with zero uses left. GetSelectableRunnerCount
        /// counts only entries above zero. For example, 2 unlocked runners plus rentals {a:0, b:3}
        /// give 4 here and 3 there.
        /// </summary>
        public int SelectableRunnerCount
        {
            get { return _unlockedRunnerIDs.Count + _rentalRunnerDict.Count; }
        }

        /// <summary>
        /// Passes this instance's own fields by reference, so the source proto's values overwrite
        /// this object's state. IsInit is set before the copy runs.
        /// </summary>
        public void InitByProto(GPGSDataProto proto)
        {
            IsInit = true;
            proto.CopyFormProto (ref _accountLevel, ref _accountExp,
                                 ref _gameMoney, ref _gameCash,
                                 ref _normalModeAP, ref _infiniteModeAP, 
                                 ref _unlockedRunnerIDs, ref _rentalRunnerDict,
                                 ref _completedMissionCount);
        }

        /// <summary>
        /// A runner counted in both the unlocked list and the rental dictionary adds to the total
        /// twice.
        /// </summary>
        public int GetSelectableRunnerCount()
        {
            int totalCount = _unlockedRunnerIDs.Count;

            foreach (var each in _rentalRunnerDict)
            {
                if (each.Value > 0) { ++totalCount; }
            }

            return totalCount;
        }

        public bool CanUseRentRunner(string runnerID)
        {
            if (_rentalRunnerDict.ContainsKey (runnerID) && _rentalRunnerDict [runnerID] > 0) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True for any runner with a rental entry, even one with zero uses left. CanUseRentRunner
        /// also requires a positive count.
        /// </summary>
        public bool IsRentOpenedRunner(string runnerID)
        {
            return _rentalRunnerDict.ContainsKey (runnerID);
        }

        public int GetRentCount(string runnerID)
        {
            if (_rentalRunnerDict.ContainsKey (runnerID)) {
                return _rentalRunnerDict [runnerID];
            }

            return 0;
        }

        /// <summary>
        /// Ignores zero and negative amounts, so this method can only raise the balance.
        /// </summary>
        public void AddMoney(int money)
        {
            if (0 < money) {
                _gameMoney.Value += money;
            }
        }

        /// <summary>
        /// Spends only when the whole amount is covered. For example, 100 money with a cost of 30
        /// leaves 70 and returns true, while a cost of 120 changes nothing and returns false.
        /// </summary>
        public bool TryUseMoney(int useMoney)
        {
            int curMoney = _gameMoney.Value;

            if (curMoney >= useMoney) {
                curMoney -= useMoney;
                _gameMoney.Value = curMoney;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each part is raised on its own and only when positive, so one call can add to either
        /// part, both, or neither.
        /// </summary>
        public void AddCash(int freeCash, int purchasedCash)
        {
            if (0 < purchasedCash) {
                _gameCash.SetPurchasedValue (_gameCash.PurchasedValue + purchasedCash);
            }

            if (0 < freeCash) {
                _gameCash.SetFreeValue (_gameCash.FreeValue + freeCash);
            }
        }

        /// <summary>
        /// Purchased cash is spent before free cash. For example, purchased 3 and free 10 with a
        /// cost of 5 leave purchased 0 and free 8. With purchased 6, the same cost leaves purchased
        /// 1 and free untouched.
        /// </summary>
        public bool TryUseCash(int useCash)
        {
            int curCashPurchased = _gameCash.PurchasedValue;
            int curCashFree = _gameCash.FreeValue;
            int totalCash = curCashPurchased + curCashFree;
            // Checking the total first ensures the free part never drops below zero when the
            // spill-over happens.
            if (totalCash < useCash) { return false; }

            if (curCashPurchased >= useCash) {
                curCashPurchased -= useCash;
                _gameCash.SetPurchasedValue (curCashPurchased);
            } else {
                // This branch covers whatever purchased cash could not pay. The remaining cost
                // comes out of free cash.
                useCash -= curCashPurchased;
                curCashPurchased = 0;
                curCashFree -= useCash;
                
                _gameCash.SetPurchasedValue (curCashPurchased);
                _gameCash.SetFreeValue (curCashFree);
            }

            return true;
        }

        /// <summary>
        /// Uses one point per call, free points before purchased ones. It returns false only when
        /// both parts are at zero or below.
        /// </summary>
        public bool TryUseNormalAP()
        {
            int curAP = _normalModeAP.FreeValue;

            if (curAP > 0) {
                curAP -= 1;
                _normalModeAP.SetFreeValue (curAP);
                return true;
            }

            curAP = _normalModeAP.PurchasedValue;

            if (curAP > 0) {
                curAP -= 1;
                _normalModeAP.SetPurchasedValue (curAP);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Follows the same free-first, one-point rule as TryUseNormalAP, applied to the
        /// infinite-mode pool.
        /// </summary>
        public bool TryUseInfiniteModeAP()
        {
            int curAP = _infiniteModeAP.FreeValue;

            if (curAP > 0) {
                curAP -= 1;
                _infiniteModeAP.SetFreeValue (curAP);
                return true;
            }

            curAP = _infiniteModeAP.PurchasedValue;

            if (curAP > 0) {
                curAP -= 1;
                _infiniteModeAP.SetPurchasedValue (curAP);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Keeps the unlocked list free of duplicates. Adding a runner that is already unlocked
        /// does nothing.
        /// </summary>
        public void AddUnlockRunnerID(string runnerID)
        {
            if (_unlockedRunnerIDs.Contains (runnerID)) {
                return;
            }

            _unlockedRunnerIDs.Add (runnerID);
        }

        public bool IsUnlockedRunner(string runnerID)
        {
            return _unlockedRunnerIDs.Contains (runnerID);
        }

        /// <summary>
        /// An existing entry's new total is capped at 99. For example, 95 plus 10 stores 99. A
        /// runner with no entry is stored with count exactly as given, without the cap.
        /// </summary>
        public void AddRentRunner(string runnerID, int count)
        {
            if (_rentalRunnerDict.ContainsKey (runnerID)) {
                int curHad = _rentalRunnerDict [runnerID] + count;
                _rentalRunnerDict [runnerID] = Mathf.Min (curHad, 99);
            } else {
                _rentalRunnerDict.Add (runnerID, count);
            }
        }

        /// <summary>
        /// Uses one rental use when at least one remains. The entry stays in place at zero, so the
        /// runner still reads as opened for rent.
        /// </summary>
        public bool TryRentRunner(string runnerID)
        {
            if (_rentalRunnerDict.ContainsKey (runnerID) && _rentalRunnerDict [runnerID] > 0) {
                _rentalRunnerDict [runnerID] -= 1;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Any mode other than INFINITE falls through to the normal-mode pool, because default
        /// shares the NORMAL case.
        /// </summary>
        public int GetAP(RunGameMode mode, bool isPurchased)
        {
            switch(mode)
            {
                default:
                case RunGameMode.NORMAL:
                {
                    if (isPurchased) { return _normalModeAP.PurchasedValue; }
                    return _normalModeAP.FreeValue;
                }

                case RunGameMode.INFINITE:
                {
                    if (isPurchased) { return _infiniteModeAP.PurchasedValue; }
                    return _infiniteModeAP.FreeValue;
                }
            }
        }

        /// <summary>
        /// Zero or negative amounts are ignored. Purchased points have no cap, but free points are
        /// capped at 5 in both modes. Modes other than INFINITE use the normal pool.
        /// </summary>
        public void AddAP(RunGameMode mode, bool isPurchased, int ap)
        {
            if (ap <= 0) { return; }

            switch(mode)
            {
                default:
                case RunGameMode.NORMAL:
                {
                    if (isPurchased) 
                    { 
                        _normalModeAP.SetPurchasedValue (_normalModeAP.PurchasedValue + ap);
                    } 
                    else 
                    {
                        // Adding to free points saturates at 5. For example, 4 free plus 3 stores
                        // 5, and the extra 2 are dropped.
                        int curFreeVal = _normalModeAP.FreeValue + ap;
                        curFreeVal = Mathf.Min (curFreeVal, 5);
                        _normalModeAP.SetFreeValue (curFreeVal);
                    }
                }
                break;

                case RunGameMode.INFINITE:
                {
                    if (isPurchased) 
                    { 
                        _infiniteModeAP.SetPurchasedValue (_infiniteModeAP.PurchasedValue + ap); 
                    } 
                    else 
                    {
                        int curFreeVal = _infiniteModeAP.FreeValue + ap;
                        curFreeVal = Mathf.Min (curFreeVal, 5);
                        _infiniteModeAP.SetFreeValue (curFreeVal);
                    }
                }
                break;
            }
        }

        public void AddCompleteMissionCount()
        {
            _completedMissionCount += 1;
        }

        /// <summary>
        /// Replaces level and exp together, exactly as given.
        /// </summary>
        public void SetAccountLevel(int curLevel, float curExp)
        {
            _accountLevel.Value = curLevel;
            _accountExp = curExp;
        }
    }

    /// <summary>
    /// An enemy spawn pattern. Pattons starts as null, so the mapper must fill it before either
    /// MakeEnemyRegenList overload can loop over it.
    /// </summary>
    [Mappable]
    public class PatternProto
    {
        [MappingField("patton_id", MappingFieldOption.Required)]
        public string PattonID = string.Empty;
        [MappingField("patton_length", MappingFieldOption.Required)]
        public int PattonLength = 0;
        [MappingField("infos", MappingFieldOption.Required)]
        public List<PatternInfo> Pattons = null;

        public PatternProto()
        {
        }

        /// <summary>
        /// Keeps results in grid coordinates. Only X is shifted by seedCoord, so an entry at (2, 1)
        /// with seed 10 becomes (12, 1).
        /// </summary>
        public List<Infos.EnemyRegenInfo> MakeEnemyRegenList(int seedCoord)
        {
            List<Infos.EnemyRegenInfo> regenList = new List<Infos.EnemyRegenInfo>();

            foreach (PatternInfo eachPattern in this.Pattons)
            {
                string category = eachPattern.EnemyCategory;
                regenList.Add(new Infos.EnemyRegenInfo(category, eachPattern.CoordX + seedCoord, eachPattern.CoordY));
            }

            return regenList;
        }

        /// <summary>
        /// Converts each grid coordinate to a world position through GridHelper first, then shifts
        /// only X by seedPos. The Y position comes from the grid row alone.
        /// </summary>
        public List<Infos.EnemyRegenInfo> MakeEnemyRegenList(float seedPos)
        {
            List<Infos.EnemyRegenInfo> regenList = new List<Infos.EnemyRegenInfo>();

            foreach (PatternInfo eachPattern in this.Pattons)
            {
                string category = eachPattern.EnemyCategory;
                regenList.Add(new Infos.EnemyRegenInfo(category,
                                                        Helpers.GridHelper.ConvertCoordXToPositionX (eachPattern.CoordX) + seedPos,
                                                        Helpers.GridHelper.ConvertCoordYToPositionY (eachPattern.CoordY)));
            }

            return regenList;
        }
    }

    /// <summary>
    /// One entry of a spawn pattern. The enemy category is paired with a grid cell stored as a
    /// Vector2.
    /// </summary>
    [Mappable]
    public class PatternInfo
    {
        [MappingField("enemy_category", MappingFieldOption.Required)]
        public string EnemyCategory = string.Empty;
        [MappingField("pos", MappingFieldOption.Required)]
        private Vector2 _coordPos = Vector2.zero;

        public PatternInfo()
        {
        }

        /// <summary>
        /// The cast truncates toward zero, so 2.7 gives 2 and -1.5 gives -1.
        /// </summary>
        public int CoordX
        {
            get { return (int)_coordPos.x; }
        }

        public int CoordY
        {
            get { return (int)_coordPos.y; }
        }
    }

    /// <summary>
    /// Holds several candidate strings per language and returns one of them per read. Two reads of
    /// the same property can therefore give different text.
    /// </summary>
    [Mappable]
    public class RandomPickTextProto : Telreto.ProjectD.Framework.Protos.TextProto
    {
        [MappingField("ko_KR", MappingFieldOption.Required)]
        private List<string> _koreanKRArr = new List<string>();
        [MappingField("en_US", MappingFieldOption.Required)]
        private List<string> _englishUSArr = new List<string>();

        public RandomPickTextProto()
        {
        }

        public override string KoreanKR
        {
            get
            {
                // An empty or null candidate list gives an empty string instead of an index error.
                if (null == _koreanKRArr || 0 == _koreanKRArr.Count) { return string.Empty; }

                // Unity's integer Random.Range excludes its upper bound. With 3 candidates, idx is
                // 0, 1 or 2.
                int idx = Random.Range(0, _koreanKRArr.Count);
                return _koreanKRArr[idx];
            }
        }

        public override string EnglishUS
        {
            get
            {
                if (null == _englishUSArr || 0 == _englishUSArr.Count) { return string.Empty; }

                int idx = Random.Range(0, _englishUSArr.Count);
                return _englishUSArr[idx];
            }
        }
    }

    /// <summary>
    /// Describes one attack: its effect, animation, hit effect, reach, penetration, bullet speed
    /// and spawn pivot. A new instance starts with the initializer values shown.
    /// </summary>
    [Mappable]
    public class RunnerAttackProto
    {
        [MappingField("fx_name", MappingFieldOption.Required)]
        public string FxName = string.Empty;
        [MappingField("ani_name", MappingFieldOption.Required)]
        public string AniName = string.Empty;
        [MappingField("hit_effect_name", MappingFieldOption.Required)]
        public string HitEffectName = string.Empty;
        [MappingField("reach", MappingFieldOption.Optional)]
        public float Reach = 8f;
        [MappingField("penetrating", MappingFieldOption.Optional)]
        public bool IsPenetrating = true;
        [MappingField("bullet_speed", MappingFieldOption.Optional)]
        public float BulletSpeed = 10f;
        [MappingField("pivot_name", MappingFieldOption.Optional)]
        public string PivotName = "CenterPivot";

        public RunnerAttackProto()
        {
        }
    }

    [Mappable]
    public class RunnerSkillProto
    {
		[MappingField("skill_active_type", MappingFieldOption.Optional)]
        public SkillActiveType SkillActiveType = SkillActiveType.NONE;
        [MappingField("skill_type", MappingFieldOption.Required)]
        public SkillHitType SkillType = SkillHitType.NONE;
        [MappingField("affect_value_dict", MappingFieldOption.Optional)]
        public Dictionary<string, float> AffectValue = new Dictionary<string, float>();

        public RunnerSkillProto()
        {
        }

        /// <summary>
        /// A lookup that tolerates a null dictionary and returns defaultValue when the key is
        /// missing or the dictionary is null.
        /// </summary>
        public float GetAffectValue(string key, float defaultValue)
        {
            if (null != AffectValue && AffectValue.ContainsKey (key)) {
                return AffectValue [key];
            }

            return defaultValue;
        }
    }

    /// <summary>
    /// A stat given by its value at the start level and at the max level. GetCurValue interpolates
    /// between the two.
    /// </summary>
    [Mappable]
    public class RunnerGlowStat
    {
        [MappingField("start_level_value", MappingFieldOption.Required)]
        public float StartValue = 0f;
        [MappingField("max_level_value", MappingFieldOption.Required)]
        public float MaxValue = 0f;

        public RunnerGlowStat()
        { 
            StartValue = 0f;
            MaxValue = 0f;
        }

        public RunnerGlowStat(float start, float max)
        {
            StartValue = start;
            MaxValue = max;
        }

        /// <summary>
        /// Runners have no growth level yet, so the current value is the start value (ratio 0).
        /// </summary>
        public float GetCurValue()
        {
            return GetCurValue(0f);
        }

        /// <summary>
        /// Interpolates linearly, and a ratio of zero or below returns StartValue. Ratios above 1
        /// are not clamped. For example, start 2 and max 4 at ratio 0.5 give 3.
        /// </summary>
        public float GetCurValue(float ratio)
        {
            if (ratio <= 0f) { return StartValue; }

            float diff = MaxValue - StartValue;
            float curValue = StartValue + diff * ratio;

            // Only a decreasing stat gets a floor of 0.1. For example, start 1 and max 0 at ratio
            // 1 would give 0 but return 0.1. Increasing stats have no bounds.
            if (diff < 0f) {
                if (curValue <= 0.1f) { return 0.1f; }
                return curValue;
            }

            return curValue;
        }
    }

    /// <summary>
    /// Static runner configuration: visuals, prices, attacks, the skill and the growth stats. The
    /// name and description are looked up from the run-game text table on each read.
    /// </summary>
    [Mappable]
    public class RunnerProto
    {
        [MappingField("runner_id", MappingFieldOption.Required)]
        public string RunnerID = string.Empty;
        [MappingField("sort_oder", MappingFieldOption.Required)]
        public int SortOrder = 0;
        [MappingField("spine_file_name", MappingFieldOption.Required)]
        public string SpineFileName = string.Empty;
        [MappingField("spine_ani_prefix", MappingFieldOption.Required)]
        public string SpineAniPrefix = string.Empty;
        [MappingField("price", MappingFieldOption.Required)]
        public int Price = 0;
        [MappingField("body_scale", MappingFieldOption.Required)]
        public Vector3 BodyScale = Vector3.one;
        [MappingField("rental_price", MappingFieldOption.Optional)]
        public int RentalPrice = 500;
        [MappingField("rental_open_price", MappingFieldOption.Optional)]
        public int RentalOpenPrice = 1000;

        [MappingField("barrier_health", MappingFieldOption.Optional)]
        public int BarrierCount = 0;

		[MappingField("use_combo", MappingFieldOption.Optional)]
		public bool UseCombo = true;

        [MappingField("attack_info", MappingFieldOption.Required)]
        public Dictionary<AttackType, RunnerAttackProto> AttackDict = new Dictionary<AttackType, RunnerAttackProto>();
        [MappingField("sub_attack_infos", MappingFieldOption.Optional)]
        public Dictionary<AttackType, List<RunnerAttackProto>> SubAttackDict = new Dictionary<AttackType, List<RunnerAttackProto>>();
        [MappingField("ex_attack_infos", MappingFieldOption.Optional)]
        public Dictionary<string, RunnerAttackProto> ExAttackDict = new Dictionary<string, RunnerAttackProto> ();
        [MappingField("attack_damage", MappingFieldOption.Required)]
        public float AttackDamage = 0f;
        [MappingField("line_damage", MappingFieldOption.Required)]
        public float LineChangeDamage = 0f;
        [MappingField("skill_info", MappingFieldOption.Required)]
        public RunnerSkillProto SkillProto = null;
        [MappingField("exp_multiplier", MappingFieldOption.Optional)]
        public float ExpMultiplier = 1f;
        [MappingField("knockback", MappingFieldOption.Required)]
        public float KnockbackRatio = 1.05f;
        [MappingField("knockback_jump_force", MappingFieldOption.Optional)]
        public float KnockbackJumpForce = 10f;

        [MappingField("attack_overheat_cool", MappingFieldOption.Required)]
        public RunnerGlowStat AttackOverheatCool = new RunnerGlowStat();
        [MappingField("attack_overheat_count", MappingFieldOption.Required)]
        public RunnerGlowStat AttackOverheatCount = new RunnerGlowStat();
        [MappingField("skill_cool", MappingFieldOption.Required)]
        public RunnerGlowStat SkillCool = new RunnerGlowStat();
        [MappingField("skill_damage", MappingFieldOption.Required)]
        public RunnerGlowStat SkillDamage = new RunnerGlowStat();
        [MappingField("line_overheat_cool", MappingFieldOption.Required)]
        public RunnerGlowStat LineOverheatCool = new RunnerGlowStat();
        [MappingField("line_overheat_count", MappingFieldOption.Required)]
        public RunnerGlowStat LineOverheatCount = new RunnerGlowStat();
        [MappingField("luck_prob", MappingFieldOption.Required)]
        public RunnerGlowStat LuckProb = new RunnerGlowStat();

        /// <summary>
        /// Builds the key "&lt;RunnerID&gt;.Name" and falls back to that key itself when the table
        /// manager, the text table, or the entry is missing. A missing translation then shows up as
        /// its key.
        /// </summary>
        public string RunnerName
        {
            get
            {
                string key = string.Format ("{0}.Name", RunnerID);
                RunGameTableManager tableManager = StaticSingleton<RunGameTableManager>.Instance;
                if (null == tableManager) { return key; }
                Tables.RunGameTextTable textTable = tableManager.RunGameTextTable;
                if (null == textTable) { return key; }

                string resultText = string.Empty;
                if (!textTable.TryGetText (key, out resultText)) { return key; }

                return resultText;
            }
        }

        /// <summary>
        /// Uses the same lookup and key fallback as RunnerName, with the ".Desc" suffix.
        /// </summary>
        public string RunnerDesc
        {
            get
            {
                string key = string.Format ("{0}.Desc", RunnerID);
                RunGameTableManager tableManager = StaticSingleton<RunGameTableManager>.Instance;
                if (null == tableManager) { return key; }
                Tables.RunGameTextTable textTable = tableManager.RunGameTextTable;
                if (null == textTable) { return key; }

                string resultText = string.Empty;
                if (!textTable.TryGetText (key, out resultText)) { return key; }

                return resultText;
            }
        }
    }
}
