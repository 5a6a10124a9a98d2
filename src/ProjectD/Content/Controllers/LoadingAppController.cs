/*
 * Loading-scene controller that builds no scene and creates the content and model managers on
 * awake. It destroys its own game object as soon as the in-game load-complete event arrives.
 */
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using UnityEngine;

namespace Telreto.ProjectD.Content.Controllers {
	public class LoadingAppController : AppController {

		/// <summary>
		/// Returns true with nothing to build, because this controller only waits for the load
		/// event.
		/// </summary>
		protected override bool _TryMakeScene() {
			return true;
		}

		protected override void _OnAwake() {
			ContentManager.CreateInstance();
			ModelManager.CreateInstance();

			// 인게임 로딩바 완료 이벤트를 받아서 처리하기만한다
			ObjectEventManager.RegisterEvent<InGameLoadCompleteObjectEvent>(_OnLoadCompleted);
		}

		protected override void _OnDestroy() {
			ObjectEventManager.UnregisterEvent<InGameLoadCompleteObjectEvent>(_OnLoadCompleted);
		}

		private void _OnLoadCompleted(InGameLoadCompleteObjectEvent e)
		{
			DestroyImmediate(gameObject);
		}

	}
}
