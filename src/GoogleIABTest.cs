/*
 * Test harness that drives in-app purchases through the InAppPurchaseSupervisor singleton and
 * shows each result in a status text. Start caches the singleton, and Update shows the purchase
 * buttons only while the market reports itself available. The public methods request product data,
 * start purchases or consume products, each writing its outcome to the status label.
 */
using UnityEngine;
using UnityEngine.UI;
using Telreto.ProjectD.Content.Supervisor;

public class GoogleIABTest : MonoBehaviour
{
	private const string TEST_PRODUCT_01_ID = "frr_iap_test_01";

	[SerializeField] private Text _stateText = null;
	[SerializeField] private Transform _iapBtnParents = null;
	private InAppPurchaseSupervisor iapManager;

	[SerializeField] private InputField field;
	
	private void Start()
	{
		iapManager = InAppPurchaseSupervisor.Instance;

	}

	private void Update()
	{
		// Until Start has cached a non-null instance, the buttons keep their current active state.
		if( iapManager == null )
			return;
		
		_iapBtnParents.gameObject.SetActive( iapManager.IsMarketAvailable() );
	}
	
	private void PurchaseProduct( string productID )
	{
		// The three callbacks report the purchase phase, success or failure code.
		iapManager.PurchaseProduct( productID, 
		                    (phase) => {
			_SetStatus( "구매 페이즈 : {0}", phase.ToString() );
		},
		                    (product) => {
			_SetStatus( "구매 성공" );
		},
		                    (code) => {
			_SetStatus( "구매 실패 : {0}", code.ToString() );
		} );
	}
	
	private void PurchaseProductWithPayloadCorrupt( string productID )
	{
		PurchaseProduct( productID );
		// Runs after the purchase has been started, sending "_ClearPayload" to the supervisor's
		// GameObject.
		iapManager.SendMessage( "_ClearPayload" );
	}
	
	private void _SetStatus( string text )
	{
		_stateText.text = text;
	}
	private void _SetStatus( string format, params object[] param)
	{
		_stateText.text = string.Format( format, param );
	}
	
	public void RequestProductData()
	{
		string[] productIDs = new string[] { TEST_PRODUCT_01_ID };
		
		iapManager.RequestProductData( productIDs,
		                    () => {
			string productDesc = string.Empty;
			// Lists one product per line, each ending in a newline; with no products the status
			// becomes empty.
			foreach( var info in iapManager.GetMarketProducts() )
			{
				productDesc = productDesc + info.ToString() + "\n";
			}
			_SetStatus( productDesc );
		},
		                    () => {
			_SetStatus( "RequestProductData Failed" );
		});
	}

	public void PurchaseTest01()
	{
		_SetStatus( "Purchase Test1" );
		PurchaseProduct( TEST_PRODUCT_01_ID );
	}

	public void PurchaseTest02()
	{
		_SetStatus( "Purchase Test2" );
	}

	public void Consume1()
	{
		// Calls the Prime31 plugin directly rather than going through the supervisor.
		Prime31.GoogleIAB.consumeProduct(TEST_PRODUCT_01_ID);
	}

	public void CustomConsume()
	{
		Debug.LogError("Consume This : " + field.text );
		Prime31.GoogleIAB.consumeProduct(field.text);
	}
}
