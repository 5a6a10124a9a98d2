namespace Telreto.ProjectD
{
    /// <summary>
    /// Base of the events that EventManager queues and dispatches by their type.
    /// </summary>
    public class BaseEvent
    {
    }
}
