/*
 * Reuses the condition-hit skill unchanged except for a 1.6 s _InteractDelay, so after the
 * emphasis the hit resolves 1.1 s later (1.6 - 0.5) instead of 0.15 s.
 */
namespace Telreto.ProjectD.Framework.Models
{
    using Telreto.ProjectD.Framework.Controllers;
    using Telreto.ProjectD.Framework.Events;
    using Telreto.ProjectD.Framework.Managers;
    using Telreto.ProjectD.Framework.Views;
    using UnityEngine;

    public class SmiteActionSkillModel : ConditionHitActionSkillModel
    {
        //-----------------------------------------------------
        public SmiteActionSkillModel() { }

        //-----------------------------------------------------
        protected override float _InteractDelay => 1.6f;
    }
}
