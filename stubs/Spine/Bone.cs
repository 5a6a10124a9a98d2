// Stand-in for spine-csharp's Spine.Bone (Spine runtime 2.x-3.0). The placeholder skeleton poses
// nothing, so its bones stay at the skeleton's origin.
namespace Spine
{
	public class Bone
	{
		/// <summary>
		/// Position in skeleton space; always the origin, as no animation moves a placeholder bone.
		/// </summary>
		public float WorldX { get { return 0f; } }

		public float WorldY { get { return 0f; } }
	}
}
