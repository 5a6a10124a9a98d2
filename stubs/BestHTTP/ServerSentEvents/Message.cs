// Stands in for BestHTTP's Server-Sent Events Message, named only by the repo's SSE delegates
// (src/BestHTTP/ServerSentEvents/EventSourceTypes.cs). The project receives no such message, so the
// type is empty.
namespace BestHTTP.ServerSentEvents
{
	public class Message
	{
	}
}
