/*
 * Kinds of attack: default, up, down, or skill.
 */
namespace Telreto.ProjectD.Content.Types
{
	public enum AttackType
	{
		DEFAULT,
		UP,
		DOWN,
		SKILL,
	}
}
