/*
 * Opens the run-game loading popup as the scene is made and destroys this controller's game object
 * as soon as that popup reports that loading is complete.
 */
using Telreto.ProjectD.Framework.Controllers;
using UnityEngine;

namespace Telreto.ProjectD.Content.Controllers
{
	public class RunInGameLoadingAppController : AppController
	{
		private const string _runGameLoadingPopupPath = "RunGame/UI/Commons/RunGameLoading";

		public RunInGameLoadingAppController()
		{
		}

		protected override bool _TryMakeScene ()
		{
			RunGameLoadingPopupController controller;
			UIRootWindowManager.TryOpenWindow<RunGameLoadingPopupController>(_runGameLoadingPopupPath, out controller);
			controller.SetOnLoadingComplete(_OnLoadingComplete);

			return true;
		}

		private void _OnLoadingComplete()
		{
			// DestroyImmediate removes the object within the same frame rather than at its end.
			DestroyImmediate(gameObject);
		}
	}
}
