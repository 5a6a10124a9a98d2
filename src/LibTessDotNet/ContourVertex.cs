/*
 * Pairs a contour point's position with an arbitrary caller data object.
 */
namespace LibTessDotNet
{
	public struct ContourVertex
	{
		public Vec3 Position;
		public object Data;
	}
}
