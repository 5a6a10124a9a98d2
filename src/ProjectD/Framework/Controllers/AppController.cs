/*
 * Boots the app. Awake creates the config, framework, event, resource and time singletons in a
 * fixed order, and disables the FPS HUD and log reporter until _OnStart re-enables them from
 * AppConfig. _OnStart enters UI test mode if any widget under the UI root is active. Otherwise
 * subclasses build the scene through _TryMakeScene and _MakeScene. Every frame, Update resizes the
 * UI root height to the screen aspect and pumps the three event queues, each given
 * AppConfig.EventPumpCount.
 */
using System.Collections;

using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Managers;

namespace Telreto.ProjectD.Framework.Controllers {
    public class AppController : BaseBehaviour {
        public HUDFPS ScreenSpaceHUDFPS;
        public Reporter Reporter;

        public WindowManager UIRootWindowManager;
        private UIRoot _uiRoot;


        // 초기화
        public override void Awake() {
            // Configs
            StaticSingleton<AppConfig>.CreateInstance();
            BehaviourSingleton<FrameworkManager>.CreateInstance();

            // PlayerPrefs Salt 설정
            CryptoPlayerPrefs.setSalt(StaticSingleton<AppConfig>.Instance.Salt);

            // Events
            BehaviourSingleton<EventManager>.CreateInstance();
            BehaviourSingleton<ObjectEventManager>.CreateInstance();
            BehaviourSingleton<WindowEventManager>.CreateInstance();

            // Resources
            BehaviourSingleton<ResourceManager>.CreateInstance();

            // TimeService
            BehaviourSingleton<TimeManager>.CreateInstance();

            // Hide HUD
            if (ScreenSpaceHUDFPS != null) {
                ScreenSpaceHUDFPS.enabled = false;
            }

            if (Reporter != null) {
                Reporter.enabled = false;
            }

            base.Awake();
        }

        protected override IEnumerator _OnStart(System.Action<StartState> onResult) {
            if (ScreenSpaceHUDFPS != null) {
                ScreenSpaceHUDFPS.enabled = StaticSingleton<AppConfig>.Instance.IsFPSVisible;
            }
            if (Reporter != null) {
                Reporter.enabled = StaticSingleton<AppConfig>.Instance.UseLogConsole;
            }

            _uiRoot = UIRootWindowManager.GetComponent<UIRoot>();
            
            var widgets = UIRootWindowManager .GetComponentsInChildren<UIWidget>();
            // Any active widget under the UI root counts as a UI test layout, so a normal start
            // needs every root widget inactive.
            if (System.Array.Find(widgets, widget => widget.gameObject.activeSelf) != null) {
                _OnStartUITestMode();
                yield break;
            }

            // The base version returns false, so without an override the start ends here and
            // _MakeScene never runs.
            if (_TryMakeScene() == false) {
                yield break;
            }
  
            yield return StartCoroutine(_MakeScene(onResult));
            yield return null;
        }
     
        protected virtual IEnumerator _MakeScene(System.Action<StartState> onResult) {
            yield break;
        }

        protected virtual bool _TryMakeScene() {
            return false;
        }

        protected virtual void _OnStartUITestMode() {
            
        }



        protected virtual void _OnStartWorldTestMode() {

        }

        public void Update() {
            _AdjustScreenSize();

            // Queues are pumped in a fixed order: general events, then object events, then window
            // events.
            BehaviourSingleton<EventManager>.Instance.PumpEvents(StaticSingleton<AppConfig>.Instance.EventPumpCount);
            BehaviourSingleton<ObjectEventManager>.Instance.PumpEvents(StaticSingleton<AppConfig>.Instance.EventPumpCount);
            BehaviourSingleton<WindowEventManager>.Instance.PumpEvents(StaticSingleton<AppConfig>.Instance.EventPumpCount);

        }

        /// <summary>
        /// Width is fixed at 1280 virtual pixels and the height follows the aspect ratio. A
        /// 1920x1080 screen gives a ratio of 1.778 and a height of 720; a 16:10 screen gives 800.
        /// manualHeight is written only when it changes.
        /// </summary>
        private void _AdjustScreenSize() {
            if (_uiRoot == null) {
                _uiRoot = UIRootWindowManager.GetComponent<UIRoot>();
            }
            float screenWidth = UnityEngine.Screen.width;
            float screenHeight = UnityEngine.Screen.height;
            float screenRatio = screenWidth / screenHeight;

            // 가로 폭을 1280으로 맞추었을때의 세로 폭 24px 이하가 처리 가능한 폭이다. => 8:5 비율의 폰까지만 대응 가능. 갤럭시 s7의 경우 16:9 에서 살짝 작아진 폰임
            // 만일 더 가로로 긴 폰에게 대응하고 싶다면, Coverage에서 Middle-Center를 선택해서는 더 긴 폰에게 대응 불가함. Extended로 바꿔줘야함
            int height = (int)(1280f / screenRatio);
            if (_uiRoot.manualHeight != height) {
                _uiRoot.manualHeight = height;
            }
        }
    }



}
