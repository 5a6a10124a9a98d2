/*
 * Events that can fire a condition, from being added through to each attack.
 */
namespace Telreto.ProjectD.Content.Types
{
	public enum ConditionActiveTrigger
	{
		NONE,
		ADDED,
		EXPIRED,
		PER_SECOND,
		PER_DAMAGED,
		PER_USE_ALL_SKILL,
		PER_KILL,
		PER_ATTACK
	}
}
