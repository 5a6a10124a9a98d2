/*
 * An object event with no data; its type alone is the signal that in-game loading finished.
 */
namespace Telreto.ProjectD.Framework.Events
{
    public class InGameLoadCompleteObjectEvent : ObjectEvent
    {
    }
}
