/*
 * Carries a flag that tells window handlers whether out-game buttons are blocked; it is set once.
 */
namespace Telreto.ProjectD.Framework.Events
{
    public class OutGameButtonBlockWindowEvent : WindowEvent
    {
        public OutGameButtonBlockWindowEvent(bool isBlocked)
        {
            IsBlocked = isBlocked;
        }

        public bool IsBlocked { get; private set; }
    }
}
