/*
 * Integer status codes named after API error conditions such as missing fields, low balances and
 * an outdated protocol version; every code except STATUS_EMPTY_REQUEST_FIELD is negative.
 */
namespace Telreto.ProjectD.Content.Types
{
	public class ApiErrorType
	{
		public const int STATUS_EMPTY_REQUEST_FIELD = 500;
		public const int STATUS_UNKNOWN_ERROR = -1000;
		public const int STATUS_INVALID_AUTO_CLEAR = -32067;
		public const int STATUS_NOT_ENOUGH_CASH = -32079;
		public const int STATUS_NOT_ENOUGH_MONEY = -32083;
		public const int STATUS_NOT_ENOUGH_EQUIP = -32088;
		public const int STATUS_NOT_ENOUGH_AUTOCLEAR_ITEM = -32089;
		public const int STATUS_NOT_ENOUGH_AP = -32092;
		public const int STATUS_NOT_FOUND_DEVICE_GUID = -32099;
		public const int STATUS_OVER_AP_CHARGE_COUNT = -32071;
		//Error -32063 Player using an older version
		public const int STATUS_LOW_PROTO_VERSION = -32063;
	}
}
