/*
 * Character state names as strings, extending the inherited actor states with movement, holding,
 * skill, action, targeting, dying and victory states. Each value equals its field name, so a
 * stored state string reads the same as the constant that names it.
 */
namespace Telreto.ProjectD.Framework.States
{
    public class CharacterState : ActorState
    {
        public static readonly string MOVING = "MOVING";
        public static readonly string APPROACHING = "APPROACHING";
        public static readonly string HOLDING = "HOLDING";
        public static readonly string SKILL_WAITING = "SKILL_WAITING";
        public static readonly string PLAYING = "PLAYING";
        public static readonly string LINE_UP = "LINE_UP";
        public static readonly string DYING = "DYING";
        public static readonly string STOP = "STOP";
        public static readonly string WINNING = "WINNING";
        public static readonly string ACTION_PLAYING = "ACTION_PLAYING";
        public static readonly string TARGET_SELECTING = "TARGET_SELECTING";
    }
}
