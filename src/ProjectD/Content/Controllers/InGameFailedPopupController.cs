/*
 * Runs the failed-game popup: it fades in a vignette and then the UI view, plays every tweener in
 * group 10 (which the skip button can restart at once), and sends both the continue and give-up
 * buttons to the same additive scene load. Awake parks the group 10 tweeners, and start binds the
 * buttons and the two fade tweeners, then plays. The fade setup must succeed before any playback,
 * because the fade methods use the tweener fields it fills. When the longest group 10 tween ends,
 * the skip button is turned off.
 */
using UnityEngine;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Managers;
using Telreto.UI;
using Telreto.ProjectD.Content.Events;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Framework.Configs;

namespace Telreto.ProjectD.Content.Controllers
{
	public class InGameFailedPopupController : WindowController
	{
		/// <summary>
		/// Resets and disables the group 10 tweeners so they stay still until _OnStartSucceeded
		/// plays them.
		/// </summary>
		protected override void _OnAwake()
		{
			MRTweener[] tweeners = transform.GetComponentsInChildren<MRTweener>();
			foreach (MRTweener tweener in tweeners) {
				if (tweener.tweenGroup == 10) {
					tweener.ResetToBeginning();
					tweener.enabled = false;
				}
			}
		}
		
		protected override void _OnStartSucceeded() {
			BindButtonClickEvent("_Continue", this._OnClickedContinue);
			BindButtonClickEvent("_GiveUp", this._OnClickedGiveUp);
			BindButtonClickEvent("_TotalDealGraph", this._OnClickTotalDealGraph);
			BindButtonClickEvent("_SkipButton", this._OnClickedSkipDirection);
			
			// If either bind fails, the method returns here, so no fade or group 10 tween plays
			// and the skip button stays on.
			if (!_TryBindRewardModelView()) return;
			if (!_TryBindViewController()) return;

			_StartFadeInPresentation();
			
			//find need to skip tweeners
			MRTweener[] tweeners = transform.GetComponentsInChildren<MRTweener>();
			// Tracks the group 10 tweener that ends last, by delay plus duration; for example
			// delay 0.5 with duration 1 (1.5) beats delay 1 with duration 0.3 (1.3), and on a tie
			// the earlier one is kept.
			MRTweener longestDurationTweener = null;
			foreach (MRTweener tweener in tweeners) {
				if (tweener.tweenGroup == 10) {
					if (longestDurationTweener == null) {
						longestDurationTweener = tweener;
					} else {
						float thisDuration = tweener.delay + tweener.duration;
						float currentDuration = longestDurationTweener.delay + longestDurationTweener.duration;
						if (thisDuration > currentDuration) {
							longestDurationTweener = tweener;
						}
					}

					tweener.ResetToBeginning();
					tweener.PlayForward();
				}
			}
			EventDelegate.Add(longestDurationTweener.onFinished, () => {
				ChangeWidgetEnable("_SkipButton", false);
			});
		}

		/// <summary>
		/// Same as continue, but first resets the app model's cached windows before loading the
		/// bridge scene.
		/// </summary>
		private void _OnClickedGiveUp()
		{
			AppModel appModel = ModelManager.Instance.AppModel;
			appModel.ResetCachedWindows();
			
			// Clearing both buttons before the async load keeps a second click from starting
			// another load.
			ClearButtonClickEvent("_Continue");
			ClearButtonClickEvent("_GiveUp");

			Application.LoadLevelAdditiveAsync("OutGameBridge");
		}

		private void _OnClickedContinue()
		{
			ClearButtonClickEvent("_Continue");
			ClearButtonClickEvent("_GiveUp");
			Application.LoadLevelAdditiveAsync("OutGameBridge");
		}
		
		private void _OnClickTotalDealGraph()
		{
			WindowManager.TryOpenWindow("UI/Popups/TotalDealGraphPopup", out TotalDealGraphPopupController graphPopup);
		}

		/// <summary>
		/// Turns off the skip button, then restarts, with no delay, each group 10 tweener whose
		/// tweenFactor is exactly 0 or 1; tweeners part-way through are left running.
		/// </summary>
		private void _OnClickedSkipDirection()
		{
			ChangeWidgetEnable("_SkipButton", false);
			MRTweener[] tweeners = transform.GetComponentsInChildren<MRTweener>();
			foreach (MRTweener tweener in tweeners) {
				if (tweener.tweenGroup != 10) continue;
				if (tweener.tweenFactor == 0 || tweener.tweenFactor == 1) {
					tweener.delay = 0;
					tweener.ResetToBeginning();
					tweener.PlayForward();
				}
			}
		}
		
		private bool _TryBindRewardModelView() {
			return true;
		}

		private float _vignettingTime;
		private float _uiViewFadeInTime;
		private float _popUpDelay;

		private MRTweener _uiAlphaTweener;
		private MRTweener _vignettingTweener;

		/// <summary>
		/// Both fade durations come from the same UIFadeTime config value, and the shared start
		/// delay comes from InGameClearDelay.
		/// </summary>
		private void _SetPopUpPresentation() {
			AppConfig appConfig = AppConfig.Instance;
			_popUpDelay = appConfig.InGameClearDelay;
			_vignettingTime = appConfig.UIFadeTime;
			_uiViewFadeInTime = appConfig.UIFadeTime;
		}

		/// <summary>
		/// With InGameClearDelay 1 and UIFadeTime 0.5, both tweeners get duration 0.5 and delay
		/// 1.5. The UI view tweener is not played here; it starts only when the vignette tweener
		/// finishes.
		/// </summary>
		private bool _TryBindViewController() {
			_SetPopUpPresentation();

			UISprite vignettingSprite;
			if (!this.TryFindFirstUIView("_Vignetting", out vignettingSprite)) {
				return false;
			}
			_vignettingTweener = vignettingSprite.FindTweener();
			_vignettingTweener.duration = _vignettingTime;
			_vignettingTweener.delay = _popUpDelay + _vignettingTime;
			// Names the handler as a string, so renaming _StartUiViewFadeIn means changing this
			// string too.
			_vignettingTweener.BindOnFinishedEvent(this, "_StartUiViewFadeIn");

			UIWidget uiViewWidget;
			if (!this.TryFindFirstUIView("UIView", out uiViewWidget)) {
				return false;
			}
			_uiAlphaTweener = uiViewWidget.FindTweener();
			// Starts the view fully transparent so it stays hidden until its fade-in plays.
			uiViewWidget.alpha = 0f;
			_uiAlphaTweener.duration = _uiViewFadeInTime;
			_uiAlphaTweener.delay = _popUpDelay + _uiViewFadeInTime;

			return true;
		}

		private void _StartFadeInPresentation() {
			_vignettingTweener.SetTweenAlpha(0f, 1f);
			_vignettingTweener.ResetToBeginning();
			_vignettingTweener.PlayForward();
		}

		private void _StartUiViewFadeIn() {
			_uiAlphaTweener.SetTweenAlpha(0f, 1f);
			_uiAlphaTweener.ResetToBeginning();
			_uiAlphaTweener.PlayForward();
		}
	}
}
