/*
 * Simulates a store in the Unity editor where every call succeeds at once and synchronously, using
 * products built from the requested identifiers and a fixed price string. EditorProduct supplies
 * the product objects that both the request path and the purchase path hand back.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class EditorProduct : IMarketProduct
{
    public EditorProduct(string title, string price, string id)
    {
       // The title always starts with the token 150, so GetProductAmount returns 150 for every
       // editor product; e.g. id "coin_a" gives the title "150 coin_a (FxRR)".
       Title = string.Format("{0} {1} {2}",150, title,"(FxRR)");
       Price = price;
       ProductID = id;
    }

    public string Title { get; private set; }

    public string Price { get; private set; }

    public string ProductID { get; private set; }

    public int GetProductAmount()
    {
        var str = Title.Split(' ');
        var tmp = str[0];
        var amount = 0;

        if (int.TryParse(tmp, out amount) == false) { return -1; } else { return amount; }
    }
}

public class EditorMarketBinding : MonoBehaviour, IMarketBinding
{
    // Private Attributes
    private bool _isInited;
    private bool _isAvailable;
    private List<IMarketProduct> _productList = new List<IMarketProduct>();

    //Public Methods
    public void Init()
    {
        _isAvailable = true;
    }

    public bool IsMarketAvailable()
    {
        return _isAvailable;
    }

    public void PurchaseProduct(string indentifier, Action<MarketPurchasePhase> OnPhasePassed, PurchaseSucceed OnSucceed, Action<MarketErrorCode> OnFailed)
    {
        Debug.Log("Editor Purchase. " + indentifier);
        if (OnSucceed != null)
        {
            OnSucceed(new EditorProduct(indentifier, "123456", indentifier));
        }
    }

    public void RequestProductData(string[] identifiers, Action OnSucceed, Action OnFailed)
    {
        // The list is replaced rather than appended to, so GetProducts reflects only the latest
        // request; the same list object is returned, so callers holding it see the change.
        _productList.Clear();
        foreach (var item in identifiers)
        {
            _productList.Add(new EditorProduct(item, "123456", item));
        }

        if (OnSucceed != null) { OnSucceed(); }
    }

    public bool TryGetProductPrice(string productID, out Int32 price)
    {
        price = -1;
        return false;
    }

    public bool TryCheckConsumable(Action<List<string>> consumeSucceed)
    {
        return false;
    }

    public List<IMarketProduct> GetProducts()
    {
        return _productList;
    }

}
