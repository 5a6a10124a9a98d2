// The SpineExample scene (an example): a camera and one skeleton, a SkeletonAnimation holding the
// tactics hero Kael's SkeletonDataAsset with the SpineExample script on the same object.
using UnityEngine;

namespace ProjectD.Host.Scenes
{
	public static class SpineExample
	{
		public static void Build()
		{
			SceneParts.MakeCamera();
			MakeSkeleton("Spine", "World/Spines/hero_001_kael").gameObject.AddComponent<Telreto.ProjectD.Example.SpineExample>();
		}

		/// <summary>
		/// An object with a SkeletonAnimation holding the asset at that Resources path, as a scene file
		/// holds it (the asset set before Awake builds the skeleton and its state).
		/// </summary>
		public static SkeletonAnimation MakeSkeleton(string name, string assetPath)
		{
			var animation = new GameObject(name).AddComponent<SkeletonAnimation>();
			animation.skeletonDataAsset = Resources.Load<SkeletonDataAsset>(assetPath);
			animation.Reset();
			return animation;
		}
	}
}
