/*
 * String state names for a button, a class that derives from no other state class.
 */
namespace Telreto.ProjectD.Framework.States
{
    public class ButtonState
    {
        public static readonly string BLOCKING = "BLOCKING";
        public static readonly string WAITING = "WAITING";
        public static readonly string PRESSING = "PRESSING";
    }
}
