/*
 * Tween attribute that writes a counting number into a UILabel through a format string, optionally
 * ending with a stepped break phase. Each tween value is rounded and formatted with mFormat. With
 * isBreak set, the tween stops breakNum short of to. On finish, a coroutine on the label steps
 * through the remaining counts using MRBreakHelper spans of breakTime, then runs onBreakFinished.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Telreto.UI
{
    [System.Serializable]
    public class MRTweenText : MRTweenAttr
    {
        /// <summary>
        /// Composite format string in which {0} receives the rounded number. For example, x{0}
        /// shows 12 as x12.
        /// </summary>
        public string mFormat = "{0}";
        public int from;		// Starting text number
        public int to;		    // Ending text number
        /// <summary>
        /// When true, binding takes the label's current text as the format, so that text needs a
        /// {0} placeholder to show the number.
        /// </summary>
        public bool isLabelFormatEnable;
        public bool isBreak;
        public int breakNum;
        public float breakTime;
        public MREasingType easyType = MREasingType.Linear;
        public List<EventDelegate> onBreakFinished = new List<EventDelegate>();

        public override MRTweenType type
        {
            get { return MRTweenType.LabelText; }
        }

        private UILabel mLabel;

        public UILabel cachedUILabel
        {
            get { return mLabel; }
        }

        private List<EventDelegate> mTemp;

        public override void BindGameObject(GameObject go)
        {
            mLabel = go.GetComponent<UILabel>();

            if (mLabel == null)
            {
                mLabel = go.GetComponentInChildren<UILabel>();
            }

            if (isLabelFormatEnable)
            {
                // The text is read once at bind time, so later edits to the label do not change
                // the format.
                SetFormat(mLabel.text);
            }
        }

        public void SetFormat(string format)
        {
            mFormat = format;
        }

        /// <summary>
        /// Also resets the format, to {0} unless another is passed.
        /// </summary>
        public void SetTweenText(int from, int to, string format = "{0}")
        {
            this.from = from;
            this.to = to;
            mFormat = format;
        }

        public string Value
        {
            get
            {
                return mLabel.text;
            }
            set
            {
                mLabel.text = value;
            }
        }

        public override void ApplyFactor(float factor, bool isFinished)
        {
            float tween_value = _GetCurrentTweenValue(factor);

            _ChangeTweenLavelText(tween_value);

            if (isFinished)
            {
                // Cancels any break count still running on this label before a new one may start.
                mLabel.StopAllCoroutines();

                // A finish at factor 0 leaves the start value in place and starts no break count.
                if (factor != 0f && isBreak)
                {
                    int initValue = Mathf.RoundToInt(tween_value);
                    mLabel.StartCoroutine(_AsyncCountBreakNum(initValue));
                }
            }
        }

        private float _GetCurrentTweenValue(float factor)
        {
            if (isBreak)
            {
                int diff = to - breakNum;
                // With from 0, to 50 and breakNum 5 the tween ends at 45. A negative breakNum, or
                // one of at least to, shows 0 throughout.
                if (breakNum < 0 || diff <= 0) return 0;

                return from * (1f - factor) + diff * factor;
            }
            else
            {
                return from * (1f - factor) + to * factor;
            }
        }

        private void _ChangeTweenLavelText(float tweenValue)
        {
            int roundValue = Mathf.RoundToInt(tweenValue);
            // Only one argument is passed, so mFormat may refer to index 0 alone; any higher index
            // makes string.Format throw.
            mLabel.text = string.Format(mFormat, roundValue);
        }

        private IEnumerator _AsyncCountBreakNum(int initValue)
        {
            var standTime = Time.realtimeSinceStartup;
            var accurueBreakTime = 0f;

            int sliceCount = breakNum;
            int breakTo = initValue + breakNum;
            // Shortens the break when the tween stopped close to to. For example, initValue 48,
            // breakNum 5 and to 50 give 2 steps.
            if (breakTo > to)
            {
                sliceCount = to - initValue;
            }

            // Each step's length is its eased weight divided by the sum of all weights, multiplied
            // by breakTime.
            float[] breakTimeSpans = MRBreakHelper.GetBreakTimeSpans(_GetBreakFunc, breakTime, sliceCount);

            float waitTime = 0f;

            for (int i = 0; i != sliceCount; ++i)
            {
               _ChangeTweenLavelText(initValue + i);
               var passTime = Time.realtimeSinceStartup - standTime;

               // The wait subtracts the absolute gap between real elapsed time and the planned
               // spans so far, so frame delays shorten later steps. For example, span 0.3 with 0.1
               // s of drift waits 0.2 s. A zero gap reuses the previous wait.
               if (accurueBreakTime != passTime)
               {
                   waitTime = breakTimeSpans[i] - Mathf.Abs(passTime - accurueBreakTime);
               }

               yield return new WaitForSeconds(waitTime);

               accurueBreakTime += breakTimeSpans[i];
            }

            // The loop stops one below initValue+sliceCount, so this shows to exactly.
            _ChangeTweenLavelText(to);

            if (onBreakFinished != null)
            {
                // Swapping the list before execution sends listeners added during callbacks into a
                // fresh list. The executed delegates are then added back for the next break.
                mTemp = onBreakFinished;
                onBreakFinished = new List<EventDelegate>();
                EventDelegate.Execute(mTemp);

                for (int i = 0; i < mTemp.Count; ++i)
                {
                    EventDelegate.Add(onBreakFinished, mTemp[i]);
                }

                mTemp = null;
            }
        }

        private float _GetBreakFunc(float x)
        {
            MREasingFunctions.EasingFunction function = MREasingFunctions.GetFunction(easyType);
            // Evaluates the easing curve between 0 and 1 at x to give the slice weight.
            return function(0f, 1f, x);
        }

        public void AddOnFinished(EventDelegate del)
        {
            onBreakFinished.Add(del);
        }

        public void RemoveOnFinished(EventDelegate del)
        {
            if (onBreakFinished != null)
            {
                onBreakFinished.Remove(del);
            }

            // Also removing from mTemp means a delegate dropped while the listeners run is not
            // added back afterwards.
            if (mTemp != null)
            {
                mTemp.Remove(del);
            }
        }
    }
}
