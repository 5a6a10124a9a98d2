// Stands in for Prime31's GoogleIAB, the Android in-app billing plug-in. No store is reached and
// nothing is paid: billing is supported, the product list loads, and every purchase fails as not
// paid, unless a test's own call (GoogleIAB.TestGrantNextPurchase) lets the next one succeed. The
// licence key passed to init is not used; no signature is made or checked. Events fire through
// GoogleIABManager inside the call that causes them.
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public class GoogleIAB
	{
		// The billing API's response codes used here.
		private const int BILLING_RESPONSE_RESULT_USER_CANCELED = 1;
		private const int BILLING_RESPONSE_RESULT_ITEM_ALREADY_OWNED = 7;

		private static bool _grantNextPurchase;
		private static Dictionary<string, GooglePurchase> _ownedPurchases = new Dictionary<string, GooglePurchase>();

		/// <summary>
		/// Test hook: the next purchaseProduct succeeds and the product is owned until consumed.
		/// </summary>
		public static void TestGrantNextPurchase()
		{
			_grantNextPurchase = true;
		}

		public static void init(string publicKey)
		{
			Debug.Log("GoogleIAB init");
			GoogleIABManager.RaiseBillingSupported();
		}

		/// <summary>
		/// No signature is made, so there is none to verify.
		/// </summary>
		public static void setAutoVerifySignatures(bool shouldVerify)
		{
		}

		/// <summary>
		/// Each requested sku is listed with a title that starts with its amount, "150 &lt;sku&gt;",
		/// and the plain price "123456".
		/// </summary>
		public static void queryInventory(string[] skus)
		{
			var skuInfos = new List<GoogleSkuInfo>();
			foreach (var sku in skus)
			{
				skuInfos.Add(new GoogleSkuInfo(sku, string.Format("150 {0}", sku), "123456"));
			}
			GoogleIABManager.RaiseQueryInventorySucceeded(new List<GooglePurchase>(_ownedPurchases.Values), skuInfos);
		}

		public static void purchaseProduct(string sku, string developerPayload)
		{
			if (_ownedPurchases.ContainsKey(sku))
			{
				Debug.Log("GoogleIAB purchaseProduct " + sku + ": already owned");
				GoogleIABManager.RaisePurchaseFailed("Item already owned", BILLING_RESPONSE_RESULT_ITEM_ALREADY_OWNED);
				return;
			}

			if (_grantNextPurchase == false)
			{
				Debug.Log("GoogleIAB purchaseProduct " + sku + ": not paid");
				GoogleIABManager.RaisePurchaseFailed("Purchase not paid", BILLING_RESPONSE_RESULT_USER_CANCELED);
				return;
			}

			_grantNextPurchase = false;
			var purchase = new GooglePurchase(sku, developerPayload, GooglePurchase.GooglePurchaseState.Purchased);
			_ownedPurchases[sku] = purchase;
			Debug.Log("GoogleIAB purchaseProduct " + sku + ": granted by test");
			GoogleIABManager.RaisePurchaseSucceeded(purchase);
		}

		public static void consumeProduct(string sku)
		{
			GooglePurchase purchase;
			if (_ownedPurchases.TryGetValue(sku, out purchase) == false)
			{
				Debug.Log("GoogleIAB consumeProduct " + sku + ": not owned");
				GoogleIABManager.RaiseConsumePurchaseFailed("Item not owned: " + sku);
				return;
			}

			_ownedPurchases.Remove(sku);
			GoogleIABManager.RaiseConsumePurchaseSucceeded(purchase);
		}

		public static void consumeProducts(string[] skus)
		{
			foreach (var sku in skus)
			{
				consumeProduct(sku);
			}
		}
	}
}
