/*
 * Holds the game's settings as one singleton object. Field initializers supply the defaults:
 * feature switches, frame rates, resource and table file paths, sound IDs, colour strings and
 * battle timings. Fields tagged with MappingField also name a config key and a Required or
 * Optional option. Path helpers build resource locations by appending a caller's name or a number
 * to a private directory prefix, and several properties reuse GetModelPath the same way. Lookup
 * methods choose a value by battle type, element, rank or slot, and fall back to a default (white,
 * an empty string or the normal-battle value) when nothing matches. Bracketed hex colour strings
 * are turned into Unity colours with NGUI's ParseColor each time a member is read.
 */
using System.Collections.Generic;

using UnityEngine;

using Telreto.ObjectMapper;

using Telreto.ProjectD.Framework.Types;

namespace Telreto.ProjectD.Framework.Configs
{
    /// <summary>
    /// Carries the Mappable attribute from Telreto.ObjectMapper, together with per-field
    /// MappingField keys. Fields without that attribute get their values only from the initializers
    /// in this class.
    /// </summary>
    [Mappable]
    public class AppConfig : StaticSingleton<AppConfig>
    {
        /// <summary>
        /// Left empty on purpose. C# runs every field initializer before this body, so a new
        /// instance already holds all the default values listed below.
        /// </summary>
        public AppConfig()
        {
        }

        #region -- Field --

        /// <summary>
        /// A const, so it is static and fixed at compile time. It has no MappingField, so config
        /// data cannot replace it. OfflineInGameDataPath joins it to the model directory, giving
        /// Text/Models/offline_stage.json.
        /// </summary>
        public const string _offlineInGameData = "offline_stage.json";

        // app config
        [MappingField("is_fps_visible", MappingFieldOption.Optional)]
        public bool IsFPSVisible;

        /// <summary>
        /// This field and IsFPSVisible have no initializer, so they hold false until something
        /// assigns them.
        /// </summary>
        [MappingField("use_log_console", MappingFieldOption.Optional)]
        public bool UseLogConsole;

        /// <summary>
        /// The Required switches from here to IsManualHeroMoving also have no initializer, so each
        /// one is false in a freshly built instance.
        /// </summary>
        [MappingField("is_castable_primitive_enable", MappingFieldOption.Required)]
        public bool IsCastablePrimitiveEnable;

        [MappingField("is_debug_board_enable", MappingFieldOption.Required)]
        public bool IsDebugBoardEnable;

        [MappingField("is_world_space_fixed", MappingFieldOption.Required)]
        public bool IsWorldSpaceFixed;

        [MappingField("is_manual_hero_moving", MappingFieldOption.Required)]
        public bool IsManualHeroMoving;

        /// <summary>
        /// Has no initializer, so it is null rather than an empty array until it is assigned. Code
        /// that reads it should expect null.
        /// </summary>
        [MappingField("locales", MappingFieldOption.Optional)]
        public string[] Locales;

        /// <summary>
        /// Has neither a mapping key nor an initializer, so it stays 0 unless some code sets it
        /// directly.
        /// </summary>
        public float InGameClearDelay;

        /// <summary>
        /// Private, so callers never read the bare file name. TestStageModelPath prefixes it with
        /// the model directory.
        /// </summary>
        [MappingField("test_stage_file_name", MappingFieldOption.Required)]
        private string _testStageFileName = "test_stage.json";
        /// <summary>
        /// Exposed only through InGamePrerequisiteDataPath, which turns the default into
        /// Text/Models/ingame_prerequisite_datas.json.
        /// </summary>
        [MappingField("ingame_prerequisite_data", MappingFieldOption.Required)]
        private string _inGamePrerequisiteData = "ingame_prerequisite_datas.json";
        /// <summary>
        /// Has no mapping key, so only code can change this count from 8.
        /// </summary>
        public int BalloonPreloadCounts = 8;
        /// <summary>
        /// Out-game and in-game frame rates are separate Required keys, with defaults of 30 and 60.
        /// </summary>
        [MappingField("out_game_fps", MappingFieldOption.Required)]
        public int OutGameFPS = 30;
        [MappingField("in_game_fps", MappingFieldOption.Required)]
        public int InGameFPS = 60;
        [MappingField("verbose_level", MappingFieldOption.Required)]
        public int VerboseLevel = 1;

        // camera
        [MappingField("default_camera_target_range", MappingFieldOption.Required)]
        public Rangef DefaultCameraTargetRange = new Rangef(4.5f, 8f);

        // spine
        public float DefaultSpineTimeScale = 2f;

        // etc
        public float PositionErrorTolerance = 0.2f;
        public float DirectionTurnTolerance = 0.5F;
        public float ChatShowTime = 0.3f;
        public float CharDyingChatRate = 0.3f;
        public float DialogueBoxLifeTime = 5f;
        /// <summary>
        /// This is an int, while the neighbouring encounter settings are floats.
        /// </summary>
        public int EncounterAutoSelectTime = 6;
        public float EncountererFromCameraXOffset = 5;
        public float EncountererCharYOffset = 3.5f;
        public float EncountererObjYOffset = 5;
        /// <summary>
        /// Optional key with a default of 10. The other placement and encounter offsets above it
        /// have no key.
        /// </summary>
        [MappingField("stage_object_placement_offset", MappingFieldOption.Optional)]
        public int StageObjectPlacementOffset = 10;

        #region -- Async Event Pump Config --

        /// <summary>
        /// Required key for the number of async event pumps, with a default of 10.
        /// </summary>
        [MappingField("event_pump_count", MappingFieldOption.Required)]
        public int EventPumpCount = 10;

        #endregion

        #region -- character and monster config --

        /// <summary>
        /// Required key. The default locale code applies whenever the field is not overwritten.
        /// </summary>
        [MappingField("locale_code", MappingFieldOption.Required)]
        public string LocaleCode = "ko_KR";

        [MappingField("is_body_primitive_enable", MappingFieldOption.Required)]
        public bool IsBodyPrimitiveEnable = true;

        [MappingField("is_manual_mode_enable", MappingFieldOption.Required)]
        public bool IsManualModeEnable = true;

        [MappingField("guide_line_hide_time", MappingFieldOption.Optional)]
        public float GuideLineHideTime = 1f;

        public float GuideLineFadeDuration = 0.5f;
        public readonly string FriendlyGuideLinePath = "World/Templates/InGameFriendlyGuideLineTemplate";
        public readonly string EnemyGuideLinePath = "World/Templates/InGameEnemyGuideLineTemplate";

        /// <summary>
        /// Private. It is read only through the FixedScreenWidth property, which adds no logic of
        /// its own.
        /// </summary>
        [MappingField("fixed_screen_width", MappingFieldOption.Required)]
        private int _fixedScreenWidth = 1280;

        [MappingField("character_template", MappingFieldOption.Optional)]
        public string CharacterTemplatePath = "World/Templates/CharacterTemplate";

        [MappingField("titan_template", MappingFieldOption.Optional)]
        public string TitanTemplatePath = "World/Templates/TitanTemplate";

        /// <summary>
        /// Its key begins with a capital O, while every other template key in this block is all
        /// lower case.
        /// </summary>
        [MappingField("Object_template", MappingFieldOption.Optional)]
        public string ObjectTemplatePath = "World/Templates/ObjectTemplate";

        [MappingField("projectile_template", MappingFieldOption.Optional)]
        public string ProjectileTemplatePath = "World/Templates/ProjectileTemplate";

        [MappingField("drop_template", MappingFieldOption.Optional)]
        public string DropTemplatePath = "World/Templates/DropTemplate";

        [MappingField("effect_template", MappingFieldOption.Optional)]
        public string EffectTemplatePath = "World/Templates/EffectTemplate";

        /// <summary>
        /// This key is separate from the one used by DropTemplatePath. A "drop_template" value in the
        /// config file therefore maps only to DropTemplatePath.
        /// </summary>
        [MappingField("area_of_effect_template", MappingFieldOption.Optional)]
        public string AreaOfEffectTemplatePath = "World/Templates/AreaOfEffectTemplate";

        /// <summary>
        /// Readonly and without a key, unlike the other World/Templates paths around it, so this
        /// one cannot be configured.
        /// </summary>
        public readonly string FamiliarTemplatePath = "World/Templates/FamiliarTemplate";

        [MappingField("human_team_board_template", MappingFieldOption.Optional)]
        public string HumanTeamBoardTemplatePath = "UI/Templates/HumanTeamBoardTemplate";

        [MappingField("enemy_team_board_template", MappingFieldOption.Optional)]
        public string EnemyTeamBoardTemplatePath = "UI/Templates/EnemyTeamBoardTemplate";

        public string OutGameMenuTemplate = "UI/Templates/OutGameMenuTemplate";


        [MappingField("character_balloon", MappingFieldOption.Optional)]
        public string CharacterBalloonPath = "UI/Templates/CharacterBalloon";

        /// <summary>
        /// Mapped from the key footing_path, which has no friendly prefix. GetFriendlyFootingPath
        /// does not use this field; it builds a separate name for each slot.
        /// </summary>
        [MappingField("footing_path", MappingFieldOption.Optional)]
        public string FriendlyFootingPath = "char_footing";

        [MappingField("enemy_footing_path", MappingFieldOption.Optional)]
        public string EnemyFootingPath = "char_footing_enemy";

        [MappingField("neutral_footing_path", MappingFieldOption.Optional)]
        public string NeutralFootingPath = "char_footing_neutral";

        /// <summary>
        /// string.Format turns the enum value into its member name, so a member named X yields
        /// UI/Templates/Balloon_X. A numeric value with no defined name is written as a number.
        /// </summary>
        public string GetBalloonPath(BalloonType balloonType)
        {
            return string.Format("UI/Templates/Balloon_{0}", balloonType);
        }

        /// <summary>
        /// slotIndex is zero-based and gets 1 added. For example, 0 gives char_footing_1p and 2
        /// gives char_footing_3p. No range check is made.
        /// </summary>
        public string GetFriendlyFootingPath(int slotIndex)
        {
            return string.Format("char_footing_{0}p", slotIndex + 1);
        }
        #endregion

        /// <summary>
        /// 배속을 조정하는 속도의 배율
        /// Ingame에서만 사용됨.
        /// </summary>
        public float InGameTargetingTimeScaleRate = 0.1f;
        public string InGameTargetingTimeScaleTag = "in_game_targeting";
        public float DefaultDebugTimeScale = 1F;

        #region Action Skill CoolTime Const Data

        /// <summary>
        /// Readonly action-skill limits: 3 skill points, 100 AP, a 3-second prepare delay and a
        /// maximum targeting Y of 11.
        /// </summary>
        public readonly int CharMaxSkillPoint = 3;
        public readonly float CharMaxAP = 100;
        public readonly float ActionPrepareDelay = 3F;
        public readonly float TargetSelectMaxY = 11f;

        #endregion

        #region ActionSkill 타게팅 실행 전 InGame 내 HUD에서 표시되어야 하는 데이터

        // 원형 범위형
        public readonly string ActionSkillCircleArea = "action_skill_area";
        /// <summary>
        /// Sprite names for the circular area, used in its selected and splash states. They sit
        /// beside the base area name above.
        /// </summary>
        public readonly string ActionSkillCircleSelected = "action_skill_area_selected";
        public readonly string ActionSkillCircleAreaSplash = "action_skill_area_splash";

        // 취소 범위(지정 스킬이 발동된 상황에서 다시 발동시 사용)
        public readonly string ActionSkillCancelArea = "action_skill_cancel";

        // 원형범위형 스킬기본(직선/단일/자속/지정과 같은 데이터의 타이밍 스킬에서 사용)
        public readonly string AOESkillCircleArea = "action_skill_aoe";
        public readonly string AOESkillCircleSelected = "action_skill_aoe_selected";

        #endregion

        #region ActionSkill 타게팅 실행 시 보여지는 disable된 ActionSkill Label의 색

        /// <summary>
        /// NGUI colour tags in [rrggbb] form, placed in front of label text to colour it.
        /// </summary>
        public readonly string SpGenActionSkillSpColor = "[87f0ff]";
        public readonly string SpWasteActionSkillSpColor = "[ffffff]";
        public readonly string DisableActionSkillTextColor = "[969696]";

        #endregion

        #region sound
        //sound
        [MappingField("common_button_sound", MappingFieldOption.Optional)]
        public string CommonButtonSound = "system_button_common";
        /// <summary>
        /// The key for this field ends in _sound but the field name says WindowOpen. Config data
        /// has to use the key, not the field name.
        /// </summary>
        [MappingField("common_window_sound", MappingFieldOption.Optional)]
        public string CommonWindowOpenSound = "system_window_common";
        [MappingField("character_levelup_sound", MappingFieldOption.Optional)]
        public string CharacterLevelUpSound = "system_hero_level_up";
        [MappingField("character_join_sound", MappingFieldOption.Optional)]
        public string CharacterJoinSound = "system_hero_join";
        [MappingField("character_skill_levelup_sound", MappingFieldOption.Optional)]
        public string CharacterSkillLevelUpSound = "system_hero_skill_level_up";
        [MappingField("possession_money_sound", MappingFieldOption.Optional)]
        public string PossessionMoneySound = "api_possession_money";
        [MappingField("possession_cash_sound", MappingFieldOption.Optional)]
        public string PossessionCashSound = "api_possession_cash";
        [MappingField("possession_ap_sound", MappingFieldOption.Optional)]
        public string PossessionApSound = "api_possession_ap";

        //dialog
        [MappingField("dialog_sound_id", MappingFieldOption.Optional)]
        public string DialogueSoundID = "system_dialogue_next";
        [MappingField("dialog_closing_sound", MappingFieldOption.Optional)]
        public string DialogueClosingSoundID = "system_dialogue_complete";

        [MappingField("intro_sound_id", MappingFieldOption.Optional)]
        public string IntroSoundID = "system_scene_intro";

        // campaign common
        [MappingField("boss_wave_sound_id", MappingFieldOption.Optional)]
        public string BossWaveSoundID = "bgm_boss_wave";

        [MappingField("campaign_win_sound_id", MappingFieldOption.Optional)]
        public string CampaignWinSoundID = "system_scene_win";

        [MappingField("campaign_lose_sound_id", MappingFieldOption.Optional)]
        public string CampaignLoseSoundID = "system_scene_lose";

        [MappingField("system_lucky_bonus_appear", MappingFieldOption.Optional)]
        public string LuckyBonusAppearSoundID = "system_lucky_bonus_appear";

        /// <summary>
        /// Maps API method names to the sound ID played for their response. This is an Optional
        /// key, and the seven entries below are the defaults.
        /// </summary>
        [MappingField("api_response_sound", MappingFieldOption.Optional)]
        public Dictionary<string, string> ApiResponseSound = new Dictionary<string, string>()
        {
            {"item.compose", "api_item_compose"},
            {"item.sell", "api_item_sell"},
            {"character.equip", "api_item_equip"},
            {"character.rankup", "api_rank_up"},
            {"character.starup", "api_star_up"},
            {"store.buy", "api_shop_purchase" },
            {"campaign.start", "api_start_battle"}
        };

        /// <summary>
        /// Has no mapping key, unlike the other sound IDs in this region.
        /// </summary>
        public string EncounterFadeSoundID = "system_encounter_whitecard";

        #endregion

        #region -- Character Face Table Config Data--
        /// <summary>
        /// A Required key indexed by CharacterFaceType. The defaults give six faces the attachment
        /// names face01 to face06, in enum order.
        /// </summary>
        [MappingField("face_to_attachment", MappingFieldOption.Required)]
        public Dictionary<CharacterFaceType, string> FaceToAttachement = new Dictionary<CharacterFaceType, string>
        {
            {CharacterFaceType.Normal, "face01"},
            {CharacterFaceType.ClosingEyes, "face02"},
            {CharacterFaceType.Smiling, "face03"},
            {CharacterFaceType.Pained, "face04"},
            {CharacterFaceType.Angry, "face05"},
            {CharacterFaceType.Feared, "face06"}
        };
        #endregion

        #region -- SearchDoc Config Data--
        /// <summary>
        /// This and the five dictionaries below share the same four search keys. A new search type
        /// needs an entry in each one, because reading a missing key through the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public Dictionary<string, string> SearchDocName = new Dictionary<string, string>
        {
            {"search_normal_single", "_NormalSingle"},
            {"search_normal_multi", "_NormalMulti"},
            {"search_premium_single", "_PremiumSingle"},
            {"search_premium_multi", "_PremiumMulti"}
        };
        public Dictionary<string, string> SearchEnemyID = new Dictionary<string, string>()
        {
            { "search_normal_single", "monster_001_slime_01" },     // 일반 탐색_솔로
            { "search_normal_multi", "monster_201_goblin_01" },     // 일반 탐색_파티
            { "search_premium_single", "monster_101_wisp_01" },     // 프리미엄 탐색_솔로
            { "search_premium_multi", "monster_501_troll_01" },     // 프리미엄 탐색_파티
        };

        /// <summary>
        /// The negative X value mirrors the enemy horizontally in Unity, and the shared magnitude
        /// sets its size. For example, normal_multi is drawn at 0.425 and premium_multi at 0.675.
        /// </summary>
        public Dictionary<string, Vector3> SearchEnemyScale = new Dictionary<string, Vector3>()
        {
            { "search_normal_single", new Vector3(-0.5f, 0.5f, 0.5f)},     // 일반 탐색_솔로
            { "search_normal_multi", new Vector3(-0.425f, 0.425f, 0.425f)},     // 일반 탐색_파티
            { "search_premium_single", new Vector3(-0.5f, 0.5f, 0.5f)},     // 프리미엄 탐색_솔로
            { "search_premium_multi", new Vector3(-0.675f, 0.675f, 0.675f)},     // 프리미엄 탐색_파티
        };

        /// <summary>
        /// Both multi searches share the mob_ dying animation. The single searches each have their
        /// own animation.
        /// </summary>
        public Dictionary<string, string> SearchEnemyDyingAniName = new Dictionary<string, string>()
        {
            { "search_normal_single", "slime_state_dying_1" },     // 일반 탐색_솔로
            { "search_normal_multi", "mob_state_dying_1" },     // 일반 탐색_파티
            { "search_premium_single", "wisp_state_dying_1" },     // 프리미엄 탐색_솔로
            { "search_premium_multi", "mob_state_dying_1" },     // 프리미엄 탐색_파티
        };

        public Dictionary<string, string> SearchEnemyDeadAniName = new Dictionary<string, string>()
        {
            { "search_normal_single", "slime_state_dead_1" },     // 일반 탐색_솔로
            { "search_normal_multi", "mob_state_dead_1" },     // 일반 탐색_파티
            { "search_premium_single", "wisp_state_dead_1" },     // 프리미엄 탐색_솔로
            { "search_premium_multi", "mob_state_dead_1" },     // 프리미엄 탐색_파티
        };

        public Dictionary<string, string> SearchEnemyDieSound = new Dictionary<string, string>()
        {
            { "search_normal_single", "die_monster_001_slime_01" },     // 일반 탐색_솔로
            { "search_normal_multi", "die_monster_201_goblin_01" },     // 일반 탐색_파티
            { "search_premium_single", "die_monster_101_wisp_01" },     // 프리미엄 탐색_솔로
            { "search_premium_multi", "die_monster_501_troll_01" },     // 프리미엄 탐색_파티
        };

        public Dictionary<string, string> SearchBoxIconName = new Dictionary<string, string>()
        {
            { "search_normal_single", "icon_search_box01" },     // 일반 탐색_솔로
            { "search_normal_multi", "icon_search_box02" },     // 일반 탐색_파티
            { "search_premium_single", "icon_search_box03" },     // 프리미엄 탐색_솔로
            { "search_premium_multi", "icon_search_box04" },     // 프리미엄 탐색_파티
        };
        #endregion

        #region -- Table Data --
        /// <summary>
        /// Optional key for the locale folder, which defaults to Locales.
        /// </summary>
        [MappingField("locales_path", MappingFieldOption.Optional)]
        public string LocalesPath = "Locales";

        /// <summary>
        /// An Optional key can replace the API server address. LocalServerUrl below has no key.
        /// </summary>
        [MappingField("api_url", MappingFieldOption.Optional)]
        public string ApiServerUrl = "http://api-dev.example/rpc";

        public string LocalServerUrl = "http://localhost:5000/rpc";

        /// <summary>
        /// Has no mapping key and is read through UserConfigPath.
        /// </summary>
        private string _userConfigPath = "Text/Configs/config.json";
        #endregion

        #region --  Resource Data --
        /// <summary>
        /// readonly fixes only the dictionary reference. Entries can still be added to or removed
        /// from the shared instance.
        /// </summary>
        public readonly Dictionary<string, string> EffectHighlightLayerName =
            new Dictionary<string, string>
            {
                { "Carpet", "CarpetHighlight" },
            };

        public readonly float ActionSkillEmphasisStartDuration = 0.2f;

        /// <summary>
        /// Bare file names with no directory. Nothing in this class joins them to
        /// BuiltinTableBaseDir or any other folder.
        /// </summary>
        public string CharacterTablePath = "character_table.json";
        public string DropTablePath = "drop_table.json";
        public string TitanTablePath = "titan_table.json";
        public string EffectTablePath = "effect_table.json";
        public string AreaOfEffectTablePath = "area_of_effect_table.json";
        public string SkillTablePath = "skill_table.json";
        public string TriggerActionSkillStatTablePath = "trigger_action_skill_stat_table.json";
        public string DefaultAttackTablePath = "default_attack_table.json";
        public string ActionSkillTablePath = "action_skill_table.json";
        public string ActionTypeDataTablePath = "action_type_data_table.json";
        public string TriggerActionSkillTablePath = "trigger_action_skill_table.json";
        public string SoundCategoryTablePath = "sound_category_table.json";
        public string SoundTablePath = "sound_table.json";
        public string TextTablePath = "text_table.json";
        public string ElementalTablePath = "elemental_table.json";
        public string ConditionTablePath = "condition_table.json";
        public string CharacterFaceTablePath = "face_table.json";
        public string ItemTablePath = "item_table.json";
        public string BattleMapTablePath = "battle_map_table.json";
        public string CharLevelupExpTablePath = "exp_table.json";
        public string MemoryRequireTablePath = "memory_require_table.json";
        public string CharRankupTablePath = "character_rankup_table.json";
        public string OutGameSkillDataPath = "skill_outgame_table.json";
        public string WorldMapTablePath = "world_map_table.json";
        public string BattleTablePath = "battle_table.json";
        public string VipTablePath = "vip_table.json";
        public string EncounterTablePath = "encounter_data.json";
        public string AniDataTablePath = "ani_data_table.json";
        public string QuestTablePath = "quest_table.json";
        public string EmbargoTablePath = "embargo_table.json";
        public string AssaultTablePath = "assault_table.json";
        public string MoneyExchangeTablePath = "money_exchange_table.json";
        public string ImmuneTablePath = "immune_table.json";
        public string TraitTablePath = "trait_table.json";
        public string SkillUnlockTablePath = "action_skill_unlock.json";
        public string SkillLevelUpTablePath = "action_skill_levelup.json";
        public string GearTablePath = "gear_table.json";
        public string SkillElementalTablePath = "skill_elemental_table.json";
        /// <summary>
        /// Holds a file name like the table paths above, even though its name lacks the Path
        /// suffix.
        /// </summary>
        public string ElementEffectIDConventionTable = "element_effect_id_convention.json";

        public string OutGameMapPath = "World/Maps/lobby_map_01";
        public string BodyPrimitivePath = "World/Primitives/BodyQuad";
        public string CastablePrimitivePath = "World/Primitives/CastableSphere";

        /// <summary>
        /// Directory prefixes that end in a slash, so the Get...Path helpers can add a file name
        /// with plain concatenation.
        /// </summary>
        private string _modelDirPath = "Text/Models/";
        private string _skillIconDirPath = "UI/Icons/Skills/";
        private string _conditionIconDirPath = "UI/Icons/Conditions/";
        private string _charIconDirPath = "RunGame/UI/Icons/Faces/";
        private string _mapSpriteDirPath = "UI/Maps/";
        private string _battleIconDirPath = "UI/Icons/Battles/";
        private string _iconSpriteDirPath = "UI/Icons/Items/";
        private string _objSpriteDirPath = "World/Templates/ObjSprites/";
        #region -- Thumb --
        /// <summary>
        /// Some thumb prefixes are folders ending in a slash. Others, such as _thumbOutlinePath,
        /// are file-name stems that a rank number completes.
        /// </summary>
        private string _thumbDirPath = "" + /*미리 선언된 값임을 알리기 위해 추가 선언*/"UI/Thumb/";
        private string _thumbBgDirPath = "" + /*미리 선언된 값임을 알리기 위해 추가 선언*/"UI/Thumb/Sprites/";
        private string _thumbOutlinePath = "" + /*미리 선언된 값임을 알리기 위해 추가 선언*/"UI/Thumb/Sprites/cha_grade_";
        private string _thumbCharBackPath = "" + /*미리 선언된 값임을 알리기 위해 추가 선언*/"UI/Thumb/Sprites/slot_charback_grade";
        private string _thumbItemGlowPath = "" + /*미리 선언된 값임을 알리기 위해 추가 선언*/"UI/Thumb/Sprites/slot_itemglow_grade";
        private string _thumbItemBackPath = "" + /*미리 선언된 값임을 알리기 위해 추가 선언*/"UI/Thumb/Sprites/slot_itemback_grade";
        public string NotEquipedItemBg = "" + /*미리 선언된 값임을 알리기 위해 추가 선언*/"UI/Thumb/Sprites/slot_popup_item_bg_01";
        private string _equipRankSlotPath = "" + /*미리 선언된 값임을 알리기 위해 추가 선언*/"UI/Thumb/Sprites/enhance_slot_";
        #endregion
        private string _spineDirPath = "World/Spines/";
        private string _mapDirPath = "World/Maps/";
        private string _audioClipPath = "Sounds/";

        // quest
        private string _questIconDirPath = "UI/Icons/Quests/";

        // assault
        private string _assaultIconDirPath = "UI/Icons/Assaults/";

        // equip
        private string _gearIconDirPath = "UI/Icons/Gears/";

        //trail
        private string _trailDirPath = string.Empty;

        #endregion

        #region -- UI Effect Data --
        public UnityEngine.Color SkillGreyColor = new Color(0.30F, 0.30F, 0.30F, 1F);
        public float BalloonCoolTime = 0.02f;
        public float UIChangeTime = 0.5f;
        public float UIFadeTime = 0.25f;
        /// <summary>
        /// Readonly UI timings in seconds for hiding the board, the boss HUD and the end-of-game
        /// blur, plus the blur's distance and corner values.
        /// </summary>
        public readonly float InGameBoardHideDuration = 0.5F;
        public readonly float InGameBossHUDShowDuration = 0.5F;
        public readonly float InGameBossHUDHideDuration = 1F;
        public readonly float InGameEndBlurStartDelay = 1F;
        public readonly float InGameEndBlurDistance = 3F;
        public readonly float InGameEndBlurCorner = 1F;
        public readonly float InGameEndBlurDuration = 1.5F;
        public readonly EasingType InGameEndBlurEaseType = EasingType.Linear;

        public float LevelUpPTTime = 0.3f;
        public float ExpPTTime = 2f;
        public float ExpPTSkipTime = 0.2f;
        public float ItemPTTime = 1f;
        /// <summary>
        /// Scales X and Y to 1.2 and leaves Z at 1, so the bounce only grows the object within its
        /// plane.
        /// </summary>
        public Vector3 BounceScale = new Vector3(1.2f, 1.2f, 1F);
        public UnityEngine.Color ExpBarTweenColor = new Color(139, 196, 243);
        #endregion

        #region Battle Config Data

        public float CharacterDyingBlinkInterval = 0.05f;

        /// <summary>
        /// A Required key read through WaveClearHPRecoveryRate, with a default of 0.2.
        /// </summary>
        [MappingField("wave_clear_hp_recover_rate", MappingFieldOption.Required)]
        private float _waveClearHpRecoverRate = 0.2F;

        public readonly float ApproachableSectorAngle = 21f;

        public Rangef EyeBlinkInterval = new Rangef(1.5F, 2.5F);


        /// <summary>
        /// Chosen by GetGameTime. The parallel expedition value is half the normal one: 90 against
        /// 180.
        /// </summary>
        private readonly int _gameTimeForNormal = 180;
        private readonly int _gameTimeForParallelExpedition = 90;
        public readonly float ParallelExpeditionHpRestore = 0.2F;

        /// <summary>
        /// Chosen by GetRapidClearCondition, again half the normal value for parallel expeditions:
        /// 45 against 90.
        /// </summary>
        private readonly int _rapidConditionForNormal = 90;
        private readonly int _rapidConditionForParallelExpedition = 45;

        /// <summary>
        /// Computed properties like this one return literals, so config data cannot change them.
        /// </summary>
        public float AudioBlendTime
        {
            get { return 3; }
        }

        public string BuiltinTableBaseDir
        {
            get
            {
                return "Text/Tables/Offline_Tables/";
            }
        }

        /// <summary>
        /// Resolves to Text/Models/offline_stage.json through GetModelPath.
        /// </summary>
        public string OfflineInGameDataPath
        {
            get { return GetModelPath(_offlineInGameData); }
        }

        /// <summary>
        /// Only a getter, so code outside the class cannot change the mapped rate after loading.
        /// </summary>
        public float WaveClearHPRecoveryRate
        {
            get
            {
                return _waveClearHpRecoverRate;
            }
        }

        public float BossDialogueHpRate
        {
            get { return 0.3F; }
        }

        public float BossDialogueApRate
        {
            get { return 0.6F; }
        }

        public float BossWaveDirectTime
        {
            get
            {
                return 4F;
            }
        }

        public float BossSoundDirectTime
        {
            get
            {
                return 1F;
            }
        }

        /// <summary>
        /// Only PARALLEL_EXPEDITION gets the short time. Every other BattleType value falls through
        /// to the normal time of 180.
        /// </summary>
        public int GetGameTime(BattleType battleType)
        {
            if (battleType == BattleType.PARALLEL_EXPEDITION) return _gameTimeForParallelExpedition;

            return _gameTimeForNormal;
        }

        /// <summary>
        /// Same selection as GetGameTime: PARALLEL_EXPEDITION returns 45 and every other type
        /// returns 90.
        /// </summary>
        public int GetRapidClearCondition(BattleType battleType)
        {
            if (battleType == BattleType.PARALLEL_EXPEDITION) return _rapidConditionForParallelExpedition;

            return _rapidConditionForNormal;
        }

        #endregion
        #region ###Path Method###

        /// <summary>
        /// Appends the name with no separator or extension handling, so the caller must pass a bare
        /// file name.
        /// </summary>
        public string GetThumbPath(string thubName)
        {
            return _thumbDirPath + thubName;
        }

        public string GetThumbBgPath(string bgName)
        {
            return _thumbBgDirPath + bgName;
        }

        /// <summary>
        /// Appends the rank as text, so GetCharOutlinePath(3) returns UI/Thumb/Sprites/cha_grade_3.
        /// </summary>
        public string GetCharOutlinePath(int rank)
        {
            var value = rank.ToString();
            return _thumbOutlinePath + value;
        }

        /// <summary>
        /// Sorts ranks into background bands. Ranks 1-2 give 2, 3-5 give 3 and 6-9 give 4. Any
        /// other rank, such as 0 or 10, keeps 1. For example, rank 7 returns
        /// UI/Thumb/Sprites/slot_charback_grade4.
        /// </summary>
        public string GetCharBackGround(int rank)
        {
            var value = 1;  // 일반
            if (rank >= 1 && rank <= 2) // 하급
            {
                value = 2;
            }
            else if (rank >= 3 && rank <= 5)    // 상급
            {
                value = 3;
            }
            else if (rank >= 6 && rank <= 9)   // 최상급
            {
                value = 4;
            }

            return _thumbCharBackPath + value;
        }

        /// <summary>
        /// The int rank is appended directly, with no banding. Rank 2 gives slot_itemglow_grade2.
        /// </summary>
        public string GetItemGlowPath(int rank)
        {
            return _thumbItemGlowPath + rank;
        }

        public string GetItemBackGround(int rank)
        {
            return _thumbItemBackPath + rank;
        }

        /// <summary>
        /// Converts the rank to text first. The result matches plain concatenation, as in
        /// GetItemGlowPath.
        /// </summary>
        public string GetEquipRankSlotPath(int equipRank)
        {
            var value = equipRank.ToString();
            return _equipRankSlotPath + value;
        }

        public string GetItemIconPath(string iconFileName)
        {
            return _iconSpriteDirPath + iconFileName;
        }

        public string GetObjSpritePath(string objFileName)
        {
            return _objSpriteDirPath + objFileName;
        }

        /// <summary>
        /// Also used by OfflineInGameDataPath, TestStageModelPath and InGamePrerequisiteDataPath to
        /// put a file name under Text/Models/.
        /// </summary>
        public string GetModelPath(string stageFileName)
        {
            return _modelDirPath + stageFileName;
        }

        public string GetSkillIconPath(string iconFileName)
        {
            return _skillIconDirPath + iconFileName;
        }

        public string GetConditionIconPath(string iconFileName)
        {
            return _conditionIconDirPath + iconFileName;
        }

        public string GetCharIconPath(string iconFileName)
        {
            return _charIconDirPath + iconFileName;
        }

        public string GetMapSpritePath(string mapSpriteName)
        {
            return _mapSpriteDirPath + mapSpriteName;
        }

        public string GetBattleIconPath(string iconFileName)
        {
            return _battleIconDirPath + iconFileName;
        }


        public string GetTrailPath(string trailFileName)
        {
            return _trailDirPath + trailFileName;
        }


        /// <summary>
        /// Like the other helpers, it joins the Spine folder and the name with nothing in between.
        /// </summary>
        public string GetSpinePath(string spineFileName)
        {
            return _spineDirPath + spineFileName;
        }

        public string GetMapPrefabPath(string mapFileName)
        {
            return _mapDirPath + mapFileName;
        }

        /// <summary>
        /// Prefixes Sounds/ to a clip name. Sound IDs stored elsewhere in this class are bare names
        /// of that kind.
        /// </summary>
        public string GetAudioClipPath(string clipName)
        {
            return _audioClipPath + clipName;
        }

        // quest
        public string GetQuestIconPath(string iconFileName)
        {
            return _questIconDirPath + iconFileName;
        }

        // assault
        public string GetAssaultIconPath(string iconName)
        {
            return _assaultIconDirPath + iconName;
        }

        // equip
        public string GetGearIconPath(string iconName)
        {
            return _gearIconDirPath + iconName;
        }

        #endregion
        #region -- in game Design View Setting Data --

        /// <summary>
        /// Five names, where the first two entries are the same grade_c sprite.
        /// </summary>
        public string[] RewardBoxSpriteNames = new[]
        {
            "rewardbox_smallicon_grade_c",
            "rewardbox_smallicon_grade_c",
            "rewardbox_smallicon_grade_b",
            "rewardbox_smallicon_grade_a",
            "rewardbox_smallicon_grade_s",
        };


        /// <summary>
        /// Three sorting layer names, ordered from back to front.
        /// </summary>
        public string[] SortingLayerNames = new[]
        {
            "Background",
            "Mainground",
            "Foreground"
        };


        public List<string> BasicRewardItems = new List<string>()
        {
            "ingredient_cube_00",
        };
        #endregion



        /// <summary>
        /// Indexes RankTextColors directly. Ranks 0-9 parse their tag with alpha 1; for example,
        /// rank 3 gives the [1f98ea] colour. Rank 10 or higher returns white.
        /// </summary>
        public Color RankColor(int rank)
        {
            var maxLength = RankTextColors.Length;
            if (rank < maxLength)
            {
                var colorString = RankTextColors[rank];
                var color = NGUIText.ParseColor(colorString, 1);
                return color;
            }

            return Color.white;
        }
        #region IntroDialogue Data

        /// <summary>
        /// Ten entries, for indexes 0 to 9. The colour groups follow the same bands as
        /// GetCharBackGround: 1-2, 3-5 and 6-9, with 0 on its own.
        /// </summary>
        public string[] RankTextColors = new[]
        {
            "[aaaaaa]",
            "[2adb37]",
            "[2adb37]",
            "[1f98ea]",
            "[1f98ea]",
            "[1f98ea]",
            "[a321e8]",
            "[a321e8]",
            "[a321e8]",
            "[a321e8]",
        };
        #endregion

        #region -- Stat 0 is un-view Stat --
        //Character.cs 에서 스탯 리스트를 보여주기 위해 사용하는 값.

        public Dictionary<string, bool> StatNameZeroViewDict = new Dictionary<string, bool>
        {
            {"AttackPoint", true},
            {"CriticalProb", false},
            {"CriticalScaleAdd", false},
            {"MindPoint", false},
            {"DefencePoint", true},
            {"DodgeProb", false},
            {"MaxHealthPoint", true},
            {"HPRegen", true},
        };

        // config data.
        /// <summary>
        /// percent value 로 표현되어야 하는 스탯에 대한 명칭 리스트.
        /// </summary>
        public List<string> PercentValueStatNames = new List<string>
        {
            {"CriticalProb"},
            {"CriticalScaleAdd"},
            {"DodgeProb"},
        };
        #endregion

        #region -- IG Text Color Data --

        /// <summary>
        /// Tags for enabled and disabled text states, in the same bracketed form as the other
        /// colour strings.
        /// </summary>
        public readonly string EnableTextColor = "[08FF00]";
        public readonly string DisableTextColor = "[B4A99A]";

        /// <summary>
        /// All six element colours currently hold the same white tag. GetElementColor picks among
        /// them, so changing one field changes only its element.
        /// </summary>
        public readonly string NormalTextColor = "[FFFFFF]";
        public readonly string FireTextColor = "[FFFFFF]";
        public readonly string WaterTextColor = "[FFFFFF]";
        public readonly string ForestTextColor = "[FFFFFF]";
        public readonly string LightTextColor = "[FFFFFF]";
        public readonly string DarkTextColor = "[FFFFFF]";

        /// <summary>
        /// Four team colours, for indexes 0 to 3, read only through InGameHUDTeamIndexColor.
        /// </summary>
        private string[] _inGameHUDTeamIndexColorArr = new[]
        {
            "[FF4436]",
            "[FFE100]",
            "[00FF48]",
            "[38F2FF]",
        };
        #endregion



        #region ### InGame함수 ###
        #region -- InGame View Setting Data --

        public readonly int InGameChargedCharYOffset = 6;
        public readonly int InGameFocusedCharYOffset = 10;

        /// <summary>
        /// Selected and unselected character sizes, 128 and 100. The selected SP is enlarged by a
        /// separate factor of 1.2.
        /// </summary>
        public readonly int InGameSelectedCharSize = 128;
        public readonly int InGameNoneSelectedCharSize = 100;
        public readonly float InGameSelectedCharSpMagnifying = 1.2f;

        public readonly float InnerColorAlpha = 0.16f;
        public readonly string CharacterFootingPivot = "FootingPivot";
        public readonly string CharacterTopPivop = "TopPivot";
        public readonly string CharacterShadowQuad = "ShadowQuad";
        public readonly string BalloonRecoverTextColor = "[00EC0B]";

        /// <summary>
        /// Maps each ElementalType to its field. A value outside these six cases returns an empty
        /// string, so a caller that prepends the result adds no colour tag.
        /// </summary>
        public string GetElementColor(ElementalType elementType)
        {
            switch (elementType)
            {
                case ElementalType.None:
                    return NormalTextColor;

                case ElementalType.Fire:
                    return FireTextColor;

                case ElementalType.Water:
                    return WaterTextColor;

                case ElementalType.Forest:
                    return ForestTextColor;

                case ElementalType.Light:
                    return LightTextColor;

                case ElementalType.Dark:
                    return DarkTextColor;
            }

            return string.Empty;
        }

        /// <summary>
        /// Only indexes 0-3 are parsed; any other index returns white. For example, [00FF48] parses
        /// with r = 0, which becomes 1/255, about 0.0039. Green stays 1 and blue stays 72/255.
        /// </summary>
        public Color InGameHUDTeamIndexColor(int index)
        {
            if (index >= 0 && index < _inGameHUDTeamIndexColorArr.Length)
            {
                var color = NGUIText.ParseColor(_inGameHUDTeamIndexColorArr[index], 1);
                // 0 값이 하나라도 들어가면, 쉐이더에서 색을 제대로 못인식함.
                // 실제 똑같진 않지만, 허용 범위 내에서 해결함.
                if (color.r == 0.0f)
                    color.r = (1.0f / 255.0f);
                if (color.g == 0.0f)
                    color.g = (1.0f / 255.0f);
                if (color.b == 0.0f)
                    color.b = (1.0f / 255.0f);

                return color;
            }
            return Color.white;
        }

        /// <summary>
        /// slot is zero-based, so slot 0 gives gauge_hud_sp_1p.
        /// </summary>
        public string InGameSpSpriteName(int slot)
        {
            return string.Format("gauge_hud_sp_{0}p", slot + 1);
        }

        #region -- Targetable Char Color Data --

        /// <summary>
        /// Each read parses the tag again, so no colour is cached. The parsed Color is converted
        /// implicitly to Color32 on return.
        /// </summary>
        public Color32 TargetableEnemyOutColor
        {
            get { return NGUITools.ParseColor("[FF3136]", 1); }
        }

        public Color32 TargetableEnemyInnerColor
        {
            get { return NGUITools.ParseColor("[ff2727]", 1); }
        }

        public Color32 TargetableAllyOutColor
        {
            get { return NGUITools.ParseColor("[23ff58]", 1); }
        }

        public Color32 TargetableAllyInnerColor
        {
            get { return NGUITools.ParseColor("[1fff49]", 1); }
        }
        #endregion

        #region - Item Upgrade Color -
        /// <summary>
        /// The text colour is chosen the opposite way from GetGearUpgradeBGColor. false returns
        /// [fef8d9] and true returns [6e401c].
        /// </summary>
        public string GetGearUpgradeColor(bool beAble)
        {
            if (!beAble)
                return "[fef8d9]";
            else
                return "[6e401c]";
        }

        /// <summary>
        /// true gives a white background. false parses the [ff6a6a] tag.
        /// </summary>
        public Color32 GetGearUpgradeBGColor(bool beAble)
        {
            if (beAble)
                return Color.white;
            else
                return NGUITools.ParseColor("[ff6a6a]", 1);
        }
        #endregion


        #region - AP -
        /// <summary>
        /// APChargedColor and APChargedIconColor parse the same tag. They can be changed
        /// separately, because each one has its own getter.
        /// </summary>
        public Color32 APChargedColor
        {
            get { return NGUITools.ParseColor("[1EFF96]", 1); }
        }

        public Color32 APChargedIconColor
        {
            get { return NGUITools.ParseColor("[1EFF96]", 1); }
        }

        public Color32 DeadIconColor
        {
            get { return NGUITools.ParseColor("[FF3214]", 1); }
        }

        /// <summary>
        /// Blends the two parsed colours by factor: 0 gives the first, 1 gives the second and 0.5
        /// gives the midpoint. Unity's Color.Lerp clamps factor to 0..1. Both tags are parsed on
        /// every call.
        /// </summary>
        public Color32 GetAPChargeLevelColor(float factor)
        {
            var rangeColor1 = NGUITools.ParseColor("[617e8c]", 1);
            var rangeColor2 = NGUITools.ParseColor("[7ce6a3]", 1);
            return Color.Lerp(rangeColor1, rangeColor2, factor);
        }

        public readonly float PossessionTweenDuartion = 0.2f;
        public readonly float BattlePointTweenDuration = 0.2f;

        #endregion
        #region - Pepare State Effect Vfx ID -

        #region ActionSkill - 등장시 스킬명 연출 VFX
        /// <summary>
        /// Type 0 of the shared prepare-effect ID pattern. The EventSkill and DyingSkill versions
        /// below use types 1 and 2.
        /// </summary>
        public string GetPrepareEffectIDType0(ElementalType elementalType)
        {
            return _GetPrepareEffectID(0, elementalType);
        }
        #endregion
        #region EventSkill - 등장시 스킬명 연출 VFX
        public string GetPrepareEffectIDType1(ElementalType elementalType)
        {
            return _GetPrepareEffectID(1, elementalType);
        }
        #endregion
        #region DyingSkill - 등장시 스킬명 연출 VFX
        public string GetPrepareEffectIDType2(ElementalType elementalType)
        {
            return _GetPrepareEffectID(2, elementalType);
        }
        #endregion

        /// <summary>
        /// Builds the suffix from the type digit, an element code and an element name. For example,
        /// type 1 with Fire gives 102_fire, so the ID is skill_prepare_102_fire_01.
        /// ElementalType.None and any unlisted value return an empty string instead.
        /// </summary>
        private string _GetPrepareEffectID(int type, ElementalType elementalType)
        {
            var pattern = @"skill_prepare_{0}_01";
            var suffix = string.Empty;
            switch (elementalType)
            {
                case ElementalType.Water:
                    suffix = type + "01_water";
                    break;

                case ElementalType.Fire:
                    suffix = type + "02_fire";
                    break;

                case ElementalType.Forest:
                    suffix = type + "03_forest";
                    break;

                case ElementalType.Light:
                    suffix = type + "04_light";
                    break;

                case ElementalType.Dark:
                    suffix = type + "05_dark";
                    break;

                default:
                    return string.Empty;
            }

            return string.Format(pattern, suffix);
        }
        #endregion
        #region Server Config Data

        #region -- System Common --
        /// <summary>
        /// API method names in the same dotted form as the ApiResponseSound keys.
        /// </summary>
        public List<string> HideLoadingApiName = new List<string>()
        {
            "server.gateway",
            "user.signup",
            "user.signin",
            "server.proto",
            "campaign.end"
        };

        /// <summary>
        /// Four background paths under UI/Maps/, the same folder that _mapSpriteDirPath points to.
        /// </summary>
        public List<string> BattleBG = new List<string>()
        {
        "UI/Maps/bg_stagemap_pav_dummy",
        "UI/Maps/bg_stagemap_deepforest_dummy",
        "UI/Maps/bg_stagemap_deadmine_dummy",
        "UI/Maps/bg_stagemap_snowforest_dummy"
        };

        #endregion
        #endregion


        #region -- Others -- 

        #region HexConfig Data
        /// <summary>
        /// The arguments are width then height, so the hex width is 1.6 and the height is 0.9.
        /// </summary>
        private HexConfig _hexConfig = new HexConfig(1.6f, 0.9f);

        /// <summary>
        /// Returns the same instance on every read. Its private setters stop callers from changing
        /// the shared values.
        /// </summary>
        public HexConfig HexConfig
        {
            get { return _hexConfig; }
        }
        #endregion

        public string UserConfigPath
        {
            get { return _userConfigPath; }
        }

        public int FixedScreenWidth
        {
            get { return _fixedScreenWidth; }
        }

        /// <summary>
        /// Resolves to Text/Models/test_stage.json with the default file name.
        /// </summary>
        public string TestStageModelPath
        {
            get { return GetModelPath(_testStageFileName); }
        }

        public string InGamePrerequisiteDataPath
        {
            get { return GetModelPath(_inGamePrerequisiteData); }
        }


        public readonly int Salt = 560607282;
        #endregion
        #endregion
        #endregion
        #endregion
    }

    #region #### Config Data Class ####

    #region HexConfigData Class
    /// <summary>
    /// Hex Config Data
    /// </summary>
    public class HexConfig
    {
        /// <summary>
        /// The private setters mean only the constructor assigns Width and Height.
        /// </summary>
        public float Width { get; private set; }
        public float Height { get; private set; }

        /// <summary>
        /// Takes the width first and then the height, in the same order the AppConfig initializer
        /// passes them.
        /// </summary>
        public HexConfig(float w, float h)
        {
            Width = w;
            Height = h;
        }
    }
    #endregion

    #endregion
}
