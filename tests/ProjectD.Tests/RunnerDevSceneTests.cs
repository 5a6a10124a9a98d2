using System;
using Telreto.ProjectD.Content.Controllers;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace ProjectD.Tests
{
	/// <summary>The runner's developer scenes, started from the host's scene table and driven by their OnGUI buttons.</summary>
	public class RunnerDevSceneTests : IDisposable
	{
		private readonly TestEngine _engine = new TestEngine();

		public void Dispose()
		{
			_engine.Dispose();
		}

		private static int _ActiveHurdles
		{
			get { return UnityEngine.Object.FindObjectsOfType<HurdleController>().Length; }
		}

		/// <summary>
		/// HurdleTest: "StartRegen" makes a hurdle come every 3 to 5 s (each lives 6 s, so one is
		/// always out); "StopRegen" ends it, and the last one is gone 6 s later.
		/// </summary>
		[Fact]
		public void HurdleTestRegenStartsAndStopsHurdles()
		{
			_engine.StartScene("HurdleTest");
			Engine.Run(8f);
			Assert.Equal(0, _ActiveHurdles);

			_engine.Press("StartRegen");
			Engine.Run(8f);
			Assert.True(_ActiveHurdles > 0);

			_engine.Press("StopRegen");
			Engine.Run(7f);
			Assert.Equal(0, _ActiveHurdles);
		}
	}
}
