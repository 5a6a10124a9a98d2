namespace Telreto
{
	using UnityEngine;

	/// <summary>
	/// Debug output settings: the verbose level from the app config and the DebugTag flags saved on
	/// the device. Log.Debug writes only while the verbose level is above 0.
	/// </summary>
	public static class DebugHelper
	{
		private const string DEBUG_TAGS_PREF_KEY = "debug_tags";

		private static int _verboseLevel = 0;
		private static DebugTag _debugTags = DebugTag.All;

		public static int VerboseLevel
		{
			get { return _verboseLevel; }
		}

		public static void SetVerboseLevel(int level)
		{
			_verboseLevel = level;
		}

		/// <summary>
		/// Reads the tags saved under "debug_tags"; with nothing saved every tag is on.
		/// </summary>
		public static void LoadPref()
		{
			_debugTags = (DebugTag)PlayerPrefs.GetInt(DEBUG_TAGS_PREF_KEY, (int)DebugTag.All);
		}
	}
}
