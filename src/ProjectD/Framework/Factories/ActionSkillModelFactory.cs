/*
 * Builds an action skill model from a skill ID. The ID is looked up in the ActionSkillTable
 * singleton to get its proto, and the proto's ActionType selects a class from a fixed table. That
 * class is created by reflection, bound to the proto and the raw skill data, then prepared. Each
 * checked failure returns null, so a caller gets the same result for an unknown ID, an unmapped
 * action type, a failed construction and a failed preparation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Telreto.MRInspector;

using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Types;

using Telreto.ProjectD.Functors;
using Telreto.ProjectD.Content.Tables;

namespace Telreto.ProjectD.Framework.Factories
{
    public class ActionSkillModelFactory : StaticSingleton<ActionSkillModelFactory>
    {
        #region Fields
        /// <summary>
        /// Maps action types to model classes. Several types share one class: both JUDGEMENT_SHIELD
        /// entries, both SUICIDE_BOMB entries, HEAL_BASED_ATK with HEAL_CLEARING_ANI, and
        /// TEAM_DEFENCE_UP with TEAM_DEFENCE_UP2. For these, any difference in behaviour has to
        /// come from the bound proto or skill data. DEFAULT maps to the ActionSkillModel base class
        /// itself. An ActionSkillType with no entry here makes MakeActionSkillModel return null.
        /// </summary>
        private Dictionary<ActionSkillType, Type> _actionTypeDict = new Dictionary<ActionSkillType, Type>()
        {
            {ActionSkillType.CONTINUOUS_CUT, typeof(ContinuousCutActionSkillModel)},
            {ActionSkillType.FINAL_BLOW, typeof(FinalBlowActionSkillModel)},
            {ActionSkillType.STAB, typeof(StabActionSkillModel)},
            {ActionSkillType.TEAM_DEFENCE_UP, typeof(TeamDefenceUpActionSkillModel)},
            {ActionSkillType.TAUNT_AREA, typeof(TauntAreaActionSkillModel)},
            {ActionSkillType.COUNTER_ATTACK, typeof(CounterAttackActionSkillModel)},
            {ActionSkillType.JUDGEMENT_SHIELD1, typeof(JudgeShieldActionSkillModel)},
            {ActionSkillType.JUDGEMENT_SHIELD2, typeof(JudgeShieldActionSkillModel)},
            {ActionSkillType.CHAIN_LIGHTNING, typeof(ChainLightningActionSkillModel)},
            {ActionSkillType.LIGHTNING_BOLT, typeof(LightningBoltActionSkillModel)},
            {ActionSkillType.MAGNETIC_FIELD, typeof(MagneticFieldActionSkillModel)},
            {ActionSkillType.LIGHTNING_FIELD, typeof(LightningFieldActionSkillModel)},
            {ActionSkillType.HEAL, typeof(HealActionSkillModel)},
            {ActionSkillType.HEAL_BASED_ATK, typeof(HealBasedAtkActionSkillModel)},
            {ActionSkillType.HEAL_CLEARING_ANI, typeof(HealBasedAtkActionSkillModel)},
            {ActionSkillType.DEFENCING, typeof(DefencingSkillModel)},
            {ActionSkillType.CHARGING_FIRE_BALL, typeof(ChargingFireBallActionSkillModel)},
            {ActionSkillType.METEOR_SWARM, typeof(MeteorSwarmActionSkillModel)},
            {ActionSkillType.FIRE_BOMB, typeof(FireBombActionSkillModel)},
            {ActionSkillType.CRUSH, typeof(CrushActionSkillModel)},
            {ActionSkillType.SUICIDE_BOMB1, typeof(SuicideBombingActionSkillModel)},
            {ActionSkillType.SUICIDE_BOMB2, typeof(SuicideBombingActionSkillModel)},
            {ActionSkillType.SUMMON, typeof(SummonActionSkillModel)},
            {ActionSkillType.SLAM_BASH, typeof(SlamBashActionSkillModel)},
            {ActionSkillType.BURST, typeof(BurstActionSkillModel)},
            {ActionSkillType.GOLDEN_FLASH, typeof(GoldenFlashActionSkillModel)},
            {ActionSkillType.CHAIN_STAR_FALL, typeof(ChainStarFallActionSkillModel)},
            {ActionSkillType.TEAM_REJUVENATE, typeof(TeamRejuvenateActionSkillModel)},
            {ActionSkillType.SELF_CRITICAL_DEFENCE_CONDITION, typeof(SelfConditionCriticalDefenceActionSkillModel)},
            {ActionSkillType.DASH_STRIKE, typeof(DashStrikeActionSkillModel)},
            {ActionSkillType.CONDITION_HIT, typeof(ConditionHitActionSkillModel)},
            {ActionSkillType.FLAME_CUT, typeof(FlameCutActionSkillModel)},
            {ActionSkillType.SMITE, typeof(SmiteActionSkillModel)},
            {ActionSkillType.TARGET_CONDITION, typeof(TargetConditionActionSkill)},

            {ActionSkillType.MAKE_AOE, typeof(MakeAoeActionSkillModel)},
            {ActionSkillType.TEAM_DEFENCE_UP2, typeof(TeamDefenceUpActionSkillModel)},
            {ActionSkillType.BASH_EXPLOSION, typeof(BashExplosionActionSkillModel)},
            {ActionSkillType.BACK_STAB, typeof(BackStabActionSkillModel)},
            {ActionSkillType.INCOGNITO, typeof(IncognitoActionSkillModel)},
            {ActionSkillType.ALPHA_STRIKE, typeof(AlphaStrikeActionSkillModel)},
            {ActionSkillType.LEAP_TAUNT, typeof(LeapTauntActionSkillModel)},
            {ActionSkillType.HEAL_BOMB, typeof(HealBombActionSkillModel)},
            {ActionSkillType.RANDOM_GOBLIN_BOMB, typeof(RandomGoblinActionSkillModel)},
            {ActionSkillType.FLASH_BOMB, typeof(FlashBombActionSkillModel)},
            {ActionSkillType.COVERING_FIRE, typeof(CoveringFireActionSkillModel)},
            {ActionSkillType.RELOAD, typeof(ReloadActionSkillModel)},
			{ActionSkillType.SNIPING, typeof(SnipingActionSkillModel)},
            {ActionSkillType.JUDGE_LIGHT, typeof(JudgeLightActionSkillModel)},
			{ActionSkillType.BLESS_LIGHT, typeof(BlessLightActionSkillModel)},
			{ActionSkillType.SUDDEN_ATTACK, typeof(SuddenAttackActionSkillModel)},
			{ActionSkillType.NATURAL_STRIKE, typeof(NaturalStrikeActionSkillModel)},
			{ActionSkillType.FIREBALL, typeof(FireballActionSkillModel)},
			{ActionSkillType.FIRE_SHOWER, typeof(FireShowerActionSkillModel)},
			{ActionSkillType.METEOR_STRIKE, typeof(MeteorStrikeActionSkillModel)},
			{ActionSkillType.THUNDER_STRIKE, typeof(ThunderStrikeActionSkillModel)},
			{ActionSkillType.EARTHQUAKE, typeof(EarthquakeActionSkillModel)},
			{ActionSkillType.HURRICANE, typeof(HurricaneActionSkillModel)},
            {ActionSkillType.DAMAGE_REDUCE, typeof(DamageReduceActionSkillModel)},
			{ActionSkillType.DEFAULT, typeof(ActionSkillModel)},
        };
        #endregion Fields

        #region Methods
        /// <summary>
        /// The skill ID alone decides which class is built. skillData is handed through unchanged
        /// to SetRawSkillData.
        /// </summary>
        public ActionSkillModel MakeActionSkillModel(string skillID, Dictionary<string, object> skillData)
        {
            if (string.IsNullOrEmpty(skillID))
            {
                return null;
            }

            ActionSkillModel actionSkillModel = null;
            var skillTable = StaticSingleton<ActionSkillTable>.Instance;
            ActionSkillProto actionSkillProto = null;
            // An ID missing from the table ends here with null, before any object is created.
            if (!skillTable.TryGetActionSkillProto(skillID, out actionSkillProto))
            {
                // proto data 를 찾을 수 없음
                return null;
            }

            // 정상적으로 존재할 경우 Type 리턴
            Type actionSkillType = null;
            // The proto's action type, not the skill ID, is the key into the class table.
            if (!_actionTypeDict.TryGetValue(actionSkillProto.ActionType, out actionSkillType))
            {
                // 에러
                return null;
            }

            object actionSkillObject = null;
            try
            {
                // CreateInstance needs a public parameterless constructor. A class without one, or
                // a constructor that throws, is caught below and turned into null.
                actionSkillObject = Activator.CreateInstance(actionSkillType);
            }
            catch
            {
                return null;
            }

            // Rejects a table entry whose class does not derive from ActionSkillModel, which also
            // guarantees the as cast below does not yield null.
            if (actionSkillObject == null || !(actionSkillObject is ActionSkillModel))
            {
                return null;
            }
            actionSkillModel = actionSkillObject as ActionSkillModel;
            // The proto and the raw data are both set before TryPrepare, so preparation can read
            // either one.
            actionSkillModel.BindActionSkillProto(actionSkillProto);
            actionSkillModel.SetRawSkillData(skillData);

            // A model that fails preparation is discarded instead of being returned unprepared.
            if (!actionSkillModel.TryPrepare())
            {
                return null;
            }

            return actionSkillModel;
        }
        #endregion Methods
    }
}
