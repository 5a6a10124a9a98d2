// The AndroidLocalNotificationSample developer scene: a camera and the sample script, whose OnGUI buttons
// call AndroidLocalNotification (the AndroidJavaClass stand-in logs each call).
using UnityEngine;

namespace ProjectD.Host.Scenes
{
	public static class AndroidLocalNotificationSample
	{
		public static void Build()
		{
			SceneParts.MakeCamera();
			new GameObject("AndroidLocalNotificationSample").AddComponent<global::AndroidLocalNotificationSample>();
		}
	}
}
