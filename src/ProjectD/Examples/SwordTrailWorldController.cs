/*
 * Plays a test animation on a Spine character and spawns an effect on each animation event.
 * Because of ExecuteInEditMode, it also runs in the editor. Awake sets up the config and table
 * singletons and lists the skeleton's animation names in TestAnimationNames. Start binds the
 * skeleton to the character's BodySpine child, loops the chosen animation on track 0 and
 * subscribes to its events, and OnDestroy removes that subscription.
 */
using UnityEngine;
using System.Collections;

using Spine;
using Spine.Unity;

using Telreto;
using Telreto.ProjectD;
using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Configs;
using System.Collections.Generic;

namespace Telreto.ProjectD.Examples
{
    [ExecuteInEditMode]
    public class SwordTrailWorldController : MonoBehaviour
    {
        public Transform CharacterTemplateTransform;
        public SkeletonDataAsset TestSkeletonDataAsset;
        public GameObject EffectObj;
        public string TestAnimationName;
        // 에디터에서 테스트를 하기 위해서.

        public List<string> TestAnimationNames;
        public float TestTrailHeight = 1.75f;
        
        private SkeletonAnimation _boundSkeletonAnimation;
        
        public void Awake()
        {
            StaticSingleton<AppConfig>.CreateInstance();
            BehaviourSingleton<TableManager>.CreateInstance();

            SkeletonData data = TestSkeletonDataAsset.GetSkeletonData(false);
            if ( data != null ) {
                this.TestAnimationNames.Clear();
                foreach ( var item in data.Animations ) {
                    this.TestAnimationNames.Add( item.Name );
                }
            }
        }


        /// <summary>
        /// Removing a handler that was never added has no effect, so this also covers the case
        /// where Start skipped the subscription because TestAnimationName was empty.
        /// </summary>
        public void OnDestroy() {
            // 만약 이벤트에 크로저가 바인드됐으면 그 이벤트는 제거해주자.
            if ( this._boundSkeletonAnimation != null && this._boundSkeletonAnimation.state != null ) {
                this._boundSkeletonAnimation.state.Event -= this._OnSkeletonAnimationEventRaised;
            }
        }
        
        public IEnumerator Start()
        {
            var skelAni = this.CharacterTemplateTransform.FindChild("BodySpine")
                                                         .GetComponent<SkeletonAnimation>();
            this._boundSkeletonAnimation = skelAni;


            skelAni.skeletonDataAsset = this.TestSkeletonDataAsset;
            skelAni.Reset();
            if ( !string.IsNullOrEmpty( this.TestAnimationName ) ) {
                skelAni.state.SetAnimation( 0, this.TestAnimationName, true );

                // 이벤트 핸들러를 걸어놔서.
                skelAni.state.Event += this._OnSkeletonAnimationEventRaised;
            }


            yield return null;
        }

        /// <summary>
        /// Logs each event name at error level, then asks Clone on EffectObj's parent for a new
        /// object from EffectObj and activates the result. This happens once per event raised.
        /// </summary>
        void _OnSkeletonAnimationEventRaised( Spine.AnimationState state, int trackIndex, Spine.Event e ) {
            Debug.LogError( e.Data.Name );

            // 파티클을 소환하자.
            var effect = EffectObj.transform.parent.Clone( EffectObj.transform );
            effect.gameObject.SetActive( true );
        }
    }
}
