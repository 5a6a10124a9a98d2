// The HitReactionExample scene (an example): a camera, the NGUI root holding the inactive balloon
// template (the battle's UI/Templates/Balloon_Normal), the battle's character template (its
// CharacterView, BodySpine with Kael's tactics asset) with a Vibrator on its root, which receives
// the OnHit that the controller sends, and the HitReactionExampleController firing on its own.
using System.Collections.Generic;
using Telreto.ProjectD.Examples;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Views;
using Telreto.ProjectD.Functors;
using UnityEngine;

namespace ProjectD.Host.Scenes
{
	public static class HitReactionExample
	{
		public static void Build()
		{
			SceneParts.MakeCamera();
			var balloon = Object.Instantiate(Resources.Load<GameObject>("UI/Templates/Balloon_Normal"));
			balloon.name = "Balloon_Normal";
			balloon.transform.parent = SceneParts.MakeUIRoot().transform;
			balloon.SetActive(false);

			var asset = Resources.Load<SkeletonDataAsset>("World/Spines/hero_001_kael");
			Transform character = MakeCharacter(asset);
			var vibrator = character.gameObject.AddComponent<Vibrator>();
			SceneParts.SetField(vibrator, "_targetTransform", character.Find("BodySpine"));

			var controller = new GameObject("HitReactionExample").AddComponent<HitReactionExampleController>();
			controller.CharacterTemplateTransform = character;
			controller.TestSkeletonDataAsset = asset;
			controller.TestAnimationName = "hero_common_wait_breath";
			controller.TestAnimationNames = new List<string>();
			controller.BallonTemplate = balloon;
			controller.UiTopPivot = character.Find("TopPivot");
			controller.AutoFire = true;
			controller.BalloonModel = new BalloonModel { BalloonType = BalloonType.Normal, BalloonText = "Hit!" };
			controller.CharView = character.GetComponent<CharacterView>();
		}

		/// <summary>The battle's character template, its BodySpine holding the asset, as a scene file holds a copy of it.</summary>
		public static Transform MakeCharacter(SkeletonDataAsset asset)
		{
			var character = Object.Instantiate(Resources.Load<GameObject>("World/Templates/CharacterTemplate"));
			character.name = "CharacterTemplate";
			var body = character.transform.Find("BodySpine").GetComponent<SkeletonAnimation>();
			body.skeletonDataAsset = asset;
			body.Reset();
			return character.transform;
		}
	}
}
