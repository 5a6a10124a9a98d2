/*
 * A window event with no data; its type alone is the signal for the in-game load fade-out.
 */
namespace Telreto.ProjectD.Framework.Events
{
    public class InGameLoadFadeOutWindowEvent : WindowEvent
    {
    }
}
