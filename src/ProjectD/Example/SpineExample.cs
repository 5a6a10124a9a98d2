/*
 * Logs a Spine skeleton's animation-state callbacks to the console and plays a two-step attack
 * when an on-screen button is pressed. Start subscribes four handlers to the SkeletonAnimation's
 * state. Each handler prints the track index, the entry currently on that track, and any
 * callback-specific detail. The IMGUI button calls _PlayMixedAnimation, which replaces track 0 and
 * queues a follow-up animation.
 */
using UnityEngine;

using Spine;

namespace Telreto.ProjectD.Example
{
    public class SpineExample : MonoBehaviour
    {
        /// <summary>
        /// SkeletonAnimation
        /// </summary>
        private SkeletonAnimation _animation = null;
        
        // Use this for initialization
        void Start ()
        {
            _animation = GetComponent<SkeletonAnimation>();
            // These handlers go on the state object that exists at Start. They fire for every
            // track the state plays.
            _animation.state.Event += _Event;
            _animation.state.Start += _AnimationStarted;
            _animation.state.End += _AnimationEnded;
            _animation.state.Complete += _AnimationCompleted;

        }
	
        // Update is called once per frame
        void Update ()
        {

	    }

        void OnGUI()
        {
            // The button is drawn at 10,10 at 50x50 pixels. It is checked on every OnGUI pass, and
            // a click triggers the combo once.
            if (GUI.Button(new Rect(10, 10, 50, 50), "MixedAnimation"))
            {
                _PlayMixedAnimation();
            }
        }

        private void _PlayMixedAnimation()
        {
            _animation.state.SetAnimation(0, "hero_common_attack_spell", false);
            // Spine measures a delay at or below zero from the end of the previous entry. So -0.1
            // starts the looping swing a tenth of a second before the one-shot spell finishes,
            // letting the two overlap.
            _animation.state.AddAnimation(0, "hero_common_attack_swing", true, -0.1f);
        }

        private void _Event (Spine.AnimationState state, int trackIndex, Spine.Event e)
        {
            // Besides the event itself, the line includes e.Int, the integer value that the key
            // carries.
            string message = "Event => " + trackIndex + " " + state.GetCurrent(trackIndex) + ": event " + e + ", " + e.Int;

            Debug.Log(message);
        }

        private void _AnimationStarted (Spine.AnimationState state, int trackIndex)
        {
            string message = "Animation Started => " + trackIndex + " " + state.GetCurrent(trackIndex);
            Debug.Log(message);
        }

        private void _AnimationEnded (Spine.AnimationState state, int trackIndex)
        {
            string message = "Animation Ended => " + trackIndex + " " + state.GetCurrent(trackIndex);
            Debug.Log(message);
        }

        private void _AnimationCompleted (Spine.AnimationState state, int trackIndex, int loopCount)
        {
            // loopCount tells apart the repeated completions of a looping entry.
            string message = "Animation Completed => " + trackIndex + " " + state.GetCurrent(trackIndex) + " loop count : " + loopCount;
            Debug.Log(message);
        }




    }
}
