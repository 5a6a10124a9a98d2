/*
 * Outcomes of an attack: it hit, it killed, or it missed.
 */
namespace Telreto.ProjectD.Content.Types
{
	public enum AttackResultType
	{
		HIT,
		KILLED,
		MISSED,
	}
}
