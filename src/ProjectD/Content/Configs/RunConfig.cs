/*
 * Gathers the game's fixed settings in one place: resource and table paths, stored-key names,
 * tuning numbers for runs, stages, combat, rewards and sound, and two lookups from a RunGameMode
 * to a scene name and a leaderboard ID. Small classes beside it hold product IDs, ad reward
 * currency names and achievement thresholds. Most members are const, so their values are compiled
 * into the code that reads them. The exceptions are the static readonly strings, the static
 * MAP_NAME list and the static ints in AchievementConstant, which are fields read at run time.
 */
using System.Collections.Generic;
using Telreto.ProjectD.Content.Types;
using UnityEngine;

namespace Telreto.ProjectD.Content.Configs
{
    public class RunConfig
    {
        #region Path
        public readonly static string BUILD_GIT_VERSION = "e9789652e65b875f7e3329c0c8172defbd948c9c";
        public readonly static string BUNDLE_VERSION = "1.0.1";

        /// <summary>
        /// Map names in list order; each can fill the {0} in MAP_PATH_FORMAT, so the first gives
        /// World/Maps/pav_map_01. The list is a mutable static, so any change to it is seen by
        /// every reader.
        /// </summary>
        public static List<string> MAP_NAME = new List<string>() { "pav_map_01", "deepforest_map_01", "deadmine_map_01", "erd_map_01" };

        // Popup paths
        public const string GAME_PAD_PATH = "RunGame/UI/HUDs/GamePad";
        /// <summary>
        /// Popup locations sit under RunGame/UI/Popups, while the game pad above lives with the
        /// HUDs. The three entries whose names end in _POPUP drop the _PATH suffix but hold the
        /// same kind of path.
        /// </summary>
        public const string HIGHLIGHT_BANNER_PATH = "RunGame/UI/Popups/HighlightBannerPopup";
        public const string SIGNIN_UI_PATH = "RunGame/UI/Popups/SigninPopup";
        public const string OUTGAME_UI_PATH = "RunGame/UI/Popups/RunOutGame";
        public const string OUTGAME_TEAM_VIEW_PATH = "RunGame/UI/Popups/TeamViewPopup";
        public const string GAME_INFO_HUD_PATH = "RunGame/UI/HUDs/GameInfoHUD";
        public const string GAME_RESULT_POPUP_PATH = "RunGame/UI/Popups/GameResultPopup";
        public const string IAP_STORE_POPUP_PATH = "RunGame/UI/Popups/InAppStorePopup";
        public const string AP_STORE_POPUP_PATH = "RunGame/UI/Popups/ApStorePopup";
        public const string TUTORIAL_ARROW_PATH = "RunGame/UI/Popups/TutorialArrow";
        public const string SIMPLE_ALERT_POPUP_PATH = "RunGame/UI/Popups/SimpleAlertPopup";
        public const string RUNGAME_PAUSE_POPUP_PATH = "RunGame/UI/Popups/RunGamePausePopup";
        public const string RUNGAME_SETTING_POPUP_PATH = "RunGame/UI/Popups/RunGameSettingPopup";
        public const string RUNNER_ONLOCK_POPUP_PATH = "RunGame/UI/Popups/RunnerOnlockPopup";
        public const string RUNNER_UNLOCKED_POPUP_PATH = "RunGame/UI/Popups/RunnerUnlockedPopup";
        public const string RENTAL_CHARGE_POPUP_PATH = "RunGame/UI/Popups/RentalChargePopup";
        public const string EXIT_POPUP_PATH = "RunGame/UI/Popups/ExitPopup";
        public const string MISSION_REWARD_POPUP = "RunGame/UI/Popups/MissionRewardPopup";
        public const string ACCOUNT_INFO_POPUP = "RunGame/UI/Popups/AccountInfoPopup";
        public const string SPECIFIC_RESULT_POPUP = "RunGame/UI/Popups/SpecificResultPopup";
        public const string SIMPLE_REWARD_POPUP_PATH = "RunGame/UI/Popups/SimpleRewardPopup";
        
        // HUD paths
        public const string RUNNER_HUD_PATH = "RunGame/UI/HUDs/RunnerHUD";
        /// <summary>
        /// Template paths under RunGame/Templates are mixed in with the HUD paths here.
        /// </summary>
        public const string RUNNER_PATH = "RunGame/Templates/RunnerTemplate";
        public const string RUNNER_TEAM_PATH = "RunGame/Templates/TeamTemplate";
        public const string ENEMY_HUD_PATH = "RunGame/UI/HUDs/EnemyHUD";
        public const string ENEMY_POS_HUD_PATH = "RunGame/UI/HUDs/EnemyPosHUD";
        public const string ENEMY_PATH = "RunGame/Templates/EnemyTemplate";
        public const string MISSION_HUD_PATH = "RunGame/UI/HUDs/MissionInfoHUD";
        public const string MONEY_PATH = "RunGame/Templates/MoneyTemplate";
        
        // Effect paths
        public const string HURDLE_FX_PATH = "fx_hurdle_meteor_01";
        /// <summary>
        /// Effect entries are bare effect names with no folder, unlike the paths above.
        /// </summary>
        public const string CAUTION_FX_PATH = "fx_caution_line";
        public const string DUST_FX_PATH = "fx_dustcloud";
        public const string LEVELUP_FX_PATH = "fx_levelup";
        public const string OVERHEAT_FX_PATH = "fx_overheat";

        // Manager paths
        public const string GOOGLE_ANALYTICS_PATH = "RunGame/Templates/GoogleAnalytics";

        // Spine path
        public const string SPINE_DIR_PATH = "World/Spines/";

        // TABLE
        public const string RUNNER_TABLE_PATH = "RunGameText/runner_table.json";
        /// <summary>
        /// Data tables are JSON files under RunGameText, and each constant includes the .json
        /// extension.
        /// </summary>
        public const string TEXT_TABLE_PATH = "RunGameText/text_table.json";
        public const string FACE_TABLE_PATH = "RunGameText/face_table.json";
        public const string ENEMY_TABLE_PATH = "RunGameText/enemy_table.json";
        public const string PATTON_TABLE_PATH = "RunGameText/pattern_table.json";
        public const string PATTERN_SET_TABLE_PATH = "RunGameText/pattern_set_table.json";
        public const string ACHIEVE_REWARD_TABLE_PATH = "RunGameText/achieve_reward_table.json";
        public const string SOUND_TABLE_PATH = "RunGameText/sound_table.json";
        public const string MISSION_TABLE_PATH = "RunGameText/mission_table.json";

        // SOUND
        public const string BGM_PATH = "RunGame/Sounds/BGMs/";
        /// <summary>
        /// Sound entries are folders ending in a slash, so a clip or track name is appended
        /// directly.
        /// </summary>
        public const string SOUND_PATH = "RunGame/Sounds/Clip/";

        // MAP
        public const string MAP_PATH_FORMAT = "World/Maps/{0}";

        #endregion

        /// <summary>
        /// Key strings grouped so they read as RunConfig.PrefKey. ONTIME_REWARD_RECEIVE_DATE_FORMAT
        /// holds a {0}, so each value filled into it yields a separate key.
        /// </summary>
        public class PrefKey
        {
            public const string NORMAL_AP_CHARGE_REMAIN = "prev_remain_time";
            public const string INF_AP_CHARGE_REMAIN = "prev_inf_ap_remain_time";
            public const string LATEST_ACCESS_TIME = "latest_access_time";
            public const string MONEY_EXCHANGE_COUNT = "money_exchange_count";
            public const string LATEST_MONEY_EXCHANGE_TIME = "latest_money_exchange_time";
            public const string ONTIME_REWARD_RECEIVE_DATE_FORMAT = "ontime_{0}_receive_date";
            public const string DORMANCY_REWARD_RECEIVE_DATE = "dormancy_reward_receive_date";
            public const string CONTOL_TYPE = "control_type_option";
        }
        #region Constant

        // MAX
        public const int MAX_ACCOUNT_LEVEL = 20;

        // SPECIAL RULE
        public const float INFINITE_ATTACK_MULTIPLIER = 0.2f;

        // GAME
        public const float HURDLE_CAUTION_INTERVAL = 3.5f;

        // 무한모드 시작 시 AP Default로 지급하는 개수.
        public const int DEFAULT_MAX_AP = 5;
        public const int INFINITE_MODE_MAX_AP = 5;

        // 재화 교환
        public const int MAX_MONEY_EXCHANGE_COUNT = 3;
        /// <summary>
        /// Each exchange pairs 3 crystal with 3000 money, which is 1000 money per crystal.
        /// </summary>
        public const int EXCHANGE_CRYSTAL_AMOUNT = 3;
        public const int EXCHANGE_MONEY_AMOUNT = 3000;

        // 스테이지 
        public const int NORMAL_MAX_STAGE = 3;

        // Runner
        public const int RUNNER_PARTY_MAX = 3;

        // 게임 설정
        public const float DEFAULT_TIME_SCALE = 2f;
        /// <summary>
        /// Stages 3, 4 and 5 share the same 700 distance.
        /// </summary>
        public const float DEFAULT_RUN_SPEED = 8f;
        public const int RUNNER_DEFAULT_COORDY = 1;
        public const float STAGE_1_DIST = 300;
        public const float STAGE_2_DIST = 500;
        public const float STAGE_3_DIST = 700;
        public const float STAGE_4_DIST = 700;
        public const float STAGE_5_DIST = 700;
        public const float LINE_CHANGE_DURATION = 0.1f;
        public const float LINE_CHANGE_INTERVAL = 0.08f;

        // 재시도 보상
        public const float STAGE_1_ACCOUNT = 3;
        public const float STAGE_2_ACCOUNT = 5;
        public const float STAGE_3_ACCOUNT = 7;

        // 무한 모드
        public const float INF_MODE_DEFAULT_DIST = 300f;
        public const float INF_MODE_DIST_GROWTH = 100f;
        public const float INF_MODE_SPEED_GROWTH = 1.2f;
        public const float INF_MODE_MAX_SPEED = 25f;

        // 적 팝업
        public const float ENEMY_POS_HUD_X_LIMIT = 1.3f;

        // 공격
        public const float ATTACK_MIN_DELAY = 0.2f;
        public const float LINE_MIN_DELAY = 0.2f;
        public const float SKILL_MIN_DELAY = 0.5f;
        public const float STAT_MIN_VALUE = 0.1f;
        public const float OVERHEAT_DELAY = 0.5f;
        public const float DEFAULT_COOL_POWER = 3f;
        public const int COIN_PER_RUBY = 10;
        public const float ATTACK_RESERVE_CANCEL_DELAY = 0.3f;

        // 적 장애물
        public const float DEFAULT_HURDLE_MIN_INTERVAL = 10f;
        public const float DEFAULT_HURDLE_MAX_INTERVAL = 15f;
        public const float HURDLE_SPEED = 10f;
        public const float DEFAULT_ENEMY_JUMP_FORCE = 10f;
        public const float FURY_INTERVAL = 0.09f;

        // 스킬
        public const int FIRST_REGEN_INTERVAL = 20;

        // 점수 & 결과
        public const int MAX_COMBO = 5;
        public const int OVERKILL_BONUS = 2;
        public const int PUNISH_BONUS = 2;
        public const int MAX_COMBO_BONUS = 1;
        public const int LUCKY_BONUS = 3;

        // RUNNER 대여
        public const int ADS_RENT_COUNT = 3;
        public const int CASH_RENT_COUNT = 3;
        public const int RENT_OPEN_COUNT = 10;
        public const int MAX_RENT_COUNT = 99;

        // 사운드
        public const int MAXIMUM_PLAYABLE_AUDIOCLIP = 10;
        public const float BGM_BASE_VOLUME = 0.7f;
        public const float BGM_FADE_DURATION = 2f;
        public const int RESUME_DELAY = 3;
        public const string LOBBY_BGM_ID = "lobby";

        // 스타팅
        public const string BASE_FRONT_RUNNER = "runner_001_kael";
        /// <summary>
        /// Three starting runner IDs, one for each of the RUNNER_PARTY_MAX = 3 party places (front,
        /// mid and tail).
        /// </summary>
        public const string BASE_MID_RUNNER = "runner_004_allena";
        public const string BASE_TAIL_RUNNER = "hero_025_markers";

        // 히트이펙트
        public const string DEFAULT_HIT_EFFECT = "hit_000_common_01";
        /// <summary>
        /// DEFAULT_HIT_EFFECT above is the hit effect every new AttackInfo starts with. The barrier
        /// effect has a matching entry named with a _break suffix.
        /// </summary>
        public const string BARRIER_EFFECT = "fx_barrier_water_01";
        public const string BARRIER_BREAK_EFFECT = "fx_barrier_water_01_break";

        // 리워드 횟수
        public const int REWARD_PLAY_COUNT = 5;

        // ACTION POINT
        public const float NORMAL_AP_CHARGE_TIME = 1800f;
        public const int INFINITE_AP_CHARGE_HOUR = 6;

        // 광고 보상 설정
        public const int AD_REWARD_FREE_CRYSTAL	= 1;
        /// <summary>
        /// AD_REWARD_FREE_AP 3 and AD_REWARD_FREE_INF_AP 1 are the same figures that
        /// ApStorePopupController writes as literals for its fallback AP amounts.
        /// </summary>
        public const int AD_REWARD_FREE_AP = 3;
        public const int AD_REWARD_FREE_INF_AP = 1;

        // Result
        public const int AD_RESULT_REWARD = 1000;

        // Ontime
        public const int ONTIME_09_REWARD_AP = 5;
        public const int ONTIME_12_REWARD_CASH = 5;
        public const int ONTIME_18_REWARD_AP = 5;

        // Dormancy
        public const int DORMANCY_USER_REWARD_AMOUNT = 10;
        public const int DORMANCY_NOTIFY_DELAY = 3;

        // Gachar
        public const int GACHA_PRICE = 1000;
        #endregion

        /// <summary>
        /// Any mode other than INFINITE, NORMAL included, maps to the RunGame scene.
        /// </summary>
        public static string GetSceneName(RunGameMode mode)
        {
            if (mode.Equals(RunGameMode.INFINITE))
            {
                return "RunGameInfinite";
            }
            else
            {
                return "RunGame";
            }
        }

        /// <summary>
        /// NORMAL and any unlisted mode share the normal leaderboard ID.
        /// </summary>
        public static string GetLeaderboardID(RunGameMode mode)
        {
            switch (mode)
            {
                case RunGameMode.NORMAL:
                    return "LEADERBOARD_ID_NORMAL";

                case RunGameMode.INFINITE:
                    return "LEADERBOARD_ID_INFINITE";

                default:
                    return "LEADERBOARD_ID_NORMAL";
            }
        }
    }

    /// <summary>
    /// Store product ID strings for the two crystal purchases.
    /// </summary>
    public class InAppProductID
    {
        public const string CRYSTAL_PRODUCT_01 = "frr_crystal_01";
        public const string CRYSTAL_PRODUCT_02 = "frr_crystal_02";
    }

    /// <summary>
    /// ApStorePopupController grants AP only when an ad's reward name equals ActionPoint. The
    /// member Cash holds the string Crystal, so the member name and its value differ.
    /// </summary>
    public class AdRewardCurrencyName
    {
        public const string ActionPoint = "ActionPoint";
        public const string Cash = "Crystal";
        public const string Money = "Money";
        public const string Rental = "Rental";
    }

    /// <summary>
    /// These thresholds are static fields rather than consts, so they can be assigned at run time.
    /// </summary>
    public static class AchievementConstant
    {
        public static int MarathonerDistance = 42195;
        public static int RichAmount = 100000;
        public static int MillionaireAmount = 1000000;
    }
}
