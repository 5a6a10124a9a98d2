// The SwordTrailExample scene (an example): a camera, the battle's character template (its
// BodySpine holding the runner Kael's asset, which keys "trail_show" on its attacks), the world
// root with the inactive trail effect (a blank placeholder), and the SwordTrailWorldController
// looping the first one-handed attack.
using System.Collections.Generic;
using Telreto.ProjectD.Examples;
using UnityEngine;

namespace ProjectD.Host.Scenes
{
	public static class SwordTrailExample
	{
		public static void Build()
		{
			SceneParts.MakeCamera();
			var asset = Resources.Load<SkeletonDataAsset>("World/Spines/bone_hero_001_kael_01");
			var effect = new GameObject("EffectObj");
			effect.transform.parent = new GameObject("WorldRoot").transform;
			effect.SetActive(false);

			var controller = new GameObject("SwordTrailExample").AddComponent<SwordTrailWorldController>();
			controller.CharacterTemplateTransform = HitReactionExample.MakeCharacter(asset);
			controller.TestSkeletonDataAsset = asset;
			controller.EffectObj = effect;
			controller.TestAnimationName = "runner_onehanded_attack_1";
			controller.TestAnimationNames = new List<string>();
		}
	}
}
