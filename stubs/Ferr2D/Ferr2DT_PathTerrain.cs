// Stand-in for Ferr2D's Ferr2DT_PathTerrain (a 2D terrain whose mesh is built along a path).
using UnityEngine;

public class Ferr2DT_PathTerrain : MonoBehaviour, Ferr2D_IPath
{
	/// <summary>
	/// Ferr2D rebuilds the terrain mesh from its path here; the stand-in builds no mesh.
	/// </summary>
	public void RecreatePath(bool aFullRebuild)
	{
	}
}
