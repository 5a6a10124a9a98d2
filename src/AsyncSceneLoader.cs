/*
 * Stores the requested scene name statically, then switches to the loading scene, which reads it.
 */
using UnityEngine.SceneManagement;

public class AsyncSceneLoader
{
    public static string TargetSceneName = string.Empty;

    public static void LoadLevel(string targetLevelName)
    {
        TargetSceneName = targetLevelName;
        SceneManager.LoadScene("RunGameLoading");
    }
}
