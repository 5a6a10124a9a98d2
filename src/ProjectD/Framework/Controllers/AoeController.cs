/*
 * Runs an area effect in two states on top of ActorController's state loop. LOOPING refreshes
 * targets and applies dot effects until the duration runs out. CLOSING then waits for the effect
 * to die before removal. AoeModel and EffectModel must both be bound, and their states are changed
 * together.
 */
using System.Collections;
using UnityEngine;

using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.States;

namespace Telreto.ProjectD.Framework.Controllers {
	public class AoeController : ActorController {
		
		/// <summary>
		/// Also binds the same object as ActorModel, and places the transform at its current
		/// position.
		/// </summary>
		public void BindAreaOfEffectModel(AoeModel effectModel) {
			AoeModel = effectModel;
			BindActorModel(effectModel);
			transform.localPosition = AoeModel.CurrentPosition;
		}

		public AoeModel AoeModel { get; private set; }
		public EffectModel EffectModel { get; private set; }
		public void BindEffectModel(EffectModel effectModel) {
			EffectModel = effectModel;
		}
		protected IEnumerator _OnStateLooping() {
			EffectModel.ChangeState(EffectState.LOOPING);

			float effectGap = AoeModel.EffectGap;
			float effectDuration = AoeModel.EffectDuration;
			while (_TryUpdateThinking(AreaOfEffectState.LOOPING)) {
				// 1. 지속 시간이 다 되면 루핑을 멈춤
				if (effectDuration <= 0f) {
					AoeModel.ChangeState(AreaOfEffectState.CLOSING);
					break;
				}

				// 2. 대상 갱신 후, 적용 시작
				AoeModel.RefreshTargetList(WorldStageControllable.CharacterManager);
				AoeModel.ApplyDotEffectTargetList();

				// 3. 대기 후 다시 시작
				yield return BehaviourSingleton<TimeManager>.Instance.WaitForTimeSpan(effectGap);
				// Duration counts down by the gap each pass. For example, duration 3 and gap 1
				// apply effects at 3, 2 and 1, then switch to closing at 0, for three applications
				// in all.
				effectDuration -= effectGap;
			}
		}

		protected IEnumerator _OnStateClosing() {
			EffectModel.ChangeState(EffectState.CLOSING);

			while (_TryUpdateThinking(AreaOfEffectState.CLOSING)) {
				if (EffectModel.IsAlive == false) {
					break;
				}
				yield return BehaviourSingleton<TimeManager>.Instance.WaitForTimeSpan(0.1f);
			}

			AoeModel.OnClosing();
			_ReserveToRemoveThis();

		}

	}


}
