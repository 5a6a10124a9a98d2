/*
 * Answers three questions for an immunity type: whether a damage type is ignored, whether adding a
 * condition is ignored, and whether knockback is ignored. Each method is a stateless switch. None
 * and any unlisted value ignore nothing.
 */
using Telreto.ProjectD.Framework.Types;

namespace Telreto.ProjectD.Framework
{
    public class ImmuneHelper
    {
        #region public

        /// <summary>
        /// DefaultDamage ignores only Default damage. ActionSkillAndAoeDamage ignores SkillDamage
        /// and AOEDamage. AllDamageAndCondition ignores every damage type. BanConditionAndKnockback
        /// lets all damage through. For example, AOEDamage against DefaultDamage immunity returns
        /// false.
        /// </summary>
        public static bool IsIgnoreDamageType(ImmuneType immuneType, DamageType damageType)
        {
            switch (immuneType)
            {
                case ImmuneType.DefaultDamage:
                {
                    return damageType == DamageType.Default ? true : false;
                }

                case ImmuneType.ActionSkillAndAoeDamage:
                {
                    return (damageType == DamageType.SkillDamage || damageType == DamageType.AOEDamage) ? true : false;
                }

                case ImmuneType.AllDamageAndCondition:
                {
                    return true;
                }

                case ImmuneType.BanConditionAndKnockback:
                {
                    return false;
                }

                case ImmuneType.None:
                {
                    return false;
                }

                default:
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Only AllDamageAndCondition blocks every condition. BanConditionAndKnockback blocks a
        /// condition only when the caller passes isBanTypeCondition as true, so a condition flagged
        /// false still gets through it.
        /// </summary>
        public static bool IsIgnoreConditionAdd(ImmuneType immuneType, bool isBanTypeCondition)
        {
            switch (immuneType)
            {
                case ImmuneType.None:
                {
                    return false;
                }

                case ImmuneType.DefaultDamage:
                {
                    return false;
                }

                case ImmuneType.ActionSkillAndAoeDamage:
                {
                    return false;
                }

                case ImmuneType.AllDamageAndCondition:
                {
                    return true;
                }

                case ImmuneType.BanConditionAndKnockback:
                {
                    return isBanTypeCondition;
                }

                default:
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Only BanConditionAndKnockback blocks knockback. AllDamageAndCondition returns false
        /// here, so a unit that ignores all damage and conditions can still be knocked back.
        /// </summary>
        public static bool IsIgnoreKnockback(ImmuneType immuneType)
        {
            switch (immuneType)
            {
                case ImmuneType.None:
                {
                    return false;
                }

                case ImmuneType.DefaultDamage:
                {
                    return false;
                }

                case ImmuneType.ActionSkillAndAoeDamage:
                {
                    return false;
                }

                case ImmuneType.AllDamageAndCondition:
                {
                    return false;
                }

                case ImmuneType.BanConditionAndKnockback:
                {
                    return true;
                }

                default:
                {
                    return false;
                }
            }
        }

        #endregion
    }
}
