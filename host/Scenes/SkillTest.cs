// The SkillTest scene (a developer scene): RunGame's objects with SkillTestAppController and, on the
// same object, its OnGUI companion SkillTest.
using Telreto.ProjectD.Content.Controllers;

namespace ProjectD.Host.Scenes
{
	public static class SkillTest
	{
		public static void Build()
		{
			var controller = RunGame.Build<SkillTestAppController>();
			var test = controller.gameObject.AddComponent<Telreto.ProjectD.Content.Managers.SkillTest>();
			RunGame.Set(test, "_runnerManager", RunGame.Get(controller, "_runnerManager"));
		}
	}
}
