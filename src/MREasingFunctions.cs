using UnityEngine;

namespace Telreto
{
	/// <summary>
	/// Curves for MREasingType, as f(start, end, value) with value running from 0 to 1.
	/// </summary>
	public static class MREasingFunctions
	{
		public delegate float EasingFunction(float start, float end, float value);

		/// <summary>
		/// Custom gives null, since its curve is an AnimationCurve of the caller.
		/// </summary>
		public static EasingFunction GetFunction(MREasingType type)
		{
			switch (type)
			{
				case MREasingType.Linear:
					return Linear;
				case MREasingType.SineEaseInOut:
					return SineEaseInOut;
			}

			return null;
		}

		public static float Linear(float start, float end, float value)
		{
			return start + (end - start) * value;
		}

		public static float SineEaseInOut(float start, float end, float value)
		{
			return start - (end - start) * 0.5f * (Mathf.Cos(Mathf.PI * value) - 1f);
		}
	}
}
