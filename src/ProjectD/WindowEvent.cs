namespace Telreto.ProjectD
{
    /// <summary>
    /// Base of the events that WindowEventManager queues and dispatches by their type.
    /// </summary>
    public class WindowEvent
    {
    }
}
