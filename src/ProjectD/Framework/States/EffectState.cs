/*
 * Effect actor states for opening, looping and closing phases, added to the inherited actor
 * states.
 */
namespace Telreto.ProjectD.Framework.States
{
    public class EffectState : ActorState
    {
        public static readonly string OPENING = "OPENING";
        public static readonly string LOOPING = "LOOPING";
        public static readonly string CLOSING = "CLOSING";
    }
}
