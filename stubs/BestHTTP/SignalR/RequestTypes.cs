// Stands in for BestHTTP's SignalR RequestTypes, named only by the repo's OnPrepareRequestDelegate
// (src/BestHTTP/SignalR/SignalRTypes.cs). The project makes no SignalR request, so no value is
// declared.
namespace BestHTTP.SignalR
{
	public enum RequestTypes
	{
	}
}
