/*
 * Describes one hit on an actor: the damage, reduction rate, critical and ignore flags, element,
 * attack vector, damage type and a condition ID. Every value is stored exactly as passed, and no
 * damage is computed here, so readers apply ReduceDamageRate and the ignore flags themselves.
 */
namespace Telreto.ProjectD.Framework.Events
{
    using UnityEngine;

    using Models;
    using Types;

    public class ActorWoundedObjectEvent : ObjectEvent
    {
        /// <summary>
        /// GiverModel defaults to null, so handlers must allow a hit with no source actor. The
        /// properties are declared in a different order from the parameters, so positional calls
        /// must follow the constructor's order.
        /// </summary>
        public ActorWoundedObjectEvent(ActorModel actorModel, float damage, float reduceDamageRate, bool isCritical, bool isIgnoreDefaultDamage, bool isIgnoreSkillDamage, ElementalType elementalType, Vector3 attackVector, DamageType damageType, string conditionID, ActorModel giverModel = null)
        {
            ActorModel = actorModel;
            Damage = damage;
            ReduceDamageRate = reduceDamageRate;
            IsCritical = isCritical;
            IsIgnoreDefaultDamage = isIgnoreDefaultDamage;
            IsIgnoreSkillDamage = isIgnoreSkillDamage;
            ElementalType = elementalType;
            AttackVector = attackVector;
            DamageType = damageType;
            ConditionID = conditionID;
            GiverModel = giverModel;
        }

        public ActorModel ActorModel { get; private set; }
        public float Damage { get; private set; }
        public float ReduceDamageRate { get; private set; }
        public DamageType DamageType { get; private set; }
        public bool IsCritical { get; private set; }
        public bool IsIgnoreDefaultDamage { get; private set; }
        public bool IsIgnoreSkillDamage { get; private set; }
        public ElementalType ElementalType { get; private set; }
        public Vector3 AttackVector { get; private set; }
        public string ConditionID { get; private set; }
        public ActorModel GiverModel { get; private set; }
    }
}
