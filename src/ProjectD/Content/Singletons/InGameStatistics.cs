/*
 * Holds the state of one run: mode, stage, score, money, best score, finish flags and score
 * bonuses. It also keeps extra counters for deaths, attack types, and per-stage and whole-run
 * enemy counts. Initialize resets these for a new run, then BindInGameModels attaches the
 * experience and distance models read by AddExp, GetStatRatio and RunDistance, which return
 * defaults while unbound. Score, best-score, money and experience changes go to subscribers
 * through delegates. At the end, SetGameFinish fixes the finish state, CalculateFinalScore adds
 * the bonuses, and ReportIngameStatistics sends results to leaderboards.
 */
using System.Collections.Generic;
using UnityEngine;


using Telreto.ProjectD.Content;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Content.Interfaces;
using Telreto.ProjectD.Content.Configs;
using Telreto.ProjectD.Content.Supervisor;

namespace Telreto.ProjectD.Content.Singletons
{
    public class InGameStatistics : StaticSingleton<InGameStatistics>
    {
        private RunGameMode _curRunGameMode = RunGameMode.NORMAL;

        private int _curStage = 1;

        private int _curScore = 0;

        private int _curMoney = 0;

        private int _curDist = 0;



        /// <summary>
        /// 베스트 스코어.
        /// </summary>
        private int _bestScore = 0;

        /// <summary>
        /// _isStageFinished gates the bonus terms in CalculateFinalScore. _isStageCleared decides
        /// whether the current stage counts as passed and whether the surviving-runner bonus
        /// applies.
        /// </summary>
        private bool _isStageFinished = false;

        private bool _isStageCleared = false;


        /// <summary>
        /// Both bindings stay null until BindInGameModels, and Initialize clears them again.
        /// </summary>
        private IGameExpBinding _expModelBinding;

        private IRunDistanceBinding _distBinding;


        /// <summary>
        /// Multicast delegates: the Add and Remove methods combine and detach handlers, and each
        /// raise first checks for null.
        /// </summary>
        private ScoreChanged _onScoreChanged;

        private ScoreChanged _onBestScoreChanged;

        private GameMoneyChanged _onMoneyChanged;

        private ExpChanged _onExpChanged;


        /// <summary>
        /// 부가 게임 정보.!!!!!! supplement
        /// </summary>
        private int _runnerDieCount = 0;

        private float _runnerTeamSpeed = 8f;

        /// <summary>
        /// The setter raises anything below 8 to 8. For example, ChangeRunnerSpeed(5) stores 8 and
        /// ChangeRunnerSpeed(12) stores 12.
        /// </summary>
        public float RunnerTeamSpeed
        {
            get { return _runnerTeamSpeed; }

            private set
            {
                // 8 미만은 적용 되지 않는다.
                _runnerTeamSpeed = Mathf.Max(8f, value);
            }
        }


        /// <summary>
        /// Score multipliers taken from the account, or 1 when Initialize gets no account. They are
        /// used by GetDistanceScore, GetRemainRunnerScore and GetStagePassScore.
        /// </summary>
        private int _distanceScoreBonus = 1;

        private int _survivalScoreBonus = 1;

        private int _stageScoreBonus = 1;

        /// <summary>
        /// Stays 1.0 except in infinite mode with an account.
        /// </summary>
        private float _damageMultiplier = 1.0f;




        /// <summary>
        /// Cleared by Initialize and also by ClearStageSupplementStatistics.
        /// </summary>
        private Dictionary<AttackType, int> _attackTypeCount = new Dictionary<AttackType, int>();

        /// <summary>
        /// Keyed by stage number. Entries for _curStage are created on first access.
        /// </summary>
        private Dictionary<int, EnemyStatistics> _stageEnemyStatistics = new Dictionary<int, EnemyStatistics>();

        private EnemyStatistics _totalEnemyStatistics = new EnemyStatistics();


        /// <summary>
        /// 뽑힌 아이템들.
        /// </summary>
        private Dictionary<RunnerStatType, List<PurchaseItemType>> _gachaedItems = new Dictionary<RunnerStatType, List<PurchaseItemType>>();




        #region GET_MAP_PATH


        /// <summary>
        /// Map resources sit under World/Maps; GetMapPath passes GetMapName through here.
        /// </summary>
        private string GET_MAP_PATH(string mapName)
        {
            return string.Format("World/Maps/{0}", mapName);
        }

        #endregion

        /// <summary>
        /// Stage 3 is treated as the last stage.
        /// </summary>
        public bool IsMaxStage
        {
            get { return this._curStage == 3; }
        }

        /// <summary>
        /// True only on stage 2.
        /// </summary>
        public bool IsHurdleActiveStage
        {
            get { return this._curStage == 2; }
        }


        /// <summary>
        /// 주인공 점수.
        /// </summary>
        public int Score
        {
            get { return this._curScore; }
        }

        /// <summary>
        /// 주인공 금액.
        /// </summary>
        public int Money
        {
            get { return this._curMoney; }
        }


        /// <summary>
        /// 베스트 점수를 읽어옴.
        /// </summary>
        public int BestScore
        {
            get { return this._bestScore; }
        }


        /// <summary>
        /// 이동거리.
        /// </summary>
        public float RunDistance
        {
            // Returns 0 until a distance model is bound.
            get
            {
                if (_distBinding == null) {
                    return 0;
                }
                return this._distBinding.RunDistance;
            }
        }

        public float DamageMultiplier
        {
            get { return this._damageMultiplier; }
        }


        /// <summary>
        /// Initialize
        /// </summary>
        [System.Obsolete("삭제 예정")]
        public void Initialize()
        {
            // Same as a normal-mode run with no account, so every bonus is 1.
            Initialize(RunGameMode.NORMAL, null);
        }


        /// <summary>
        /// Initialize
        /// </summary>
        public void Initialize(RunGameMode runGameMode, AccountModel accountModel)
        {
            // Unbinds both models, so BindInGameModels must run again for each run. Best score and
            // drawn items are not reset here.
            this._curRunGameMode = runGameMode;
            this._expModelBinding = null;
            this._distBinding = null;
            this._curScore = 0;
            this._curMoney = 0;
            this._curStage = 1;
            this._isStageFinished = false;
            this._isStageCleared = false;

            // Goes through the clamping setter.
            this.RunnerTeamSpeed = 8.0f;

            this._distanceScoreBonus = accountModel == null ? 1 : accountModel.DistanceBonus;
            this._survivalScoreBonus = accountModel == null ? 1 : accountModel.SurvivalBonus;
            this._stageScoreBonus = accountModel == null ? 1 : accountModel.StagePassBonus;

            this._damageMultiplier = 1.0f;

            // 무한 모드일 경우, 무한 계정 공격력 보정치 부여
            if (accountModel != null && runGameMode.Equals(RunGameMode.INFINITE))
            {
                // Infinite mode with an account replaces the multiplier with the account's
                // infinite attack bonus.
                this._damageMultiplier = (float)accountModel.InfiniteAttackBonus;
            }

            this._ClearAllSupplementStatistics();
        }

        /// <summary>
        /// The experience model receives the drawn-items dictionary held at this moment. expModel
        /// must not be null, because _BindExpModel calls into it.
        /// </summary>
        public void BindInGameModels(IGameExpBinding expModel, IRunDistanceBinding runnerTeamModel)
        {
            this._BindExpModel(expModel);
            this._BindRunnerTeamModel(runnerTeamModel);
        }

        #region BIND_MODEL


        private void _BindExpModel(IGameExpBinding expModel)
        {
            this._expModelBinding = expModel;
            this._expModelBinding.ResetExpItem(_gachaedItems);
        }

        private void _BindRunnerTeamModel(IRunDistanceBinding runnerTeamModel)
        {
            this._distBinding = runnerTeamModel;
        }


        #endregion


        /// <summary>
        /// 새로운 점수 증가를 구독.
        /// </summary>
        public void AddOnScoreChanged(ScoreChanged scoreChanged)
        {
            // Using += on a null delegate just assigns it, so the first subscriber needs no setup.
            this._onScoreChanged += scoreChanged;
        }

        /// <summary>
        /// 점수 증가 구독을 해지.
        /// </summary>
        public void RemoveOnScoreChanged(ScoreChanged scoreChanged)
        {
            this._onScoreChanged -= scoreChanged;
        }


        /// <summary>
        /// 새로운 금액 증가를 구독.
        /// </summary>
        public void AddOnMoneyChanged(GameMoneyChanged moneyChanged)
        {
            this._onMoneyChanged += moneyChanged;
        }

        /// <summary>
        /// 금액 증가 구독을 해지.
        /// </summary>
        public void RemoveOnMoneyChanged(GameMoneyChanged moneyChanged)
        {
            this._onMoneyChanged -= moneyChanged;
        }


        public void AddOnBestScoreChanged(ScoreChanged scoreChanged)
        {
            this._onBestScoreChanged += scoreChanged;
        }

        public void RemoveOnBestScoreChanged(ScoreChanged scoreChanged)
        {
            this._onBestScoreChanged -= scoreChanged;
        }


        /// <summary>
        /// ExpChange를 구독.
        /// </summary>
        public void AddOnExpChanged(ExpChanged expChanged)
        {
            this._onExpChanged += expChanged;
        }

        /// <summary>
        /// ExpChange 구독을 해지.
        /// </summary>
        public void RemoveOnExpChanged(ExpChanged expChanged)
        {
            this._onExpChanged -= expChanged;
        }


        /// <summary>
        /// Returns 0 while no experience model is bound.
        /// </summary>
        public float GetStatRatio(RunnerStatType type)
        {
            if (this._expModelBinding == null) {
                return 0;
            }
            return this._expModelBinding.GetStatValue(type);
        }


        /// <summary>
        /// While unbound, isLevelUp stays false and no event fires. Otherwise the model sets
        /// isLevelUp and an item index, and both go to experience subscribers.
        /// </summary>
        public void AddExp(float expDelta, out bool isLevelUp)
        {
            isLevelUp = false;
            if (this._expModelBinding == null) {
                return;
            }

            int dummyGainItemIndex = 0;

            this._expModelBinding.AddExpDelta(expDelta, out isLevelUp, out dummyGainItemIndex);
            if (this._onExpChanged != null) {
                this._onExpChanged(isLevelUp, dummyGainItemIndex);
            }
        }


        /// <summary>
        /// 팀원 죽음 증가.!!!!! supplement
        /// </summary>
        public void AddRunnerDieCount()
        {
            // Each death lowers the surviving-runner bonus in GetRemainRunnerScore.
            this._runnerDieCount += 1;
        }


        /// <summary>
        /// Attack types that were never counted return 0.
        /// </summary>
        public int GetAttackTypeCount(AttackType attackType)
        {
            int attackedCount = 0;

            if (!this._attackTypeCount.TryGetValue(attackType, out attackedCount)) {
                return 0;
            } else {
                return attackedCount;
            }
        }

        public void UpdateRunnerAttack(AttackType attackType)
        {
            if (!this._attackTypeCount.ContainsKey(attackType))
            {
                this._attackTypeCount.Add(attackType, 0);
            }
            this._attackTypeCount[attackType] += 1;
        }

        #region ENEMY_STATISTICS


        /// <summary>
        /// Reads the entry for _curStage, creating an empty one if needed, so a stage with no
        /// counts returns 0.
        /// </summary>
        public int GetStageEnemyKill(int stageNum)
        {
            if (!this._stageEnemyStatistics.ContainsKey(this._curStage)) {
                this._stageEnemyStatistics.Add(this._curStage, new EnemyStatistics());
            }
            return this._stageEnemyStatistics[this._curStage].KilledEnemyCount();
        }

        public int GetStageEnemyCount(int stageNum)
        {
            if (!this._stageEnemyStatistics.ContainsKey(this._curStage)) {
                this._stageEnemyStatistics.Add(this._curStage, new EnemyStatistics());
            }
            return this._stageEnemyStatistics[this._curStage].TotalEnemyCount();
        }


        /// <summary>
        /// Each kill is counted twice: under the current stage, and in the whole-run total read by
        /// IsAllPerfectCleared.
        /// </summary>
        public void IncreaseEnemyKill(string enemyCategory)
        {
            if (!this._stageEnemyStatistics.ContainsKey(this._curStage)) {
                this._stageEnemyStatistics.Add(this._curStage, new EnemyStatistics());
            }
            this._stageEnemyStatistics[this._curStage].IncreaseEnemyKillCount(enemyCategory);
            this._totalEnemyStatistics.IncreaseEnemyKillCount(enemyCategory);
        }


        public void IncreaseEnemyCount(string enemyCategory)
        {
            if (!this._stageEnemyStatistics.ContainsKey(this._curStage)) {
                this._stageEnemyStatistics.Add(this._curStage, new EnemyStatistics());
            }
            this._stageEnemyStatistics[this._curStage].IncreaseEnemyTotalCount(enemyCategory);
            this._totalEnemyStatistics.IncreaseEnemyTotalCount(enemyCategory);
        }


        /// <summary>
        /// Uses stageNum and creates no entry. A stage with no entry returns false, while an
        /// existing entry with zero enemies returns true.
        /// </summary>
        public bool IsPerfectCleared(int stageNum)
        {
            if (!this._stageEnemyStatistics.ContainsKey(stageNum)) {
                return false;
            }
            return this._stageEnemyStatistics[stageNum].IsPerfectCleared();
        }

        /// <summary>
        /// Covers the whole run, and is also true when no enemy was counted.
        /// </summary>
        public bool IsAllPerfectCleared()
        {
            return this._totalEnemyStatistics.IsPerfectCleared();
        }


        #endregion

        /// <summary>
        /// Called by Initialize to reset every extra counter.
        /// </summary>
        private void _ClearAllSupplementStatistics()
        {
            this._runnerDieCount = 0;
            this._attackTypeCount.Clear();

            this._stageEnemyStatistics.Clear();
            this._totalEnemyStatistics.Reset();
        }

        /// <summary>
        /// Clears only attack counts; deaths and enemy counts carry across stages.
        /// </summary>
        public void ClearStageSupplementStatistics()
        {
            this._attackTypeCount.Clear();
        }



        /// <summary>
        /// 점수 증가.
        /// </summary>
        public void AddScore(int score)
        {
            // Subscribers receive the new total. Because the check is >=, reaching the best score
            // also updates it and notifies best-score subscribers, ties included.
            this._curScore += score;

            if (this._onScoreChanged != null) {
                this._onScoreChanged(this.Score);
            }

            if (this.Score >= this._bestScore) {
                this._bestScore = this.Score;
                if(this._onBestScoreChanged != null) {
                    this._onBestScoreChanged(this._bestScore);
                }
            }
        }

        /// <summary>
        /// Before SetGameFinish, this is just the running score. Example in normal mode with stage
        /// 2 cleared, 1 death, distance 1234.6 and all bonuses 1: score + 1234 + 2·2·600 (2400) +
        /// 2500·2 (5000), which is score + 8634.
        /// </summary>
        public int CalculateFinalScore()
        {
            if (!this._isStageFinished) {
                return this.Score;
            }

            int totalScore = 0;
            totalScore = this.Score;
            totalScore += GetDistanceScore();
            totalScore += GetStagePassScore();
            totalScore += GetRemainRunnerScore();

            return totalScore;
        }

        public int GetDistanceScore()
        {
            // Infinite mode earns no distance score, and the int cast drops the fraction.
            if (this._curRunGameMode.Equals(RunGameMode.INFINITE)) {
                return 0;
            }

            return (int)(this.RunDistance * this._distanceScoreBonus);
        }

        public int GetStagePassScore()
        {
            if (this._curRunGameMode.Equals(RunGameMode.INFINITE)) {
                return 0;
            }

            // A cleared stage counts as passed; otherwise only the stages before it count. Failing
            // stage 1 gives 0. The score grows with the square, so passing 3 stages gives 9·600 =
            // 5400 times the bonus.
            int passedStage = this._isStageCleared ? (this._curStage) : (this._curStage - 1);
            if (passedStage < 1) {
                return 0;
            }
            return passedStage * passedStage * this._stageScoreBonus * 600;
        }


        /// <summary>
        /// 남은 팀원 보상 점수.
        /// </summary>
        public int GetRemainRunnerScore()
        {
            if (this._curRunGameMode.Equals(RunGameMode.INFINITE))
            {
                return 0;
            }

            if (!this._isStageCleared) {
                return 0;
            }

            // Counts against a team of three: with no deaths the bonus is 7500 times the survival
            // bonus, and each death removes 2500 of that.
            int remainRunnerCount = 3 - this._runnerDieCount;
            return 2500 * remainRunnerCount * this._survivalScoreBonus;
        }


        /// <summary>
        /// 금액 증가.
        /// </summary>
        public void AddMoney(int money)
        {
            this._curMoney += money;
            if (this._onMoneyChanged != null) {
                this._onMoneyChanged(this.Money);
            }
        }


        /// <summary>
        /// The boards are chosen by gameMode, not by _curRunGameMode. Normal and other modes report
        /// the final score once. Infinite mode first reports the truncated distance, and only if
        /// that succeeds reports the score. onReportSucceed gets the score result, onFailed fires
        /// if either report fails, and both callbacks may be null.
        /// </summary>
        public void ReportIngameStatistics(RunGameMode gameMode, ReportScoreSucceed onReportSucceed, System.Action onFailed)
        {
            GameServiceSupervisor gpgs = GameServiceSupervisor.Instance;

            int totalScore = CalculateFinalScore();

            switch (gameMode)
            {
            case RunGameMode.NORMAL:
            default:
                gpgs.ReportScore(RunConfig.GetLeaderboardID(RunGameMode.NORMAL), totalScore, delegate(UnityEngine.SocialPlatforms.IScore score) {
                    if (onReportSucceed != null) {
                        onReportSucceed(score);
                    }
                }, delegate() {
                    if (onFailed != null) {
                        onFailed();
                    }
                });
                break;

            case RunGameMode.INFINITE:
                gpgs.ReportScore("YOUR_LEADERBOARD_ID_INFINITE_DISTANCE", (long)RunDistance, delegate(UnityEngine.SocialPlatforms.IScore distScore) {                 
                    gpgs.ReportScore(RunConfig.GetLeaderboardID(RunGameMode.INFINITE), totalScore, delegate(UnityEngine.SocialPlatforms.IScore score) {
                        if (onReportSucceed != null) {
                            onReportSucceed(score);
                        }
                    }, delegate() {
                        if (onFailed != null) {
                            onFailed();
                        }
                    });
                }, delegate() {
                    if (onFailed != null) {
                        onFailed();
                    }
                });
                break;
            }
        }





        /// <summary>
        /// Map, stage distance, enemy level and account exp all read _curStage, so they change with
        /// this call.
        /// </summary>
        public void IncreaseStage()
        {
            this._curStage += 1;
        }

        /// <summary>
        /// Must be called before CalculateFinalScore for the bonus terms to be included.
        /// </summary>
        public void SetGameFinish(bool isCleared)
        {
            this._isStageFinished = true;
            this._isStageCleared = isCleared;
        }


        public string GetMapPath()
        {
            return GET_MAP_PATH(GetMapName());
        }

        public string GetMapName()
        {
            // Stage 1 maps to index 0, and values past the end wrap around. With three map names,
            // stage 4 uses index 0.
            int mapIndex = this._curStage - 1;
            mapIndex = Mathf.Max(0, mapIndex);
            mapIndex %= RunConfig.MAP_NAME.Count;
            return RunConfig.MAP_NAME[mapIndex];
        }

        public string GetCurrentStageName()
        {
            return string.Format("Stage{0}", this._curStage);
        }


        public int CurrentStage
        {
            get
            {
                return this._curStage;
            }
        }


        /// <summary>
        /// Enemy level equals the stage number.
        /// </summary>
        public int GetCurrentEnemyLevel()
        {
            return this._curStage;
        }


        public Dictionary<RunnerStatType, List<PurchaseItemType>> GachaedItems
        {
            get { return this._gachaedItems; }
        }

        /// <summary>
        /// Empties the previously held dictionary object, then keeps a reference to the caller's
        /// dictionary rather than a copy.
        /// </summary>
        public void SetPurchasedItems(Dictionary<RunnerStatType, List<PurchaseItemType>> items)
        {
            this._gachaedItems.Clear();
            this._gachaedItems = items;
        }



        /// <summary>
        /// Sets the best score directly, without firing a best-score event; AddScore only ever
        /// raises it.
        /// </summary>
        public void SetLeaderboardScore(int score)
        {
            this._bestScore = score;
        }


        /// <summary>
        /// Returns 300 for stage 1, 500 for stage 2, and 700 for every other value.
        /// </summary>
        public float GetStageDistance()
        {
            if (this._curStage == 1) {
                return 300f;
            } else if (this._curStage == 2) {
                return 500f;
            } else if (this._curStage == 3) {
                return 700f;
            } else if (this._curStage == 4){
                return 700f;
            } else {
                return 700f;      
            }
        }

        /// <summary>
        /// Returns 3 for stage 1, 5 for stage 2, and 7 for any other stage.
        /// </summary>
        public float GetStageAccountExp()
        {
            if (this._curStage == 1) {
                return 3;
            } else if (this._curStage == 2) {
                return 5;
            } else {
               return 7;
            }
        }



        /// <summary>
        /// Speeds below 8 are stored as 8 by the setter.
        /// </summary>
        public void ChangeRunnerSpeed(float speed)
        {
            this.RunnerTeamSpeed = speed;
        }
    }
}
