// Stands in for Prime31's GoogleSkuInfo, one product of the store listing as the Android billing
// plug-in reports it.
namespace Prime31
{
	public class GoogleSkuInfo
	{
		internal GoogleSkuInfo(string productId, string title, string price)
		{
			this.productId = productId;
			this.title = title;
			this.price = price;
		}

		public string productId { get; private set; }
		public string title { get; private set; }
		public string price { get; private set; }
	}
}
