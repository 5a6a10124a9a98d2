using Telreto.ProjectD.Content.Types;

namespace Telreto.ProjectD.Content.Events
{
    using UnityEngine;
    /// <summary>
    /// 래너 트리거 이벤트입니다.
    /// 캐릭터 공격, 캐릭터 이동 등을지시하는 이벤트입니다.
    /// </summary>
    public class RunnerAttackObjectEvent : ObjectEvent
    {
        public AttackType AttackType;
        /// <summary>
        /// The attack type decides which action the runner takes.
        /// </summary>
        public RunnerAttackObjectEvent(AttackType attackType)
        {
            AttackType = attackType;
        }
    }
}
