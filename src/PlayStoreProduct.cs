/*
 * Adapts a Play Store SKU record to IMarketProduct by copying its title, price and id.
 */
using UnityEngine;


public class PlayStoreProduct : IMarketProduct
{
    public PlayStoreProduct(Prime31.GoogleSkuInfo info)
    {
        this.Title = info.title;
        this.Price = info.price;
        this.ProductID = info.productId;
    }

    public string Title { get; private set; }
    public string Price { get; private set; }
    public string ProductID { get; private set; }

    public int GetProductAmount()
    {
        // The amount is the leading space-separated token of the store title: "500 Gems" gives
        // 500, while "Gems" gives -1.
        var str = Title.Split(' ');
        var tmp = str[0];
        var amount = 0;

        if (int.TryParse(tmp, out amount) == false) { return -1; } else { return amount; }
    }

    public override string ToString()
    {
        return string.Format("{0}({1}) : {2}", Title, Price, ProductID);
    }
}
