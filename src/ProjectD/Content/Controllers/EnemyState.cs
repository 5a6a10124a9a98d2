/*
 * Enemy states: none, idle, move, hit, knockback, die and void.
 */
namespace Telreto.ProjectD.Content.Controllers
{
	public enum EnemyState
	{
		NONE,
		IDLE,
		MOVE,
		HIT,
		KNOCKBACK,
		DIE,
		VOID
	}
}
