// The SkillTest scene (a developer scene): RunGame's objects with SkillTestAppController and, on the
// same object, its OnGUI companion SkillTest.
using Telreto.ProjectD.Content.Controllers;
using Telreto.ProjectD.Content.Managers;
using UnityEngine;

namespace ProjectD.Host.Scenes
{
	public static class SkillTest
	{
		public static void Build()
		{
			var controller = RunGame.Build<SkillTestAppController>();
			var test = controller.gameObject.AddComponent<Telreto.ProjectD.Content.Managers.SkillTest>();
			SceneParts.SetField(test, "_runnerManager", Object.FindObjectsOfType<RunnerManager>()[0]);
		}
	}
}
