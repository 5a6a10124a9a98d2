// The GPGSTest developer scene: a camera, the GPGSTest script with its uGUI texts and profile image, and
// one uGUI Button per public handler, named after it (`click Signin`). Its OnGUI box shows "AUTHED : ...".
using System;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectD.Host.Scenes
{
	public static class GPGSTest
	{
		public static void Build()
		{
			SceneParts.MakeCamera();
			var test = new GameObject("GPGSTest").AddComponent<global::GPGSTest>();
			test._stateText = new GameObject("StateText").AddComponent<Text>();
			test._gpgsDataText = new GameObject("GPGSDataText").AddComponent<Text>();
			test._profileImage = new GameObject("ProfileImage").AddComponent<RawImage>();
			MakeButtons(test, null, "Signin", "Signout", "LeaderBoard", "DefaultLeaderBoard", "ShowAchievement", "UpdateAchievement",
				"UnlockAchievement", "PrepareAd", "SaveValue", "LoadValue", "StartSession", "LogEvent", "LogScreen", "StopSession");
		}

		/// <summary>uGUI Buttons (under PARENT) named after the target's public methods, each running its method on a click.</summary>
		public static void MakeButtons(MonoBehaviour target, Transform parent, params string[] methods)
		{
			foreach (string method in methods)
			{
				var button = new GameObject(method).AddComponent<Button>();
				button.transform.parent = parent;
				button.onClick.AddListener((Action)Delegate.CreateDelegate(typeof(Action), target, method));
			}
		}
	}
}
