// The SpineViewer scene (a developer tool): a camera, one skeleton (Kael's tactics asset, so that
// Start has a state to hook) and the SpineViewerController showing it. The controller lists the
// files of "Assets/_ProjectD/Resources/World/Spines/" under the working directory, the Unity
// project's Resources folder; the build output stands in for the project: there that path is a
// link to the Resources folder the engine loads from, and the builder makes it the working directory.
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;

namespace ProjectD.Host.Scenes
{
	public static class SpineViewer
	{
		public static void Build()
		{
			string project = System.AppContext.BaseDirectory;
			string resources = Path.Combine(project, "Assets", "_ProjectD", "Resources");
			if (!Directory.Exists(resources))
			{
				Directory.CreateDirectory(Path.GetDirectoryName(resources));
				Directory.CreateSymbolicLink(resources, Path.GetFullPath(Engine.ResourcesPath));
			}
			Directory.SetCurrentDirectory(project);

			SceneParts.MakeCamera();
			var viewer = new GameObject("SpineViewer").AddComponent<SpineViewerController>();
			SceneParts.SetField(viewer, "_SkeletonAnimation", SpineExample.MakeSkeleton("Spine", "World/Spines/hero_001_kael"));
		}
	}
}
