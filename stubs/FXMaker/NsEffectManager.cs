// Stand-in for FXMaker's NsEffectManager: readies effect objects for replay (hidden) and replays
// them (shown again). No particle is simulated, so there is nothing to preload or clear.
using UnityEngine;

public class NsEffectManager : MonoBehaviour
{
	/// <summary>
	/// Copies the prefab and readies the copy for replay; it stays hidden until RunReplayEffect.
	/// </summary>
	public static GameObject CreateReplayEffect(GameObject tarPrefab)
	{
		GameObject instance = Instantiate(tarPrefab);
		SetReplayEffect(instance);
		return instance;
	}

	/// <summary>
	/// FXMaker loads the effect's resources ahead here; the stand-in has none to load.
	/// </summary>
	public static void PreloadResource(GameObject tarObj)
	{
	}

	/// <summary>
	/// Readies the effect for replay: the object and all of its children are hidden.
	/// </summary>
	public static void SetReplayEffect(GameObject instanceObj)
	{
		SetActiveRecursively(instanceObj, false);
	}

	public static void RunReplayEffect(GameObject instanceObj)
	{
		RunReplayEffect(instanceObj, false);
	}

	/// <summary>
	/// Plays the effect from the start: the object and all of its children are shown. No particles
	/// are kept, so bClearOldParticle has none to clear.
	/// </summary>
	public static void RunReplayEffect(GameObject instanceObj, bool bClearOldParticle)
	{
		SetActiveRecursively(instanceObj, true);
	}

	public static void SetActiveRecursively(GameObject target, bool bActive)
	{
		foreach (Transform child in target.GetComponentsInChildren<Transform>(true))
		{
			child.gameObject.SetActive(bActive);
		}
	}
}
