using Telreto.ProjectD;

namespace Telreto
{
	/// <summary>
	/// Curves for MREasingType, as f(start, end, value) with value running from 0 to 1: the same
	/// curves as EasingHelper's.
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
					return EasingHelper.Linear;
				case MREasingType.SineEaseInOut:
					return EasingHelper.SineEaseInOut;
			}

			return null;
		}
	}
}
