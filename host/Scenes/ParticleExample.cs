// The ParticleExample scene (an example): a camera, the NGUI root with the status label, and the
// WorldRootController that clones its particle prefab (the dust cloud effect) and replays it.
using Telreto.ProjectD.ParticleExample;
using UnityEngine;

namespace ProjectD.Host.Scenes
{
	public static class ParticleExample
	{
		public static void Build()
		{
			SceneParts.MakeCamera();
			var label = new GameObject("ParticleStatusLabel");
			label.transform.parent = SceneParts.MakeUIRoot().transform;
			var root = new GameObject("WorldRoot").AddComponent<WorldRootController>();
			root.ParticlePrefab = Resources.Load<GameObject>("fx_dustcloud");
			root.ParticleStatusLabel = label.AddComponent<UILabel>();
		}
	}
}
