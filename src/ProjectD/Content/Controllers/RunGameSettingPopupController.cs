/*
 * Settings popup that toggles background music and sound through the SoundPlayer singleton,
 * keeping a cover widget on each button in step with the muted state. It also backs up the locally
 * cached save data to the game service. The backup button shows a loading cover, runs a coroutine
 * that unmarshals and uploads the cached proto, and reports the outcome in a simple alert popup.
 */
using Telreto.ProjectD.Content.Configs;
using Telreto.ProjectD.Content.Infos;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Content.Protos;
using Telreto.ProjectD.Content.Singletons;
using Telreto.ProjectD.Content.Supervisor;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Telreto.ProjectD.Content.Controllers
{
	public class RunGameSettingPopupController : WindowController
	{
		public RunGameSettingPopupController()
		{
		}

		/// <summary>
		/// The loading cover starts hidden and is shown only while a backup runs.
		/// </summary>
		protected override void _OnAwake ()
		{
			BindButtonClickEvent("_MuteBGM", _OnClickedMuteBGM);
			BindButtonClickEvent("_MuteSound", _OnClickedMuteSound);
			BindButtonClickEvent("_BackUp", _OnClickedBackUp);
			BindButtonClickEvent("_Blocker", CloseWindow);
			HideWidget("_LoadingCover");
		}

		protected override void _OnEnable ()
		{
			base._OnEnable ();

			// Covers are set from SoundPlayer's current state on every enable, so they match
			// changes made elsewhere.
			var isBgmMute = BehaviourSingleton<SoundPlayer>.Instance.IsBgmMute;
			ChangeWidgetEnable ("_BgmMuteCover", isBgmMute);

			isBgmMute = BehaviourSingleton<SoundPlayer>.Instance.IsSoundMute;
			ChangeWidgetEnable ("_SoundMuteCover", isBgmMute);

			_ShowButtonTween();
		}

		/// <summary>
		/// Replays the entry tween of each of the three buttons from the start; a button that is
		/// not found is skipped.
		/// </summary>
		private void _ShowButtonTween()
		{
			UIButton targetButton;
			if (TryFindFirstUIView<UIButton>("_MuteBGM", out targetButton))
			{
				var tween = MRTweenerHelper.FindTweener (targetButton);
				tween.ResetToBeginning ();
				tween.PlayForward ();
			}

			if (TryFindFirstUIView<UIButton>("_MuteSound", out targetButton))
			{
				var tween = MRTweenerHelper.FindTweener (targetButton);
				tween.ResetToBeginning ();
				tween.PlayForward ();
			}

			if (TryFindFirstUIView<UIButton>("_BackUp", out targetButton))
			{
				var tween = MRTweenerHelper.FindTweener (targetButton);
				tween.ResetToBeginning ();
				tween.PlayForward ();
			}
		}

		private void _OnClickedMuteBGM()
		{
			var isMute = BehaviourSingleton<SoundPlayer>.Instance.IsBgmMute;
			BehaviourSingleton<SoundPlayer>.Instance.MuteBgm (!isMute);
			// The cover is set from the state read back after toggling, so it shows what
			// SoundPlayer actually holds.
			ChangeWidgetEnable ("_BgmMuteCover", BehaviourSingleton<SoundPlayer>.Instance.IsBgmMute);
		}

		private void _OnClickedMuteSound()
		{
			var isMute = BehaviourSingleton<SoundPlayer>.Instance.IsSoundMute;
			BehaviourSingleton<SoundPlayer>.Instance.MuteSound (!isMute);
			ChangeWidgetEnable ("_SoundMuteCover", BehaviourSingleton<SoundPlayer>.Instance.IsSoundMute);
		}

		private void _OnClickedBackUp()
		{
			// The cover stays up until the coroutine reports, and it is hidden before the alert
			// opens.
			ShowWidget("_LoadingCover");
			StartCoroutine(_AsyncSaveProto(
				delegate(bool isSuccess) {
				HideWidget("_LoadingCover");

				WindowController controller;
				if (WindowManager.TryOpenWindow<WindowController>("RunGame/UI/Popups/SimpleAlertPopup", out controller))
				{
					if (isSuccess)
					{
						controller.SetLabelWithTextKey("_Title", "BackupSuccess.Title");
						controller.SetLabelWithTextKey("_Message", "BackupSuccess.Message");
					}
					else
					{
						controller.SetLabelWithTextKey("_Title", "BackupFailed.Title");
						controller.SetLabelWithTextKey("_Message", "BackupFailed.Message");
					}
					controller.BindButtonClickEvent("_CloseButton", controller.CloseWindow);
				}
			}
			));
		}

		/// <summary>
		/// Reports through onResult: true when nothing is cached, false when the cached string
		/// cannot be unmarshalled, and otherwise the save result from the game service.
		/// </summary>
		private IEnumerator _AsyncSaveProto(Action<bool> onResult)
		{
			var cachedProtoStr = CryptoPlayerPrefs.GetString("local_proto_pref_key", string.Empty);
			if (string.IsNullOrEmpty(cachedProtoStr))
			{
				// There is no cached proto
				if (onResult != null)
				{
					onResult(true);
				}
				yield break;
			}

			var dataProto = GPGSDataProto.Unmarshall(cachedProtoStr);
			if (dataProto == null)
			{
				if (onResult != null)
				{
					onResult(false);
				}
				yield break;
			}

			// SaveDataProto answers through a callback, so the coroutine polls this flag each
			// frame and reports only afterwards.
			var pending = true;
			var isSaveSuccess = false;
			StaticSingleton<GameServiceSupervisor>.Instance.SaveDataProto(dataProto, delegate(bool isSuccess)
				{
					pending = false;
					isSaveSuccess = isSuccess;
				}
			 );

			while (pending)
			{
				yield return null;
			}

			if (onResult != null)
			{
				onResult (isSaveSuccess);
			}
		}
	}
}
