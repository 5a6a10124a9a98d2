/*
 * Area-of-effect actor states: adds looping and closing names to the inherited actor states.
 */
namespace Telreto.ProjectD.Framework.States
{
    public class AreaOfEffectState : ActorState
    {
        public static readonly string LOOPING = "LOOPING";
        public static readonly string CLOSING = "CLOSING";
    }
}
