/*
 * Projectile actor states for waiting, moving and stopping, added to the inherited actor states.
 */
namespace Telreto.ProjectD.Framework.States
{
    public class ProjectileState : ActorState
    {
        public static readonly string WAITING = "WAITING";
        public static readonly string MOVING = "MOVING";
        public static readonly string STOP = "STOP";
    }
}
