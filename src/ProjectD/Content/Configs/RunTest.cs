/*
 * Provides a RunnerProto filled entirely in code, with its stats, skill and per-attack effects and
 * animations. It is a static field created when RunTest is first used and shared by every reader,
 * so any change to it is seen everywhere.
 */
using System.Collections.Generic;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Content.Protos;

using UnityEngine;

namespace Telreto.ProjectD.Content.Configs
{
    public static class RunTest
    {
        /// <summary>
        /// Each AttackDict entry pairs an attack type with an effect name and an animation name,
        /// and every animation name begins with the SpineAniPrefix value runner_onehanded_. The
        /// skill's AffectValue entries are keyed by plain strings such as knockback_ratio.
        /// </summary>
        public static RunnerProto Kael = new RunnerProto
        {
            RunnerID = "kael",
            SortOrder = 0,
            SpineFileName = "bone_hero_001_kael_01",
            SpineAniPrefix = "runner_onehanded_",
            BodyScale = Vector3.one,
            AttackDamage = 1.0f,
            LineChangeDamage = 1.0f,
            KnockbackRatio = 1.3f,
            AttackOverheatCool = new RunnerGlowStat(3f, 1f),
            AttackOverheatCount = new RunnerGlowStat(5f, 5f),
            SkillDamage = new RunnerGlowStat(3f, 4.2f),
            SkillCool = new RunnerGlowStat(3f, 1.2f),
            LineOverheatCool = new RunnerGlowStat(1f, 1f),
            LineOverheatCount = new RunnerGlowStat(2f, 4f),
            LuckProb = new RunnerGlowStat(0f, 0.1f),
            SkillProto = new RunnerSkillProto
            {
                SkillActiveType = SkillActiveType.DEFAULT,
                SkillType = SkillHitType.BASH,
                AffectValue = new Dictionary<string, float>
                {
                    { "knockback_ratio", 1.5f },
                    { "exp_multiplier", 1f }
                }
            },
            AttackDict = new Dictionary<AttackType, RunnerAttackProto>
            {
                { AttackType.DEFAULT, new RunnerAttackProto{ FxName = "fx_weapon_swing_fire_01", AniName = "runner_onehanded_attack_1" } },
                { AttackType.SKILL, new RunnerAttackProto{ FxName = "fx_weapon_stab_fire_01", AniName = "runner_onehanded_dash_1" } },
                { AttackType.UP, new RunnerAttackProto{ FxName = "fx_weapon_swing_fire_02", AniName = "runner_onehanded_attack_up_1" } },
                { AttackType.DOWN, new RunnerAttackProto{ FxName = "fx_weapon_swing_fire_01", AniName = "runner_onehanded_attack_down_1" } }
            }
        };
    }
}
