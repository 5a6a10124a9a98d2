/*
 * Output shapes: separate polygons, connected polygons, or only the boundary contours.
 */
namespace LibTessDotNet
{
	public enum ElementType
	{
		Polygons = 0,
		ConnectedPolygons,
		BoundaryContours
	}
}
