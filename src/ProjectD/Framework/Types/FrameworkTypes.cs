/*
 * Gameplay enums for skills, combat, characters, targeting, sound, settings and UI widgets. No
 * member has an explicit value except SessionType.OutGame, so the rest count from 0 in declaration
 * order. Where NONE or None is declared last or in the middle, it is not the default, because
 * default(T) is whichever member is 0. Adding or moving a member renumbers every later one.
 */
namespace Telreto.ProjectD.Framework.Types
{
    public enum ActionControlType
    {
        /// <summary>
        /// There is a single member, so the only named value, including the default, is CANCEL.
        /// </summary>
        CANCEL,
    }

    public enum ActionSkillAreaType
    {
        NONE,
        CIRCLE,
        RECTANGLE,
        DIRECTIVITY,
    }

    public enum ActionSkillTargetType
    {
        NONE,
        SINGLE,
        MULTI,
    }

    public enum ActionSkillTriggerType
    {
        NONE,
        SKILL_DAMAGE,
        CHARACTER_DIE,
        /// <summary>
        /// All_DAMAGE keeps this mixed casing in ToString and in case-sensitive Enum.Parse.
        /// </summary>
        All_DAMAGE,
    }

    public enum ActionSkillType
    {
        /// <summary>
        /// There are 63 members. CONTINUOUS_CUT is 0 and the default, NONE is 61 and DEFAULT is 62,
        /// so adding a skill before NONE moves both of them up by one.
        /// </summary>
        CONTINUOUS_CUT,
        FINAL_BLOW,
        STAB,
        TEAM_DEFENCE_UP,
        TAUNT_AREA,
        COUNTER_ATTACK,
        JUDGEMENT_SHIELD1,
        JUDGEMENT_SHIELD2,
        CHAIN_LIGHTNING,
        LIGHTNING_BOLT,
        MAGNETIC_FIELD,
        LIGHTNING_FIELD,
        HEAL,
        HEAL_BASED_ATK,
        HEAL_CLEARING_ANI,
        DEFENCING,
        CHARGING_FIRE_BALL,
        METEOR_SWARM,
        FIRE_BOMB,
        CRUSH,
        SUICIDE_BOMB1,
        SUICIDE_BOMB2,
        SUMMON,
        SLAM_BASH,
        BURST,
        GOLDEN_FLASH,
        CHAIN_STAR_FALL,
        SMITE,
        TEAM_REJUVENATE,
        FLAME_CUT,
        SELF_CRITICAL_DEFENCE_CONDITION,
        DASH_STRIKE,
        CONDITION_HIT,
        TARGET_CONDITION,
        DAMAGE_REDUCE,
        MAKE_AOE,
        BACK_STAB,
        ALPHA_STRIKE,
        TEAM_DEFENCE_UP2,
        BASH_EXPLOSION,
        LEAP_TAUNT,
        INCOGNITO,
        HEAL_BOMB,
        RANDOM_GOBLIN_BOMB,
        FLASH_BOMB,
        COVERING_FIRE,
        RELOAD,
        SNIPING,
        JUDGE_LIGHT,
        BLESS_LIGHT,
        SUDDEN_ATTACK,
        NATURAL_STRIKE,
        FIREBALL,
        FIRE_SHOWER,
        METEOR_STRIKE,
        THUNDER_STRIKE,
        EARTHQUAKE,
        HURRICANE,
        FAIRY_SEAL,
        THORMBUSH_RESTRICTION,
        HEAL_AREA,
        NONE,
        DEFAULT,
    }

    public enum AoeType
    {
        /// <summary>
        /// NONE is 3 and declared last, so default(AoeType) is RECOVER_HP.
        /// </summary>
        RECOVER_HP,
        GIVE_DAMAGE,
        STUN_2_TICK,
        NONE,
    }

    public enum ApproachingMethod
    {
        /// <summary>
        /// APPROACHING_DIRECTION is 0 and therefore the default.
        /// </summary>
        APPROACHING_DIRECTION,
        BASE_DIRECTION,
    }

    public enum AreaType
    {
        /// <summary>
        /// HeroSpawnArea is 0 and therefore the default.
        /// </summary>
        HeroSpawnArea,
        BattleArea,
        WalkArea,
    }

    public enum AssaultType
    {
        NONE,
        GUIDE,
        SOUVENIR,
        MELEE,
        RANGED,
        FEMALE,
    }

    public enum BalloonType
    {
        Normal,
        CriticalHit,
        ConditionHit,
        Emotion,
        Miss,
        CharChat,
        CharShout,
        CharTrait,
        CriticalSkillHit,
        SkillHit,
        AOEHit,
        AOEHeal,
        CriticalAOEHit,
        GoldEarn,
    }

    public enum BattleType
    {
        NORMAL,
        HARD,
        RUINS,
        COLONY,
        PARALLEL_EXPEDITION,
        CHALLENGE,
    }

    public enum CharacterClassType
    {
        /// <summary>
        /// There is no None member, so an unset class reads as Tanker (0), while
        /// CharacterRoleType.TANKER is 1. Casting one enum's integer to the other does not keep the
        /// matching name.
        /// </summary>
        Tanker,
        Fighter,
        Mage,
        Healer,
    }

    /// <summary>
    /// Uses the same names and values as Face and RunnerFaceType.
    /// </summary>
    public enum CharacterFaceType
    {
        Normal,
        ClosingEyes,
        Smiling,
        Pained,
        Angry,
        Feared,
    }

    public enum CharacterReachType
    {
        /// <summary>
        /// MElEE is spelled with a lower-case l, so ToString yields "MElEE", and Enum.Parse of
        /// "MELEE" fails unless case is ignored.
        /// </summary>
        MElEE,
        RANGE,
    }

    public enum CharacterRoleType
    {
        NONE,
        TANKER,
        DEALER,
        SUPPORTER,
    }

    public enum DamageType
    {
        Default,
        SkillDamage,
        ConditionDamage,
        AOEDamage,
        ItemDamage,
    }

    public enum ElementalType
    {
        /// <summary>
        /// Normal is 0 and the default; None is 6, a separate member declared after Dark.
        /// </summary>
        Normal,
        Fire,
        Water,
        Forest,
        Light,
        Dark,
        None,
    }

    public enum EncounterDirectionType
    {
        NONE,
        SPAWN_ENEMY,
        MORE_REWARD,
        SET_CONDITION,
        SHOW_TITAN,
        SHOW_DYING_TITAN,
        SHOW_OBJECT,
        SHOW_BONE,
        LATE_REMOVE_TITAN,
        REMOVE_TITAN,
        REMOVE_BONE,
        REMOVE_OBJECT,
        CHANGE_TITAN,
    }

    public enum EncounterEventType
    {
        /// <summary>
        /// START is 0 through END at 3, and EXTENSION_CHANGE_TITAN follows END as 4.
        /// </summary>
        START,
        DIRECTION_1,
        DIRECTION_2,
        END,
        EXTENSION_CHANGE_TITAN,
    }

    public enum FamiliarActionTriggerType
    {
        /// <summary>
        /// NONE is 3, so the default is PER_DEFAULT_ATTACK_HIT.
        /// </summary>
        PER_DEFAULT_ATTACK_HIT,
        PER_DEFAULT_ATTACK_RECEIVED,
        PER_USE_ACTION_SKILL,
        NONE,
    }

    public enum FamiliarActionType
    {
        /// <summary>
        /// NONE is 1, so default(FamiliarActionType) is SHOOT_PROJECTILE.
        /// </summary>
        SHOOT_PROJECTILE,
        NONE,
    }

    public enum FamiliarDieCondition
    {
        /// <summary>
        /// UNLIMITED is 0 and therefore the default.
        /// </summary>
        UNLIMITED,
        TIME,
        ACTION_COUNTING,
    }

    public enum ImmuneType
    {
        None,
        DefaultDamage,
        ActionSkillAndAoeDamage,
        AllDamageAndCondition,
        BanConditionAndKnockback,
    }

    public enum InteractionResultType
    {
        /// <summary>
        /// PENDING is 0, so it is the default value of the result type that RangeMatch and
        /// PositionRangeMatch return.
        /// </summary>
        PENDING,
        MISS,
        HIT,
        HEALED,
        KILLED,
        BUFFED,
        SUMMONED,
    }

    public enum InteractionTimeType
    {
        NONE,
        POINT,
        TRAIL_SHOW,
        TRAIL_HIDE,
    }

    public enum ItemType
    {
        NONE,
        INGREDIENT,
        MEMORY,
        SOUVENIR,
        GUIDE,
        AUTORESOLVE,
    }

    public enum LoadingStatus
    {
        /// <summary>
        /// Loading is 0, so a new LoadingStatus field reads as Loading until another value is
        /// stored.
        /// </summary>
        Loading,
        Succeed,
        Failed,
    }

    public enum MapObjectType
    {
        THING,
        DECAL,
        TERRAIN,
    }

    public enum MarkType
    {
        NONE,
        MANUAL_SKILL_CANDIDATE,
    }

    public enum RecoveryType
    {
        /// <summary>
        /// None is 4 and declared last, so the default is NaturalRecovery.
        /// </summary>
        NaturalRecovery,
        SkillRecovery,
        AOERecovery,
        WaveRecover,
        None,
    }

    /// <summary>
    /// The order in which session data listeners run after an api response changes the cached
    /// data: the user model registers at 0 and rebuilds its models first, then the out-game
    /// windows, which read those models.
    /// </summary>
    public enum SessionType
    {
        /// <summary>
        /// This is the only named value. Since 0 has no member here, default(SessionType) is an
        /// unnamed 0, and its ToString returns "0".
        /// </summary>
        OutGame = 1,
    }

    public enum SkillTriggerType
    {
        NONE,
        START,
        ATTACK,
        HIT,
        KILL,
        DIE,
    }

    public enum SkillType
    {
        NONE,
        DEFAULT,
        ACTIVE,
        PASSIVE,
    }

    public enum SoundType
    {
        BGM,
        SYSTEM,
        HERO_DIE,
        HERO_VOICE,
        MONSTER_DIE,
        SKILL,
        WEAPON,
        PROJECTILE,
        DIRECTION,
        AMBIENT,
    }

    public enum SpotType
    {
        FIELD,
        DUNGEON,
        /// <summary>
        /// NONE is 2, sitting between DUNGEON and STASH; STASH is 3, and FIELD (0) is the default.
        /// </summary>
        NONE,
        STASH,
    }

    public enum TargetSearchRule
    {
        /// <summary>
        /// ENEMY_SINGLE is 0 and therefore the default.
        /// </summary>
        ENEMY_SINGLE,
        ENEMY_ENTIRE,
        ENEMY_FROM_CASTER,
        ENEMY_SPLASH,
        CASTER,
        CASTER_TEAM,
    }

    public enum TargetSelectRule
    {
        /// <summary>
        /// NONE is 3, so the default is NEAREST.
        /// </summary>
        NEAREST,
        PREFER_BIGGER_TEAM_INDEX,
        PREFER_SMALLER_TEAM_INDEX,
        NONE,
    }

    public enum TextType
    {
        TEXT_ID,
        KOREAN_KR,
        ENGLISH_US,
    }

    public enum TimerAlarmType
    {
        /// <summary>
        /// A member named NULL is legal because the C# keyword is lower-case null. It is 0, so
        /// default(TimerAlarmType) is NULL.
        /// </summary>
        NULL,
        Standard,
        OnStart,
    }

    public enum TriggerActionSkillType
    {
        /// <summary>
        /// EXPLOSION is 0 and therefore the default.
        /// </summary>
        EXPLOSION,
        DIVISION,
        CURSE,
    }

    public enum UserSetting
    {
        /// <summary>
        /// Eighteen members, numbered from NONE 0 to DUMMY_INGAME_TIMESCALE 17.
        /// </summary>
        NONE,
        INGAME_ENABLE_GUIDE_LINE,
        INGAME_OUTSCREEN_INDICATOR,
        INGAME_AUTO_SKILL,
        SYSTEM_BGM_MUTE,
        SYSTEM_EFFECT_MUTE,
        SYSTEM_VIBRATION_MUTE,
        SYSTEM_BGM_VOLUME,
        SYSTEM_EFFECT_VOLUME,
        SETTING_NOTICE_FREE_AP,
        SETTING_NOTICE_SKILL_POINT_FULLED,
        SETTING_NOTICE_AP_FULLED,
        SETTING_NOTICE_STORE_REFRESHED,
        SETTING_NOTICE_GUILD_MESSAGE,
        SETTING_NOTICE_ARENA_RANKING_CHANGED,
        DUMMY_LEADER_ID,
        DUMMY_NICKNAME,
        DUMMY_INGAME_TIMESCALE,
    }

    public enum WidgetType
    {
        /// <summary>
        /// Eighteen members, numbered from UNKNOWN 0 to IMAGELABEL 17.
        /// </summary>
        UNKNOWN,
        PROGRESS,
        SCROLL,
        DIALOG,
        SPRITE,
        TEXTURE,
        BUTTON,
        TOGGLE,
        SPINE,
        LABEL,
        TABLE,
        GROUP,
        GRID,
        CELL,
        TAB,
        BOUND,
        INPUT,
        IMAGELABEL,
    }

    public enum WindowType
    {
        /// <summary>
        /// NONE is 2, in the middle of the list. FULLSIZE is 0 and the default, and OUTGAME_HUD
        /// through POPUP_ALWAYS_FRONT are 3 to 5.
        /// </summary>
        FULLSIZE,
        NORMAL,
        NONE,
        OUTGAME_HUD,
        INGAME_HUD,
        POPUP_ALWAYS_FRONT,
    }
}
