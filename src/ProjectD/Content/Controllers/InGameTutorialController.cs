/*
 * Runs short scripted tutorials in battle while game time is paused, driven by object events. An
 * InGameTutorialObjectEvent picks a step list from the tutorial type and the current battle's
 * world map, spot and wave, and skips types already saved as cleared.
 * InGameTutorialStepObjectEvents then walk that list one step at a time. Each step takes two step
 * events of its own type: the first runs DoStep, and the second moves on and then runs PostDoStep.
 * Only one tutorial runs at a time. When its last step completes, the type is saved as cleared and
 * time resumes.
 */
using System.Collections.Generic;
using Telreto.ProjectD.Content.Events;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Tables;
using UnityEngine;

namespace Telreto.ProjectD.Content.Controllers {
	public class InGameTutorialController : BaseBehaviour {

		/// <summary>
		/// Base step. The first matching step event sets IsDone, so a later matching event for a
		/// step that is already done means it has finished and the controller moves on.
		/// </summary>
		public class TutorialStep {
			public InGameTutorialStepType StepType;
			public bool IsDone;

			/// <summary>
			/// DoStep runs on the step's first matching event. PostDoStep runs after the controller
			/// has advanced or closed the tutorial, so it sees that newer state.
			/// </summary>
			public virtual void DoStep(InGameTutorialController tutoCtrl) { }
			public virtual void PostDoStep(InGameTutorialController tutoCtrl) { }
		}

		public class DialogueTutorialStep : TutorialStep {
			public string DialogueText = string.Empty;
			public string SpriteType = string.Empty;

			public DialogueTutorialStep() {
				StepType = InGameTutorialStepType.DIALOG;				
			}

			public override void DoStep(InGameTutorialController tutoCtrl) {
				ObjectEventManager.RaiseEvent(new InGameTutorialDialogueObjectEvent(DialogueText, SpriteType));
			}

		}

		public class SkillStartTutorialStep : TutorialStep {
			public SkillStartTutorialStep() {
				StepType = InGameTutorialStepType.SKILL_START;
			}

			/// <summary>
			/// Lets game time run while the player uses the skill, and PostDoStep pauses it again
			/// once the completing step event arrives.
			/// </summary>
			public override void DoStep(InGameTutorialController tutoCtrl) {
				TimeManager.Resume();
			}

			public override void PostDoStep(InGameTutorialController tutoCtrl) {
				TimeManager.Pause();
			}
		}

		/// <summary>
		/// DoStep raises this step's own NEXT_TUTORIAL event, which completes the step once
		/// handled. PostDoStep then requests NextTutorial after the finished tutorial's state is
		/// cleared, so the one-at-a-time check in _OnTutorial lets the chained tutorial start.
		/// </summary>
		public class NextTutorialStep : TutorialStep {
			public InGameTutorialType NextTutorial;

			public NextTutorialStep() {
				StepType = InGameTutorialStepType.NEXT_TUTORIAL;
			}

			public override void DoStep(InGameTutorialController tutoCtrl) {
				ObjectEventManager.RaiseEvent(new InGameTutorialStepObjectEvent(InGameTutorialStepType.NEXT_TUTORIAL));
			}

			public override void PostDoStep(InGameTutorialController tutoCtrl) {
				base.PostDoStep(tutoCtrl);
				ObjectEventManager.RaiseEvent(new InGameTutorialObjectEvent(NextTutorial));
			}
		}

		[SerializeField]
		private WindowManager _windowManager;

		/// <summary>
		/// Non-null while a tutorial runs, and _OnTutorial ignores new requests until it is null
		/// again.
		/// </summary>
		private List<TutorialStep> _curTutorialSteps;
		/// <summary>
		/// -1 means no tutorial is active. Otherwise it indexes the step in _curTutorialSteps that
		/// is awaiting events.
		/// </summary>
		private int _curStepIndex = -1;
		private InGameTutorialType _curTutorialType;

		/// <summary>
		/// These lists are instance fields reused across runs, which is why _OnTutorial resets
		/// IsDone before each start. The AP list ends with a NextTutorialStep, so finishing it
		/// requests the SP tutorial.
		/// </summary>
		private List<TutorialStep> _apTutorialSteps = new List<TutorialStep> {
			new DialogueTutorialStep {
				DialogueText = "AP게이지의 Action게이지에 캐릭터의 아이콘이 도달하면\n스킬을 사용할 수 있다.",
				SpriteType = "ApTutorial01"
			},
			new NextTutorialStep {
				NextTutorial = InGameTutorialType.SP_TUTORIAL
			}
		};

		private List<TutorialStep> _spTutorialSteps = new List<TutorialStep> {
			new DialogueTutorialStep {
				DialogueText = "각 캐릭터마다 고유의 SP를 가지며,\n일부 스킬 중엔 SP게이지를 사용하는 스킬이 존재한다.",
				SpriteType = "SpTutorial01"
			},
			new DialogueTutorialStep {
				DialogueText = "SP게이지를 채워주는 스킬이 있고",
				SpriteType = "SpTutorial02"
			},
			new DialogueTutorialStep {
				DialogueText = "SP게이지를 소모하는 스킬이 존재한다.\n-2인 스킬은 SP를 두칸 소모한다.",
				SpriteType = "SpTutorial03"
			}
		};

		/// <summary>
		/// The only list with a SkillStartTutorialStep. The dialogue after it shows only once the
		/// skill step's completing event arrives.
		/// </summary>
		private List<TutorialStep> _skillUseTutorialSteps = new List<TutorialStep> {
			new DialogueTutorialStep {
				DialogueText = "스킬 사용을 시도했군. 스킬 쓰는 법을 알려주겠다."
			},
			new DialogueTutorialStep {
				DialogueText = "스킬 버튼을 터치한 후 화면을 터치하면 범위가 나타난다. 이후 드래그&드롭으로 스킬을 사용할 수 있지. 직접 해보도록."
			},
			new SkillStartTutorialStep(),
			new DialogueTutorialStep {
				DialogueText = "잘했다. 범위 스킬도 기본적으로 같은 방식으로 사용한다."
			},
			new DialogueTutorialStep {
				DialogueText = "스킬을 취소하고 싶다면 화면 위로 드래그&드롭을 하면 된다. 취소 가능 영역으로 이동하면 아이콘이 바뀐다.",
				SpriteType = "SkillUseTutorial05"
			}
		};

		private List<TutorialStep> _manualSwitchingTutorialSteps = new List<TutorialStep> {
			new DialogueTutorialStep {
				DialogueText = "Action게이지에 둘 이상의 캐릭터가 대기 시\n캐릭터 아이콘을 터치하여 스위칭 할 수 있다.",
				SpriteType = "ManualSwitchingTutorial01"
			}
		};

		private List<TutorialStep> _autoSwitchingTutorialSteps = new List<TutorialStep> {
			new DialogueTutorialStep {
				DialogueText = "Action게이지에 캐릭터가 하나도 없는 상태에서\n한 캐릭터가 도달할 시 캐릭터가 자동 스위칭된다.",
				SpriteType = "AutoSwitchingTutorial01"
			}
		};

		private List<TutorialStep> _skillCancleTutorialSteps = new List<TutorialStep> {
			new DialogueTutorialStep {
				DialogueText = "보스가 등장했을 시 AP게이지, 전용 HP바가 생성되며\n적이 쓰는 스킬 아이콘이 표시된다.",
				SpriteType = "SkillCancleTutorial01"
			},
			new DialogueTutorialStep {
				DialogueText = "적 아이콘이 Action에 도달하기 전에 '캔슬 전용 스킬'을 사용함으로써 스킬을 캔슬할 수 있다.",
				SpriteType = "SkillCancleTutorial02"
			}
		};

		protected override void _OnAwake() {
			base._OnAwake();

			ObjectEventManager.RegisterEvent<InGameTutorialObjectEvent>(_OnTutorial);
			ObjectEventManager.RegisterEvent<InGameTutorialStepObjectEvent>(_OnTutorialStep);
		}

		protected override void _OnDestroy() {
			ObjectEventManager.UnregisterEvent<InGameTutorialObjectEvent>(_OnTutorial);
			ObjectEventManager.UnregisterEvent<InGameTutorialStepObjectEvent>(_OnTutorialStep);

			base._OnDestroy();
		}

		private void _OnTutorial(InGameTutorialObjectEvent ev) {

			// A type saved as cleared never replays.
			if(_GetClearedTutorial(ev.TutorialType)) {
				return;
			}

			// A request that arrives while another tutorial runs is dropped, not queued.
			if(null != _curTutorialSteps) {
				return;
			}

			var battleTable = TableManager.Instance.BattleTable;
			var appModel = ModelManager.Instance.AppModel;
			if(!battleTable.TryGetProto(appModel.CurBattleID, out var battleProto)) {
				return;
			}

			var tutorialSteps = _GetSteps(battleProto.WorldMapIndex, battleProto.SpotIndex, appModel.CurWaveCount, ev.TutorialType);
			if(null == tutorialSteps) {
				return;
			}

			// Pauses before the first step event is raised, so the game stays paused through the
			// dialogue steps.
			TimeManager.Pause();

			_curTutorialSteps = tutorialSteps;
			_curTutorialType = ev.TutorialType;
			_curStepIndex = 0;

			// Steps may still hold IsDone = true from an earlier run of the same list.
			foreach(var step in _curTutorialSteps) {
				step.IsDone = false;
			}

			var curStep = _curTutorialSteps[_curStepIndex];
			// This event reaches _OnTutorialStep and triggers the first step's DoStep.
			ObjectEventManager.RaiseEvent(new InGameTutorialStepObjectEvent(curStep.StepType));
		}

		private void _OnTutorialStep(InGameTutorialStepObjectEvent ev) {
			if(null == _curTutorialSteps) {
				return;
			}

			if(0 > _curStepIndex) {
				return;
			}

			var curStep = _curTutorialSteps[_curStepIndex];
			// Events for other step types are ignored, so for example a DIALOG event cannot
			// complete a SKILL_START step.
			if(curStep.StepType != ev.StepType) {
				return;
			}

			// A first matching event runs the step.
			if(!curStep.IsDone) {
				curStep.IsDone = true;
				curStep.DoStep(this);
			}

			else {
				// A second matching event means the step finished. Steps finish in order, so all
				// are done exactly when the finished step was the last: in the three-step SP list,
				// finishing index 2 moves to 3 and closes the tutorial.
				_curStepIndex++;
				
				var isAllDone = true;
				foreach(var step in _curTutorialSteps) {
					if(!step.IsDone) {
						isAllDone = false;
						break;
					}
				}

				if(isAllDone) {
					_SetClearedTutorial(_curTutorialType, true);
					_curTutorialSteps = null;
					_curTutorialType = InGameTutorialType.NONE;
					_curStepIndex = -1;
					TimeManager.Resume();
				}

				else {
					var nextStep = _curTutorialSteps[_curStepIndex];
					// Raising the next step's event starts that step's DoStep.
					ObjectEventManager.RaiseEvent(new InGameTutorialStepObjectEvent(nextStep.StepType));
				}

				// Runs on the step just finished, after the advance or close. For
				// NextTutorialStep, this is what lets the chained tutorial start.
				curStep.PostDoStep(this);
			}
		}

		/// <summary>
		/// Returns a list only at fixed battle locations. Any other combination gives null, and the
		/// request is ignored. For example, AP_TUTORIAL at world map 0, spot 0 gives the AP list on
		/// wave 1 but null on wave 2, while SP_TUTORIAL there ignores the wave.
		/// </summary>
		private List<TutorialStep> _GetSteps(int worldMapIdx, int slotIdx, int curWave, InGameTutorialType tutorialType) {
			if(InGameTutorialType.AP_TUTORIAL == tutorialType) {
				if(0 == worldMapIdx && 0 == slotIdx && 1 == curWave) {
					return _apTutorialSteps;
				}
			}

			else if(InGameTutorialType.SP_TUTORIAL == tutorialType) {
				if(0 == worldMapIdx && 0 == slotIdx) {
					return _spTutorialSteps;
				}
			}

			else if(InGameTutorialType.SKILL_USE_TUTORIAL == tutorialType) {
				if(0 == worldMapIdx && 0 == slotIdx) {
					return _skillUseTutorialSteps;
				}
			}
			
			else if(InGameTutorialType.AUTO_SWITCHING_TUTORIAL == tutorialType) {
				if(0 == worldMapIdx && 1 == slotIdx) {
					return _autoSwitchingTutorialSteps;
				}
			}
			
			else if(InGameTutorialType.MANUAL_SWITCHING_TUTORIAL == tutorialType) {
				if(0 == worldMapIdx && 1 == slotIdx && 1 == curWave) {
					return _manualSwitchingTutorialSteps;
				}
			}
			
			else if(InGameTutorialType.SKILL_CANCLE_TUTORIAL == tutorialType) {
				if(0 == worldMapIdx && 1 == slotIdx && 3 == curWave) {
					return _skillCancleTutorialSteps;
				}
			}
			
			return null;
		}

		private void _SetClearedTutorial(InGameTutorialType tutoType, bool isCleared) {
			// Stores one flag per type, keyed by the enum name, for example "SP_TUTORIAL".
			PlayPrefsHelper.SetBool(tutoType.ToString(), isCleared);
		}
		
		private bool _GetClearedTutorial(InGameTutorialType tutoType) {
			return PlayPrefsHelper.GetBool(tutoType.ToString(), false);
		}

	}

}
