// The FaceExample scene (an example): a camera and Kael's skeleton with a SpineFaceHelper and the
// FaceExample script on the same object. Nothing in the scene calls RunFace or SetDuration.
using Telreto.ProjectD;

namespace ProjectD.Host.Scenes
{
	public static class FaceExample
	{
		public static void Build()
		{
			SceneParts.MakeCamera();
			var animation = SpineExample.MakeSkeleton("Spine", "World/Spines/hero_001_kael");
			var example = animation.gameObject.AddComponent<Telreto.ProjectD.Examples.FaceExample>();
			example.FaceHelper = animation.gameObject.AddComponent<SpineFaceHelper>();
			example.Animation = animation;
		}
	}
}
