/*
 * Pause popup for a run. Enabling it pauses TimeManager and refreshes the mute covers and
 * control-type icons; disabling it resumes time. Its buttons toggle BGM and sound mute on
 * SoundPlayer, load the lobby scene, or flip the stored control type and raise
 * ControlTypeChangeObjectEvent so that RunGamePad switches modes. Resume starts a three-second
 * countdown in Update, driven by real time. CloseWindow is refused while the countdown runs, and
 * Update clears the flag before it closes the window itself.
 */
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Singletons;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Telreto.ProjectD.Content.Controllers
{
    public class RunGamePausePopupController : WindowController
    {
        /// <summary>
        /// True during the resume countdown, and blocks CloseWindow.
        /// </summary>
        private bool _isResuming;
        /// <summary>
        /// realtimeSinceStartup is not scaled by Time.timeScale, so the countdown moves at
        /// wall-clock speed.
        /// </summary>
        private float _prevRealTime;
        /// <summary>
        /// Seconds until the next countdown step. A value of -1 makes the first Update show a
        /// number straight away.
        /// </summary>
        private float _secondUpdateInterval = -1;
        private int _remainSecond = 3;

        protected override void _OnAwake()
        {
            BindButtonClickEvent("_LobbyButton", _OnClickedLobby);

            BindButtonClickEvent("_ResumeButton", _OnClickedResume);
            BindButtonClickEvent("_MuteBGM", _OnClickedMuteBGM);
            BindButtonClickEvent("_MuteSound", _OnClickedMuteSound);
            BindButtonClickEvent("_ChangeControlType", _OnChangeControlType);
        }

        protected override void _OnEnable()
        {
            base._OnEnable();
            _isResuming = false;

            bool isMute = SoundPlayer.Instance.IsBgmMute;
            ChangeWidgetEnable("_BgmMuteCover", isMute);
            isMute = SoundPlayer.Instance.IsSoundMute;
            ChangeWidgetEnable("_SoundMuteCover", isMute);

            // Same key and default as RunGamePad, so the icons match the mode the pad is in.
            bool isButtonMode = PlayPrefsHelper.GetBool("control_type_option", true);
            ChangeWidgetEnable("_ButtonControlIcon", isButtonMode);
            ChangeWidgetEnable("_GestureControlIcon", isButtonMode == false);

            // Restores the button view, which may have been swapped for the countdown on an
            // earlier resume.
            ChangeWidgetEnable("_ButtonGroup", true);
            ChangeWidgetEnable("_ResumeDelay", false);

            _ShowButtonTween();

            // Pauses on every enable, and _OnDisable resumes, so pause and resume follow the
            // popup's visibility.
            TimeManager.Pause();
        }

        protected override void _OnDisable()
        {
            base._OnDisable();
            TimeManager.Resume();
        }

        private void _ShowButtonTween()
        {
            string[] buttonNames = { "_ResumeButton", "_LobbyButton", "_MuteBGM", "_MuteSound", "_ChangeControlType" };
            UIButton targetButton;
            foreach(string name in buttonNames)
            {
                if(TryFindFirstUIView(name, out targetButton))
                {
                    // Buttons without a tweener appear without animation.
                    MRTweener targetTweener = targetButton.FindTweener();
                    if(targetTweener != null)
                    {
                        targetTweener.ResetToBeginning();
                        targetTweener.PlayForward();
                    }
                }
            }
        }

        private void _OnClickedResume()
        {
            ChangeWidgetEnable("_ButtonGroup", false);
            ChangeWidgetEnable("_ResumeDelay", true);
            _isResuming = true;
            _remainSecond = 3;
            _secondUpdateInterval = -1;
            // Baseline for the real-time deltas in Update.
            _prevRealTime = Time.realtimeSinceStartup;
        }

        private void _OnClickedLobby()
        {
            // Leaves straight for the lobby scene without a countdown.
            SceneManager.LoadScene("RunOutGame");
        }

        private void _OnClickedMuteBGM()
        {
            bool isMute = SoundPlayer.Instance.IsBgmMute;
            SoundPlayer.Instance.MuteBgm(!isMute);

            ChangeWidgetEnable("_BgmMuteCover", SoundPlayer.Instance.IsBgmMute);
        }

        private void _OnClickedMuteSound()
        {
            bool isMute = SoundPlayer.Instance.IsSoundMute;
            SoundPlayer.Instance.MuteSound(!isMute);

            ChangeWidgetEnable("_SoundMuteCover", SoundPlayer.Instance.IsSoundMute);
        }

        private void _OnChangeControlType()
        {
            bool isButtonMode = PlayPrefsHelper.GetBool("control_type_option", true);
            // The preference keeps the choice for later runs, and the event below updates a pad
            // that is already running.
            PlayPrefsHelper.SetBool("control_type_option", !isButtonMode);

            ChangeWidgetEnable("_ButtonControlIcon", !isButtonMode);
            ChangeWidgetEnable("_GestureControlIcon", isButtonMode);

            ObjectEventManager.RaiseEvent(new ControlTypeChangeObjectEvent(!isButtonMode));
        }

        private void Update()
        {
            if(_isResuming)
            {
                // Trace after a resume click: the first Update shows 3 and leaves 2; a second
                // later it shows 2 and leaves 1; then it shows 1 and leaves 0. At the next step
                // nothing new is shown, the count drops to -1 and the popup closes, about three
                // seconds after the click.
                if(_secondUpdateInterval <= 0)
                {
                    if(_remainSecond > 0)
                    {
                        SetLabel("_RemainSeconds", _remainSecond.ToString());
                    }
                    
                    UIView view;
                    if(TryFindFirstUIView("_RemainSeconds", out view))
                    {
                        MRTweener tw = view.FindTweener();
                        if(tw != null)
                        {
                            tw.ResetToBeginning();
                            tw.PlayForward();
                        }
                    }
                    
                    // The interval is reset to 1 rather than increased by 1, so any time
                    // overshooting a step is not carried into the next one.
                    _secondUpdateInterval = 1;
                    _remainSecond -= 1;

                    if(_remainSecond < 0)
                    {
                        // Cleared before closing, because CloseWindow refuses while resuming.
                        _isResuming = false;
                        CloseWindow();
                        return;
                    }
                }
                else
                {
                    float deltaTime = Time.realtimeSinceStartup - _prevRealTime;
                    _prevRealTime = Time.realtimeSinceStartup;
                    _secondUpdateInterval -= deltaTime;
                }
            }
        }

        public override void CloseWindow()
        {
            // Stops the popup from closing mid-countdown.
            if(_isResuming)
            {
                return;
            }

            base.CloseWindow();
        }
    }
}
