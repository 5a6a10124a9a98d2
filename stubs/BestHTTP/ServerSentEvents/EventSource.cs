// Stands in for BestHTTP's Server-Sent Events EventSource, named only by the repo's SSE delegates
// (src/BestHTTP/ServerSentEvents/EventSourceTypes.cs). The project opens no event source, so the
// type is empty.
namespace BestHTTP.ServerSentEvents
{
	public class EventSource
	{
	}
}
