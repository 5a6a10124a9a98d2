/*
 * Test harness for hit reactions on a character template and a floating balloon UI. Awake creates
 * the config, sound and table singletons and refills TestAnimationNames from the skeleton asset.
 * Because of ExecuteInEditMode, that refill also runs in the editor. In play mode, Start swaps the
 * template's body skeleton to the test asset. OnHit notifies the character, clones the balloon
 * template at a pivot, and restarts the clone's tweens. It then shows only the group for the
 * balloon's type and fills in its text. Update fires OnHit on a timer when AutoFire is on, and
 * refreshes the immune display each frame.
 */
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Views;
using Telreto.UI;
using System.Collections.Generic;
using UnityEngine;

namespace Telreto.ProjectD.Examples
{
    /// <summary>
    /// With this attribute, Awake and Update run in the editor too. The Application.isPlaying check
    /// in Start keeps the skeleton swap to play mode.
    /// </summary>
    [ExecuteInEditMode]
    public class HitReactionExampleController : MonoBehaviour
    {
        // transform, for clone template.
        public Transform CharacterTemplateTransform = null;

        public SkeletonDataAsset TestSkeletonDataAsset = null;
        public string TestAnimationName = null;
        public List<string> TestAnimationNames = null;

        // template for ballon (hitreaction)
        public GameObject BallonTemplate = null;

        // target position of ui ballon.
        public Transform UiTopPivot = null;

        // for test
        public bool AutoFire = false;
        public float Duration = 0.2f;
        /// <summary>
        /// Update counts this down by the frame time; it resets to Duration after each auto-fire.
        /// </summary>
        public float CoolTime = 0.0f;
        public BalloonModel BalloonModel = null;
        public ImmuneType ImmuneType = ImmuneType.DefaultDamage;

        // CharacterView.
        public CharacterView CharView = null;
        public bool IsPlayImmune = false;

        // 'CharacterTemplateTransform.FindChild("BodySpine")'
        SkeletonAnimation _boundSkeletonAnimation = null;

        public void Awake ()
        {
            // init config and managers.
            StaticSingleton<AppConfig>.CreateInstance();
            BehaviourSingleton<SoundManager>.CreateInstance();
            BehaviourSingleton<TableManager>.CreateInstance();

            // clear animation names.
            Spine.SkeletonData skeletonData = TestSkeletonDataAsset.GetSkeletonData(false);
            // When the asset has no loadable skeleton data, the list keeps its previous contents.
            // Otherwise it is cleared first, so repeated Awake calls do not pile up duplicate
            // names.
            if (skeletonData != null)
            {
                TestAnimationNames.Clear();
                foreach (Spine.Animation animation in skeletonData.Animations)
                {
                    TestAnimationNames.Add(animation.Name);
                }
            }
        }

        public void Start ()
        {
            // application is running.
            if (Application.isPlaying)
            {
                // find 'CharacterView-body'.
                Transform bodyTransform = CharacterTemplateTransform.FindChild("BodySpine");
                _boundSkeletonAnimation = bodyTransform.GetComponent<SkeletonAnimation>();

                // test animation.
                _boundSkeletonAnimation.skeletonDataAsset = TestSkeletonDataAsset;
                // Reset rebuilds the skeleton and its state from the asset just assigned.
                // SetAnimation below has to come after it.
                _boundSkeletonAnimation.Reset();

                // An empty name leaves the freshly reset skeleton with nothing playing.
                if (string.IsNullOrEmpty(TestAnimationName) == false)
                {
                    _boundSkeletonAnimation.state.SetAnimation(0, TestAnimationName, true);
                }
            }
        }

        public void OnHit (BalloonModel balloonModel)
        {
            // SendMessage reaches every component on the template object. With the default
            // options, Unity logs an error when none of them has an OnHit method.
            CharacterTemplateTransform.gameObject.SendMessage("OnHit");

            // clone balloon-ui.
            Transform clonedBalloon = CloningHelper.Clone(BallonTemplate.transform.parent, BallonTemplate.transform);
            clonedBalloon.transform.position = UiTopPivot.transform.position;
            clonedBalloon.gameObject.SetActive(true);

            // find 'MRTweener' and all 'PlayForward'
            MRTweener[] tweeners = clonedBalloon.GetComponentsInChildren<MRTweener>();
            foreach (MRTweener tweener in tweeners)
            {
                // The clone starts from the template's state. Resetting each tweener first makes
                // every balloon play its tweens from the beginning.
                tweener.ResetToBeginning();
		        tweener.PlayForward();            
            }

            // make sure all object are disabled
            UIWidgetContainer [] widgetContainers = clonedBalloon.GetComponentsInChildren<UIWidgetContainer>();
            foreach (UIWidgetContainer container in widgetContainers)
            {
                // Every widget container under the clone is switched off first. Only the group
                // matching the balloon type is switched back on below.
                container.gameObject.SetActive(false);
            }

            // Transform.Find with no slash searches only direct children. A balloon type X needs a
            // child named "GROUP:X", or the next line throws.
            Transform ballonGroupTransform = clonedBalloon.Find("GROUP:" + balloonModel.BalloonType.ToString());
            ballonGroupTransform.gameObject.SetActive(true);

            // set information
            UILabel [] labels = clonedBalloon.GetComponentsInChildren<UILabel>();
            foreach (UILabel label in labels) 
            {                
                // Only labels with exactly this name receive the text; other labels keep the
                // template's text.
                if (label.name == "LABEL:Balloon.Text")
                {
                    label.text = balloonModel.BalloonText;
                }

            }
        }

        public void Update ()
        {
            // CoolTime keeps falling while AutoFire is off, so turning AutoFire on fires at once.
            // After that, with Duration 0.2, it fires on the first frame CoolTime goes below zero,
            // about every 0.2 seconds plus a frame.
            if (CoolTime < 0 && AutoFire)
            {
                if (BalloonModel != null)
                {
                    OnHit(BalloonModel);
                }

                CoolTime = Duration;
            }
           
            CoolTime -= Time.deltaTime;

            // Both immune calls repeat every frame while the flag is set, and UpdateImmuneColor
            // receives that frame's time step.
            if (IsPlayImmune && CharView != null)
            {
                CharView.ShowImmune();
                CharView.UpdateImmuneColor(ImmuneType, Time.deltaTime);
            }

        }
    }
}
