// Stands in for Prime31's GooglePurchase, one purchase as the Android billing plug-in reports it.
namespace Prime31
{
	/// <summary>
	/// Holds one purchase's product id, developer payload and state, set only when it is made;
	/// Purchased is the only state.
	/// </summary>
	public class GooglePurchase
	{
		public enum GooglePurchaseState
		{
			Purchased = 0,
		}

		internal GooglePurchase(string productId, string developerPayload, GooglePurchaseState purchaseState)
		{
			this.productId = productId;
			this.developerPayload = developerPayload;
			this.purchaseState = purchaseState;
		}

		public string productId { get; private set; }
		public string developerPayload { get; private set; }
		public GooglePurchaseState purchaseState { get; private set; }

		public override string ToString()
		{
			return string.Format("<GooglePurchase> productId: {0}, developerPayload: {1}, purchaseState: {2}", productId, developerPayload, purchaseState);
		}
	}
}
