/*
 * Carries an inventory type as a window event; the type is set once in the constructor.
 */
namespace Telreto.ProjectD.Framework.Events
{
    public class UserInventoryWindowEvent : WindowEvent
    {
        public UserInventoryWindowEvent(InvenType type)
        {
            this.InvenType = type;
        }

        public InvenType InvenType { get; private set; }
    }
}
