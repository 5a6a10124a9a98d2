namespace Telreto
{
	/// <summary>
	/// Tagged debug log: "[category] message (detail)" through the engine's Debug.Log.
	/// </summary>
	public static class Log
	{
		/// <summary>
		/// Writes nothing while DebugHelper's verbose level is 0 or below.
		/// </summary>
		public static void Debug(string message, string category, string detail)
		{
			if (DebugHelper.VerboseLevel <= 0)
				return;

			UnityEngine.Debug.Log(string.Format("[{0}] {1} ({2})", category, message, detail));
		}
	}
}
