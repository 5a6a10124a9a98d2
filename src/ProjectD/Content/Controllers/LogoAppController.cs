/*
 * Logo scene controller. Before the base start sequence, it resets the API and model singletons
 * and loads the game tables. It makes its scene by opening the logo popup and playing it.
 */
using System.Collections;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Framework.Api;
using Telreto.ProjectD.Framework.Controllers;
using UnityEngine;

namespace Telreto.ProjectD.Content.Controllers {

	public class LogoAppController : AppController {

		protected override IEnumerator _OnStart(System.Action<StartState> onResult) {
			BehaviourSingleton<ApiManager>.Instance.Reset();
			BehaviourSingleton<ModelManager>.Instance.Reset();
			// The logo popup, as every window, binds the text table when it starts.
			StaticSingleton<RunGameTableManager>.CreateInstance();
			// The tables load before base._OnStart runs, so they are ready when the popup binds
			// its text.
			StaticSingleton<RunGameTableManager>.Instance.LoadTables();

			yield return StartCoroutine(base._OnStart(onResult));
		}

		protected override bool _TryMakeScene() {
			_PlayLogo();
			return true;
		}

		private void _PlayLogo() {
			LogoPopupController logoPopup;
			// If the popup cannot be opened, no logo plays, but scene creation still reports
			// success.
			if (UIRootWindowManager.TryOpenWindow("UI/Popups/LogoPopup", out logoPopup)) {
				logoPopup.Play(null);
			}
		}
	}

}
