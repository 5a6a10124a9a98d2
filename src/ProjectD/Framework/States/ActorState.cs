/*
 * Base string state names shared by actors, which the actor state classes inherit and extend with
 * their own names.
 */
namespace Telreto.ProjectD.Framework.States
{
    public class ActorState
    {
        public static readonly string RESTING = "RESTING";
        public static readonly string VOID = "VOID";
        public static readonly string REMOVE = "REMOVE";
        public static readonly string HIDE = "HIDE";
    }
}
