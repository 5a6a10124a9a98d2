/*
 * Drop actor states, whose values use mixed case unlike the uppercase names elsewhere.
 */
namespace Telreto.ProjectD.Framework.States
{
    public class DropState : ActorState
    {
        public static readonly string DROPING = "Droping";
        public static readonly string GATHERING = "Gathering";
    }
}
