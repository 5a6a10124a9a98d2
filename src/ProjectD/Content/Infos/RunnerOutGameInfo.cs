/*
 * Holds the player's out-of-game state in one scene singleton: game money, cash, action points
 * (AP) for the normal and infinite modes, runner unlock and rental status, the three-slot team
 * lineup and the account level. All of it lives in one GPGSMutableData object that
 * LoadUserPossession fills once, from an encrypted PlayerPrefs string or, on a first run, from the
 * game service's proto. Each change writes that object back through _SaveDataToFile and then fires
 * the matching delegate. Runner models come from the runner table via MakeOutGameRunnerModels, and
 * _RefreshRunnerModels re-syncs them with the game data after each unlock or rental change. AP
 * timers tick in Update and catch up after a pause from a saved timestamp.
 */
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Content.Protos;
using Telreto.ProjectD.Content.Supervisor;
using Telreto.ProjectD.Content.Tables;
using Telreto.ProjectD.Content.Types;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Telreto.ProjectD.Content.Infos
{
    /// <summary>
    /// Unity drives this singleton's Update, OnApplicationPause and OnApplicationQuit, so the AP
    /// timers only run while its GameObject is active; _OnAwake does no setup.
    /// </summary>
    public class RunnerOutGameInfo : BehaviourSingleton<RunnerOutGameInfo>
    {
        public delegate void PossessionChanged();
        /// <summary>
        /// chargedChange is the change to free AP and purchasedChange the change to purchased AP;
        /// spending one purchased point reports (0, -1), and granting three free points reports (3,
        /// 0).
        /// </summary>
        public delegate void ApCharged(int chargedChange, int purchasedChange);
        /// <summary>
        /// Receives the seconds left until the next charge, sent every frame while that mode's free
        /// AP is below 5.
        /// </summary>
        public delegate void ApChargeTimeUpdated(float time);

        /// <summary>
        /// Stays null until _MakeAccountModel runs with an authenticated game service; while it is
        /// null, AddAccountExp ignores every call.
        /// </summary>
        private AccountModel _accountModel;
        /// <summary>
        /// The same instance is kept for the object's lifetime; IsInit stays false until
        /// InitByProto, and most accessors below return 0, false or -1 until then.
        /// </summary>
        private GPGSMutableData _gameData = new GPGSMutableData();
        /// <summary>
        /// Multicast delegate fields; subscribers join and leave through the Add/Remove methods
        /// near the end of the class, and each invocation is null-checked first.
        /// </summary>
        private PossessionChanged _onChangedPossession;
        private ApCharged _onApChanged;
        private ApCharged _onInfiniteModeApChanged;
        private ApChargeTimeUpdated _onApChargeTimeUpdated;
        private ApChargeTimeUpdated _onInfiniteApChargeTimeUpdated;
        /// <summary>
        /// Seconds until the next free normal AP point; 30 * 60 = 1800, so one point every 30
        /// minutes.
        /// </summary>
        private float _apChargeRemain = 30 * 60;
        /// <summary>
        /// Starts at float.MaxValue so the infinite-mode countdown cannot run out before
        /// TryUseInfiniteAP or LoadWaitingChargedAP sets a real number of seconds until 06:00;
        /// subtracting a frame's deltaTime from float.MaxValue leaves it unchanged.
        /// </summary>
        private float _infiniteModeApChargeRemain = float.MaxValue;

        /// <summary>
        /// Slot caches; an empty value makes the matching getter look in PlayerPrefs again, so an
        /// empty slot is re-read on every access.
        /// </summary>
        private string _frontRunner = string.Empty;
        private string _midRunner = string.Empty;
        private string _tailRunner = string.Empty;
        /// <summary>
        /// Keyed by RunnerID and empty until MakeOutGameRunnerModels runs; until then, every
        /// purchase method fails with INVALID_RUNNER_ID and _RefreshRunnerModels does nothing.
        /// </summary>
        private Dictionary<string, OutGameRunnerModel> _runnerIDModelDict
            = new Dictionary<string, OutGameRunnerModel>();

        public int GameMoney
        {
            get
            {
                if (!_gameData.IsInit) return 0;
                return _gameData.GameMoney;
            }
        }
        public int GameCash
        {
            get
            {
                if (!_gameData.IsInit) return 0;
                return _gameData.TotalCash;
            }
        }

        public int SelectableRunnerCount
        {
            get
            {
                if (!_gameData.IsInit) return 0;
                return _gameData.GetSelectableRunnerCount();
            }
        }

        /// <summary>
        /// Lists the filled slots in front, mid, tail order and skips empty ones, so list positions
        /// need not match slot indexes; front empty, mid "a" and tail "b" give ["a", "b"].
        /// </summary>
        public List<string> GetRunnerIDs()
        {
            List<string> runnerIDs = new List<string>();
            if (!string.IsNullOrEmpty(FrontRunnerID))
            {
                runnerIDs.Add(FrontRunnerID);
            }
            
            if (!string.IsNullOrEmpty(MidRunnerID))
            {
                runnerIDs.Add(MidRunnerID);
            }

            if (!string.IsNullOrEmpty(TailRunnerID))
            {
                runnerIDs.Add(TailRunnerID);
            }

            return runnerIDs;
        }

        public string FrontRunnerID
        {
            get
            {   
                // Lazy load: the PlayerPrefs key is the enum's name, so renaming
                // RunnerPositionType members would orphan stored lineups.
                if(string.IsNullOrEmpty(_frontRunner))
                    PlayPrefsHelper.TryGetString(RunnerPositionType.FRONT.ToString(), out _frontRunner);
                    
                return _frontRunner;
            }

            set
            {
                // Unchanged values are not written again; any other value, including an empty
                // string that clears the slot, is persisted at once.
                if (_frontRunner == value) return;

                _frontRunner = value;
                PlayPrefsHelper.SetString(RunnerPositionType.FRONT.ToString(), _frontRunner);
            }
        }

        public string MidRunnerID
        {
            get
            {
                if(string.IsNullOrEmpty(_midRunner))
                    PlayPrefsHelper.TryGetString(RunnerPositionType.MID.ToString(), out _midRunner);
                    
                return _midRunner;
            }

            set
            {
                if (_midRunner == value) return;

                _midRunner = value;
                PlayPrefsHelper.SetString(RunnerPositionType.MID.ToString(), _midRunner);
            }
        }

        public string TailRunnerID
        {
            get
            {
                if(string.IsNullOrEmpty(_tailRunner))
                    PlayPrefsHelper.TryGetString(RunnerPositionType.TAIL.ToString(), out _tailRunner);

                return _tailRunner;
            }

            set
            {
                if (_tailRunner == value) return;

                _tailRunner = value;
                PlayPrefsHelper.SetString(RunnerPositionType.TAIL.ToString(), _tailRunner);
            }
        }

        /// <summary>
        /// Checks front, then mid, then tail, and returns the first empty slot; when all three are
        /// filled it gives NONE and false.
        /// </summary>
        public bool TryGetEmptyPosition(out RunnerPositionType type)
        {
            if (string.IsNullOrEmpty(FrontRunnerID))
            {
                type = RunnerPositionType.FRONT;
                return true;
            }

            if (string.IsNullOrEmpty(MidRunnerID))
            {
                type = RunnerPositionType.MID;
                return true;
            }

            if (string.IsNullOrEmpty(TailRunnerID))
            {
                type = RunnerPositionType.TAIL;
                return true;
            }

            type = RunnerPositionType.NONE;
            return false;
        }
        /// <summary>
        /// Only the stored slot ID changes here; the runner model's own position is left alone, and
        /// TrySwapRunnerPosition updates the models itself after calling this.
        /// </summary>
        public void SetRunnerPosition(RunnerPositionType type, string runnerID)
        {
            if (type == RunnerPositionType.NONE) return;
            
            if (type == RunnerPositionType.FRONT)
            {
                FrontRunnerID = runnerID;
            }
            else if (type == RunnerPositionType.MID)
            {
                MidRunnerID = runnerID;
            }
            else if (type == RunnerPositionType.TAIL)
            {
                TailRunnerID = runnerID;
            }
        }
        public bool TrySwapRunnerPosition(RunnerPositionType posA, RunnerPositionType posB)
        {
            string runnerIdA = string.Empty;
            string runnerIdB = string.Empty;
            OutGameRunnerModel model = null;
            TryGetRunnerID(posA, out runnerIdA);
            TryGetRunnerID(posB, out runnerIdB);

            // Swapping fails only when both slots are empty; when one is empty, the runner moves
            // and leaves the other slot empty, so front "a" with tail empty, swapped FRONT/TAIL,
            // gives front "" and tail "a".
            if (string.IsNullOrEmpty(runnerIdA) && string.IsNullOrEmpty(runnerIdB))
                return false;

            SetRunnerPosition(posA, runnerIdB);
            SetRunnerPosition(posB, runnerIdA);

            // Each model gets the position its ID moved to; an empty ID finds no model, so only
            // the runner that actually moved is updated.
            if (_runnerIDModelDict.TryGetValue(runnerIdA, out model))
            {
                model.SetRunnerPosition(posB);
            }

            if (_runnerIDModelDict.TryGetValue(runnerIdB, out model))
            {
                model.SetRunnerPosition(posA);
            }

            return true;
        }
        /// <summary>
        /// Index 0, 1 and 2 map to front, mid and tail; any other index is ignored silently.
        /// </summary>
        public void SetRunnerPositionByIndex(int index, string runnerID)
        {
            if (index == 0)
            {
                FrontRunnerID = runnerID;
            }
            else if (index == 1)
            {
                MidRunnerID = runnerID;
            }
            else if (index == 2)
            {
                TailRunnerID = runnerID;
            }
        }
        /// <summary>
        /// The out value is empty for NONE or an unknown type, so the result is false both for an
        /// invalid type and for an empty slot.
        /// </summary>
        public bool TryGetRunnerID(RunnerPositionType type, out string outRunnerID)
        {
            outRunnerID = string.Empty;
            if (type == RunnerPositionType.FRONT)
            {
                outRunnerID = FrontRunnerID;
            }
            else if (type == RunnerPositionType.MID)
            {
                outRunnerID = MidRunnerID;
            }
            else if (type == RunnerPositionType.TAIL)
            {
                outRunnerID = TailRunnerID;
            }

            return !string.IsNullOrEmpty(outRunnerID);
        }
        public bool TryGetRunnerIDByIndex(int index, out string outRunnerID)
        {
            outRunnerID = string.Empty;

            if (index == 0)
            {
                outRunnerID = FrontRunnerID;
            }
            else if(index == 1)
            {
                outRunnerID = MidRunnerID;
            }
            else if (index == 2)
            {
                outRunnerID = TailRunnerID;
            }

            return !string.IsNullOrEmpty(outRunnerID);
        }
        /// <summary>
        /// Slots are compared in front, mid, tail order, so an empty runnerID matches the first
        /// slot whose ID is also empty.
        /// </summary>
        public bool TryCheckTeamPosition(string runnerID, out RunnerPositionType positionType)
        {
            if (FrontRunnerID == runnerID)
            {
                positionType = RunnerPositionType.FRONT;
                return true;
            }

            if (MidRunnerID == runnerID)
            {
                positionType = RunnerPositionType.MID;
                return true;
            }

            if (TailRunnerID == runnerID)
            {
                positionType = RunnerPositionType.TAIL;
                return true;
            }

            positionType = RunnerPositionType.NONE;
            return false;
        }

        /// <summary>
        /// Nothing is set up on awake; the game data stays uninitialized until LoadUserPossession
        /// runs.
        /// </summary>
        protected override void _OnAwake()
        {
        }
        public int GetGameAP(RunGameMode mode, bool isPurchased)
        {
            if (!_gameData.IsInit) return 0;
            return _gameData.GetAP(mode, isPurchased);
        }
        /// <summary>
        /// -1 separates uninitialized data from a real count of zero completed missions.
        /// </summary>
        public int GetCompleteMissionCount()
        {
            if (!_gameData.IsInit) return -1;
            return _gameData.CompleteMissionCount;
        }
        /// <summary>
        /// Runs at most once per initialization, because the early return stops a second load from
        /// replacing data already in memory.
        /// </summary>
        public void LoadUserPossession()
        {
            if (_gameData.IsInit) return;

            GPGSDataProto proto = null;
            // A string saved locally by _SaveDataToFile takes priority; the game service proto is
            // used only when no local save exists.
            string localDataString = CryptoPlayerPrefs.GetString("local_proto_pref_key", string.Empty);

            // Without a local save, the lineup is reset to three fixed default runner IDs, even
            // when the game service has no proto to supply.
            if(string.IsNullOrEmpty(localDataString))
            {
                GameServiceSupervisor gpgsSupervisor;
                if (StaticSingleton<GameServiceSupervisor>.TryGetInstance(out gpgsSupervisor))
                {
                    proto = gpgsSupervisor.GPGSDataProto;
                }

                FrontRunnerID = "runner_001_kael";
                MidRunnerID = "runner_004_allena";
                TailRunnerID = "hero_025_markers";
            }
            else
            {
                // The stored lineup slots are left as they are on this path, because they are kept
                // separately in PlayerPrefs.
                proto = GPGSDataProto.Unmarshall(localDataString);
            }

            // With no proto the method returns before InitByProto, so IsInit stays false and a
            // later call can try again.
            if (proto == null) return;

            _gameData.InitByProto(proto);

            // 첫 실행시 인게임 화폐
            if (!CryptoPlayerPrefs.HasKey("latest_access_time"))
            {
                // Only _SaveApChargeState writes latest_access_time, so its absence means no
                // pause, quit or resume has saved state yet; each mode then gets 5 free AP on top
                // of what the proto holds.
                _gameData.AddAP(RunGameMode.NORMAL, false, 5);
                _gameData.AddAP(RunGameMode.INFINITE, false, 5);
            }

            // Models may not exist yet at this point; _RefreshRunnerModels then loops over an
            // empty dictionary, and its slot cleanup is blocked by the ContainsKey checks.
            _RefreshRunnerModels();
            _MakeAccountModel();
        }
        /// <summary>
        /// Negative amounts are refused; zero succeeds without saving or notifying, while any real
        /// spend saves and then fires the possession event.
        /// </summary>
        public bool TryUseGameMoney(int useMoney)
        {
            if (!_gameData.IsInit) return false;
            if (useMoney < 0) return false;
            if (useMoney == 0) return true;

            if (!_gameData.TryUseMoney(useMoney))
                return false;

            _SaveDataToFile();

            if (_onChangedPossession != null)
                _onChangedPossession();

            return true;
        }
        /// <summary>
        /// Amounts of zero or less are ignored, so no save or event happens.
        /// </summary>
        public void AddGameMoney(int money)
        {
            if (!_gameData.IsInit) return;
            if (money <= 0) return;

            _gameData.AddMoney(money);
            _SaveDataToFile();

            if (_onChangedPossession != null)
                _onChangedPossession();
        }

        /// <summary>
        /// isPurchased decides which of _gameData.AddCash's two arguments receives the amount; the
        /// other gets 0.
        /// </summary>
        public void AddCash(int cash, bool isPurchased = false)
        {
            if (!_gameData.IsInit) return;

            if (isPurchased)
                _gameData.AddCash(0, cash);
            else
                _gameData.AddCash(cash, 0);

            _SaveDataToFile();

            if (_onChangedPossession != null)
                _onChangedPossession();
        }
        /// <summary>
        /// Whether the amount can be spent is left to _gameData.TryUseCash; on success, the save
        /// and event follow as with game money.
        /// </summary>
        public bool TryUseCash(int useCash)
        {
            if (!_gameData.IsInit) return false;
            if (!_gameData.TryUseCash(useCash))
                return false;

            _SaveDataToFile();

            if (_onChangedPossession != null)
                _onChangedPossession();

            return true;
        }
        public bool TryUseNormalAP()
        {
            // Free AP is read before spending so the event can report which pool was charged: if
            // free AP was above zero the event reports (-1, 0), otherwise (0, -1).
            int freeCount = _gameData.GetAP(RunGameMode.NORMAL, false);
            bool unFreeCount = true;
            if (freeCount > 0)
                unFreeCount = false;

            if (!_gameData.TryUseNormalAP())
                return false;

            // A negative countdown restarts at 1800 seconds, so the next free point is a full 30
            // minutes after this spend.
            if (_apChargeRemain < 0)
            {
                _apChargeRemain = 30 * 60;
            }

            _SaveDataToFile();

            if (_onApChanged != null)
            {
                if (unFreeCount)
                    _onApChanged(0, -1);
                else
                    _onApChanged(-1, 0);
            }

            return true;
        }
        /// <summary>
        /// Negative amounts are ignored; zero is accepted and still saves and notifies.
        /// </summary>
        public void AddNormalAP(int ap, bool isPurchased)
        {
            if (ap < 0)
                return;
            _gameData.AddAP(RunGameMode.NORMAL, isPurchased, ap);

            // The timer is reset when free AP lands on exactly 5; for example, free 4 plus 1 gives
            // 5, and the countdown restarts at 1800.
            if( _gameData.GetAP(RunGameMode.NORMAL, false) == 5)
            {
                _apChargeRemain = 30 * 60;
            }
        
            _SaveDataToFile();

            if (_onApChanged != null)
            {
                if (isPurchased)
                    _onApChanged(0, ap);
                else
                    _onApChanged(ap, 0);
            }
        }
        /// <summary>
        /// Follows the same free-versus-purchased reporting as TryUseNormalAP, but restarts the
        /// infinite countdown to the next 06:00.
        /// </summary>
        public bool TryUseInfiniteAP()
        {
            int freeCount = _gameData.GetAP(RunGameMode.INFINITE, false);
            bool unFreeCount = true;
            if (freeCount > 0)
                unFreeCount = false;

            if (!_gameData.TryUseInfiniteModeAP())
                return false;

            DateTime curDateTime = DateTime.Now;
            DateTime newDateTime = DateTime.Now.Date.AddHours(6);

            // If today's 06:00 has already passed, tomorrow's is used: at 22:00 the target becomes
            // tomorrow 06:00, 8 h = 28800 s, and at 05:00 it stays today, 3600 s.
            if (newDateTime.Subtract(curDateTime).TotalMilliseconds < 0)
                newDateTime = newDateTime.AddDays(1);

            double totalSecond = newDateTime.Subtract(curDateTime).TotalSeconds;

            _infiniteModeApChargeRemain = (float)totalSecond;

            _SaveDataToFile();

            if (_onInfiniteModeApChanged != null)
            {
                if (unFreeCount)
                    _onInfiniteModeApChanged(0, -1);
                else
                    _onInfiniteModeApChanged(-1, 0);
            }

            return true;
        }
        /// <summary>
        /// The amount is passed on without a range check; isPurchased only chooses which event
        /// argument carries it.
        /// </summary>
        public void AddInfiniteAP(int ap, bool isPurchased)
        {
            if (!_gameData.IsInit) return;

            _gameData.AddAP(RunGameMode.INFINITE, isPurchased, ap);
            _SaveDataToFile();

            if (_onInfiniteModeApChanged != null)
            {
                if (isPurchased)
                    _onInfiniteModeApChanged(0, ap);
                else
                    _onInfiniteModeApChanged(ap, 0);
            }
        }
        public bool IsUnlockedRunner(string runnerID)
        {
            if (!_gameData.IsInit) return false;
            return _gameData.IsUnlockedRunner(runnerID);
        }
        public bool IsRentalOpenedRunner(string runnerID)
        {
            if (!_gameData.IsInit) return false;
            return _gameData.IsRentOpenedRunner(runnerID);
        }
        /// <summary>
        /// Uses CanUseRentRunner rather than the opened flag; CheckIsStartRunGameRunners relies on
        /// this check, while the lineup cleanup in _RefreshRunnerModels uses IsRentalOpenedRunner.
        /// </summary>
        public bool IsRentalRunner(string runnerID)
        {
            if (!_gameData.IsInit) return false;
            return _gameData.CanUseRentRunner(runnerID);
        }
        /// <summary>
        /// Result codes reach onResult in a fixed order: not initialized, then insufficient money,
        /// then success.
        /// </summary>
        public bool TryGachaStat(System.Action<PURCHASE_RESULT> onResult = null)
        {
            if (!_gameData.IsInit)
            {
                if (onResult != null)
                    onResult(PURCHASE_RESULT.NOT_INITIALIZE_GAME_DATA);

                return false;
            }

            // The fixed price of 1000 goes through TryUseGameMoney, which already saves and fires
            // the possession event; within this method, deducting money is the only change to the
            // game data.
            if(!this.TryUseGameMoney(1000))
            {
                if (onResult != null)
                    onResult(PURCHASE_RESULT.INSUFFICIENT_MONEY);

                return false;
            }

            _SaveDataToFile();

            if (onResult != null)
                onResult(PURCHASE_RESULT.SUCCEED);

            return true;
        }
        /// <summary>
        /// Checks run in order: initialized, known runner, not already unlocked, not already
        /// opened. Game money is spent only after all of them pass, so a failed check costs
        /// nothing.
        /// </summary>
        public bool TryOpenRentalRunner(string runnerID, System.Action<PURCHASE_RESULT> onResult = null)
        {
            if (!_gameData.IsInit)
            {
                if (onResult != null)
                    onResult(PURCHASE_RESULT.NOT_INITIALIZE_GAME_DATA);

                return false;
            }

            OutGameRunnerModel model;
            if (!_runnerIDModelDict.TryGetValue(runnerID, out model))
            {
                if (onResult != null)
                    onResult(PURCHASE_RESULT.INVALID_RUNNER_ID);

                return false;
            }

            if (this.IsUnlockedRunner(runnerID))
            {
                if (onResult != null)
                    onResult(PURCHASE_RESULT.ALREADY_UNLOCKED_RUNNER);

                return false;
            }

            if (this.IsRentalOpenedRunner(runnerID))
            {
                if (onResult != null)
                    onResult(PURCHASE_RESULT.ALREADY_OPEN_RUNNER);

                return false;
            }

            // The price comes from the model's RentalOpenPrice; if the money can't be spent, the
            // method stops before any rental is recorded.
            if (!this.TryUseGameMoney(model.RentalOpenPrice))
            {
                if (onResult != null)
                    onResult(PURCHASE_RESULT.INSUFFICIENT_MONEY);

                return false;
            }

            // hard code
            _gameData.AddRentRunner(runnerID, 10);
            // The refresh marks the model as rental-opened and copies the new rental count from
            // the game data.
            _RefreshRunnerModels();

            _SaveDataToFile();

            if (onResult != null)
                onResult(PURCHASE_RESULT.SUCCEED);

            return true;
        }
        /// <summary>
        /// Adds rental uses to a runner that is already rental-opened. With isPurchased, cash equal
        /// to RentalPrice is charged whatever count is, and the spend is logged to analytics; with
        /// isPurchased false, the uses are added at no cost.
        /// </summary>
        public bool TryAddRentCountRunner(string runnerID, int count, System.Action<PURCHASE_RESULT> onResult = null
            , bool isPurchased = true)
        {
            if (!_gameData.IsInit)
            {
                if (onResult != null)
                    onResult(PURCHASE_RESULT.NOT_INITIALIZE_GAME_DATA);

                return false;
            }

            OutGameRunnerModel model;
            if (!_runnerIDModelDict.TryGetValue(runnerID, out model))
            {
                if (onResult != null)
                    onResult(PURCHASE_RESULT.INVALID_RUNNER_ID);

                return false;
            }

            if (IsUnlockedRunner(runnerID))
            {
                if (onResult != null)
                    onResult(PURCHASE_RESULT.ALREADY_UNLOCKED_RUNNER);

                return false;
            }

            if (!IsRentalOpenedRunner(runnerID))
            {
                if (onResult != null)
                    onResult(PURCHASE_RESULT.ALREADY_UNLOCKED_RUNNER);

                return false;
            }

            // IsMaxRental is read from the model, so it reflects the last _RefreshRunnerModels
            // rather than the game data directly.
            if (model.IsMaxRental)
            {
                if (onResult != null)
                    onResult(PURCHASE_RESULT.ALREADY_MAX_RENTAL);

                return false;
            }

            if (isPurchased)
            {
                if (!this.TryUseCash(model.RentalPrice))
                {
                    if (onResult != null)
                        onResult(PURCHASE_RESULT.INSUFFICIENT_CASH);

                    return false;
                }

                GoogleAnalyticsSupervisor.Instance.UseCash("rent", runnerID, model.RentalPrice);
            }


            // Cash is charged before the count is added; if saving or refreshing later fails, the
            // charge has already been made.
            _gameData.AddRentRunner(runnerID, count);
            _RefreshRunnerModels();

            _SaveDataToFile();


            if (onResult != null)
                onResult(PURCHASE_RESULT.SUCCEED);

            return true;
        }
        /// <summary>
        /// Consumes one rental use. When exactly one use is left, this branch refreshes the models
        /// before consuming and then sets the model's count to 0 directly, returning true.
        /// </summary>
        public bool TryUseRentRunner(string runnerID)
        {
            if (!_gameData.IsInit)
                return false;

            int count = _gameData.GetRentCount(runnerID);
            // This branch saves and returns true without checking what TryRentRunner returned.
            if(count == 1)
            {
                _RefreshRunnerModels();

                _gameData.TryRentRunner(runnerID);

                OutGameRunnerModel model;
                if(_runnerIDModelDict.TryGetValue(runnerID, out model))
                {
                    model.SetRentalCount(0);
                }

                _SaveDataToFile();

                return true;
            }

            // For any count other than 1, the game data decides whether a use can be taken, and
            // the models are refreshed after the change.
            if (!_gameData.TryRentRunner(runnerID))
                return false;

            _RefreshRunnerModels();

            _SaveDataToFile();

            return true;
        }
        /// <summary>
        /// Unlocks a runner for good by spending cash equal to UnlockPrice. After saving, it
        /// requests two achievements from the game service: the first-unlock one on every success,
        /// and the all-runners one when every known runner is unlocked.
        /// </summary>
        public bool TryCachingUnlockRunner(string runnerID, System.Action<PURCHASE_RESULT> onResult = null)
        {
            if (!_gameData.IsInit)
            {
                if (onResult != null)
                    onResult(PURCHASE_RESULT.NOT_INITIALIZE_GAME_DATA);

                return false;
            }

            OutGameRunnerModel model;
            if (!_runnerIDModelDict.TryGetValue(runnerID, out model))
            {
                if (onResult != null)
                    onResult(PURCHASE_RESULT.INVALID_RUNNER_ID);

                return false;
            }

            if (IsUnlockedRunner(runnerID))
            {
                if (onResult != null)
                    onResult(PURCHASE_RESULT.ALREADY_UNLOCKED_RUNNER);

                return false;
            }

            if (!this.TryUseCash(model.UnlockPrice))
            {
                if (onResult != null)
                    onResult(PURCHASE_RESULT.INSUFFICIENT_CASH);

                return false;
            }

            GoogleAnalyticsSupervisor.Instance.UseCash("runner", runnerID, model.UnlockPrice);

            // Unlocking is recorded in the game data first; the refresh then marks the model
            // unlocked and stops treating it as a rental.
            _gameData.AddUnlockRunnerID(runnerID);
            _RefreshRunnerModels();

            _SaveDataToFile();


            // 첫 번 연습 
            StaticSingleton<GameServiceSupervisor>.Instance.UnlockAchievement("YOUR_FIRST_UNLOCK_ACHIEVEMENT_ID", null);

            // The keys are every runner loaded from the table; the loop stops at the first one
            // still locked, so the second achievement is requested only when all of them are
            // unlocked.
            var keys = _runnerIDModelDict.Keys;
            var check = true;

            foreach (var key in keys)
            {
                if (!IsUnlockedRunner(key))
                {
                    check = false;
                    break;
                }
            }

            // 대세 출근이오
            if (check)
            {
                StaticSingleton<GameServiceSupervisor>.Instance.UnlockAchievement("YOUR_ALL_RUNNERS_ACHIEVEMENT_ID", null);
            }


            if (onResult != null)
                onResult(PURCHASE_RESULT.SUCCEED);

            return true;
        }

        /// <summary>
        /// Each call adds one to the completed count and saves; the count is what
        /// GetCompleteMissionCount returns.
        /// </summary>
        public void AddCompleteMissionID(string missionID)
        {
            _gameData.AddCompleteMissionCount();
            _SaveDataToFile();
        }

        private void _SaveDataToFile()
        {
            // Before initialization nothing is written, so an empty in-memory state never replaces
            // the string that LoadUserPossession reads under the same key.
            if (!_gameData.IsInit) return;

            string localDataString = GPGSDataProto.ConvertToString(_gameData);
            CryptoPlayerPrefs.SetString("local_proto_pref_key", localDataString);
        }

        /// <summary>
        /// Pushes the in-memory data to the game service; onResult gets false at once when the
        /// service has no instance or is not signed in, and otherwise whatever SaveDataProto
        /// reports.
        /// </summary>
        public void CommitCachedDataBundle(System.Action<bool> onResult = null)
        {
            GameServiceSupervisor gameService;

            if(!StaticSingleton<GameServiceSupervisor>.TryGetInstance(out gameService))
            {
                if (onResult != null)
                    onResult(false);

                return;
            }

            if(!gameService.Authenticated)
            {
                if (onResult != null)
                    onResult(false);

                return;
            }

            gameService.SaveDataProto(_gameData, (bool result) =>
            {
                if (onResult != null)
                    onResult(result);

            });
        }

        public AccountModel AccountModel
        {
            get
            {
                return _accountModel;
            }
        }
        private void _MakeAccountModel()
        {
            GameServiceSupervisor gameService = StaticSingleton<GameServiceSupervisor>.Instance;
            // The account model is created only once and only when signed in; within this class,
            // LoadUserPossession is the only caller, so signing in later leaves AccountModel null.
            if (gameService.Authenticated && _accountModel == null)
            {
                _accountModel = new AccountModel(gameService.LocalUser, _gameData.AccountLevel, _gameData.AccountExp);
            }
        }

        /// <summary>
        /// Ignores non-positive amounts, uninitialized data and a missing account model.
        /// </summary>
        public void AddAccountExp(float deltaExp)
        {
            if (deltaExp <= 0f) return;
            if (!_gameData.IsInit) return;
            if (_accountModel == null) return;

            int newLevel = 0;
            float newExp = 0f;
            // Level-up math happens inside AccountModel.AddExp; the resulting level and leftover
            // exp are then written to the game data and saved.
            _accountModel.AddExp(deltaExp, out newLevel, out newExp);

            _gameData.SetAccountLevel(newLevel, newExp);
            _SaveDataToFile();
        }
        /// <summary>
        /// Runs every frame: the game data's own Update first, then the two AP countdowns.
        /// </summary>
        private void Update()
        {
            _gameData.Update();
            _UpdateActionPointCharge();
        }

        private void _UpdateActionPointCharge()
        {
            if (GetGameAP(RunGameMode.NORMAL, false) < 5)
            {
                // Normal AP counts down only while free normal AP is below 5; the update event
                // also fires every frame during that time.
                _apChargeRemain -= Time.deltaTime;

                // 30분이 지났다면
                if (_apChargeRemain < 0)
                {
                    // AddNormalAP may already reset the timer when the point brings free AP to 5;
                    // the next line resets it to 1800 in every case. For example, free 3,
                    // remaining 0.01 s and deltaTime 0.02 s give -0.01, then AP 4 and 1800 s.
                    AddNormalAP(1, false);
                    _apChargeRemain = 30 * 60;
                }

                if(_onApChargeTimeUpdated != null)
                {
                    _onApChargeTimeUpdated(_apChargeRemain);
                }

            }

            // Infinite AP counts down only while free infinite AP is below 5; it refills five at a
            // time rather than one.
            if (GetGameAP(RunGameMode.INFINITE, false) < 5)
            {
                _infiniteModeApChargeRemain -= Time.deltaTime;

                // 일정 시간이 지났다면
                if (_infiniteModeApChargeRemain < 0)
                {
                    // After the refill of 5, the countdown is set to the seconds until the next
                    // 06:00 with the same rollover as TryUseInfiniteAP.
                    AddInfiniteAP(5, false);

                    DateTime curDateTime = DateTime.Now;
                    DateTime newDateTime = DateTime.Now.Date.AddHours(6);

                    if (newDateTime.Subtract(curDateTime).TotalMilliseconds < 0)
                        newDateTime = newDateTime.AddDays(1);

                    double totalSecond = newDateTime.Subtract(curDateTime).TotalSeconds;

                    _infiniteModeApChargeRemain = (float)totalSecond;
                }

                if (_onInfiniteApChargeTimeUpdated != null)
                {
                    _onInfiniteApChargeTimeUpdated(_infiniteModeApChargeRemain);
                }

            }
        }

        /// <summary>
        /// Handlers accumulate with +=, so registering the same handler twice makes it run twice
        /// per change.
        /// </summary>
        public void SetChangedPossession(PossessionChanged onChanged)
        {
            _onChangedPossession += onChanged;
        }
        public void AddOnNormalModeApChanged(ApCharged onApChanged)
        {
            _onApChanged += onApChanged;
        }
        public void AddOnInfiniteModeApChanged(ApCharged onApChanged)
        {
            _onInfiniteModeApChanged += onApChanged;
        }
        public void AddOnChargeTimeUpdated(ApChargeTimeUpdated onApChargeTimeUpdated)
        {
            _onApChargeTimeUpdated += onApChargeTimeUpdated;
        }
        public void AddOnInfiniteApChargeTimeUpdated(ApChargeTimeUpdated onApChargeTimeUpdated)
        {
            _onInfiniteApChargeTimeUpdated += onApChargeTimeUpdated;
        }

        public void RemoveOnNormalModeApChanged(ApCharged onApChanged)
        {
            _onApChanged -= onApChanged;
        }
        public void RemoveOnInfiniteModeApChanged(ApCharged onApChanged)
        {
            _onInfiniteModeApChanged -= onApChanged;
        }
        public void RemoveOnChargeTimeUpdated(ApChargeTimeUpdated onApChargeTimeUpdated)
        {
            _onApChargeTimeUpdated -= onApChargeTimeUpdated;
        }
        public void RemoveOnInfiniteApChargeTimeUpdated(ApChargeTimeUpdated onApChargeTimeUpdated)
        {
            _onInfiniteApChargeTimeUpdated -= onApChargeTimeUpdated;
        }

        /// <summary>
        /// Pausing saves the timers and the current time and schedules reminders; resuming cancels
        /// those reminders and credits the AP earned while away.
        /// </summary>
        void OnApplicationPause(bool isPause)
        {
            if(isPause)
            {
                _ScheduleNotifications();
                _SaveApChargeState();
            }
            else
            {
                _CancelNotifications();
                this.LoadWaitingChargedAP();
            }
        }

        /// <summary>
        /// On quit the state is saved before the reminders are scheduled; the next start's resume
        /// path relies on the saved timestamp.
        /// </summary>
        void OnApplicationQuit()
        {
            _SaveApChargeState();
            _ScheduleNotifications();
        }

        private void _SaveApChargeState()
        {
            // The current time is stored via ToBinary so LoadWaitingChargedAP can rebuild the same
            // DateTime with FromBinary.
            long stateObj = DateTime.Now.ToBinary();

            CryptoPlayerPrefs.SetFloat("prev_inf_ap_remain_time", _infiniteModeApChargeRemain);
            CryptoPlayerPrefs.SetFloat("prev_remain_time", _apChargeRemain);
            CryptoPlayerPrefs.SetLong("latest_access_time", stateObj);
        }

        /// <summary>
        /// Catches up both AP timers for the time elapsed since latest_access_time, using the
        /// countdowns saved alongside it.
        /// </summary>
        public void LoadWaitingChargedAP()
        {

            int currentNormalAP = GetGameAP(RunGameMode.NORMAL, false);
            int currentInfiniteAP = GetGameAP(RunGameMode.INFINITE, false);

            // When no timestamp was ever saved, the default 0 becomes DateTime.FromBinary(0), the
            // earliest possible date.
            long stateObj = CryptoPlayerPrefs.GetLong("latest_access_time", 0);
            DateTime accessTime = DateTime.FromBinary(stateObj);

            if (currentNormalAP < 5)
            {
                int chargeableAP = 0;
                // The first point needs only the countdown that was left at pause time; each later
                // point needs a full 1800 s.
                float prevRemainTime = CryptoPlayerPrefs.GetFloat("prev_remain_time");
                double diff = DateTime.Now.Subtract(accessTime).TotalSeconds;

                // Example: 600 s were left and 4000 s passed, so this step grants 1 and diff drops
                // to 3400; the loop then grants 1 more and leaves 1600.
                if (diff > prevRemainTime)
                {
                    chargeableAP++;
                    diff -= prevRemainTime;
                }

                // The loop counts every full 30 minutes left over; a remainder of exactly 1800 s
                // is not counted, because the comparison is strict.
                if (diff > (30 * 60))
                {
                    for (; diff > (30 * 60); diff -= (30 * 60))
                    {
                        chargeableAP++;
                    }
                }

                // Continuing the example, 2 AP are added and the countdown becomes 1800 - 1600 =
                // 200 s; with only 300 s elapsed and no point earned, it becomes 600 - 300 = 300
                // s.
                if (chargeableAP > 0)
                {
                    AddNormalAP(chargeableAP, false);
                    _apChargeRemain = 30 * 60 - (float)diff;
                }

                else
                    _apChargeRemain = prevRemainTime - (float)diff;
            }

            if (currentInfiniteAP < 5)
            {
                // INFINITE AP refills to 5 when the last save was before the most recent 06:00.
                // Example: saved yesterday 22:00, resumed today 08:00 gives a refill; saved today
                // 07:00 gives none.
                DateTime newDateTime = DateTime.Now.Date.AddHours(6);
                if (newDateTime > DateTime.Now)
                    newDateTime = newDateTime.AddDays(-1);
                if (newDateTime.Subtract(accessTime).TotalMilliseconds > 0)
                {
                    AddInfiniteAP(5, false);
                }

                // At this point newDateTime is the last 06:00 that has passed, so one day is added
                // to get the next one; at 08:00 that is tomorrow 06:00, 22 h = 79200 s.
                DateTime curDateTime = DateTime.Now;

                if (newDateTime.Subtract(curDateTime).TotalMilliseconds < 0)
                    newDateTime = newDateTime.AddDays(1);

                double totalSecond = newDateTime.Subtract(curDateTime).TotalSeconds;

                _infiniteModeApChargeRemain = (float)totalSecond;
            }

            // The recomputed countdowns and the resume time are saved so the stored state matches
            // what was just applied.
            _SaveApChargeState();
        }

        /// <summary>
        /// Schedules three daily reminders for the next 09:00, 12:00 and 18:00, plus one three days
        /// from now; paused at 13:00, the 09:00 and 12:00 reminders move to tomorrow while 18:00
        /// stays today.
        /// </summary>
        private void _ScheduleNotifications()
        {
            DateTime today = DateTime.Today;

            DateTime nineAM = today.AddHours(9.0);
            DateTime noon = today.AddHours(12.0);
            DateTime sixPM = today.AddHours(18.0);

            // A time already in the past moves to the same hour tomorrow, so every scheduled time
            // lies in the future.
            if (nineAM.CompareTo(DateTime.Now) < 0)
                nineAM = nineAM.AddDays(1.0);

            if (noon.CompareTo(DateTime.Now) < 0)
                noon = noon.AddDays(1.0);

            if (sixPM.CompareTo(DateTime.Now) < 0)
                sixPM = sixPM.AddDays(1.0);

            // IDs 5002 to 5005 must match the ones _CancelNotifications cancels, or a resume would
            // leave reminders pending.
            DeviceNotification.ScheduleNotification(5002, StringHelper.GetText("Notification.OnTime09"), nineAM);
            DeviceNotification.ScheduleNotification(5003, StringHelper.GetText("Notification.OnTime12"), noon);
            DeviceNotification.ScheduleNotification(5004, StringHelper.GetText("Notification.OnTime18"), sixPM);
            DeviceNotification.ScheduleNotification(5005, StringHelper.GetText("Notification.DormancyUser"), System.DateTime.Now.AddDays(3));
        }

        /// <summary>
        /// Cancels the same four IDs that _ScheduleNotifications uses, so resuming drops all
        /// pending reminders from this class.
        /// </summary>
        private void _CancelNotifications()
        {
            DeviceNotification.Cancel(5002);
            DeviceNotification.Cancel(5003);
            DeviceNotification.Cancel(5004);
            DeviceNotification.Cancel(5005);
        }

        public void MakeOutGameRunnerModels()
        {
            // Builds the models only once; a second call returns early, so table changes after
            // that are not picked up.
            if (_runnerIDModelDict.Count != 0) return;

            RunnerTable table = StaticSingleton<RunGameTableManager>.Instance.RunnerTable;
            RunnerProto[] protos = table.GetAllRunnerProt();

            for (int i = 0; i < protos.Length; ++i)
            {
                OutGameRunnerModel model = new OutGameRunnerModel(protos[i]);
                // Dictionary.Add throws on a duplicate key, so two table entries with the same
                // RunnerID would stop the build partway through.
                _runnerIDModelDict.Add(model.RunnerID, model);
            }

            _RefreshRunnerModels();
        }

        /// <summary>
        /// Refreshes first so unlock and rental flags are current, then returns a new list; its
        /// order follows the dictionary's enumeration.
        /// </summary>
        public List<OutGameRunnerModel> GetAllOutGameRunners()
        {
            _RefreshRunnerModels();

            List<OutGameRunnerModel> models = new List<OutGameRunnerModel>();
            foreach (var model in _runnerIDModelDict.Values)
            {
                models.Add(model);
            }
            return models;
        }
        /// <summary>
        /// Copies unlock and rental status from the game data onto each model, then clears any
        /// lineup slot whose runner can no longer be used.
        /// </summary>
        private void _RefreshRunnerModels()
        {
            foreach (OutGameRunnerModel model in _runnerIDModelDict.Values)
            {
                // 가격이 0인러너같은 경우는 디폴트 해금
                if (!IsUnlockedRunner(model.RunnerID) && model.UnlockPrice <= 0 && _gameData.IsInit)
                {
                    // This adds the runner to the game data only; the write is saved by whichever
                    // caller saves next.
                    _gameData.AddUnlockRunnerID(model.RunnerID);
                }

                if (IsUnlockedRunner(model.RunnerID))
                {
                    model.SetUnlockState(true);
                }
                else
                {
                    model.SetUnlockState(false);

                    // The rental count is updated only for rental-opened runners; for others, only
                    // the opened flag is set to false.
                    if (IsRentalOpenedRunner(model.RunnerID))
                    {
                        model.SetRentalOpened(true);
                        int count = _gameData.GetRentCount(model.RunnerID);
                        model.SetRentalCount(count);
                    }
                    else
                    {
                        model.SetRentalOpened(false);
                    }
                }
            }

            // UI 정리
            if (!IsUnlockedRunner(FrontRunnerID) && !IsRentalOpenedRunner(FrontRunnerID))
            {
                // A slot is cleared only when its runner is a known model that is neither unlocked
                // nor rental-opened; IDs that are not in the table stay in the slot. Clearing goes
                // through the setter, so the empty value is persisted too.
                if (_runnerIDModelDict.ContainsKey(FrontRunnerID))
                {
                    _runnerIDModelDict[FrontRunnerID].SetRunnerPosition(RunnerPositionType.NONE);
                    FrontRunnerID = string.Empty;
                }
            }

            if (!IsUnlockedRunner(MidRunnerID) && !IsRentalOpenedRunner(MidRunnerID))
            {
                if (_runnerIDModelDict.ContainsKey(MidRunnerID))
                {
                    _runnerIDModelDict[MidRunnerID].SetRunnerPosition(RunnerPositionType.NONE);
                    MidRunnerID = string.Empty;
                }
            }

            if (!IsUnlockedRunner(TailRunnerID) && !IsRentalOpenedRunner(TailRunnerID))
            {
                if (_runnerIDModelDict.ContainsKey(TailRunnerID))
                {
                    _runnerIDModelDict[TailRunnerID].SetRunnerPosition(RunnerPositionType.NONE);
                    TailRunnerID = string.Empty;
                }
            }
        }

        /// <summary>
        /// Returns false when any slotted runner that the table knows is neither unlocked nor
        /// usable as a rental right now; empty or unknown slot IDs do not block a start.
        /// </summary>
        public bool CheckIsStartRunGameRunners()
        {
            if (!IsUnlockedRunner(FrontRunnerID) && !IsRentalRunner(FrontRunnerID))
            {
                if (_runnerIDModelDict.ContainsKey(FrontRunnerID))
                {
                    return false;
                }
            }

            if (!IsUnlockedRunner(MidRunnerID) && !IsRentalRunner(MidRunnerID))
            {
                if (_runnerIDModelDict.ContainsKey(MidRunnerID))
                {
                    return false;
                }
            }

            if (!IsUnlockedRunner(TailRunnerID) && !IsRentalRunner(TailRunnerID))
            {
                if (_runnerIDModelDict.ContainsKey(TailRunnerID))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
