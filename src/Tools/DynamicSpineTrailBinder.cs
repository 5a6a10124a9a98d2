/*
 * Turns a trail's emission on and off in step with a Spine skeleton's clock. Each frame it takes
 * the skeleton time modulo Cycle, in milliseconds, and compares the remainder with AppearTime and
 * DisappearTime.
 */
using UnityEngine;

using Spine;
using PigeonCoopToolkit.Effects.Trails;

namespace Telreto.Tools
{
    public class DynamicSpineTrailBinder : MonoBehaviour
    {
        public SkeletonAnimation SourceSkeletonAnimation;
        public SmoothTrail TargetSmoothTrail;

        public float AppearTime;
        public float Cycle = 0.5f;
        public float DisappearTime = 0.4f;

        public void Update()
        {
            if (this.SourceSkeletonAnimation == null)
                return;
            if (this.TargetSmoothTrail == null)
                return;

            Skeleton skeleton = this.SourceSkeletonAnimation.skeleton;

            int currentTimeMs = Mathf.RoundToInt((skeleton.Time * 1000));
            int cycleMs = Mathf.RoundToInt(this.Cycle * 1000);
            int appearTimeMs = Mathf.RoundToInt(this.AppearTime * 1000);
            int disapearTimeMs = Mathf.RoundToInt(this.DisappearTime * 1000);

            // Example with Cycle 0.5, AppearTime 0 and DisappearTime 0.4: at time 1.45 s the
            // remainder is 1450 % 500 = 450, so Emit is set true and then false. At 1.23 s the
            // remainder is 230, so it stays on. Because the second check runs last, off wins when
            // both thresholds are passed. A Cycle rounding to 0 ms makes the modulo throw.
            int cycleRemainMs = currentTimeMs % cycleMs;
            if (cycleRemainMs >= appearTimeMs)
            {
                this.TargetSmoothTrail.Emit = true;
            }
            if (cycleRemainMs >= disapearTimeMs)
            {
                this.TargetSmoothTrail.Emit = false;
            }
        }
    }
}
