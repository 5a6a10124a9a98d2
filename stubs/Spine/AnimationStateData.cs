// Stand-in for spine-csharp's Spine.AnimationStateData (Spine runtime 2.x-3.0): the skeleton data an
// AnimationState plays from. No mix durations: one animation replaces another at once.
namespace Spine
{
	public class AnimationStateData
	{
		// Read directly by the project (state.Data.skeletonData), as Spine and the game shared an
		// assembly in Unity.
		internal SkeletonData skeletonData;

		public AnimationStateData(SkeletonData skeletonData)
		{
			this.skeletonData = skeletonData;
		}

		public SkeletonData SkeletonData { get { return skeletonData; } }
	}
}
