/*
 * Abstracts a store for in-app purchases: initialisation, product data requests, purchases
 * reported by phase, by success or by error code, and checks for consumables.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Success handlers receive the IMarketProduct object itself.
/// </summary>
public delegate void PurchaseSucceed(IMarketProduct productID);

public interface IMarketBinding
{
    void Init();

    void PurchaseProduct(string indentifier, Action<MarketPurchasePhase> OnPhasePassed, PurchaseSucceed OnSucceed, Action<MarketErrorCode> OnFailed);
    void RequestProductData(string[] identifiers, Action OnSucceed, Action OnFailed);

    bool IsMarketAvailable();
    bool TryCheckConsumable(Action<List<string>> consumeSucceed);

    List<IMarketProduct> GetProducts();
}

public interface IMarketProduct
{
    int GetProductAmount();
    string Title { get; }
    string Price { get; }
    string ProductID { get; }
}

/// <summary>
/// The error codes separate network, duplicate-payment and invalid-request failures from user
/// cancellation and the two unknown cases.
/// </summary>
public enum MarketErrorCode
{
    Canceled,
    ApiErrorByNetwork,
    ApiErrorByDuplicatePayment,
    ApiErrorByInvalidRequest,
    ApiErrorUnknown,
    Unknown,
}

public enum MarketPurchasePhase
{
    PURCHASE_START,     // 구매 요청
    PURCHASE_END,
    VERIFYING,
    CONSUME_START,
    CONSUME_END,
    SUCCEED,            // 구매 완료
    FAILED,
    NONE,
}
