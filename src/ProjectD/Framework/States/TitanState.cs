/*
 * Titan actor states, where HIDEDIRECTION's value has an underscore that its field name lacks.
 */
namespace Telreto.ProjectD.Framework.States
{
    public class TitanState : ActorState
    {
        public static readonly string DIRECTION = "DIRECTION";
        public static readonly string HIDEDIRECTION = "HIDE_DIRECTION";
    }
}
