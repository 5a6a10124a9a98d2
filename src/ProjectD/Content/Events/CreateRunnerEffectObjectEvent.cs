/*
 * Event carrying what is needed to spawn an effect on a runner: the runner's transform, the effect
 * ID, the facing direction and the instance scale.
 */
using UnityEngine;

namespace Telreto.ProjectD.Content.Events
{
    public class CreateRunnerEffectObjectEvent : ObjectEvent
    {
        public Transform RunnerTrasform;
        public string EffectID = string.Empty;
        // 캐릭터의 정면 방향
        public Vector3 FrontDirection = Vector3.right;
        // 이펙트 인스턴스의 크기를 표현합니다.
        public Vector3 Scale = Vector3.one;
        /// <summary>
        /// The only constructor sets every field, so the field initializers are always overwritten.
        /// </summary>
        public CreateRunnerEffectObjectEvent(
            Transform runnerTrasform,
            string effectID,
            Vector3 frontDirection,
            Vector3 scale)
        {
            RunnerTrasform = runnerTrasform;
            EffectID = effectID;
            FrontDirection = frontDirection;
            Scale = scale;
        }
    }
}
