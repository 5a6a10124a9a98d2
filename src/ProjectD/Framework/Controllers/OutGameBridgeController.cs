/*
 * Bootstraps the out-game scene from a bridge object. Awake creates AppConfig and EventManager.
 * _OnStart fades in a loading window, adds the OutGame scene, removes leftover objects, fades out,
 * unblocks the out-game buttons and destroys the bridge. While it lives, Update keeps the UI root
 * height matched to the screen and pumps the three event queues each frame.
 */
using System.Collections;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.UI;
using UnityEngine;

namespace Telreto.ProjectD.Framework.Controllers
{
	public class OutGameBridgeController : BaseBehaviour
	{
		public HUDFPS ScreenSpaceHUDFPS;
		public WindowManager UIRootWindowManager;

		UIRoot _uiRoot;

		/// <summary>
		/// Both singletons are created before base.Awake, so they exist by the time the base
		/// behaviour starts.
		/// </summary>
		public override void Awake()
		{
			// AppConfig 프리팹에서 생성되지 않은 설정에 대해서 정의함.
			StaticSingleton<AppConfig>.CreateInstance();

			BehaviourSingleton<EventManager>.CreateInstance();
			ScreenSpaceHUDFPS.enabled = false;

			base.Awake();
		}

		protected override IEnumerator _OnStart(System.Action<StartState> onResult)
		{
			ScreenSpaceHUDFPS.enabled = StaticSingleton<AppConfig>.Instance.IsFPSVisible;

			_uiRoot = UIRootWindowManager.GetComponent<UIRoot>();

			WindowController ctrl = null;
			// If the loading window cannot open, the scene is not loaded and the bridge is not
			// destroyed.
			if (UIRootWindowManager.TryOpenWindow("UI/Commons/OutGameLoading", out ctrl))
			{
				var tweener = ctrl.GetComponentInChildren<MRTweener>();

				// The alpha effect is paused during the fade-in and restarted for the fade-out.
				var ncChangeAlpha = ctrl.GetComponentInChildren<NcChangeAlpha>();
				if (ncChangeAlpha != null)
					ncChangeAlpha.enabled = false;

				tweener.ResetToBeginning();
				tweener.PlayForward();

				yield return new WaitForSeconds(tweener.duration);

				Application.LoadLevelAdditive("OutGame");

				ObjectEventManager.RaiseEvent(new SceneLoadCompleteObjectEvent("OutGame"));

				var objs = FindObjectsOfType(typeof(GameObject));
				var gameObjs = objs as GameObject[];
				// Objects named Trail or _InstanceObject left over from the previous scene are
				// destroyed.
				foreach (var obj in gameObjs)
				{
					if (obj.name == "Trail")
					{
						Destroy(obj);
					}
					else if(obj.name == "_InstanceObject")
					{
						Destroy(obj);
					}
				}
				if (ncChangeAlpha != null)
				{
					ncChangeAlpha.enabled = true;
					ncChangeAlpha.Restart();
				}

				tweener.PlayReverse();

				yield return new WaitForSeconds(tweener.duration);

                WindowEventManager.RaiseEvent(new OutGameButtonBlockWindowEvent(false));

                Destroy(gameObject, 0.1f);
			}
		}

		public void Update()
		{
			_AdjustScreenSize();

			// Each queue is pumped with the configured EventPumpCount.
			BehaviourSingleton<EventManager>.Instance.PumpEvents(StaticSingleton<AppConfig>.Instance.EventPumpCount);
			BehaviourSingleton<ObjectEventManager>.Instance.PumpEvents(StaticSingleton<AppConfig>.Instance.EventPumpCount);
			BehaviourSingleton<WindowEventManager>.Instance.PumpEvents(StaticSingleton<AppConfig>.Instance.EventPumpCount);
		}

		void _AdjustScreenSize()
		{
			if (_uiRoot == null)
				return;

			// ex> (480, 270, 9:16) -> (480, 853)
			var fixedWidth = StaticSingleton<AppConfig>.Instance.FixedScreenWidth;
			// For a 1080 by 1920 screen and a fixed width of 480, this gives 1920 * 480 / 1080 =
			// 853.
			var autoHeight = Screen.height * fixedWidth / Screen.width;

			if (_uiRoot.manualHeight != autoHeight)
				_uiRoot.manualHeight = autoHeight;
		}
	}
}
