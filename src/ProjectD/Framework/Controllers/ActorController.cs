/*
 * Base controller that drives an actor from its ActorModel. A HexMover reports position and
 * direction changes back into the model. A coroutine loop runs one state coroutine after another,
 * chosen by the model's StateID. Binding methods supply the model, view, pool and manager.
 * StartThinking needs ActorModel bound, because it reads CurrentPosition and the loop reads
 * StateID. Subclasses add behavior through the empty virtual hooks and through coroutines named
 * _OnState plus the PascalCase state ID.
 */
using UnityEngine;
using System.Collections;

using Telreto.ProjectD.Framework.Views;
using Telreto.ProjectD.Framework.Pools;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Managers;

namespace Telreto.ProjectD.Framework.Controllers {
	public class ActorController : WorldObjectController {
		protected BaseMover _mover;
		public ActorController() {

		}

		public override void Awake() {
			_mover = this.GetOrAddComponent<HexMover>();
			_mover.OnCurrentPositionUpdated += _OnCurrentPositionUpdated;
			_mover.OnTargetDirectionUpdated += _OnTargetDirectionUpdated;
			base.Awake();
		}

		public override void OnDestroy() {
			_mover.OnTargetDirectionUpdated -= _OnTargetDirectionUpdated;
			_mover.OnCurrentPositionUpdated -= _OnCurrentPositionUpdated;
			base.OnDestroy();
		}

		/// <summary>
		/// Keeps ActorModel.CurrentPosition following the mover; StartThinking later seeds the
		/// mover from this same value.
		/// </summary>
		protected virtual void _OnCurrentPositionUpdated(Vector3 pos) {
			ActorModel.SetCurrentPosition(pos);
		}
		/// <summary>
		/// A single direction from the mover sets both the facing direction and the moving
		/// direction.
		/// </summary>
		protected virtual void _OnTargetDirectionUpdated(Vector3 dir) {
			ActorModel.ChangeFrontDirection(dir);
			ActorModel.ChangeMovingDirection(dir);
		}


		protected virtual void _OnTargetActorLost() {

		}

		public void Update() {
			_OnUpdate();
		}

		protected virtual void _OnUpdate() {
		}

		// [Actor 관련]
		public ActorModel ActorModel { get; private set; }
		public TeamModel TeamModel { get { return ActorModel.TeamModel; } }
		public void BindActorModel(ActorModel actorModel) {
			ActorModel = actorModel;
		}

		public ActorView ActorView { get; private set; }
		public void BindActorView(ActorView actorView) {
			ActorView = actorView;
		}

		public ObjectPool ObjectPool { get; private set; }
		public void BindObjectPool(ObjectPool objPool) {
			ObjectPool = objPool;
		}

		public ActorManager ActorManager { get; private set; }
		public void BindActorManager(ActorManager actorManager) {
			ActorManager = actorManager;
		}
		public CharacterManager CharacterManager { get { return WorldStageControllable.CharacterManager; } }
		public EffectManager EffectManager { get { return WorldStageControllable.EffectManager; } }
		public ProjectileManager ProjectileManager { get { return WorldStageControllable.ProjectileManager; } }

		// [State 관련]
		public void StartThinking() {
			// Repeated calls are ignored, so only one _Think loop runs at a time.
			if (IsThinking) {
				return;
			}

			IsThinking = true;
			if (_mover != null) {
				_mover.InitPosition(ActorModel.CurrentPosition);
			}

			_OnStartThinking();

			// Actor 전용 FSM Thinking Process를 시작함
			if (ActorView != null) {
				ActorView.Sync();
			}
			// Started by name so that StopThinking can stop it with the same string; Unity's
			// StopCoroutine(string) only stops coroutines that were started with a string.
			StartCoroutine("_Think");
		}

		protected virtual void _OnStartThinking() {

		}

		public void StopThinking() {
			StopCoroutine("_Think");
			_OnStopThinking();
			// IsThinking is cleared after the hook runs, so _OnStopThinking still sees it as true.
			IsThinking = false;
		}
		protected virtual void _OnStopThinking() {

		}

		/// <summary>
		/// Waits until the stage is built, then loops. Each pass reads StateID, builds a method
		/// name from it, calls _OnStateChanged and waits for that state coroutine to finish before
		/// reading the state again. For example, a state whose PascalCase form is Remove runs
		/// _OnStateRemove.
		/// </summary>
		protected virtual IEnumerator _Think() {
			while (WorldStageControllable.IsStageMaking) {
				yield return null;
			}
			while (IsThinking) {
				var stateID = ActorModel.StateID;
				
				var stateCoroutineName = "_OnState";
				stateCoroutineName += StringHelper.PascalCase(stateID);
				_OnStateChanged();
				yield return StartCoroutine(stateCoroutineName);
			}
		}

		public bool IsThinking {
			get;
			protected set;
		}
		public virtual void TransmitEvent(ObjectEvent baseEvent) {

		}
		/// <summary>
		/// State coroutines use this as their loop condition. It turns false once thinking stops or
		/// the model leaves the given state, which ends the coroutine so _Think can dispatch the
		/// new state. Each true result also calls _OnUpdateThinking.
		/// </summary>
		public bool _TryUpdateThinking(string stateID) {
			if (IsThinking == false) {
				return false;
			}
			if (ActorModel.IsStateID(stateID) == false) {
				return false;
			}
			_OnUpdateThinking();

			return true;
		}
		protected virtual void _OnStateChanged() {

		}

		protected virtual void _OnUpdateThinking() {

		}
		protected virtual IEnumerator _OnStateResting() {
			yield return null;
		}
		protected virtual IEnumerator _OnStateVoid() {
			yield return null;
		}
		/// <summary>
		/// Switches the model to VOID before queueing removal, so the next _Think pass dispatches
		/// on VOID instead of repeating the removal.
		/// </summary>
		protected virtual IEnumerator _OnStateRemove() {
			ActorModel.StateID = "VOID";
			ActorManager.ReserveToRemoveObjectByID(ActorModel.ObjectID);
			yield return null;
		}
		protected virtual IEnumerator _OnStateHide() {
			gameObject.SetActive(false);
			yield return null;
		}

		protected void _ChangeDirectionForTargetPosition(Vector3 targetPos) {
			ActorModel.ChangeFrontDirectionForTargetPosition(targetPos);
			ActorModel.ChangeMovingDirectionForTargetPosition(targetPos);
		}

		// [Mover Affected]
		public Vector3 MovingDirection {
			get {
				if (_mover != null) {
					return _mover.TargetDirection;
				}
				return Vector3.right;
			}
		}

		public bool IsMoving {
			get {
				if (_mover != null) {
					return _mover.IsMoving;
				}
				return false;
			}
		}

		public BaseMover Mover {
			get {
				return _mover;
			}
		}
		protected void _ReserveToRemoveThis() {
			if (ActorModel.TryMakeVoid()) {
				ActorManager.ReserveToRemoveObjectByID(ActorModel.ObjectID);
			}
		}

		/// <summary>
		/// Prefers the mover's cached transform and falls back to this component's own transform.
		/// </summary>
		public Transform CachedTransform {
			get {
				if (_mover != null) {
					return _mover.CachedTransform;
				}
				return transform;
			}
		}

		public Transform TopTransform {
			get {
				if (ActorView != null) {
					return ActorView.TopTransform;
				}
				return null;
			}
		}

		public Transform BodyTransform {
			get {
				if (ActorView != null) {
					return ActorView.BodyTransform;
				}
				return null;
			}
		}
	}
}
