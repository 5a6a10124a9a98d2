/*
 * Gives an actor a trigger box and reports trigger enter and exit as ActorTriggerDetectObjectEvent
 * through ObjectEventManager. TryPrepare must run first, because both handlers return early while
 * no collider is cached. Events carry the bound ActorModel's ObjectID, or the GameObject name when
 * no model is bound.
 */
using UnityEngine;

using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Content.Events;
using Telreto.ProjectD.Content.Types;

namespace Telreto.ProjectD.Framework.Controllers {
	public class ActorCollisionController : WorldObjectController {
		private ActorModel _actorModel;                  // BindReference로 연결해둔 위성캐릭 - 모델 (원본에 접근하기 위함)
		private BoxCollider _cachedCollider;            // 캐싱된 콜라이더 (soft-link)

		private string _ObjectID { get { return _actorModel == null ? name : _actorModel.ObjectID; } }

		public void BindCharacterModel(ActorModel actorModel) {
			_actorModel = actorModel;
		}

		protected override void _OnAwake() {

		}

	
		public virtual bool TryPrepare() {
			_cachedCollider = _cachedCollider = this.GetOrAddComponent<BoxCollider>();
			_cachedCollider.isTrigger = true;
			Vector3 targetSize = new Vector3(1.0f, 1.0f, 0.5f);
			_cachedCollider.size = targetSize;
			// The center is lifted by half the height (0.5), so the bottom of the box sits at the
			// object's origin.
			_cachedCollider.center = new Vector3(0, targetSize.y / 2.0f);

			Rigidbody rigidBody = this.GetOrAddComponent<Rigidbody>();
			rigidBody.isKinematic = true;
			return true;
		}
		private void OnTriggerEnter(Collider coll) {
			if (_cachedCollider == null) {
				return;
			}
			ObjectEventManager.RaiseEvent(new ActorTriggerDetectObjectEvent(_ObjectID, coll.name, TriggerType.ENTER));
		}

		private void OnTriggerExit(Collider coll) {
			if (_cachedCollider == null) {
				return;
			}
			ObjectEventManager.RaiseEvent(new ActorTriggerDetectObjectEvent(_ObjectID, coll.name, TriggerType.EXIT));
		}

	}



}
