// The AnimationSequenceTester scene (a developer tool): a camera and Kael's skeleton with the
// AnimationSequenceTester script on the same object, which loops the hero_common_* animations.
namespace ProjectD.Host.Scenes
{
	public static class AnimationSequenceTester
	{
		public static void Build()
		{
			SceneParts.MakeCamera();
			SpineExample.MakeSkeleton("Spine", "World/Spines/hero_001_kael").gameObject.AddComponent<global::AnimationSequenceTester>();
		}
	}
}
