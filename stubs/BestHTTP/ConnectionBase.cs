// Stands in for BestHTTP's ConnectionBase, named only by the repo's HTTPConnectionRecycledDelegate
// (src/BestHTTP/BestHTTPTypes.cs). The stand-in HTTPRequest sends through System.Net.Http and keeps
// no connections of its own, so the type is empty.
namespace BestHTTP
{
	internal class ConnectionBase
	{
	}
}
