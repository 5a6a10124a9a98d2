/*
 * Builds a trigger action skill model from a skill ID in the same way as the action skill factory.
 * The proto comes from TriggerActionSkillTable, the class comes from the table keyed by the
 * proto's TriggerActionSkillType, and reflection creates the object, which is then bound to its
 * proto and prepared. No raw skill data is bound here. Each checked failure returns null.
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
    public class TriggerActionSkillModelFactory : StaticSingleton<TriggerActionSkillModelFactory>
    {
        #region Fields
        /// <summary>
        /// Only these three trigger types can be built; any other type makes the factory return
        /// null.
        /// </summary>
        private Dictionary<TriggerActionSkillType, Type> _triggerActionSkillDict = new Dictionary<TriggerActionSkillType, Type>()
        {
             {TriggerActionSkillType.EXPLOSION, typeof(TriggerExplosionActionSkillModel)},
             {TriggerActionSkillType.DIVISION, typeof(DivisionActionSkillModel)},
             {TriggerActionSkillType.CURSE, typeof(CursePassiveActionSkillModel)},
        };
        #endregion Fields

        #region Methods
        public TriggerActionSkillModel MakeTriggerActionSkill(string skillID)
        {
            if (string.IsNullOrEmpty(skillID))
            {
                return null;
            }

            TriggerActionSkillModel triggerActionSkillModel = null;
            var triggerSkillTable = StaticSingleton<TriggerActionSkillTable>.Instance;
            TriggerActionSkillProto triggerActionSkillProto = null;
            if (!triggerSkillTable.TryGetTriggerActionSkillProto(skillID, out triggerActionSkillProto))
            {
                // proto data 를 찾을 수 없음
                return null;
            }

            // 정상적으로 존재할 경우 Type 리턴
            Type triggerActionSkillType = null;
            if (!_triggerActionSkillDict.TryGetValue(triggerActionSkillProto.TriggerActionSkillType, out triggerActionSkillType))
            {
                // 에러
                return null;
            }

            object triggerActionSkillObject = null;
            try
            {
                // Needs a public parameterless constructor. A missing one, or a constructor that
                // throws, is caught and turned into null.
                triggerActionSkillObject = Activator.CreateInstance(triggerActionSkillType);
            }
            catch
            {
                return null;
            }

            if (triggerActionSkillObject == null || !(triggerActionSkillObject is TriggerActionSkillModel))
            {
                return null;
            }
            triggerActionSkillModel = triggerActionSkillObject as TriggerActionSkillModel;
            triggerActionSkillModel.BindTriggerActionSkillProto(triggerActionSkillProto);

            // Preparation runs only after the proto is bound, and a model that fails it is
            // discarded.
            if (!triggerActionSkillModel.TryPrepare())
            {
                return null;
            }

            return triggerActionSkillModel;
        }
        #endregion Methods
    }
}
