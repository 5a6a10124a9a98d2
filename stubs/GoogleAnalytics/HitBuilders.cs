// Stands in for the Google Analytics plug-in's hit builders (AppViewHitBuilder, EventHitBuilder,
// TransactionHitBuilder, ExceptionHitBuilder): each setter keeps its field and returns the builder;
// ToString lists the fields for GoogleAnalyticsV4's log line.
using System.Globalization;

public class AppViewHitBuilder
{
	private string _screenName;

	public AppViewHitBuilder SetScreenName(string screenName)
	{
		_screenName = screenName;
		return this;
	}

	public override string ToString()
	{
		return string.Format("screenName={0}", _screenName);
	}
}

/// <summary>
/// Unlike the plug-in's builders, which derive from HitBuilder and check their fields before a hit
/// is sent, this stub has no base class and no check: an event with no category or action is still
/// logged, with empty fields.
/// </summary>
public class EventHitBuilder
{
	private string _eventCategory;
	private string _eventAction;
	private string _eventLabel;
	private long _eventValue;

	public EventHitBuilder SetEventCategory(string eventCategory)
	{
		_eventCategory = eventCategory;
		return this;
	}

	public EventHitBuilder SetEventAction(string eventAction)
	{
		_eventAction = eventAction;
		return this;
	}

	public EventHitBuilder SetEventLabel(string eventLabel)
	{
		_eventLabel = eventLabel;
		return this;
	}

	public EventHitBuilder SetEventValue(long eventValue)
	{
		_eventValue = eventValue;
		return this;
	}

	public override string ToString()
	{
		return string.Format("category={0} action={1} label={2} value={3}", _eventCategory, _eventAction, _eventLabel, _eventValue);
	}
}

public class TransactionHitBuilder
{
	private string _transactionID;
	private string _affiliation;
	private double _revenue;
	private double _tax;
	private double _shipping;
	private string _currencyCode;

	public TransactionHitBuilder SetTransactionID(string transactionID)
	{
		_transactionID = transactionID;
		return this;
	}

	public TransactionHitBuilder SetAffiliation(string affiliation)
	{
		_affiliation = affiliation;
		return this;
	}

	public TransactionHitBuilder SetRevenue(double revenue)
	{
		_revenue = revenue;
		return this;
	}

	public TransactionHitBuilder SetTax(double tax)
	{
		_tax = tax;
		return this;
	}

	public TransactionHitBuilder SetShipping(double shipping)
	{
		_shipping = shipping;
		return this;
	}

	public TransactionHitBuilder SetCurrencyCode(string currencyCode)
	{
		_currencyCode = currencyCode;
		return this;
	}

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "transactionID={0} affiliation={1} revenue={2} tax={3} shipping={4} currencyCode={5}",
			_transactionID, _affiliation, _revenue, _tax, _shipping, _currencyCode);
	}
}

public class ExceptionHitBuilder
{
	private string _exceptionDescription;
	private bool _fatal;

	public ExceptionHitBuilder SetExceptionDescription(string exceptionDescription)
	{
		_exceptionDescription = exceptionDescription;
		return this;
	}

	public ExceptionHitBuilder SetFatal(bool fatal)
	{
		_fatal = fatal;
		return this;
	}

	public override string ToString()
	{
		return string.Format("description={0} fatal={1}", _exceptionDescription, _fatal);
	}
}
