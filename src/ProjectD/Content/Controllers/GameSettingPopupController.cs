/*
 * Drives the settings popup, which has sound and vibration mute toggles, BGM and effect volume
 * sliders, and notification toggles, all read from and written to UserConfig. Start-up binds the
 * sliders before the buttons. This order matters because binding a mute toggle refreshes the
 * slider disable covers, and the refresh acts only on sliders already cached. Mute settings store
 * true for off while notification settings store true for on, so the two toggle groups handle
 * their values in opposite ways. Each enable re-reads the notification flags, which default to on.
 */
using UnityEngine;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Content.Managers;

namespace Telreto.ProjectD.Content.Controllers
{
    public class GameSettingPopupController : WindowController
    {
        /// <summary>
        /// 토글 펑션
        /// </summary>
        /// <param name="toggle">토글 위젯</param>
        /// <param name="settingKey">세팅 키</param>
        delegate void SettingToggleCallBack(UIToggle toggle, UserSetting settingKey);

        /// <summary>
        /// Cached slider components. Each stays null when its slider view is not found, and
        /// _RefreshSliderBarState then skips that slider's cover.
        /// </summary>
        UISlider _cachedBgmVolSlider;
        UISlider _cachedEffectVolSlider;

        protected override void _OnStartSucceeded()
        {
            BindSliderEvent();
            BindButtonEvent();
        }

        protected override void _OnEnable()
        {
            ChangeToggleState("_ToggleNoticeFreeAP", UserConfig.Get(UserSetting.SETTING_NOTICE_FREE_AP, true));
            ChangeToggleState("_ToggleNoticeSPFull", UserConfig.Get(UserSetting.SETTING_NOTICE_SKILL_POINT_FULLED, true));
            ChangeToggleState("_ToggleNoticeAPFull", UserConfig.Get(UserSetting.SETTING_NOTICE_AP_FULLED, true));
            ChangeToggleState("_ToggleNoticeStoreRefreshed", UserConfig.Get(UserSetting.SETTING_NOTICE_STORE_REFRESHED, true));
            ChangeToggleState("_ToggleNoticeGuildMessage", UserConfig.Get(UserSetting.SETTING_NOTICE_GUILD_MESSAGE, true));
            ChangeToggleState("_ToggleNoticeArenaRanking", UserConfig.Get(UserSetting.SETTING_NOTICE_ARENA_RANKING_CHANGED, true));
        }

        /// <summary>
        /// 버튼 이벤트 등록
        /// </summary>
        void BindButtonEvent()
        {
            BindButtonClickEvent("_CloseButton", CloseWindow);

            // 사운드
            _BindToggleButton("_BgmToggle", "_OnToggleSetting", UserSetting.SYSTEM_BGM_MUTE);
            // Sound toggles are bound by method name with the setting key first and the toggle
            // second, matching the parameter order of _OnToggleSetting.
            _BindToggleButton("_EffectSoundToggle", "_OnToggleSetting", UserSetting.SYSTEM_EFFECT_MUTE);
            _BindToggleButton("_VibrationToggle", "_OnToggleSetting", UserSetting.SYSTEM_VIBRATION_MUTE);

            // 알림
            _BindToggleChangedEvent("_ToggleNoticeFreeAP", _OnToggleNotice, UserSetting.SETTING_NOTICE_FREE_AP);
            // Notice toggles go through _BindToggleChangedEvent, which reacts to value changes
            // instead of clicks. It passes the toggle first and the key second, matching
            // _OnToggleNotice.
            _BindToggleChangedEvent("_ToggleNoticeSPFull", _OnToggleNotice, UserSetting.SETTING_NOTICE_SKILL_POINT_FULLED);
            _BindToggleChangedEvent("_ToggleNoticeAPFull", _OnToggleNotice, UserSetting.SETTING_NOTICE_AP_FULLED);
            _BindToggleChangedEvent("_ToggleNoticeStoreRefreshed", _OnToggleNotice, UserSetting.SETTING_NOTICE_STORE_REFRESHED);
            _BindToggleChangedEvent("_ToggleNoticeGuildMessage", _OnToggleNotice, UserSetting.SETTING_NOTICE_GUILD_MESSAGE);
            _BindToggleChangedEvent("_ToggleNoticeArenaRanking", _OnToggleNotice, UserSetting.SETTING_NOTICE_ARENA_RANKING_CHANGED);
        }

        void BindSliderEvent()
        {
            UIView bgmSlider;
            if (TryFindFirstUIView<UIView>("_BgmSlider", out bgmSlider))
            {
                _cachedBgmVolSlider = bgmSlider.gameObject.GetComponent<UISlider>();
                // The slider starts from the stored volume, or 1.0 when unset. The value is
                // assigned before the handler is added, so this initial assignment does not reach
                // the handler.
                _cachedBgmVolSlider.value = UserConfig.GetFloat(UserSetting.SYSTEM_BGM_VOLUME, 1.0f);
                EventDelegate.Add(_cachedBgmVolSlider.onChange, () =>
                {
                    // On each change, reads the cached slider's current value and forwards it to
                    // the sound manager with play-now set.
                    _OnChangeBgmVolume(_cachedBgmVolSlider.value);
                });
            }

            UIView effectSlider;
            if (TryFindFirstUIView<UIView>("_EffectSlider", out effectSlider))
            {
                _cachedEffectVolSlider = effectSlider.gameObject.GetComponent<UISlider>();
                _cachedEffectVolSlider.value = UserConfig.GetFloat(UserSetting.SYSTEM_EFFECT_VOLUME, 1.0f);
                EventDelegate.Add(_cachedEffectVolSlider.onChange, () =>
                {
                    _OnChangedEffectVolume(_cachedEffectVolSlider.value);
                });
            }
        }

        void _BindToggleButton(string toggleName, string methodName, UserSetting settingKey)
        {
            UIToggle toggle = null;
            if (TryFindFirstUIView<UIToggle>(toggleName, out toggle) == false)
            {
                return;
            }
            // Clearing first keeps repeated binds from stacking several handlers on one toggle.
            ClearButtonClickEvent(toggleName);
            BindButtonClickEvent(toggleName, this, methodName, settingKey, toggle);

            // 설정 갭 표시
            // 설정값이 true이면 'OFF' 상태이다
            var isTurnOffState = UserConfig.Get(settingKey, false);
            // A stored true means muted, so the toggle is shown checked when the flag is false or
            // unset.
            toggle.value = !isTurnOffState;

            _RefreshSliderBarState();
        }

        void _OnToggleSetting(UserSetting settingKey, UIToggle toggle)
        {
            // Flips the stored mute flag, so false becomes true (muted) and true becomes false.
            var isTurnOffState = UserConfig.Get(settingKey, false);
            UserConfig.Set(settingKey, !isTurnOffState);

            toggle.value = !isTurnOffState;

            // 설정 갭 표시
            // 설정값이 true이면 'OFF' 상태이다
            _RefreshSliderBarState();
        }

        void _OnChangeBgmVolume(float value)
        {
            SoundManager.Instance.ChangeBgmVolume(value
                                                        , true // play now
                                                        );
        }

        void _OnChangedEffectVolume(float value)
        {
            SoundManager.Instance.ChangeEffectVolume(value);
        }

        public override void CloseWindow()
        {
            // 세팅창 닫힐 때 사운드탭 디폴트 켬
            UIToggle soundTabToggle;
            if (TryFindFirstUIView<UIToggle>("_SoundSettingTab", out soundTabToggle))
            {
                soundTabToggle.value = true;
            }

            base.CloseWindow();
        }

        void _OnToggleNotice(UIToggle toggle, UserSetting settingKey)
        {
            // Notice flags store the toggle value directly, with true meaning notifications are
            // on.
            bool turnOn = toggle.value;
            UserConfig.Set(settingKey, turnOn);
        }

        void _BindToggleChangedEvent(string toggleName, SettingToggleCallBack callBack, UserSetting settingKey)
        {
            UIToggle toggle = null;
            if (TryFindFirstUIView<UIToggle>(toggleName, WidgetType.TOGGLE, out toggle) == false)
            {
                return;
            }

            // The NGUI EventDelegate is built from the callback's target object and method name
            // and invokes the method by name. The target must therefore be a MonoBehaviour, and
            // the method must keep its name and its (UIToggle, UserSetting) signature.
            var languageToastPopup = callBack.Target as MonoBehaviour;
            var methodName = callBack.Method.Name;

            var eventDelegate = new EventDelegate(languageToastPopup, methodName);

            var firstParam = new EventDelegate.Parameter();
            firstParam.obj = toggle;
            firstParam.expectedType = toggle.GetType();
            // Parameter slots 0 and 1 hold the toggle and the setting key fixed at bind time, so
            // every change event calls the method with these same two values.
            eventDelegate.parameters[0] = firstParam;

            var secondParam = new EventDelegate.Parameter();
            secondParam.obj = settingKey;
            secondParam.expectedType = settingKey.GetType();
            eventDelegate.parameters[1] = secondParam;

            EventDelegate.Add(toggle.onChange, eventDelegate);
        }

        void _RefreshSliderBarState()
        {
            var isBgmMute = UserConfig.Get(UserSetting.SYSTEM_BGM_MUTE, false);
            var isEffectMute = UserConfig.Get(UserSetting.SYSTEM_EFFECT_MUTE, false);

            // Each disable cover is shown while its sound is muted and hidden otherwise. This
            // happens only when that slider was found at start.
            if (_cachedBgmVolSlider != null)
            {
                ChangeWidgetEnable("_BgmSliderDisableCover", isBgmMute);
            }

            if (_cachedEffectVolSlider != null)
            {
                ChangeWidgetEnable("_EffectSliderDisableCover", isEffectMute);
            }
        }
    }
}
