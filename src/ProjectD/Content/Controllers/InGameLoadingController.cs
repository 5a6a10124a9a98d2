/*
 * Loading screen for a battle. It shows the battle title and world name, loads the "InGame" scene
 * additively and reports combined progress. The scene load fills the first half of the bar and
 * stage loading, reported by "stage" progress events, fills the second half. When both finish, the
 * cover and then the stage info fade through their tweeners, followed by the load-complete window
 * and object events.
 */
using UnityEngine;
using Telreto.ProjectD.Framework.Models;
using System.Collections;
using Telreto.ProjectD.Framework.Events;

namespace Telreto.ProjectD.Content.Controllers
{
	public class InGameLoadingController : Framework.Controllers.WindowController
	{
		/// <summary>
		/// Written by the progress event handler and polled each frame by LoadInGame.
		/// </summary>
		float _stageLoadingProgress = 0.0f;
		bool _isStageLoaded = false;

		LoadingModel _loadingModel = null;
		UIWidgetContainer _loadingCover = null;
		UIWidgetContainer _stageInfo = null;

		protected override void _OnAwake()
		{
			// The event is registered before the loading coroutine starts, so stage progress
			// raised during loading is not lost.
			WindowEventManager.RegisterEvent<LoadingProgressChangedWindowEvent>(_OnLoadingProgressChanged);

			_BindWidgets ();

			StartCoroutine (LoadInGame ());
		}

		protected override void _OnDestroy()
		{
			WindowEventManager.UnregisterEvent<LoadingProgressChangedWindowEvent>(_OnLoadingProgressChanged);
		}

		protected override void _OnStartSucceeded()
		{
			string battleID = Managers.ModelManager.Instance.AppModel.CurBattleID;
			Framework.Tables.BattleTable battleTable = Framework.Managers.TableManager.Instance.BattleTable;

			Framework.Protos.BattleProto battleProto;

			string battleTitle = string.Empty;
			string worldName = string.Empty;

			if (battleTable.TryGetProto(battleID, out battleProto)) {
				battleTitle = battleProto.GetBattleTitle ();

				Framework.Tables.TextTable textTable = Framework.Managers.TableManager.Instance.TextTable;
				textTable.TryGetWorldMapTitle (battleProto.WorldMapIndex, out worldName);
			}
			else {
				battleTitle = "INVALID_BATTLE";
				worldName = "INVALID_WORLD";
			}

			SetLabel ("_BattleTitle", battleTitle);
			SetLabel ("_WorldName", worldName);
		}

		IEnumerator LoadInGame()
		{
			string loadingTextKey = "Loading.InGameLoading";
			_loadingModel = new LoadingModel (1, 1.0f, loadingTextKey);
			BindDocument ("_LoadingModel", _loadingModel);

			AsyncOperation async = Application.LoadLevelAdditiveAsync ("InGame");

			while (async.isDone == false) {

				// Halving the scene's progress keeps it within 0 to 0.5 of the bar.
				_loadingModel.UpdateProgress (async.progress / 2.0f, loadingTextKey);

				yield return null;
			}

			while (_isStageLoaded == false) {

				// Stage progress fills the upper half; stage step 3 of 4 gives 0.5 + 0.75 / 2 =
				// 0.875.
				_loadingModel.UpdateProgress (0.5f + _stageLoadingProgress / 2.0f, loadingTextKey);

				yield return null;
			}

			_loadingModel.UpdateProgress (1.0f, loadingTextKey);

			StartCoroutine (_PlayLoadingFinish ());
		}

		void _OnLoadingProgressChanged(LoadingProgressChangedWindowEvent eventObj)
		{
			if (eventObj.LoadingType == "stage") {

				// The float cast avoids integer division. Reaching the total marks the stage as
				// loaded and ends the wait in LoadInGame.
				_stageLoadingProgress = (float)eventObj.Progress / eventObj.TotalProgess;

				if (eventObj.Progress == eventObj.TotalProgess) {
					_isStageLoaded = true;
				}
			}
		}

		void _BindWidgets()
		{
			this.TryFindFirstUIView ("_LoadingCover", out _loadingCover);
			this.TryFindFirstUIView ("_StageInfo", out _stageInfo);
		}

		IEnumerator _PlayLoadingFinish()
		{
			WindowEventManager.RaiseEvent (new InGameLoadFadeOutWindowEvent ());

			Telreto.UI.MRTweener coverTweener = _loadingCover.GetComponent<Telreto.UI.MRTweener> ();
			coverTweener.enabled = true;

			// The loop ends only once the tweener's enabled flag becomes false, which marks the
			// fade as done before the next one starts.
			while (coverTweener.enabled) {
				yield return null;
			}

			Telreto.UI.MRTweener infoTweener = _stageInfo.GetComponent<Telreto.UI.MRTweener> ();
			infoTweener.enabled = true;

			while (infoTweener.enabled) {
				yield return null;
			}

			yield return null;

			// Raised only after both fades, for window and object listeners alike.
			WindowEventManager.RaiseEvent (new InGameLoadCompleteWindowEvent ());
			ObjectEventManager.RaiseEvent (new InGameLoadCompleteObjectEvent ());
		}
	}
}
