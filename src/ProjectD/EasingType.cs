namespace Telreto.ProjectD
{
	/// <summary>
	/// Easing curve of movers and tweeners; EasingHelper gives the function of each.
	/// </summary>
	public enum EasingType
	{
		Linear,
		QuadEaseIn,
		QuadEaseOut,
		CubicEaseIn,
		CubicEaseOut,
		QuartEaseIn,
		QuartEaseOut,
		QuintEaseIn,
		SineEaseInOut,
		ExpoEaseOut,
		CircEaseOut,
		Spring,
	}
}
