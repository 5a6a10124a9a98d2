namespace Telreto
{
	/// <summary>
	/// Debug output settings: the verbose level from the app config. Log.Debug writes only while
	/// the verbose level is above 0.
	/// </summary>
	public static class DebugHelper
	{
		private static int _verboseLevel = 0;

		public static int VerboseLevel
		{
			get { return _verboseLevel; }
		}

		public static void SetVerboseLevel(int level)
		{
			_verboseLevel = level;
		}

		/// <summary>
		/// Nothing in the game reads a debug setting saved on the device, so there is nothing to
		/// load.
		/// </summary>
		public static void LoadPref()
		{
		}
	}
}
