/*
 * Choice of contour vertex order: keep the original, or force clockwise or counterclockwise.
 */
namespace LibTessDotNet
{
	public enum ContourOrientation
	{
		Original = 0,
		Clockwise,
		CounterClockwise
	}
}
