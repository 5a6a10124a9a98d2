/*
 * Interrupts a Spine animation on track 0 with a one-shot moment animation for a set time, then
 * restores the earlier animation. StartMomentView acts only when track 0 is playing the animation
 * named by SetWaitingAnimation. It copies that entry and plays the moment animation, and each
 * Update counts elapsed time until _duration is reached, then puts the copy back.
 */
using UnityEngine;
using Spine;

namespace Telreto.ProjectD.Functors
{
    public class AniExtensioner : MonoBehaviour
    {
        [SerializeField]
        private float _duration = 0.1f;

        private bool   _isMoment;
        private float  _localTime;
        private string _aniName = string.Empty;
        private string _waitingAniName = string.Empty;

        [SerializeField]
        private SkeletonAnimation _skelAni;

        private TrackEntry _holdEntry;

        public void Update()
        {
            _UpdateMomentView();
        }

        public void SetDuration(float duration)
        {
            _duration = duration;
        }

        public void SetMomentAniName(string aniName)
        {
            _aniName = aniName;
        }

        /// <summary>
        /// A moment already in progress is not restarted.
        /// </summary>
        public void StartMomentView()
        {
            if (_isMoment)
            {
                return;
            }

            if (HoldingAnimation())
            {
                _skelAni.state.SetAnimation(0, _aniName, false);
                _isMoment = true;
                _localTime = 0;
            }
        }

        private void _UpdateMomentView()
        {
            if (!_isMoment)
            {
                return;
            }

            // The restored entry's Time is advanced by the elapsed time, so it resumes as if it
            // had kept playing. Example: a duration of 0.1 with 0.03 s frames counts 0.03, 0.06,
            // 0.09, 0.12, and the fifth Update restores with Time plus 0.12.
            if (_localTime >= _duration)
            {
                if (_holdEntry != null)
                {
                    _holdEntry.Time += _localTime;
                    _skelAni.state.SetCurrent(0, _holdEntry);
                }
                _isMoment = false;
                _holdEntry = null;

            }
            else
            {
                _localTime += Time.deltaTime;
            }
        }

        private bool HoldingAnimation()
        {
            TrackEntry currentEntry = _skelAni.state.GetCurrent(0);
            if (currentEntry == null)
            {
                return false;
            }

            string holdAniString = currentEntry.Animation.Name;

            if (holdAniString != _waitingAniName)
            {
                return false;
            }

            // Only the animation, loop flag, time and end time are carried over to the entry that
            // is restored later.
            _holdEntry = new TrackEntry();
            _holdEntry.Animation = currentEntry.Animation;
            _holdEntry.Loop = currentEntry.Loop;
            _holdEntry.Time = currentEntry.Time;
            _holdEntry.EndTime = currentEntry.EndTime;
            return true;
        }

        public void ResetHold()
        {
            if (!_isMoment)
            {
                return;
            }

            // Ends the hold without restoring anything, so the moment animation is left on the
            // track.
            if (_holdEntry != null)
            {
                _holdEntry = null;
                _isMoment = false;
            }
        }

        public void SetWaitingAnimation(string aniName)
        {
            _waitingAniName = aniName;
        }
    }
}
