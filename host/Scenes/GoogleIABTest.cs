// The GoogleIABTest developer scene: a camera, the GoogleIABTest script with its status text, its input
// field (the product CustomConsume consumes) and the parent of its uGUI Buttons, one per public handler,
// named after it (`click PurchaseTest01`); the parent shows while the market is available.
using UnityEngine;
using UnityEngine.UI;

namespace ProjectD.Host.Scenes
{
	public static class GoogleIABTest
	{
		public static void Build()
		{
			SceneParts.MakeCamera();
			var test = new GameObject("GoogleIABTest").AddComponent<global::GoogleIABTest>();
			var buttons = new GameObject("IAPButtons").transform;
			SceneParts.SetField(test, "_stateText", new GameObject("StateText").AddComponent<Text>());
			SceneParts.SetField(test, "field", new GameObject("InputField").AddComponent<InputField>());
			SceneParts.SetField(test, "_iapBtnParents", buttons);
			GPGSTest.MakeButtons(test, buttons, "RequestProductData", "PurchaseTest01", "PurchaseTest02", "Consume1", "CustomConsume");
		}
	}
}
