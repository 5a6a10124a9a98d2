// Stand-in for Unity's UnityEngine (5.x), part: UnityEngine.SceneManagement. A load happens at the end
// of the current frame: a single load destroys every root not kept by DontDestroyOnLoad, then the
// host's scene builder (Engine.SceneBuilder) builds the named scene.
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Additive = 1
	}

	public static class SceneManager
	{
		public static void LoadScene(string sceneName)
		{
			Engine.Internal_RequestLoad(sceneName, false, false);
		}

		/// <summary>The operation's isDone turns true on the frame after the load ran.</summary>
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			return Engine.Internal_RequestLoad(sceneName, mode == LoadSceneMode.Additive, true);
		}
	}
}
