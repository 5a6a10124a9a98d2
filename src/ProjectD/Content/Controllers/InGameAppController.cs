/*
 * Runs one battle scene from setup to result popup. On awake it resets time scaling, keeps the
 * screen on and subscribes to battle events. On start, if no stage proto is cached, it loads
 * tables, creates the managers, waits until they are ready and caches a proto built from offline
 * JSON before handing over to the base start. _TryMakeScene pauses time, loads the popups and
 * HUDs, binds the stage data and builds the stage; _OnMakeStage then resumes time and starts the
 * timer and countdown. Defeat events, or the countdown running out, lead to a battle-type-specific
 * end API call whose reply opens a result popup. _onGameEnd and IsPaused are shared by all of
 * these paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Models;
using UnityEngine;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Content.Events;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Framework.Api;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Types;
using ObjectMapper = Telreto.ObjectMapper;
using RectOffset = UnityEngine.RectOffset;
using RectTransform = UnityEngine.RectTransform;
using YieldInstruction = UnityEngine.YieldInstruction;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

namespace Telreto.ProjectD.Content.Controllers
{
    /// <summary>
    /// Scene controller that connects the stage builder, the HUD windows, the result popups and the
    /// server end APIs.
    /// </summary>
    public class InGameAppController : AppController
    {
        /// <summary>
        /// Assigned in the scene. It supplies the character, team and wave managers and the
        /// InGameDataModel from which the end requests take their party and enemy data.
        /// </summary>
        [SerializeField] private WorldStageController _worldStageController;
        [SerializeField] private Font _usedFont = null;

        /// <summary>
        /// Set once the outcome is decided. After that, _OnTeamDefeated only cancels skills, so a
        /// second defeat event cannot start a second ending.
        /// </summary>
        private bool _onGameEnd = false;

        private InGameSkillUsePopupController _useSkillPopupController;
        private InGameHUDController _inGameHUDController;
        private InGameInfoHUDController _inGameInfoHUDController;
        private InGameBossHUDController _inGameBossHUDController;
        private InGameDialogueBoxController _dialogueBoxController;
        /// <summary>
        /// Seconds left in the stage. _AsyncUpdateStageTime counts it down in half-second steps,
        /// and _RequestCampaignEnd compares it with the rapid-clear threshold.
        /// </summary>
        private float _remainStageTime;
        private bool _paused = false;

        /// <summary>
        /// Added at runtime by SetupTimer. It stays null until the stage has been built
        /// successfully.
        /// </summary>
        Telreto.ProjectD.Functors.Timer _timer = null;
        /// <summary>
        /// Overwritten by the InGameDataModel's StageLimitTime in _TryMakeScene, before the
        /// countdown copies it into _remainStageTime.
        /// </summary>
        private float _stageLimitTime = 180.0f;

        protected override void _OnAwake()
        {
            // Resets the in-game time scale and applies the configured debug scale, so the battle
            // starts at normal speed.
            TimeManager.Instance.ClearInGameTimeScale();
            TimeManager.Instance.DebugTimeScale = AppConfig.Instance.DefaultDebugTimeScale;

            // Keeps the device screen from dimming while the battle runs.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            // Subscribing at awake lets the handlers catch events raised during start and stage
            // building. _OnDestroy removes the same five handlers.
            _RegisterEvents();

            ModelManager.CreateInstance();
            // Prepares the glyph "A" at size 500 in the font's texture.
            _usedFont.RequestCharactersInTexture("A", 500);
        }

        protected override IEnumerator _OnStart(Action<BaseBehaviour.StartState> onResult)
        {
            // True when something earlier cached the stage proto. When it is false, this branch
            // builds everything the lobby would normally provide.
            if (ModelManager.Instance.AppModel.StageProtoPrepared == false)
            {
                // The windows bind their "Text" document from it, as the lobby makes it.
                StaticSingleton<RunGameTableManager>.CreateInstance();
                StaticSingleton<RunGameTableManager>.Instance.LoadTables();

                // Managers are created only in the callback, and only when table loading
                // succeeded. After a failed load they are never created.
                yield return StartCoroutine(TableManager.Instance.AsyncLoadAllTables(
                    status =>
                    {
                        if (status != LoadingStatus.Succeed)
                            return;

                        ContentManager.CreateInstance();
                        ModelManager.CreateInstance();
                        SoundManager.CreateInstance();
                        BehaviourSingleton<SoundManager>.Instance.TryPrepare();
                    }));

                // Checks once per frame until all three managers report SUCCEEDED. There is no
                // timeout, so a manager that never succeeds keeps the coroutine waiting here.
                while (true)
                {
                    yield return null;

                    if (ContentManager.Instance.CurState == BaseBehaviour.StartState.SUCCEEDED &&
                        ModelManager.Instance.CurState == BaseBehaviour.StartState.SUCCEEDED &&
                        SoundManager.Instance.CurState == BaseBehaviour.StartState.SUCCEEDED)
                        break;
                }

                // Offline battle data is a JSON object stored as text at the configured path. If
                // it cannot be loaded, the coroutine ends here and base._OnStart is never started.
                var offlineInGamePath = AppConfig.Instance.OfflineInGameDataPath;
                var ingameText = string.Empty;

                if (ResourceManager.Instance.TryLoadText(offlineInGamePath, out ingameText) == false)
                    yield break;

                var inGameData = ObjectMapper.JsonObjectMapper.Deserialize<Dictionary<string, object>>(ingameText);
                var userModel = ModelManager.Instance.UserModel;
                // The optional "rewards" entry is passed to the user model as temporary reward
                // data.
                if (inGameData.ContainsKey("rewards"))
                {
                    userModel.SetTempRewardData(inGameData["rewards"]);
                }

                // Caches a stage proto under a fixed battle ID and campaign ID. The rest of the
                // start can then read it as if the lobby had prepared it.
                ModelManager.Instance.TryCachingStageProto("OFFLINE_BATTLE_ID", "campaign_id", inGameData);
            }

            // Starts the base start as its own coroutine rather than yielding on it. This
            // coroutine therefore finishes at once, and onResult is reported through the base.
            base.StartCoroutine(base._OnStart(onResult));
        }

        protected override void _OnDestroy()
        {
            // Mirrors _RegisterEvents, with one unregister for each register.
            _UnregisterEvents();
        }

        private void _RegisterEvents()
        {
            // TimerAlarmEvent uses EventManager and the other four use ObjectEventManager.
            // _UnregisterEvents has to use the same manager for each type.
            ObjectEventManager.RegisterEvent<TeamDefeatedObjectEvent>(_OnTeamDefeated);
            EventManager.RegisterEvent<TimerAlarmEvent>(_OnAlarmEvent);
            ObjectEventManager.RegisterEvent<InGameDialogueEndObjectEvent>(_OnInGameDialogueEnd);
            ObjectEventManager.RegisterEvent<SceneLoadCompleteObjectEvent>(_OnSceneLoadCompleteEvent);
            ObjectEventManager.RegisterEvent<InGameTutorialDialogueObjectEvent>(_OnTutorialDialogueEvent);
        }

        private void _UnregisterEvents()
        {
            ObjectEventManager.UnregisterEvent<TeamDefeatedObjectEvent>(_OnTeamDefeated);
            EventManager.UnregisterEvent<TimerAlarmEvent>(_OnAlarmEvent);
            ObjectEventManager.UnregisterEvent<InGameDialogueEndObjectEvent>(_OnInGameDialogueEnd);
            ObjectEventManager.UnregisterEvent<SceneLoadCompleteObjectEvent>(_OnSceneLoadCompleteEvent);
            ObjectEventManager.UnregisterEvent<InGameTutorialDialogueObjectEvent>(_OnTutorialDialogueEvent);
        }


        private void _OnTutorialDialogueEvent(InGameTutorialDialogueObjectEvent ev)
        {
        }

        private void _OnSceneLoadCompleteEvent(SceneLoadCompleteObjectEvent ev)
        {
            // Once the OutGame scene has loaded, this controller destroys its own game object,
            // which leads to _OnDestroy unsubscribing its handlers.
            if (ev.SceneName == "OutGame")
                Destroy(gameObject);
        }

        private void _OnAlarmEvent(TimerAlarmEvent alarm)
        {
            // _SetOnStartEventToTime sets the OnStart alarm one second into the timer, so the
            // START dialogue plays about a second after the stage is built.
            if (alarm.AlarmType == TimerAlarmType.OnStart)
                _PlayDialogue(DialogueType.START);
        }

        /// <summary>
        /// The dialogue box raises InGameDialogueEndObjectEvent when its lines end, even with none.
        /// </summary>
        private void _PlayDialogue(DialogueType dialogueType)
        {
            // The lines are set before the coroutine starts. When the box finishes it raises the
            // end event, and _OnInGameDialogueEnd acts on it only for WIN.
            _dialogueBoxController.SetDialogue(dialogueType);
            StartCoroutine(_dialogueBoxController.StartDialogue());
        }

        private void _OnTeamDefeated(TeamDefeatedObjectEvent teamDefeatedEvent)
        {
            // Every defeat event cancels pending skill use with empty IDs, including events that
            // arrive after the game has ended.
            ObjectEventManager.RaiseEvent(new ActionSkillCancelObjectEvent(string.Empty, string.Empty));

            if (_onGameEnd == true)
                return;

            // Human team defeated: the defeat request goes out at once. Another team: only when
            // that team model reports IsAllyTeamAllDefeated does the game pause and play the WIN
            // dialogue; the clear request waits until that dialogue ends. Any other defeat changes
            // nothing.
            if (teamDefeatedEvent.TeamModel.IsHumanTeam == true)
            {
                _onGameEnd = true;
                _RequestInGameDefeat();
            }
            else if (teamDefeatedEvent.TeamModel.IsAllyTeamAllDefeated() == true)
            {
                // Pausing first freezes the characters and the countdown while the victory
                // dialogue plays.
                IsPaused = true;
                _onGameEnd = true;
                _PlayDialogue(DialogueType.WIN);
            }
        }

        private void _OnInGameDialogueEnd(InGameDialogueEndObjectEvent inGameDialogueEndEvent)
        {
            // Only the end of the WIN dialogue leads anywhere. The end of the START dialogue is
            // ignored here.
            if (inGameDialogueEndEvent.DialogueType == DialogueType.WIN)
            {
                ObjectEventManager.RaiseEvent(new ActionSkillCancelObjectEvent(string.Empty, string.Empty));

                _RequestInGameClear();
            }
        }

        #region 억압보급조사 끝날 때 호출하는 api

        private void _RequestInGameClear()
        {
            // Setting the pause again is harmless, because IsPaused acts only when the value
            // changes.
            IsPaused = true;
            var battleTable = TableManager.Instance.BattleTable;
            var appModel = ModelManager.Instance.AppModel;
            // The app model's CampaignID is sent as the instance ID by every end API.
            var instanceID = appModel.CampaignID;

            // If the current battle ID has no proto, nothing is sent and no popup opens, while the
            // game stays paused.
            if (battleTable.TryGetProto(appModel.CurBattleID, out var battleProto) == false)
                return;

            // The battle type picks the API. NORMAL and HARD go to campaign.end, RUINS and COLONY
            // to assault.end, and PARALLEL_EXPEDITION to parallel_expedition.end. Any other type
            // sends nothing.
            switch (battleProto.BattleType)
            {
                case BattleType.NORMAL:
                case BattleType.HARD:
                    _RequestCampaignEnd(battleProto, instanceID, true);
                    break;

                case BattleType.RUINS:
                case BattleType.COLONY:
                    _RequestAssaultEnd(battleProto, instanceID, true);
                    break;

                case BattleType.PARALLEL_EXPEDITION:
                    _RequestParallelExpeditionEnd(battleProto, instanceID, true);
                    break;
            }
        }

        private void _RequestInGameDefeat()
        {
            IsPaused = true;
            var battleTable = TableManager.Instance.BattleTable;
            var appModel = ModelManager.Instance.AppModel;
            var instanceID = appModel.CampaignID;

            // Unlike the clear path, a missing proto here still plays the campaign lose sound
            // before returning.
            if (battleTable.TryGetProto(appModel.CurBattleID, out var battleProto) == false)
            {
                SoundManager.Instance.PlaySound(AppConfig.Instance.CampaignLoseSoundID);
                return;
            }

            switch (battleProto.BattleType)
            {
                case BattleType.NORMAL:
                case BattleType.HARD:
                    _RequestCampaignEnd(battleProto, instanceID, false);
                    break;

                case BattleType.RUINS:
                case BattleType.COLONY:
                    _RequestAssaultEnd(battleProto, instanceID, false);
                    break;

                case BattleType.PARALLEL_EXPEDITION:
                    _RequestParallelExpeditionEnd(battleProto, instanceID, false);
                    break;
            }
        }

        private void _RequestCampaignEnd(BattleProto battleProto, string instanceID, bool isClear)
        {
            var parameters = new Dictionary<string, object>();
            var rapidClearSuccess = false;

            // Rapid clear requires strictly more time left than the type's threshold. For example,
            // with a threshold of 60, 75 s left gives true and exactly 60 s gives false. A defeat
            // sends this flag too.
            if (_remainStageTime > AppConfig.Instance.GetRapidClearCondition(battleProto.BattleType))
            {
                rapidClearSuccess = true;
            }

            // The enum name is lowercased, so BattleType.HARD is sent as "hard".
            parameters.Add("campaign_type", battleProto.BattleType.ToString().ToLower());
            parameters.Add("campaign_id", instanceID);
            parameters.Add("is_clear", isClear);
            parameters.Add("satisfy_time_condition", rapidClearSuccess);

            // This holds every party member, not only the living ones; the loop below does the
            // filtering.
            var aliveHumanTeamModels = _worldStageController.InGameDataModel.PartyMemberChars;
            var charIdList = new List<string>();
            var userModel = ModelManager.Instance.UserModel;
            var beforeCharIDModelDict = new Dictionary<string, OutGameCharModel>();

            // "party" gets only the IDs of living members. beforeCharIDModelDict gets each member
            // whose out-game model the user model finds, keyed by character ID. Dictionary.Add
            // throws if a character ID appears twice.
            foreach (var teamModel in aliveHumanTeamModels.Values)
            {
                if (teamModel.IsAlive == true)
                    charIdList.Add(teamModel.CharacterID);

                if (userModel.TryGetCharModel(teamModel.CharacterID, out var outgameCharModel) == true)
                {
                    beforeCharIDModelDict.Add((teamModel.CharacterID), outgameCharModel);
                }
            }

            parameters.Add("party", charIdList);

            BehaviourSingleton<ApiManager>.Instance.CallApi("campaign.end", parameters,
                data =>
                {
                    // The success callback branches on the request's isClear, not on the response.
                    // A clear opens the clear popup and a defeat opens the failed popup.
                    if (isClear == true)
                    {
                        object clearRankObj;
                        int clearRank = 0;
                        // clear_rank is parsed from its string form. If it is missing or not an
                        // integer, int.TryParse leaves clearRank at 0.
                        if (data.TryGetValue("clear_rank", out clearRankObj) == true
                            && int.TryParse(clearRankObj.ToString(), out clearRank) == true)
                        {
                        }

                        var worldMapTable = TableManager.Instance.WorldMapTable;
                        // A clear at a STASH spot always reports rank 3, replacing the server's
                        // rank.
                        if (worldMapTable.TryGetSpotInfo(battleProto.WorldMapIndex, battleProto.SpotIndex, out var spotInfo) == true)
                        {
                            if (spotInfo.SpotType == SpotType.STASH)
                            {
                                clearRank = 3;
                            }
                        }

                        // Both exp values are read from the "char_exp" entry and default to 0 when
                        // it is absent. The (long) unboxing cast needs a boxed long; a boxed int
                        // would throw InvalidCastException.
                        long rewardAdvntExp;
                        if (data.ContainsKey("char_exp") == true)
                            rewardAdvntExp = (long)data["char_exp"];
                        else
                            rewardAdvntExp = 0;
                        long rewardCharExp;
                        if (data.ContainsKey("char_exp"))
                            rewardCharExp = (long)data["char_exp"];
                        else
                            rewardCharExp = 0;

                        // Both exps are narrowed to int when they are passed to the popup.
                        _OpenInGameClearPopup(beforeCharIDModelDict, clearRank, (int)rewardAdvntExp, (int)rewardCharExp);
                    }
                    else
                    {
                        _OpenInGameFailedPopup();
                    }
                },
                (errorCode, message, response) =>
                {
                    // Any API error shows the network alert. The game stays paused and no result
                    // popup opens.
                    _ShowNetworldErrorAlert();
                });
        }

        private void _RequestAssaultEnd(BattleProto battleProto, string instanceID, bool isClear)
        {
            var parameters = new Dictionary<string, object>();

            // The assault model for the battle's assault type supplies the phase's AssaultID,
            // which is sent as phase_id.
            ModelManager.Instance.UserModel.GetAssaultModel(battleProto.AssaultType, out var assaultModel);
            parameters.Add("phase_id", assaultModel.GetAssaultPhase(battleProto.AssaultPhase).AssaultID);
            parameters.Add("assault_id", instanceID);
            parameters.Add("is_clear", isClear);

            var aliveHumanTeamModels = _worldStageController.InGameDataModel.PartyMemberChars;
            var charIdList = new List<string>();
            var userModel = ModelManager.Instance.UserModel;
            var beforeCharIDModelDict = new Dictionary<string, OutGameCharModel>();

            foreach (var teamModel in aliveHumanTeamModels.Values)
            {
                if (teamModel.IsAlive == true)
                    charIdList.Add(teamModel.CharacterID);

                if (userModel.TryGetCharModel(teamModel.CharacterID, out var outgameCharModel) == true)
                {
                    beforeCharIDModelDict.Add((teamModel.CharacterID), outgameCharModel);
                }
            }

            parameters.Add("party", charIdList);

            BehaviourSingleton<ApiManager>.Instance.CallApi("assault.end", parameters,
                data =>
                {
                    if (isClear == true)
                    {
                        object clearRankObj;
                        int clearRank = 0;
                        // Parsed the same way as in the campaign path, with rank 0 as the
                        // fallback. There is no STASH override on this path.
                        if (data.TryGetValue("clear_rank", out clearRankObj) == true
                            && int.TryParse(clearRankObj.ToString(), out clearRank) == true)
                        {
                        }

                        // Same "char_exp" reads as the campaign path, defaulting to 0 and needing
                        // boxed longs.
                        long rewardAdvntExp;
                        if (data.ContainsKey("char_exp") == true)
                            rewardAdvntExp = (long)data["char_exp"];
                        else
                            rewardAdvntExp = 0;
                        long rewardCharExp;
                        if (data.ContainsKey("char_exp"))
                            rewardCharExp = (long)data["char_exp"];
                        else
                            rewardCharExp = 0;

                        _OpenInGameClearPopup(beforeCharIDModelDict, clearRank, (int)rewardAdvntExp, (int)rewardCharExp);
                    }
                    else
                    {
                        _OpenInGameFailedPopup();
                    }
                },
                (errorCode, message, response) =>
                {
                    _ShowNetworldErrorAlert();
                });
        }

        private void _RequestParallelExpeditionEnd(BattleProto battleProto, string instanceID, bool isClear)
        {
            var parameters = new Dictionary<string, object>();

            parameters.Add("parallel_expedition_id", instanceID);
            parameters.Add("is_clear", isClear);

            var partyMemberChars = _worldStageController.InGameDataModel.PartyMemberChars;
            var partyMemberDatas = new Dictionary<string, object>();
            // Every party member is sent, alive or not, keyed by character ID, with its remaining
            // HP and an empty charged_sp list.
            foreach (var memberChar in partyMemberChars)
            {
                var memberData = new Dictionary<string, object>();

                var chargedSpList = new List<float>();
                float remainHp = memberChar.Value.HealthPoint;
                // A clear restores a fraction of max HP, capped at max. With max 1000 and a
                // restore of 0.3, HP 400 becomes min(1000, 700) = 700 and HP 900 becomes min(1000,
                // 1200) = 1000. A defeat sends current HP unchanged.
                if (isClear == true)
                    remainHp = Mathf.Min(memberChar.Value.MaxHealthPoint, remainHp + memberChar.Value.MaxHealthPoint * AppConfig.Instance.ParallelExpeditionHpRestore);

                memberData.Add("remain_hp", remainHp);
                memberData.Add("charged_sp", chargedSpList);

                partyMemberDatas.Add(memberChar.Value.CharacterID, memberData);
            }
            parameters.Add("party", partyMemberDatas);

            var enemyChars = _worldStageController.InGameDataModel.EnemyChars;
            var enemyDatas = new Dictionary<string, object>();
            foreach (var enemyChar in enemyChars)
            {
                var enemyData = new Dictionary<string, object>();

                enemyData.Add("remain_hp", enemyChar.Value.HealthPoint);
                // Each enemy reports charged_sp as the fixed list [0, 0].
                enemyData.Add("charged_sp", new List<int>() { 0, 0 });

                // Enemies are keyed by slot name. If two enemies share a slot, only the first one
                // enumerated is sent.
                if (enemyDatas.ContainsKey(enemyChar.Value.SlotName) == false)
                    enemyDatas.Add(enemyChar.Value.SlotName, enemyData);
            }
            parameters.Add("enemies", enemyDatas);

            BehaviourSingleton<ApiManager>.Instance.CallApi("parallel_expedition.end", parameters,
                data =>
                {
                    // Any success response plays the win sound, whether the battle was cleared or
                    // not. The result popup then presents isClear.
                    SoundManager.Instance.PlaySound(AppConfig.Instance.CampaignWinSoundID);
                    if (UIRootWindowManager.TryOpenWindow("UI/Popups/ParallelExpeditionResultPopup", out ParallelExpeditionResultPopupController resultPopup))
                        resultPopup.Presentation(isClear);
                },
                (errorCode, message, response) =>
                {
                    _ShowNetworldErrorAlert();
                });
        }

        #endregion

        #region 캐릭터 사망후 일정시간이 지난 후 전체 모드가 가만히 있을 경우 처리

        private IEnumerator _AsyncCommonGameEndDirection()
        {
            // Both result paths wait this one second before their popup opens.
            yield return new WaitForSeconds(1f);
        }

        #endregion

        #region InGameClearPopup 관련

        private void _OpenInGameClearPopup(Dictionary<string, OutGameCharModel> beforeCharIDModelDict, int clearRank, int rewardAdvntExp, int rewardCharExp)
        {
            // Runs on this component, so the delayed popup depends on this controller still being
            // alive.
            base.StartCoroutine(_AsyncOpenInGameClearPopup(beforeCharIDModelDict, clearRank, rewardAdvntExp, rewardCharExp));
        }

        private IEnumerator _AsyncOpenInGameClearPopup(Dictionary<string, OutGameCharModel> beforeCharIDModelDict, int clearRank, int rewardAdvntExp, int rewardCharExp)
        {
            // Yielding on the nested coroutine waits for the one-second delay before the popup is
            // set up.
            yield return StartCoroutine(_AsyncCommonGameEndDirection());

            _PlayInGameClearPopupShow(beforeCharIDModelDict, clearRank, rewardAdvntExp, rewardCharExp);
        }

        private void _PlayInGameClearPopupShow(Dictionary<string, OutGameCharModel> beforeCharIDModelDict, int clearRank, int rewardAdvntExp, int rewardCharExp)
        {
            // The popup reads the party, rank and exps when it starts, so they are set before it opens.
            if (UIRootWindowManager.TryLoadWindow("UI/Popups/InGameClearPopup", out InGameClearPopupController clearPopup) == false)
                return;

            clearPopup.SetPartyCharIDModelsDict(beforeCharIDModelDict);
            clearPopup.SetClearRank(clearRank);
            clearPopup.SetRewardExps(rewardAdvntExp, rewardCharExp);
            // The deal graph popup is loaded and bound before the clear popup opens, so it is
            // ready when the clear popup's graph button opens it.
            _LoadTotalDealGraphPopup();
            UIRootWindowManager.TryOpenWindow("UI/Popups/InGameClearPopup", out clearPopup);
        }

        /// <summary>
        /// The result popups' deal graph button opens this one, bound here to the battle's damage.
        /// </summary>
        private void _LoadTotalDealGraphPopup()
        {
            if (UIRootWindowManager.TryLoadWindow("UI/Popups/TotalDealGraphPopup", out TotalDealGraphPopupController graphPopup) == false)
                return;

            // Binds the wave model current at the call, which is the wave the battle ended on.
            graphPopup.BindCharacterManager(_worldStageController.CharacterManager);
            graphPopup.BindLastWaveModel(_worldStageController.WaveController.CurrentWaveModel);
        }

        #endregion

        #region InGameFailedPopup 관련

        private void _OpenInGameFailedPopup()
        {
            StartCoroutine(_AsyncOpenInGameFailedPopup());
        }

        private IEnumerator _AsyncOpenInGameFailedPopup()
        {
            yield return StartCoroutine(_AsyncCommonGameEndDirection());

            _PlayInGameFailedPopupShow();
        }

        private void _PlayInGameFailedPopupShow()
        {
            // The failed popup receives no data of its own; only the deal graph popup is bound
            // before it opens.
            _LoadTotalDealGraphPopup();
            UIRootWindowManager.TryOpenWindow("UI/Popups/InGameFailedPopup", out InGameFailedPopupController failedPopup);
        }
        #endregion

        #region
        private void _ShowNetworldErrorAlert()
        {
            // Fills the alert only if the window opened. The title and body come from the string
            // table keys.
            if (UIRootWindowManager.TryOpenWindow("UI/Popups/AlertPopup", out AlertPopupController alertPopup))
                alertPopup.SetAlertWithOkButton(StringHelper.GetText("AlertPopup.NetworkError.Title"), StringHelper.GetText("AlertPopup.NetworkError"));
        }

        #endregion

        protected override bool _TryMakeScene()
        {
            var appConfig = AppConfig.Instance;

            // Time stays paused while the scene is built. Only a successful build resumes it in
            // _OnMakeStage, so a failed build leaves it paused.
            TimeManager.Pause();

            _SetupApplication(appConfig);
            _LoadTutorialPopup();
            // HUDs are opened after the popups and before the data model is bound. The InGameHUD
            // takes the character manager while the stage is still empty.
            _LoadInGamePopups(appConfig);
            _LoadInGameHUDs(appConfig);
            _LoadUseSkillPopup();

            // The prepared InGameDataModel is used first, then the test stage model path. If both
            // fail, the method returns false before any stage is built.
            if (ModelManager.Instance.TryLoadInGameDataModel(out var inGameDataModel) == false)
            {
                if (ModelManager.Instance.TryLoadStageModel(appConfig.TestStageModelPath, out inGameDataModel) == false)
                    return false;
            }

            _TryPrepareStageCharModel(inGameDataModel);

            _worldStageController.BindInGameDataModel(inGameDataModel);
            // Read here so the countdown starts from the stage's own limit instead of the default
            // 180.
            _stageLimitTime = inGameDataModel.StageLimitTime;

            // Building is asynchronous. This method returns true right after starting it, and the
            // outcome arrives in _OnMakeStage.
            StartCoroutine(_worldStageController.AsyncMakeStage(_OnMakeStage));

            return true;
        }

        private bool _TryPrepareStageCharModel(InGameDataModel inGameDataModel)
        {
            return true;
        }

        protected void _OnMakeStage(BaseBehaviour.StartState startState)
        {
            // Any state other than SUCCEEDED leaves time paused with no timer and no countdown.
            if (startState == BaseBehaviour.StartState.SUCCEEDED)
            {
                TimeManager.Resume();

                // The timer has to exist before the alarm is set, because _SetOnStartEventToTime
                // uses _timer directly.
                SetupTimer();
                _SetOnStartEventToTime();

                var stageModel = _worldStageController.InGameDataModel;
                CharacterModel bossModel = null;
                // The first enemy flagged IsBoss, in dictionary order, becomes the boss HUD's
                // model. If there is no boss, the boss HUD gets none.
                foreach (var key in stageModel.EnemyChars)
                {
                    if (key.Value.IsBoss == true)
                    {
                        bossModel = key.Value;
                        break;
                    }
                }

                // The party's focused member is known once the characters are made.
                _inGameHUDController.BindInGameDataModel(stageModel);
                if (bossModel != null)
                    _inGameBossHUDController.SetBossModel(bossModel);

                // The countdown starts last, after both HUDs are bound.
                StartCoroutine(_AsyncUpdateStageTime());
            }
        }

        private void _SetupApplication(AppConfig appConfig)
        {
            // The frame rate comes from the config for the whole battle.
            Application.targetFrameRate = appConfig.InGameFPS;
        }

        /// <summary>
        /// The result popups are loaded hidden; the battle's end opens one of them.
        /// </summary>
        private void _LoadInGamePopups(AppConfig appConfig)
        {
            // Both popups are loaded but not opened, and their controllers are discarded here.
            UIRootWindowManager.TryLoadWindow("UI/Popups/InGameClearPopup", out InGameClearPopupController clearPopup);
            UIRootWindowManager.TryLoadWindow("UI/Popups/InGameFailedPopup", out InGameFailedPopupController failedPopup);
        }

        /// <summary>
        /// The turn bar opens before the stage is made: it collects the actors as they are added and
        /// charges their action points. The boss HUD shows once the boss wave comes; the dialogue box
        /// waits hidden.
        /// </summary>
        private void _LoadInGameHUDs(AppConfig appConfig)
        {
            // The character manager is bound only if the HUD window actually opened.
            if (UIRootWindowManager.TryOpenWindow("UI/HUDs/InGameHUD", out _inGameHUDController))
                _inGameHUDController.BindCharacterManager(_worldStageController.CharacterManager);

            UIRootWindowManager.TryOpenWindow("UI/HUDs/InGameTurnBar", out InGameTurnBarController turnBarController);
            UIRootWindowManager.TryOpenWindow("UI/HUDs/InGameInfoHUD", out _inGameInfoHUDController);
            UIRootWindowManager.TryOpenWindow("UI/HUDs/InGameBossHUD", out _inGameBossHUDController);

            // The dialogue box is loaded, not opened, and it binds the text proto of the current
            // battle ID.
            if (UIRootWindowManager.TryLoadWindow("UI/HUDs/InGameDialogueBox", out _dialogueBoxController))
                _dialogueBoxController.BindWorldSpotTextProto(ModelManager.Instance.AppModel.CurBattleID);
        }

        private void _LoadTutorialPopup()
        {
            bool openFTUE = false;
            // The panel is needed if any tutorial type lacks a stored true flag. The loop stops at
            // the first one it finds.
            foreach (InGameTutorialType type in Enum.GetValues(typeof(InGameTutorialType)))
            {
                if (PlayPrefsHelper.GetBool(type.ToString(), false) == false)
                {
                    openFTUE = true;
                    break;
                }
            }

            if (openFTUE == false)
                return;

            // An empty panel under the UI root, on the same layer, with depth and sortingOrder
            // 100, so that other panels can draw above the ordinary windows.
            var tutorialObj = new GameObject("TutorialPenel");
            tutorialObj.transform.parent = UIRootWindowManager.transform;
            tutorialObj.transform.localScale = Vector3.one;
            tutorialObj.layer = UIRootWindowManager.gameObject.layer;
            var panel = tutorialObj.AddComponent<UIPanel>();
            panel.depth = 100;
            panel.sortingOrder = 100;
        }

        private void _LoadUseSkillPopup()
        {
            if (UIRootWindowManager.TryOpenWindow("UI/Templates/SkillUsePopupBox", out _useSkillPopupController) == true)
            {
                _useSkillPopupController.Maximize();
            }
        }

        bool IsPaused
        {
            get
            {
                return _paused;
            }
            set
            {
                // Only a change is passed to the character manager, so setting the same value
                // again has no effect.
                if (_paused != value)
                {
                    _paused = value;
                    _worldStageController.CharacterManager.SetGamePause(_paused);
                }
            }
        }

        #region 타이머
        void SetupTimer()
        {
            // Adds one Timer component to this object on each call. _OnMakeStage calls it once per
            // successful build.
            _timer = gameObject.AddComponent<Telreto.ProjectD.Functors.Timer>();
            _timer.StartTimer();
        }

        void _SetOnStartEventToTime()
        {
            // Alarm at one second of timer time; _OnAlarmEvent turns it into the START dialogue.
            _timer.TrySetAlarmTime(TimerAlarmType.OnStart, 1f);
        }

        IEnumerator _AsyncUpdateStageTime()
        {
            // Countdown step. A 180 s limit takes 360 unpaused steps to reach zero.
            float timeSpan = 0.5f;
            _remainStageTime = _stageLimitTime;

            while (_remainStageTime > 0.0f)
            {
                yield return TimeManager.Instance.WaitForTimeSpan(timeSpan);
                // While paused, each step still waits but subtracts nothing, so dialogue and
                // result screens do not use up stage time.
                if (IsPaused == false)
                {
                    _remainStageTime -= timeSpan;
                    _inGameInfoHUDController.SyncStageTime(_remainStageTime);
                }
            }
            // When the time reaches zero or below, the team manager is told that the human team
            // has been defeated.
            _worldStageController.TeamManager.OnHumanTeamDefeated();
        }

        #endregion
    }
}
