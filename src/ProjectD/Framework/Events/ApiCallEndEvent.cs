/*
 * Marks the end of an API call, identified by its name, as a base event.
 */
namespace Telreto.ProjectD.Framework.Events
{
    public class ApiCallEndEvent : BaseEvent
    {
        public ApiCallEndEvent(string apiName)
        {
            ApiName = apiName;
        }

        public string ApiName { get; private set; }
    }
}
