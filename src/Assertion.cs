namespace Telreto
{
	/// <summary>
	/// Assertions that report through the engine's error log and let the game go on, as Unity's
	/// assertions do.
	/// </summary>
	public static class Assertion
	{
		/// <summary>
		/// Logs the message as an error when the object is missing (null, or a destroyed engine
		/// object).
		/// </summary>
		public static void CheckAssert(object obj, string message)
		{
			if (obj == null || (obj is UnityEngine.Object && (UnityEngine.Object)obj == null))
			{
				UnityEngine.Debug.LogError(message);
			}
		}
	}
}
