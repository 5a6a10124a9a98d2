namespace Telreto
{
	/// <summary>
	/// Easing curve of the MR tween system. Custom has no function: its users evaluate their own
	/// AnimationCurve instead.
	/// </summary>
	public enum MREasingType
	{
		Linear,
		SineEaseInOut,
		Custom,
	}
}
