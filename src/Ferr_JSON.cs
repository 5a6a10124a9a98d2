/*
 * Declares the kinds a JSON value can take and a static table of string identifiers for
 * achievements and leaderboards.
 */
using System;

/// <summary>
/// There are five kinds, and null has no entry of its own.
/// </summary>
public enum Ferr_JSONType
{
	String,
	Number,
	Object,
	Array,
	Bool,
}

/// <summary>
/// It holds 29 constants: 3 leaderboard ids and 26 achievement ids, each named by its prefix.
/// Because they are const, their values are copied into each calling assembly at compile time, so
/// changing one means rebuilding those callers.
/// </summary>
public static class GPGSIds
{
	/// <summary>
	/// Each value is the uppercase form of its field name with an _ID suffix.
	/// </summary>
	public const string achievement_my_way = "ACHIEVEMENT_MY_WAY_ID";
	public const string achievement_useless_behaviour = "ACHIEVEMENT_USELESS_BEHAVIOUR_ID";
	public const string achievement_to_thank_for_your_good_deeds = "ACHIEVEMENT_TO_THANK_FOR_YOUR_GOOD_DEEDS_ID";
	public const string achievement_orcs_hurdle = "ACHIEVEMENT_ORCS_HURDLE_ID";
	public const string achievement_marathoner = "ACHIEVEMENT_MARATHONER_ID";
	/// <summary>
	/// The leaderboard ids are mixed in with the achievement ids rather than grouped; the other two
	/// are the infinite-mode distance board and the normal-mode score board.
	/// </summary>
	public const string leaderboard_infinite_mode_score = "LEADERBOARD_INFINITE_MODE_SCORE_ID";
	public const string achievement_second_stage_perfect_clear = "ACHIEVEMENT_SECOND_STAGE_PERFECT_CLEAR_ID";
	public const string achievement_goblins_friend = "ACHIEVEMENT_GOBLINS_FRIEND_ID";
	public const string achievement_kael_master = "ACHIEVEMENT_KAEL_MASTER_ID";
	public const string achievement_complete_tutorial = "ACHIEVEMENT_COMPLETE_TUTORIAL_ID";
	public const string achievement_first_stage_perfect_clear = "ACHIEVEMENT_FIRST_STAGE_PERFECT_CLEAR_ID";
	public const string achievement_you_are_rich_person = "ACHIEVEMENT_YOU_ARE_RICH_PERSON_ID";
	public const string achievement_meet_the_first_stage = "ACHIEVEMENT_MEET_THE_FIRST_STAGE_ID";
	public const string achievement_my_first_new_runner = "ACHIEVEMENT_MY_FIRST_NEW_RUNNER_ID";
	public const string achievement_painful_meteor = "ACHIEVEMENT_PAINFUL_METEOR_ID";
	public const string leaderboard_infinite_mode_distance = "LEADERBOARD_INFINITE_MODE_DISTANCE_ID";
	public const string achievement_good_work_first_runner = "ACHIEVEMENT_GOOD_WORK_FIRST_RUNNER_ID";
	public const string achievement_welcome_runner = "ACHIEVEMENT_WELCOME_RUNNER_ID";
	public const string achievement_slime_mania = "ACHIEVEMENT_SLIME_MANIA_ID";
	public const string achievement_stick_to_basic = "ACHIEVEMENT_STICK_TO_BASIC_ID";
	public const string achievement_all_stage_perfect_clear = "ACHIEVEMENT_ALL_STAGE_PERFECT_CLEAR_ID";
	public const string achievement_meet_the_second_stage = "ACHIEVEMENT_MEET_THE_SECOND_STAGE_ID";
	public const string achievement_so_pacifistic = "ACHIEVEMENT_SO_PACIFISTIC_ID";
	public const string achievement_oh_millionaire = "ACHIEVEMENT_OH_MILLIONAIRE_ID";
	public const string leaderboard_normal_mode_score = "LEADERBOARD_NORMAL_MODE_SCORE_ID";
	public const string achievement_last_stage_perfect_clear = "ACHIEVEMENT_LAST_STAGE_PERFECT_CLEAR_ID";
	public const string achievement_unlock_all_runners = "ACHIEVEMENT_UNLOCK_ALL_RUNNERS_ID";
	public const string achievement_meet_the_third_stage = "ACHIEVEMENT_MEET_THE_THIRD_STAGE_ID";
	public const string achievement_wisp_collider = "ACHIEVEMENT_WISP_COLLIDER_ID";
}
