/*
 * Stops game time while this pause popup is active and resumes it when the popup is deactivated.
 * On start it binds four buttons, then loads a shared alert popup, then finds the vignetting
 * tweener. Each step returns early on failure, so buttons stay bound even if a later step fails.
 * The restart and to-lobby buttons both open the alert popup with a yes callback. That callback
 * unbinds every button, resets the time scales to defaults, pauses and resumes time, and
 * additively loads "OutGameBridge". The resume button deactivates the GameObject, which runs
 * _OnDisable and so resumes time.
 */
using System;
using UnityEngine;
using Telreto.UI;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Content.Events;
using Telreto.ProjectD.Content.Models;

namespace Telreto.ProjectD.Content.Controllers
{
    /// <summary>
    /// 인게임 상단에서 버튼을 눌러 열 수 있는 포즈 팝업의 컨트롤러 클래스입니다.
    /// </summary>
    public class InGamePausePopupController : WindowController
    {
        /// <summary>
        /// 화면이 닫히는 것 처럼 확장되는 비네팅 트위너의 참조
        /// </summary>
        private MRTweener _vignettingTweener;

        private AlertPopupController _alertPopupController;

        private int _prevMinute = -1;

        protected override void _OnEnable()
        {
            // Paired with the Resume in _OnDisable, so any path that deactivates this GameObject
            // restarts time, including the resume button's SetActive(false).
            TimeManager.Pause();
        }

        protected override void _OnDisable()
        {
            TimeManager.Resume();
        }

        public void Update()
        {
            //내부 시간 갱신
            if (_prevMinute != DateTime.Now.Minute)
            {
                // _prevMinute starts at -1, which no DateTime minute (0-59) equals, so the first
                // frame always enters; after that the branch runs once per wall-clock minute
                // change.
                _prevMinute = DateTime.Now.Minute;
            }
        }


        protected override void _OnStartSucceeded()
        {
            this._BindButtons();
            // If the alert popup cannot be loaded, the vignetting binding is skipped here;
            // PlayFade retries that binding on its own.
            if (!this._TryBindPopups()) return;
            if (!this._TryBindVignettingTweener()) return;
        }

        private bool _TryBindVignettingTweener()
        {
            UISprite vignetting;

            if (!this.TryFindFirstUIView("_Vignetting", out vignetting))
            {
                return false;
            }

            this._vignettingTweener = vignetting.FindTweener();
            return true;
        }

        /// <summary>
        /// 인게임 포즈 팝업이 펼쳐지는 것을 연출합니다.
        /// </summary>
        public void PlayFade()
        {
            // Lazy binding lets PlayFade work even when it is called before _OnStartSucceeded, or
            // after that method returned early.
            if (this._vignettingTweener == null && !this._TryBindVignettingTweener())
            {
                return;
            }

            // Resetting first makes every call replay the expansion from its first frame instead
            // of resuming from wherever the last play stopped.
            this._vignettingTweener.ResetToBeginning();
            this._vignettingTweener.PlayForward();
        }

        /// <summary>
        /// 패널 안에 있는 버튼들을 바인딩합니다.
        /// </summary>
        private void _BindButtons()
        {
            this.BindButtonClickEvent("_Config", _OnConfigButtonClicked);
            this.BindButtonClickEvent("_ToLobby", _OnToLobbyButtonClicked);
            this.BindButtonClickEvent("_Restart", _OnRestartButtonClicked);
            this.BindButtonClickEvent("_Resume", _OnResumeButtonClicked);
        }

        /// <summary>
        /// 패널이 갖고 있는 팝업 인스턴스들을 연결합니다.
        /// </summary>
        private bool _TryBindPopups()
        {
            // TryLoadWindow assigns _alertPopupController through the out parameter; its result
            // decides whether the vignetting binding runs.
            return WindowManager.TryLoadWindow("UI/Popups/AlertPopup", out _alertPopupController);
        }

        /// <summary>
        /// 마을으로 이동하기 버튼 클릭시 처리
        /// </summary>
        private void _OnRestartButtonClicked()
        {
            // The teardown runs only when the player confirms with the yes button; no callback is
            // passed for the no button.
            this._OpenAlertPopup(() =>
            {
                // Unbinding all four buttons stops further clicks on this popup while the bridge
                // scene loads.
                this.ClearButtonClickEvent("_Config");
                this.ClearButtonClickEvent("_ToLobby");
                this.ClearButtonClickEvent("_Restart");
                this.ClearButtonClickEvent("_Resume");
                BehaviourSingleton<TimeManager>.Instance.ClearInGameTimeScale();
                BehaviourSingleton<TimeManager>.Instance.DebugTimeScale = StaticSingleton<AppConfig>.Instance.DefaultDebugTimeScale;
                // This runs after both time-scale resets, so the Pause/Resume pair executes with
                // the default scales already in place.
                TimeManager.Pause();
                TimeManager.Resume();

                // LoadLevelAdditive adds the bridge scene's objects without unloading the
                // currently loaded scene.
                Application.LoadLevelAdditive("OutGameBridge");
            });
        }

        /// <summary>
        /// 설정 버튼 클릭시 처리
        /// </summary>
        private void _OnConfigButtonClicked()
        {
        }

        /// <summary>
        /// 로비화면으로 이동하기 버튼 클릭시 처리
        /// </summary>
        private void _OnToLobbyButtonClicked()
        {
            this._OpenAlertPopup(() =>
            {
                // This differs from the restart handler only by resetting the app model's cached
                // windows before the same teardown.
                AppModel appModel = BehaviourSingleton<ModelManager>.Instance.AppModel;
                appModel.ResetCachedWindows();
                this.ClearButtonClickEvent("_Config");
                this.ClearButtonClickEvent("_ToLobby");
                this.ClearButtonClickEvent("_Restart");
                this.ClearButtonClickEvent("_Resume");
                BehaviourSingleton<TimeManager>.Instance.ClearInGameTimeScale();
                BehaviourSingleton<TimeManager>.Instance.DebugTimeScale = StaticSingleton<AppConfig>.Instance.DefaultDebugTimeScale;
                TimeManager.Pause();
                TimeManager.Resume();

                Application.LoadLevelAdditive("OutGameBridge");
            });
        }

        /// <summary>
        /// 계속하기 버튼 클릭시 처리
        /// </summary>
        private void _OnResumeButtonClicked()
        {
            this._DeactivatePausePopup();
        }

        /// <summary>
        /// 인게임 포즈 팝업을 닫습니다.
        /// </summary>
        private void _DeactivatePausePopup()
        {
            // Deactivation triggers _OnDisable, which is what resumes time.
            this.gameObject.SetActive(false);
        }

        /// <summary>
        /// 인게임 알림 팝업을 엽니다.
        /// </summary>
        /// <param name="yesButtonCallback">Yes 버튼 콜백.</param>
        /// <param name="noButtonCallback">No 버튼 콜백.</param>
        /// <param name="blockerButtonCallback">블로커 버튼 콜백.</param>
        private void _OpenAlertPopup(EventDelegate.Callback yesButtonCallback, EventDelegate.Callback noButtonCallback = null, EventDelegate.Callback blockerButtonCallback = null)
        {
            // Depth is adjusted relative to this window before the alert is shown.
            this._alertPopupController.AdjustPanelDepth(this);
            this._alertPopupController.gameObject.SetActive(true);

            // The title and body are localized text looked up by key; the same leave-game texts
            // are shown for both restart and to-lobby.
            this._alertPopupController.SetAlertWithYesOrNoButton(StringHelper.GetText("AlertPopup.LeaveGame.Title"),
                                                                 StringHelper.GetText("AlertPopup.LeaveGame"),
                                                                 yesButtonCallback, noButtonCallback);
        }
    }
}
