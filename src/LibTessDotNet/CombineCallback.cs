/*
 * Delegate that merges the data of several vertices, by weight, for a vertex at the given
 * position.
 */
namespace LibTessDotNet
{
	public delegate object CombineCallback(Vec3 position, object[] data, float[] weights);
}
