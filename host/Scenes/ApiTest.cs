// The ApiTest developer scene: a camera, the ApiManager pointed at config.json's api_url (as the tactics
// lobby's server selection does) and the ApiTest script, whose OnGUI buttons call the game server
// stand-in's dummy.dummy, once and as a batch, and run the session cache check.
using Telreto.ProjectD;
using Telreto.ProjectD.Framework.Api;
using UnityEngine;

namespace ProjectD.Host.Scenes
{
	public static class ApiTest
	{
		public static void Build()
		{
			SceneParts.MakeCamera();
			BehaviourSingleton<ApiManager>.Instance.DefaultServerUrl = OutGame.ApiUrl();
			new GameObject("ApiTest").AddComponent<global::ApiTest>();
		}
	}
}
