// The ScoreTestScene developer scene: a camera, the ScoreTestScene script (its OnGUI buttons add to the
// in-game score) and its number label, drawn with the runner HUD's atlas.
using UnityEngine;

namespace ProjectD.Host.Scenes
{
	public static class ScoreTestScene
	{
		public static void Build()
		{
			SceneParts.MakeCamera();
			var label = new GameObject("ScoreLabel").AddComponent<SpriteNumLabel>();
			label.TargetAtlas = Resources.Load<GameObject>("RunGame/UI/Atlases/RunGameAtlas").GetComponent<UIAtlas>();
			SceneParts.SetField(new GameObject("ScoreTestScene").AddComponent<global::ScoreTestScene>(), "_numLabel", label);
		}
	}
}
