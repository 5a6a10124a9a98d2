/*
 * An ObjectEvent with no payload; listeners tell it apart only by its type.
 */
using Telreto.ProjectD.Framework;

namespace Telreto.ProjectD.Content.Events
{
    public class BossOverlayEndObjectEvent : ObjectEvent
    {
    }
}
