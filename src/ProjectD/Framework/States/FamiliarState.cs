/*
 * String state IDs for a familiar's life cycle; FamiliarModel starts in SUMMONING and moves to
 * DYING.
 */
namespace Telreto.ProjectD.Framework.States
{
    public class FamiliarState : ActorState
    {
        public static readonly string SUMMONING = "SUMMONING";
        public static readonly string ACTIVE = "ACTIVE";
        public static readonly string DYING = "DYING";
    }
}
