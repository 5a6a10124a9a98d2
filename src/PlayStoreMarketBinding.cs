/*
 * Wraps the Prime31 Google in-app billing plugin behind IMarketBinding, turning its static events
 * into per-request callbacks. Init subscribes the handlers and starts the plugin, and the market
 * counts as available only after the billing-supported event arrives; requests made earlier return
 * without calling any callback. A product request stores its callbacks, queries inventory, and on
 * success rebuilds the loaded products and owned purchases. A purchase reaches the caller's
 * success callback only after the plugin reports the item consumed. Each callback slot serves one
 * request at a time and is cleared once its outcome arrives.
 */
using Prime31;
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayStoreMarketBinding : MonoBehaviour, IMarketBinding
{
    // Private Attributes
    private bool _isInited;
    private bool _isAvailable;

    /// <summary>
    /// Callbacks of the pending inventory query; a new RequestProductData overwrites them, and both
    /// are set to null after either outcome.
    /// </summary>
    private Action _onQueryInventorySucceeded;
    private Action _onQueryInventoryFailed;

    /// <summary>
    /// Callbacks of the pending purchase; a second PurchaseProduct before the first finishes
    /// replaces them, so only the latest caller hears an outcome.
    /// </summary>
    private PurchaseSucceed _onPurchaseSucceded;
    private Action<MarketErrorCode> _onPurchaseFailed;
    private Action<MarketPurchasePhase> _onPurchasePhase;

    private List<IMarketProduct> _loadedProductList = new List<IMarketProduct>();
    /// <summary>
    /// Owned purchases from the last successful inventory query; TryCheckConsumable reads this list
    /// and then empties it.
    /// </summary>
    private List<GooglePurchase> _inventoryList = new List<GooglePurchase>();

    private string _payloadKey = "payload_key";

    // Private Methods
    private void _ClearQueryInventoryActions()
    {
        _onQueryInventorySucceeded = null;
        _onQueryInventoryFailed = null;
    }

    private void _ClearPurchaseProductActions()
    {
        _onPurchaseSucceded = null;
        _onPurchaseFailed = null;
        _onPurchasePhase = null;
    }

    private string _GetLicenseKey()
    {
        var androidKey="YOUR_GOOGLE_PLAY_LICENSE_KEY";
        return androidKey;
    }

    private string _MakeAndStoreDeveloperPayload()
    {
        var payload = "empty_payload";
        return payload;
    }

    private bool _VerifyDeveloperPayload(string receivedPayload)
    {
        LogE("NOT_IMPLEMENT_VERIFY_DEVELOPER_PAYLOAD. ReceivedPayload:{0}", receivedPayload);
        return true;
    }

    /// <summary>
    /// Deletes the PlayerPrefs entry under _payloadKey; it runs after every purchase success,
    /// whatever the verification result.
    /// </summary>
    private void _ClearPayload()
    {
        PlayerPrefs.DeleteKey(_payloadKey);
    }

    // Public Methods
    public void Init()
    {
        string licenseKey = _GetLicenseKey();
        _isInited = true;
        // Stays false until _OnBillingSupported fires, and every public request method checks it
        // first.
        _isAvailable = false;
        GoogleIABManager.billingSupportedEvent += _OnBillingSupported;
        GoogleIABManager.billingNotSupportedEvent += _OnBillingNotSupported;
        GoogleIABManager.queryInventorySucceededEvent += _OnQueryInventorySucceeded;
        GoogleIABManager.queryInventoryFailedEvent += _OnQueryInventoryFailed;
        GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += _OnPurchaseCompleteAwaitingVerfication;
        GoogleIABManager.purchaseSucceededEvent += _OnPurchaseSucceeded;
        GoogleIABManager.purchaseFailedEvent += _OnPurchaseFailed;
        GoogleIABManager.consumePurchaseSucceededEvent += _OnConsumePurchaseSucceeded;
        GoogleIABManager.consumePurchaseFailedEvent += _OnConsumePurchaseFailed;

        // The handlers are already attached when init runs, so whichever support event follows it
        // sets _isAvailable.
        GoogleIAB.init(licenseKey);
        GoogleIAB.setAutoVerifySignatures(true);
    }

    private void OnDestroy()
    {
        _isInited = false;
        _isAvailable = false;
        // Removes exactly the handlers Init added; the events are static on GoogleIABManager, so
        // without this they would keep calling into a destroyed component.
        GoogleIABManager.billingSupportedEvent -= _OnBillingSupported;
        GoogleIABManager.billingNotSupportedEvent -= _OnBillingNotSupported;
        GoogleIABManager.queryInventorySucceededEvent -= _OnQueryInventorySucceeded;
        GoogleIABManager.queryInventoryFailedEvent -= _OnQueryInventoryFailed;
        GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= _OnPurchaseCompleteAwaitingVerfication;
        GoogleIABManager.purchaseSucceededEvent -= _OnPurchaseSucceeded;
        GoogleIABManager.purchaseFailedEvent -= _OnPurchaseFailed;
        GoogleIABManager.consumePurchaseSucceededEvent -= _OnConsumePurchaseSucceeded;
        GoogleIABManager.consumePurchaseFailedEvent -= _OnConsumePurchaseFailed;
    }

    public bool IsMarketAvailable()
    {
        return _isAvailable;
    }

    public bool TryCheckConsumable(Action<List<string>> consumeSucceed)
    {
        if (IsMarketAvailable() == false)
        {
            return false;
        }

        // Only purchases in the Purchased state are sent for consumption; e.g. an inventory with
        // two Purchased items and one in another state yields a list of two ids.
        if (_inventoryList.Count > 0)
        {
            var list = new List<string>();

            foreach (var item in _inventoryList)
            {
                if (item.purchaseState == GooglePurchase.GooglePurchaseState.Purchased)
                {
                    list.Add(item.productId);
                }
            }

            if (list.Count > 0)
            {
                // The inventory is emptied before consuming, so a repeat call before the next
                // inventory query returns false; the callback runs right away with the ids and
                // does not wait for the consume events.
                _inventoryList.Clear();
                GoogleIAB.consumeProducts(list.ToArray());

                if (consumeSucceed != null)
                {
                    consumeSucceed(list);
                }
                return true;
            }
        }
        else
        {
            return false;
        }

        return false;
    }

    public void PurchaseProduct(string productID, Action<MarketPurchasePhase> OnPhasePassed, PurchaseSucceed OnSucceed, Action<MarketErrorCode> OnFailed)
    {
        if (IsMarketAvailable() == false)
        {
            return;
        }

        // The payload comes back in purchase.developerPayload and is checked in
        // _OnPurchaseSucceeded.
        string developerPayload = _MakeAndStoreDeveloperPayload();

        _onPurchaseSucceded = OnSucceed;
        _onPurchaseFailed = OnFailed;
        _onPurchasePhase = OnPhasePassed;

        GoogleIAB.purchaseProduct(productID, developerPayload);
    }

    public void RequestProductData(string[] productIDs, Action OnSucceed, Action OnFailed)
    {
        if (IsMarketAvailable() == false)
        {
            return;
        }

        _onQueryInventorySucceeded = OnSucceed;
        _onQueryInventoryFailed = OnFailed;
        string[] skus = productIDs;
        GoogleIAB.queryInventory(skus);
    }

    public List<IMarketProduct> GetProducts()
    {
        return _loadedProductList;
    }

    private void _OnBillingSupported()
    {
        Log("PlayStoreIAB Available");
        _isAvailable = true;
    }

    private void _OnBillingNotSupported(string error)
    {
        Log("PlayStoreIAB Unavailable. Error:{0}", error);
        _isAvailable = false;
    }

    private void _OnQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
    {
        // The loaded products are rebuilt from the SKU details alone, one PlayStoreProduct per
        // SKU, replacing whatever an earlier query produced.
        _loadedProductList.Clear();
        foreach (var info in skus)
        {
            var product = new PlayStoreProduct(info);
            _loadedProductList.Add(product);
        }

        // Owned purchases are kept for TryCheckConsumable; an empty result leaves an empty list.
        if (purchases.Count > 0)
        {
            _inventoryList = purchases;
        }
        else
        {
            _inventoryList = new List<GooglePurchase>();
        }

        _OnRestoreComplete();
    }

    private void _OnRestoreComplete()
    {
        if (_onQueryInventorySucceeded != null)
        {
            _onQueryInventorySucceeded();
        }

        _ClearQueryInventoryActions();
    }

    private void _OnQueryInventoryFailed(string error)
    {
        Log("queryInventoryFailedEvent: {0}", error);

        if (_onQueryInventoryFailed != null) { _onQueryInventoryFailed(); }
        _ClearQueryInventoryActions();
    }

    private void _OnPurchaseCompleteAwaitingVerfication(string purchaseData, string signature)
    {
        Log("purchaseCompleteAwaitingVerificationEvent. PurchaseData: {0} Signature : {1}", purchaseData, signature);
    }

    private void _OnPurchaseSucceeded(GooglePurchase purchase)
    {
        Log("purchaseSucceededEvent: " + purchase);
        string payload = purchase.developerPayload;

        // The item is consumed whatever the verification returns; the caller's success callback is
        // invoked only from _OnConsumePurchaseSucceeded.
        var resultValid = _VerifyDeveloperPayload(payload);

        _ClearPayload();

        if (resultValid)
        {
            GoogleIAB.consumeProduct(purchase.productId);
        }
        else
        {
            GoogleIAB.consumeProduct(purchase.productId);
        }
    }

    private void _OnPurchaseFailed(string error, int response)
    {
        Log("purchaseFailedEvent: " + error + ", response: " + response);

        // Only ITEM_ALREADY_OWNED (7) reaches the caller, as ApiErrorByDuplicatePayment; any other
        // response, such as USER_CANCELED, clears the callbacks without calling one.
        if (response == InAppBillingResponse.ITEM_ALREADY_OWNED && _onPurchaseFailed != null)
        {
            _onPurchaseFailed(MarketErrorCode.ApiErrorByDuplicatePayment);
        }

        _ClearPurchaseProductActions();
    }

    private void _OnConsumePurchaseSucceeded(GooglePurchase purchase)
    {
        Log("consumePurchaseSucceededEvent: " + purchase);

        if (_onPurchaseSucceded != null)
        {
            // Looks up the consumed id among the products from the last inventory query; if that
            // id was never loaded, Find returns null and the callback receives null.
            var purchasedProduct = _loadedProductList.Find(delegate(IMarketProduct product)
            {
                return product.ProductID.Equals(purchase.productId) == true;
            });

            _onPurchaseSucceded(purchasedProduct);
        }

        _ClearPurchaseProductActions();
    }

    private void _OnConsumePurchaseFailed(string error)
    {
        Log("consumePurchaseFailedEvent: " + error);

        // A consume failure after a successful purchase is reported as ApiErrorByInvalidRequest.
        if (_onPurchaseFailed != null) { _onPurchaseFailed(MarketErrorCode.ApiErrorByInvalidRequest); }
        _ClearPurchaseProductActions();
    }

    // Logger
    private void Log(string format, params object[] args)
    {
    }

    private void LogW(string format, params object[] args)
    {
    }


    private void LogE(string format, params object[] args)
    {
    }
}
