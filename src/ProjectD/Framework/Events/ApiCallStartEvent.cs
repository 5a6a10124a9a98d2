/*
 * Marks the start of an API call, identified by its name, as a base event.
 */
namespace Telreto.ProjectD.Framework.Events
{
    public class ApiCallStartEvent : BaseEvent
    {
        public ApiCallStartEvent(string apiName)
        {
            ApiName = apiName;
        }

        public string ApiName { get; private set; }
    }
}
