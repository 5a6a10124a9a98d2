/*
 * Fixed string keys for the local proto, the recent user id, and play and clear counts per mode.
 * Because they are const, other assemblies compile in the string values and keep them until
 * rebuilt.
 */
namespace Telreto.ProjectD.Content.Configs
{
	public static class RunGameIDs
	{
		public const string LOCAL_PROTO_PREF_KEY = "local_proto_pref_key";

		public const string RECENT_USER_ID = "recent_authed_user_id";

		public const string TUTORIAL_PLAY_COUNT = "tutorial_played_count";

		public const string NORAML_MODE_PLAY_COUNT = "normal_mode_play_count";

		public const string NORAML_MODE_CLEAR_COUNT = "normal_mode_clear_count";

		public const string INFINITE_MODE_PLAY_COUNT = "infinite_mode_play_count";

		public const string INFINITE_MODE_CLEAR_COUNT = "infinite_mode_clear_count";
	}
}
