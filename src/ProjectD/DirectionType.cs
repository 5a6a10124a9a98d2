/*
 * Eight compass directions listed counterclockwise from EAST, plus NONE and CENTER.
 */
namespace Telreto.ProjectD
{
	public enum DirectionType
	{
		NONE,
		EAST,
		NORTH_EAST,
		NORTH,
		NORTH_WEST,
		WEST,
		SOUTH_WEST,
		SOUTH,
		SOUTH_EAST,
		CENTER,
	}
}
