using UnityEngine;

/// <summary>
/// Response codes compared against the response argument in
/// PlayStoreMarketBinding._OnPurchaseFailed. Values must stay equal to the Play billing codes the
/// plugin reports.
/// </summary>
public class InAppBillingResponse
{
    public const int OK = 0;                    // success
    public const int USER_CANCELED = 1;         // transaction was canceled by user
    public const int SERVICE_UNAVAILABLE = 2;   // network connection is down
    public const int BILLING_UNAVAILABLE = 3;   // this billing API version is not supported for the type requested
    public const int ITEM_UNAVAILABLE = 4;      // requested SKU is not available for purchase
    public const int DEVELOPER_ERROR = 5;       // invalid arguments provided to the API
    public const int RESULT_ERROR = 6;          // Fatal error during the API action
    public const int ITEM_ALREADY_OWNED = 7;	// Failure to purchase since item is already owned
    public const int ITEM_NOT_OWNED = 8;        // Failure to consume since item is not owned
}
