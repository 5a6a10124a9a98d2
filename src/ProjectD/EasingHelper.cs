/*
 * GetEasingFunction hands out one of the static curves below, and MREasingFunctions also takes
 * Linear and SineEaseInOut from here. Each curve gives start at value 0 and end at value 1. Only
 * Spring clamps its input, so the other curves extrapolate when value leaves that range.
 */
using UnityEngine;

namespace Telreto.ProjectD
{
	/// <summary>
	/// Curves for EasingType, as f(start, end, value) with value running from 0 to 1: the
	/// standard Penner equations, plus Spring, which overshoots the end and settles back on it.
	/// </summary>
	public static class EasingHelper
	{
		public delegate float EasingFunction(float start, float end, float value);

		public static EasingFunction GetEasingFunction(EasingType type)
		{
			switch (type)
			{
				case EasingType.QuadEaseIn:
					return QuadEaseIn;
				case EasingType.QuadEaseOut:
					return QuadEaseOut;
				case EasingType.CubicEaseIn:
					return CubicEaseIn;
				case EasingType.CubicEaseOut:
					return CubicEaseOut;
				case EasingType.QuartEaseIn:
					return QuartEaseIn;
				case EasingType.QuartEaseOut:
					return QuartEaseOut;
				case EasingType.QuintEaseIn:
					return QuintEaseIn;
				case EasingType.SineEaseInOut:
					return SineEaseInOut;
				case EasingType.ExpoEaseOut:
					return ExpoEaseOut;
				case EasingType.CircEaseOut:
					return CircEaseOut;
				case EasingType.Spring:
					return Spring;
			}

			// Any type without a case above gets the straight line.
			return Linear;
		}

		public static float Linear(float start, float end, float value)
		{
			return start + (end - start) * value;
		}

		public static float QuadEaseIn(float start, float end, float value)
		{
			return start + (end - start) * value * value;
		}

		public static float QuadEaseOut(float start, float end, float value)
		{
			// -v(v-2) equals 2v-v^2, so value 0.5 gives 0.75 of the way.
			return start - (end - start) * value * (value - 2f);
		}

		public static float CubicEaseIn(float start, float end, float value)
		{
			return start + (end - start) * value * value * value;
		}

		public static float CubicEaseOut(float start, float end, float value)
		{
			// Shifting value down by one makes the curve (v-1)^3+1, so value 0.5 gives 0.875 of
			// the way.
			value -= 1f;
			return start + (end - start) * (value * value * value + 1f);
		}

		public static float QuartEaseIn(float start, float end, float value)
		{
			return start + (end - start) * value * value * value * value;
		}

		public static float QuartEaseOut(float start, float end, float value)
		{
			value -= 1f;
			// This is 1-(v-1)^4, so value 0.5 gives 0.9375 of the way.
			return start - (end - start) * (value * value * value * value - 1f);
		}

		public static float QuintEaseIn(float start, float end, float value)
		{
			return start + (end - start) * value * value * value * value * value;
		}

		public static float SineEaseInOut(float start, float end, float value)
		{
			// (1-cos(pi*v))/2 moves slowly at both ends and reaches exactly halfway at value 0.5.
			return start - (end - start) * 0.5f * (Mathf.Cos(Mathf.PI * value) - 1f);
		}

		public static float ExpoEaseOut(float start, float end, float value)
		{
			// 2^-10 would leave the end short by about 0.1%, so the end is returned exactly.
			if (value >= 1f)
				return end;

			return start + (end - start) * (1f - Mathf.Pow(2f, -10f * value));
		}

		public static float CircEaseOut(float start, float end, float value)
		{
			value -= 1f;
			// sqrt(1-(v-1)^2) traces a quarter circle, so value 0.5 gives about 0.866 of the way.
			return start + (end - start) * Mathf.Sqrt(1f - value * value);
		}

		public static float Spring(float start, float end, float value)
		{
			// Without the clamp, a value above 1 would give Pow a negative base and a NaN result.
			value = Mathf.Clamp01(value);
			// The sine wobble fades with (1-v)^2.2 and the last factor shrinks to 1, so value 1
			// gives exactly end. At value 0.5 the curve is already at about 1.05, past the end.
			value = (Mathf.Sin(value * Mathf.PI * (0.2f + 2.5f * value * value * value)) * Mathf.Pow(1f - value, 2.2f) + value) * (1f + (1.2f * (1f - value)));
			return start + (end - start) * value;
		}
	}
}
