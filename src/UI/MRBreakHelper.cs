/*
 * Splits a total duration into one time span per slice, weighting each span by a sampled curve.
 */
using UnityEngine;

namespace Telreto.UI
{
	public class MRBreakHelper
	{
        public delegate float BreakFunc(float x);		

		public static float[] GetBreakTimeSpans(BreakFunc func, float duration, int sliceCount)
        {
            float stepX = 1f / sliceCount;
            float valueSum = 0f;
            float[] valueList = new float[sliceCount];
            for (int i = 0; i != sliceCount; ++i)
            {
                // Samples the right end of each slice: with sliceCount 4 the inputs are 0.25, 0.5,
                // 0.75 and 1.
                valueList[i] = func((i + 1) * stepX);
                valueSum += valueList[i];
            }

            // Scales the weights so the spans sum to duration. For example, weights 1 and 3 with
            // duration 2 give spans of 0.5 and 1.5.
            float f = duration / valueSum;
            float[] actList = new float[sliceCount];
            for (int i =0;i!= sliceCount; ++i)
            {
                actList[i] = f * valueList[i];
            }
            return actList;
        }
	}
}
