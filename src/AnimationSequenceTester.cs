/*
 * Cycles the Spine skeleton on the same GameObject through a fixed loop forever, at one tenth of
 * normal speed: breathing idle, run, idle, then two attack swings that each fall back to idle.
 * Start runs as a coroutine, so each step waits a set time before the next; Update does nothing.
 */
using System.Collections;
using UnityEngine;

public class AnimationSequenceTester : MonoBehaviour
{
    // Spine.
    private SkeletonAnimation _skelAni = null;

    #region MonoBehavior
    private IEnumerator Start ()
    {
        _skelAni = GetComponent<SkeletonAnimation>();
        // WaitForSeconds runs on Unity game time, not on this skeleton's timeScale. So the
        // 2-second swing windows cover only about 0.2 seconds of animation time.
        _skelAni.timeScale = 0.1f;

        while(true)
        {            

            _skelAni.state.SetAnimation(0, "hero_common_wait_breath", true);

            yield return new WaitForSeconds(1.0f);

            _skelAni.state.SetAnimation(0, "hero_common_move_run", true);

            yield return new WaitForSeconds(2.0f);

            _skelAni.state.SetAnimation(0, "hero_common_wait_breath", true);

            yield return new WaitForSeconds(1.0f);

            _skelAni.state.SetAnimation(0, "hero_common_attack_swing", false);

            // The looping idle is queued behind the one-shot swing on track 0, so the track
            // returns to breathing instead of holding the swing's last frame. The SetAnimation two
            // seconds later replaces whatever is still playing.
            _skelAni.state.AddAnimation(0, "hero_common_wait_breath", true, 0.0f);

            yield return new WaitForSeconds(2.0f);

            _skelAni.state.SetAnimation(0, "hero_common_attack_swing", false);

            _skelAni.state.AddAnimation(0, "hero_common_wait_breath", true, 0.0f);

            yield return new WaitForSeconds(2.0f);

        }



    }

    private void Update ()
    {

    }

    #endregion
}
