// Stands in for BestHTTP's SignalR Connection, named only by the repo's SignalR delegates
// (src/BestHTTP/SignalR/SignalRTypes.cs). The project opens no SignalR connection, so the type is
// empty.
namespace BestHTTP.SignalR
{
	public class Connection
	{
	}
}
