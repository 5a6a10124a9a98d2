/*
 * Terrain fill modes, edge directions, loop modes and an interface for rebuilding a path.
 */
using UnityEngine;

public enum Ferr2DT_FillMode
{
	Closed, Skirt, None, InvertedClosed,
	FillOnlyClosed, FillOnlySkirt
}

public enum Ferr2DT_TerrainDirection
{
	/// <summary>
	/// None is 100, set apart from the four sides at 0 to 3.
	/// </summary>
	Top = 0, Left, Right, Bottom, None = 100
}

public interface Ferr2D_IPath
{
	void RecreatePath( bool aFullRebuild );
}

public enum Ferr2D_LoopMode
{
	Stop, Loop, Next
}
