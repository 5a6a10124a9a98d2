/*
 * Moves a target transform onto a named Spine bone each time SyncBone is called, and copies the
 * skeleton object's rotation. The bone is looked up once and cached; Reset clears the cache so the
 * next call searches again.
 */
using UnityEngine;

using Spine;

namespace Telreto.Tools
{
    public class DynamicSpineBoneBinder : MonoBehaviour
    {
        public SkeletonAnimation SourceSkeletonAnimation;

        public Transform TargetObjectTransform;
        public string BoneName;

        private Bone _boundBone;

        public void SyncBone()
        {
            if(string.IsNullOrEmpty(this.BoneName) == true )
                return;

            // A name marked as not found is skipped without another search.
            if (this.BoneName.StartsWith("NOT_FOUND:") == true)
                return;

            if (this.TargetObjectTransform == null)
                return;

            if (this.SourceSkeletonAnimation == null)
                return;

            Skeleton skeleton = this.SourceSkeletonAnimation.skeleton;
            if (skeleton == null)
                return;

            if (this._boundBone == null)
            {
                Bone bindableBone = skeleton.FindBone(this.BoneName);
                if( bindableBone == null )
                {
                    // A missing bone gets the NOT_FOUND: prefix, so later calls return early; the
                    // name must be set again to retry, because Reset does not remove the prefix.
                    this.BoneName = "NOT_FOUND:" + this.BoneName;
                    return;
                }
                this._boundBone = bindableBone;
            }

            Transform skeletonTr = this.SourceSkeletonAnimation.transform;
            this.TargetObjectTransform.rotation = skeletonTr.rotation;
            // WorldX/WorldY are in the skeleton's local space, so TransformPoint turns them into a
            // world position; z is 0, on the skeleton's plane.
            Vector3 localPos = new Vector3(this._boundBone.WorldX, this._boundBone.WorldY);
            this.TargetObjectTransform.position = skeletonTr.TransformPoint(localPos);
        }

        public void Reset()
        {
            this._boundBone = null;
        }
    }
}
