// Stand-in for FXMaker's NcEffectBehaviour: the base of the Nc effect components, and the check
// whether effects may be set up at all (not once the application is quitting).
using UnityEngine;

public class NcEffectBehaviour : MonoBehaviour
{
	// The effect that was told the application is quitting; it is destroyed when the application
	// ends, so a run that starts over finds none.
	private static NcEffectBehaviour _quitNotifiedEffect;

	/// <summary>
	/// True unless the application is quitting.
	/// </summary>
	public static bool IsSafe()
	{
		return _quitNotifiedEffect == null;
	}

	public void OnApplicationQuit()
	{
		_quitNotifiedEffect = this;
	}
}
