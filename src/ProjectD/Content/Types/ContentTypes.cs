/*
 * Content enums and string-constant classes. Enum members have no explicit values, so they count
 * up from 0 in declaration order, and default(T) is the first member. Inserting or reordering
 * members renumbers every later one, which matters wherever the integer is stored or compared. The
 * string constants are compared case-sensitively by ==.
 */
namespace Telreto.ProjectD.Content.Types
{
    public enum ConditionAffectType
    {
        /// <summary>
        /// NONE is 0, so an unset field reads as no effect. In the UP/DOWN pairs from 3 to 12, each
        /// UP takes an odd value and its DOWN the next even one, for example ATK_UP 3 and ATK_DOWN
        /// 4. DAMAGE_REDUCE_SCALE is 13 and has no pair.
        /// </summary>
        NONE,
        HEAL,
        DAMAGE,
        ATK_UP,
        ATK_DOWN,
        DEF_UP,
        DEF_DOWN,
        CRI_PROB_UP,
        CRI_PROB_DOWN,
        CRI_SCALE_UP,
        CRI_SCALE_DOWN,
        DODGE_PROB_UP,
        DODGE_PROB_DOWN,
        DAMAGE_REDUCE_SCALE,
    }

    public enum ConditionBanType
    {
        /// <summary>
        /// There is no neutral member, so default(ConditionBanType) and any unset field read as
        /// MOVING_BAN (0).
        /// </summary>
        MOVING_BAN,
        ATTACK_BAN,
        SKILL_BAN,
        AP_CHARGE_BAN,
        UNDER_ATTACKED_BAN,
        TAUNTED,
        CONFUSED,
    }

    public enum ConditionCategoryRelationType
    {
        /// <summary>
        /// ADD is 0 and therefore the default.
        /// </summary>
        ADD,
        DEL,
        NOT,
    }

    public enum ConditionRelativeType
    {
        NONE,
        TARGET_HP,
        TARGET_MAX_HP,
        TARGET_ATTACK_POINT,
        TARGET_DEFENCE_POINT,
    }

    public enum ConditionStateType
    {
        ADDED,
        REMOVED,
    }

    public enum ContentsType
    {
        /// <summary>
        /// Twenty members, numbered from None 0 to TranscendCampaign 19.
        /// </summary>
        None,
        Character,
        Store,
        Inventory,
        Search,
        Campaign,
        RuinsAssault,
        ColonyAssault,
        Ranking,
        Arena,
        MailBox,
        Guild,
        GuildArena,
        Quest,
        ParallelExpedition,
        InfiniteStairs,
        RuinsExpedition,
        TranscendExpedition,
        WeeklyCampaign,
        TranscendCampaign,
    }

    public enum DialogueType
    {
        NONE,
        DESCRIPTION,
        START,
        WIN,
    }

    public static class EnemyCategory
    {
        /// <summary>
        /// These are lower-case literals, so with ordinal == a value such as "Goblin" does not
        /// match GOBLIN.
        /// </summary>
        public const string GOBLIN = "goblin";
        public const string ORC = "orc";
        public const string SLIME = "slime";
        public const string HEAVY = "heavy";
        public const string WISP = "wisp";
    }

    public static class InGameTutorialSpriteType
    {
        public const string NONE = "";
        /// <summary>
        /// Being const, these strings are copied into every referencing assembly at compile time,
        /// so changing one requires rebuilding those callers.
        /// </summary>
        public const string AP_TUTORIAL_01 = "ApTutorial01";
        public const string SP_TUTORIAL_01 = "SpTutorial01";
        public const string SP_TUTORIAL_02 = "SpTutorial02";
        public const string SP_TUTORIAL_03 = "SpTutorial03";
        public const string SKILL_USE_TUTORIAL_05 = "SkillUseTutorial05";
        public const string MANUAL_SWITCHING_TUTORIAL_01 = "ManualSwitchingTutorial01";
        public const string AUTO_SWITCHING_TUTORIAL_01 = "AutoSwitchingTutorial01";
        public const string SKILL_CANCLE_TUTORIAL_01 = "SkillCancleTutorial01";
        public const string SKILL_CANCLE_TUTORIAL_02 = "SkillCancleTutorial02";
    }

    public enum InGameTutorialStepType
    {
        NONE,
        DIALOG,
        SKILL_START,
        NEXT_TUTORIAL,
    }

    public enum InGameTutorialType
    {
        NONE,
        AP_TUTORIAL,
        SP_TUTORIAL,
        SKILL_USE_TUTORIAL,
        MANUAL_SWITCHING_TUTORIAL,
        AUTO_SWITCHING_TUTORIAL,
        SKILL_CANCLE_TUTORIAL,
    }

    public enum MissionType
    {
        NONE,
        LEVEL_UP,
        DISTANCE,
        SCORE,
        COIN,
        ATTACK_DEFAULT,
        ATTACK_SKILL,
        ATTACK_MOVE,
        ATTACK_DEFAULT_NOT_OVERHEATED,
        ATTACK_MOVE_NOT_OVERHEATED,
        KILL_ALL,
        KILL_DEFAULT,
        KILL_SKILL,
        KILL_MOVE,
        KILL_COMBO,
        KILL_BONUS,
        HUNT_HEAVY,
    }

    public enum PartyType
    {
        /// <summary>
        /// There is no None member, so an unset PartyType reads as Campaign (0).
        /// </summary>
        Campaign,
        Ruins,
        Transcend_Melee,
        Transcend_Range,
        Transcend_Female,
        Parallel_Expedition,
    }

    public enum PurchaseItemType
    {
        StartingStat,
        MaxStat,
    }

    public enum RunGameMode
    {
        /// <summary>
        /// NONE is declared last with value 2, so default(RunGameMode) is NORMAL rather than NONE.
        /// </summary>
        NORMAL,
        INFINITE,
        NONE,
    }

    public enum RunnerFaceType
    {
        /// <summary>
        /// Uses the same six names in the same order as Face and CharacterFaceType, so an integer
        /// cast between them maps Normal 0 through Feared 5 to the matching name.
        /// </summary>
        Normal,
        ClosingEyes,
        Smiling,
        Pained,
        Angry,
        Feared,
    }

    public enum RunnerPositionType
    {
        NONE,
        FRONT,
        MID,
        TAIL,
    }

    public enum RunnerStatType
    {
        ATTACK,
        SKILL,
        LINE,
        LUCK,
    }

    public enum RunnerUnlockPriceType
    {
        CASH,
        MONEY,
    }

    public enum SkillActiveType
    {
        DEFAULT,
        MULTILINE,
        /// <summary>
        /// NONE has value 2, so the default is DEFAULT (0).
        /// </summary>
        NONE,
    }

    public enum SkillHitType
    {
        BASH,
        BOWLING,
        BASH_POSITION,
        KNOCKBACK_BULLET,
        MAGNETIC_BOLT,
        FURY_ATTACK,
        TIME_BOMB,
        BREAK_HURDLE,
        /// <summary>
        /// NONE is 8, placed after the eight hit kinds, so default(SkillHitType) is BASH.
        /// </summary>
        NONE,
    }

    public enum StoreType
    {
        /// <summary>
        /// The member names are lower-case, so ToString returns "normal" and "hidden", and
        /// Enum.Parse without ignoreCase rejects "Normal".
        /// </summary>
        normal,
        hidden,
    }

    public enum TriggerType
    {
        ENTER,
        EXIT,
        STAY,
    }
}
