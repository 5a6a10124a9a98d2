// Stand-in for LibTessDotNet's Vec3 (a vertex position), which the repository's LibTessDotNet files
// name. No code reads its coordinates, so it declares none.
namespace LibTessDotNet
{
	public struct Vec3
	{
	}
}
