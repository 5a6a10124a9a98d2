namespace Telreto.ProjectD
{
    /// <summary>
    /// Base of the events that ObjectEventManager queues and dispatches by their type.
    /// </summary>
    public class ObjectEvent
    {
    }
}
