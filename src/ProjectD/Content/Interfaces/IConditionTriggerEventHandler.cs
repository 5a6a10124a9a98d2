/*
 * Receives a condition's events: being added, firing each second or on damage, kill, attack or use
 * of every skill, expiring, and being removed. Each call gets the condition id and its model.
 * Except for removal, each method matches a ConditionActiveTrigger value.
 */
using Telreto.ProjectD.Content.Models;

namespace Telreto.ProjectD.Content.Interfaces
{
	public interface IConditionTriggerEventHandler
	{
		void OnConditionAdded(string conditionID, ConditionModel conditionModel);
		void OnConditionExpired(string conditionID, ConditionModel conditionModel);
		void OnConditionPerSecond(string conditionID, ConditionModel conditionModel);
		void OnConditionPerDamaged(string conditionID, ConditionModel conditionModel);
		void OnConditionPerKilled(string conditionID, ConditionModel conditionModel);
		void OnConditionPerAttack(string conditionID, ConditionModel conditionModel);
		void OnConditionPerUseAllSkill(string conditionID, ConditionModel conditionModel);
		void OnConditionRemoved(string conditionID, ConditionModel conditionModel);
	}
}
