// Stand-in for the Spine.Unity namespace of spine-unity 3.x: several project files import it, and
// nothing from it is used (this project's spine-unity types are in the global namespace). A
// namespace exists only with a type in it, hence this empty one.
namespace Spine.Unity
{
	internal static class SpineUnityNamespace
	{
	}
}
