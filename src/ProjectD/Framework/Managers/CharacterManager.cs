/*
 * Keeps the live character controllers of a stage, feeds them game events and answers target
 * queries about them. Handlers registered on ObjectEventManager pass each event either to every
 * controller in the base TotalActorControllers list or to one controller looked up by object ID in
 * _objIDCharControllerDict, so both collections must be kept in step. AsyncAddCharacter first runs
 * _AsyncPrepareCharacter, which builds one CharacterPool per character ID at most. It then takes
 * an object from that pool, binds the model, view and sub-controllers to it, and registers the
 * controller in both collections. Wave events arm a per-frame camera check that raises tutorial
 * events, and wound events add up damage per giver for the dealing board.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Factories;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Pools;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.States;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Views;
using Telreto.ProjectD.Content.Events;
using Telreto.ProjectD.Content.Types;

namespace Telreto.ProjectD.Framework.Managers
{
	public class CharacterManager : ActorManager
	{
		public CharacterManager() : base()
		{
		}

		/// <summary>
		/// Builds a two-line debug summary; with 3 pools and 12 controllers it returns "*
		/// pool_count:3\n* object_count:12".
		/// </summary>
		sealed
		protected override string _OnRepresent()
		{
			return string.Join("\n", (new string[]{
				"* pool_count:" + ProtoPoolCount,
				"* object_count:" + TotalActorControllers.Count,
			}));
		}

		sealed
		protected override void _OnAwake()
		{
		}

		/// <summary>
		/// Checks whether any enemy appear in camera
		/// </summary>
		private bool _checkEnemyInCamera = false;

		/// <summary>
		/// Checks whether boss appear in camera
		/// </summary>
		private bool _checkBossInCamera = false;

		/// <summary>
		/// Runs base.Update first, then polls each frame while _OnWaveStateChanged has armed the
		/// check. Once a single qualifying enemy is in camera, it raises three tutorial events and
		/// clears both flags, so they are raised once per arming.
		/// </summary>
		sealed public override void Update()
		{
			base.Update();
			if (_checkEnemyInCamera){
				WorldCameraController cameraController = WorldStageControllable.WorldCameraController;
				bool isAppearInCamera = false;
				// Walks the raw wave list, which, unlike CurrentWaveEnemies, is not filtered by
				// IsAlive.
				foreach (CharacterModel charModel in _currentWaveEnemies){
					// In the final wave only a boss model can satisfy the check, and non-boss
					// enemies are skipped.
					if (_checkBossInCamera && (charModel.IsBoss == false)){
						continue;
					}
					if (cameraController.IsActorInCamera(charModel)){
						isAppearInCamera = true;
						break;
					}
				}
				// Example: the wave holds enemies A and B, and only B is in view. The loop stops
				// at B, and the three events are raised in this frame.
				if (isAppearInCamera){
					// Enemy appear in camera
					ObjectEventManager.RaiseEvent(
						new InGameTutorialObjectEvent(
							Telreto.ProjectD.Content.Types.InGameTutorialType.AP_TUTORIAL)
						);
					ObjectEventManager.RaiseEvent(
						new InGameTutorialObjectEvent(
							Telreto.ProjectD.Content.Types.InGameTutorialType.MANUAL_SWITCHING_TUTORIAL)
						);
					ObjectEventManager.RaiseEvent(
						new InGameTutorialObjectEvent(
							Telreto.ProjectD.Content.Types.InGameTutorialType.SKILL_CANCLE_TUTORIAL)
						);

					// Subject achieved.
					this._checkEnemyInCamera = false;
					_checkBossInCamera = false;
				}
			}
		}

		/// <summary>
		/// Subscribes 19 handlers, and _UnregisterEvents removes the same 19 event types. A handler
		/// added here also needs its matching unregister line there.
		/// </summary>
		sealed
		protected override void _RegisterEvents()
		{
			ObjectEventManager.RegisterEvent<ActorConditionObjectEvent>(this._OnCharacterConditionChanged);
			ObjectEventManager.RegisterEvent<CharacterTargetBoundObjectEvent>(this._OnCharacterTargetBound);
			ObjectEventManager.RegisterEvent<ActorWoundedObjectEvent>(this._OnActorWounded);
			ObjectEventManager.RegisterEvent<CharacterKnockBackObjectEvent>(this._OnCharacterKnockBack);
			ObjectEventManager.RegisterEvent<TeamDefeatedObjectEvent>(this._OnTeamDefeated);
			ObjectEventManager.RegisterEvent<CharacterResurrectObjectEvent>(this._OnCharacterResurrect);
			ObjectEventManager.RegisterEvent<CharacterTargetBindObjectEvent>(this._OnCharacterTargetBind);
			ObjectEventManager.RegisterEvent<SkillTriggerObjectEvent>(this._OnSkillTrigger);
			ObjectEventManager.RegisterEvent<LoadingProgressChangedObjectEvent>(this._OnLoadingProgressChanged);
			ObjectEventManager.RegisterEvent<ActionSkillStartObjectEvent>(this._OnActionSkillStart);
			ObjectEventManager.RegisterEvent<ActionSkillEndObjectEvent>(this._OnActionSkillEnd);
			ObjectEventManager.RegisterEvent<ActionSkillSelectedObjectEvent>(this._OnActionSkillSelected);
			ObjectEventManager.RegisterEvent<ActionSkillCancelObjectEvent>(this._OnActionSkillCancel);
			ObjectEventManager.RegisterEvent<GroundClickedObjectEvent>(this._OnGroundClicked);
			ObjectEventManager.RegisterEvent<FocusCharacteChangedObjectEvent>(this._OnFocusCharacterChanged);
			ObjectEventManager.RegisterEvent<WaveStateChangedObjectEvent>(this._OnWaveStateChanged);
			ObjectEventManager.RegisterEvent<ActorHighlightEvent>(this._OnActorHighlightEvent);
			ObjectEventManager.RegisterEvent<ActorUnhighlightEvent>(this._OnActorUnhighlightEvent);
			ObjectEventManager.RegisterEvent<ActorTriggerDetectObjectEvent>(this._OnActorTriggerDetected);
		}

		sealed
		protected override void _UnregisterEvents()
		{
			ObjectEventManager.UnregisterEvent<ActorWoundedObjectEvent>(this._OnActorWounded);
			ObjectEventManager.UnregisterEvent<CharacterTargetBoundObjectEvent>(this._OnCharacterTargetBound);
			ObjectEventManager.UnregisterEvent<ActorConditionObjectEvent>(this._OnCharacterConditionChanged);
			ObjectEventManager.UnregisterEvent<CharacterKnockBackObjectEvent>(this._OnCharacterKnockBack);
			ObjectEventManager.UnregisterEvent<TeamDefeatedObjectEvent>(this._OnTeamDefeated);
			ObjectEventManager.UnregisterEvent<CharacterResurrectObjectEvent>(this._OnCharacterResurrect);
			ObjectEventManager.UnregisterEvent<CharacterTargetBindObjectEvent>(this._OnCharacterTargetBind);
			ObjectEventManager.UnregisterEvent<SkillTriggerObjectEvent>(this._OnSkillTrigger);
			ObjectEventManager.UnregisterEvent<LoadingProgressChangedObjectEvent>(this._OnLoadingProgressChanged);
			ObjectEventManager.UnregisterEvent<ActionSkillStartObjectEvent>(this._OnActionSkillStart);
			ObjectEventManager.UnregisterEvent<ActionSkillEndObjectEvent>(this._OnActionSkillEnd);
			ObjectEventManager.UnregisterEvent<ActionSkillSelectedObjectEvent>(this._OnActionSkillSelected);
			ObjectEventManager.UnregisterEvent<ActionSkillCancelObjectEvent>(this._OnActionSkillCancel);
			ObjectEventManager.UnregisterEvent<GroundClickedObjectEvent>(this._OnGroundClicked);
			ObjectEventManager.UnregisterEvent<FocusCharacteChangedObjectEvent>(this._OnFocusCharacterChanged);
			ObjectEventManager.UnregisterEvent<WaveStateChangedObjectEvent>(this._OnWaveStateChanged);
			ObjectEventManager.UnregisterEvent<ActorHighlightEvent>(this._OnActorHighlightEvent);
			ObjectEventManager.UnregisterEvent<ActorUnhighlightEvent>(this._OnActorUnhighlightEvent);
			ObjectEventManager.UnregisterEvent<ActorTriggerDetectObjectEvent>(this._OnActorTriggerDetected);
		}

		/// <summary>
		/// Tries to find the nearest controller from the all controllers,
		/// which meets the both criteria:
		/// 1) Being not a member of the team
		/// 2) Having alive state
		/// </summary>
		/// <param name="basePos">World base position</param>
		/// <param name="baseTeamID">Team identifier of base character</param>
		/// <param name="isIgnoreEnemy">
		/// Indicates whether ignoring target candidates that belongs teams other than base character's one
		/// </param>
		/// <param name="isIgnoreTeam">
		/// Indicates whether ignoring target candidates that belongs base character's team
		/// </param>
		/// <param name="outCtrl">outputs character controller</param>
		public bool TryFindNearestController(
			Vector3 basePos,
			string baseTeamID,
			bool isIgnoreEnemy,
			bool isIgnoreTeam,
			out CharacterController outCtrl)
		{
			// Starts as null so the method returns false when no candidate passes the filters.
			outCtrl = null;

			foreach (ActorController candidateController in this.TotalActorControllers)
			{
				// With isIgnoreEnemy, drops candidates whose team model treats baseTeamID as an
				// enemy.
				if (isIgnoreEnemy && candidateController.ActorModel.TeamModel.IsEnemyTeamID(baseTeamID))
				{
					continue;
				}
				// With isIgnoreTeam, the team test here is plain TeamID string equality, while the
				// other two searches use IsEnemyTeamID.
				if (isIgnoreTeam && (candidateController.ActorModel.TeamID == baseTeamID))
				{
					continue;
				}

				var candidateCharacterModel = candidateController.ActorModel as CharacterModel;
				// Characters under an attacked ban are never chosen as targets.
				if (candidateCharacterModel.IsUnderAttackedBan())
				{
					continue;
				}

				if (candidateCharacterModel.IsAlive == false)
				{
					continue;
				}

				// The first candidate that passes every filter becomes the baseline, and later
				// ones only replace it when they are closer.
				if (outCtrl == null)
				{
					/// Sets candidate when that has none yet
					outCtrl = candidateController as CharacterController;
					continue;
				}

				/// Compares distance with the existing candidate
				Vector3 existingPos = outCtrl.ActorModel.CurrentCoord.ExtractPosition3();
				float existingDist = Vector3.Distance(existingPos, basePos);
				Vector3 compPos = candidateController.ActorModel.CurrentCoord.ExtractPosition3();
				float compDist = Vector3.Distance(compPos, basePos);

				// Strict less-than, so on a tie the earlier candidate is kept. Example: basePos at
				// the origin, A at distance 5 and then B at 3 gives B, but a later C at 3 does not
				// replace B.
				if (compDist < existingDist)
				{
					outCtrl = candidateController as CharacterController;
				}
			}

			return (outCtrl != null);
		}

		/// <summary>
		/// Tries to find the controllers that belongs to the given area which meets the both criteria:
		/// 1) Being not a member of the team
		/// 2) Having alive state
		/// </summary>
		/// <param name="baseTeamID">Team identifier of base character</param>
		/// <param name="isIgnoreEnemy">
		/// Indicates whether ignoring target candidates that belongs teams other than base character's one
		/// </param>
		/// <param name="isIgnoreTeam">
		/// Indicates whether ignoring target candidates that belongs base character's team
		/// </param>
		/// <param name="ellipseArea">Ellipse area component</param>
		/// <param name="outCtrls">outputs character controller list</param>
		public bool TryFindSkillAreaControllers(
			string baseTeamID,
			bool isIgnoreEnemy,
			bool isIgnoreTeam,
			EllipseAreaChecker ellipseArea,
			out List<CharacterController> outCtrls)
		{
			// The list is always created, so callers get an empty list rather than null when the
			// method returns false.
			outCtrls = new List<CharacterController>();
			foreach (ActorController charCtrl in this.TotalActorControllers)
			{
				if (isIgnoreEnemy && charCtrl.ActorModel.TeamModel.IsEnemyTeamID(baseTeamID))
				{
					continue;
				}
				// Here isIgnoreTeam keeps only teams that treat baseTeamID as an enemy, so the
				// caster's own team and any non-hostile team are dropped.
				if (isIgnoreTeam && (charCtrl.ActorModel.TeamModel.IsEnemyTeamID(baseTeamID) == false))
				{
					continue;
				}

				var characterModel = charCtrl.ActorModel as CharacterModel;
				if (characterModel.IsUnderAttackedBan())
				{
					continue;
				}

				if (characterModel.IsAlive == false)
				{
					continue;
				}

				// The area test uses CurrentPosition, whereas the nearest search measures from
				// CurrentCoord.
				Vector3 basePos = charCtrl.ActorModel.CurrentPosition;
				if (ellipseArea.CheckWorldPositionInArea(basePos) == false)
				{
					continue;
				}

				// Every surviving candidate is added, in TotalActorControllers order, with no sort
				// by distance.
				outCtrls.Add(charCtrl as CharacterController);
			}

			return (0 < outCtrls.Count);
		}

		/// <summary>
		/// Filters for living, unbanned characters that are in the current wave and on the wanted
		/// side of baseTeamID, and returns true when at least one is found.
		/// </summary>
		public bool TryFindActiveControllers(
			string baseTeamID,
			bool isIgnoreEnemy,
			bool isIgnoreTeam,
			out List<CharacterController> outCtrls)
		{
			// This empty list is replaced by the query result below, so the out value is never
			// null.
			outCtrls = new List<CharacterController>();

			// NOTE Finds the controllers which meet the criteria
			// - Being in the wave
			// - Having alive state
			// - Having target wave team id
			// - Having target encounted characters active pattern
			outCtrls = this.TotalActorControllers.Where(
								(ActorController ctrl) => {
									// Actors that aren't CharacterController instances are always
									// excluded.
									if (ctrl is CharacterController){
										CharacterModel charModel = (ctrl as CharacterController).CharacterModel;
										// NOTE Encountered character can't be detected when it is not in the wave
										if (charModel.IsInCurrentWave == false){
											return false;
										}

										// NOTE Encountered character can't be detected when it is dead
										if (charModel.IsAlive == false){
											return false;
										}

										if (charModel.IsUnderAttackedBan()){
											return false;
										}

										// NOTE When this function is used in AI
										// - isIgnoreEnemy is true : Find monster character
										// - isIgnoreEnemy is false : Find player character
										if (isIgnoreEnemy){
											// isIgnoreEnemy accepts characters whose team does not
											// treat baseTeamID as an enemy.
											if (charModel.TeamModel.IsEnemyTeamID(baseTeamID) == false){
												return true;
											}
										}

										// NOTE When this function is used in BattleRule
										// - isIgnoreTeam is false : Find monster character
										// - isIgnoreTeam is true : Find player character
										if (isIgnoreTeam){
											// isIgnoreTeam accepts characters whose team does
											// treat baseTeamID as an enemy. With both flags set, a
											// character passes when either test holds.
											if (charModel.TeamModel.IsEnemyTeamID(baseTeamID)){
												return true;
											}
										}
										// With both flags false, every character falls through to
										// here, and the result is an empty list and false.
										return false;
									}
									else{
										return false;
									}
								}
							 ).Select(
						  		(ActorController ctrl) => (ctrl as CharacterController)
							 )
							 .ToList();

			return (0 < outCtrls.Count);
		}

		private void _OnActorTriggerDetected(ActorTriggerDetectObjectEvent ev)
		{
		}

		private void _OnActorHighlightEvent(ActorHighlightEvent ev)
		{
			// Only the controller whose object ID the event names receives highlight and
			// unhighlight events.
			this._TransmitEventToSingleActorController(ev.ObjectID, ev);
		}

		private void _OnActorUnhighlightEvent(ActorUnhighlightEvent ev)
		{
			this._TransmitEventToSingleActorController(ev.ObjectID, ev);
		}

		private void _OnActionSkillSelected(ActionSkillSelectedObjectEvent ev)
		{
			// Skill selection goes to every controller, so each one decides for itself whether it
			// is affected.
			this._TransmitEventToTotalActorControllers(ev);
		}

		private void _OnActionSkillCancel(ActionSkillCancelObjectEvent ev)
		{
			this._TransmitEventToSingleActorController(ev.ObjectID, ev);
		}

		private void _OnGroundClicked(GroundClickedObjectEvent ev)
		{
			// Ground clicks are broadcast to all controllers, not sent to a focused one.
			this._TransmitEventToTotalActorControllers(ev);
		}

		private void _OnActionSkillStart(ActionSkillStartObjectEvent objectEvent)
		{
			this._TransmitEventToSingleActorController(objectEvent.ObjectID, objectEvent);
		}

		private void _OnActionSkillEnd(ActionSkillEndObjectEvent objectEvent)
		{
			this._TransmitEventToSingleActorController(objectEvent.ObjectID, objectEvent);
		}

		private void _OnFocusCharacterChanged(FocusCharacteChangedObjectEvent ev)
		{
			this._TransmitEventToTotalActorControllers(ev);
		}

		/// <summary>
		/// Keeps the ID dictionary in step when the base class drops a controller; without this,
		/// events by ID would still reach a removed controller.
		/// </summary>
		protected override void _OnRemoveActorController(ActorController removingActorController)
		{
			_RemoveCharacterControllerByObjectID(removingActorController.ActorModel.ObjectID);
		}

		private void _OnSkillTrigger(SkillTriggerObjectEvent skillTriggerEvent)
		{
			// Routed by the triggering character's model ID rather than an ID field on the event.
			this._TransmitEventToSingleActorController(skillTriggerEvent.CharModel.ObjectID, skillTriggerEvent);
		}

		private void _OnLoadingProgressChanged(LoadingProgressChangedObjectEvent loadingProgressChangedEv)
		{
			this._TransmitEventToTotalActorControllers(loadingProgressChangedEv);
		}

		private void _OnCharacterTargetBound(CharacterTargetBoundObjectEvent charTargetEvent)
		{
			this._TransmitEventToSingleActorController(charTargetEvent.CharacterModel.ObjectID, charTargetEvent);
		}

		private void _OnActorWounded(ActorWoundedObjectEvent actorEvent)
		{
			// The wounded actor's controller is notified first, then the damage is credited to the
			// giver.
			this._TransmitEventToSingleActorController(actorEvent.ActorModel.ObjectID, actorEvent);

			// Builds dealing board information
			string giverObjID = actorEvent.GiverModel.ObjectID;
			float damage = actorEvent.Damage;
			// The first hit from a giver creates its entry at zero; after hits of 30 and 20 the
			// giver's total is 50.
			if (this._totalDealingDict.ContainsKey(giverObjID) == false)
			{
				this._totalDealingDict.Add(giverObjID, 0.0f);
			}
			this._totalDealingDict[giverObjID] += damage;
		}

		private void _OnCharacterConditionChanged(ActorConditionObjectEvent charConditionEvent)
		{
			this._TransmitEventToSingleActorController(charConditionEvent.CharacterModel.ObjectID, charConditionEvent);
		}

		private void _OnCharacterKnockBack(CharacterKnockBackObjectEvent charKnockBackEvent)
		{
			this._TransmitEventToSingleActorController(charKnockBackEvent.ObjectID, charKnockBackEvent);
		}

		private void _OnWaveStateChanged(WaveStateChangedObjectEvent ev)
		{
			// Only WAVE_ENTER arms the camera check. The boss flag is set too when the entered
			// wave index equals MaxWaveIndex, which makes that wave boss-only.
			if (ev.WaveState.Equals(WaveState.WAVE_ENTER)){
				this._checkEnemyInCamera = true;
				if (ev.MaxWaveIndex == ev.CurrentWaveIndex){
					_checkBossInCamera = true;
				}
			}
			// The flags are set before the broadcast, so Update sees them on its next frame
			// whatever the controllers do with the event.
			this._TransmitEventToTotalActorControllers(ev);
		}

		private void _OnTeamDefeated(TeamDefeatedObjectEvent teamEv)
		{
			this._TransmitEventToTotalActorControllers(teamEv);
		}

		private void _OnCharacterResurrect(CharacterResurrectObjectEvent resurrectEv)
		{
			this._TransmitEventToSingleActorController(resurrectEv.CharacterModel.ObjectID, resurrectEv);
		}

		private void _OnCharacterTargetBind(CharacterTargetBindObjectEvent ev)
		{
			// Delivered to the controller of the new target, by NewTargetObjectID, rather than to
			// the character that binds it.
			this._TransmitEventToSingleActorController(ev.NewTargetObjectID, ev);
		}

		private void _TransmitEventToTotalActorControllers(ObjectEvent eventBase)
		{
			// Iterates the base list, so a controller present there but not in the ID dictionary
			// still gets broadcasts.
			foreach (ActorController charController in this.TotalActorControllers)
			{
				charController.TransmitEvent(eventBase);
			}
		}

		private void _TransmitEventToSingleActorController(string objID, ObjectEvent eventBase)
		{
			CharacterController outCharCtrl;
			// Unknown IDs are ignored without error, and lookup uses the dictionary only, so a
			// controller must have gone through _AddCharacterController to get events meant for it
			// alone.
			if (this._objIDCharControllerDict.TryGetValue(objID, out outCharCtrl))
			{
				outCharCtrl.TransmitEvent(eventBase);
			}
		}

		/// <summary>
		/// Constant-time lookup by object ID, unlike GetActorController's linear scan.
		/// </summary>
		public bool TryGetCtrl(string objID, out CharacterController ctrl)
		{
			return  this._objIDCharControllerDict.TryGetValue(objID, out ctrl);
		}

		/// <summary>
		/// Set encounter condition to all team members.
		/// </summary>
		/// <param name="casterModel"></param>
		/// <param name="conditionID"></param>
		/// <param name="conditionScale"></param>
		/// <param name="conditionDuration"></param>
		public void SetEncounterCondition(
			ActorModel casterModel,
			string conditionID,
			float conditionScale,
			float conditionDuration
			)
		{
			// Applies the condition to every human-team controller. AddCondition takes the
			// duration before the scale, the reverse of this method's parameter order.
			foreach (ActorController charCtrl in this.TotalActorControllers)
			{
				if (charCtrl.ActorModel.TeamModel.IsHumanTeam){
					var condCtrl = charCtrl.GetComponent<InGameCharConditionController>();
					condCtrl.AddCondition(
												casterModel,
												conditionID,
												conditionDuration,
												conditionScale,
												false,
												1
											);
				}
			}
		}

		/// <summary>
		/// Gets the human team char ctrl.
		/// </summary>
		/// <returns>The human team char ctrl.</returns>
		public List<ActorController> GetHumanTeamCharCtrl(){
			List<ActorController> charCtrlList = new List<ActorController> ();
			// Returns a new list on each call, so callers can change it without affecting the
			// manager.
			foreach (ActorController charCtrl in this.TotalActorControllers)
			{
				if (charCtrl.ActorModel.TeamModel.IsHumanTeam){
					charCtrlList.Add (charCtrl);
				}
			}
			return charCtrlList;
		}

		/// <summary>
		/// Gets the actor controller with the given object identifier.
		/// </summary>
		public ActorController GetActorController(string objectID){

			// Linear scan of the base list; returns the first match or null when no controller has
			// that ID.
			foreach (ActorController charCtrl in this.TotalActorControllers)
			{
				if (charCtrl.ActorModel.ObjectID == objectID){
					return charCtrl;
				}
			}
			return null;
		}

		public void SetGamePause(bool isPaused)
		{
			// Only controllers registered in the ID dictionary get the pause flag.
			foreach(CharacterController charCtrl in this._objIDCharControllerDict.Values)
			{
				charCtrl.CharacterModel.SetGamePaused(isPaused);
			}
		}

		public override bool TryLoadTemplates()
		{
			// Loads the character template from the configured path. The callback rejects a prefab
			// without a CharacterView, and then this returns false.
			string templatePath = StaticSingleton<AppConfig>.Instance.CharacterTemplatePath;
			if ( !this._TryLoadTemplatePrefab(templatePath, this._OnTryLoadTemplatePrefab) )
			{
				return false;
			}

			return true;
		}

		private bool _OnTryLoadTemplatePrefab(GameObject templatePrefab)
		{
			if (templatePrefab.GetComponent<CharacterView>() == null)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Coroutine that hands onResult the pool for charID, building the pool at most once even
		/// when several callers ask for it at the same time. On any lookup or creation failure it
		/// cancels the loading mark and ends without calling onResult, so the caller gets no
		/// callback.
		/// </summary>
		protected IEnumerator _AsyncPrepareCharacter(string charID, Action<CharacterPool> onResult)
		{
			CharacterPool oldCharPool;
			// A pool that is already built is returned at once.
			if ( this._TryGetProtoPool<CharacterPool>(charID, out oldCharPool) )
			{
				onResult(oldCharPool);
				yield break;
			}

			// While another coroutine is loading this ID, this one waits a frame at a time and
			// takes the pool as soon as it appears.
			while ( this._IsLoadingProtoPool(protoID: charID))
			{
				if ( this._TryGetProtoPool<CharacterPool>(charID, out oldCharPool) )
				{
					onResult(oldCharPool);
					yield break;
				}
				yield return null;
			}
			// Checks again after the wait, because the other load may have finished on the last
			// frame. If no pool appears, this coroutine starts its own load.
			if ( this._TryGetProtoPool<CharacterPool>(charID, out oldCharPool) )
			{
				onResult(oldCharPool);
				yield break;
			}
			// Marks the ID as loading so that later callers wait in the loop above instead of
			// building a second pool.
			this._StartLoadingProtoPool(protoID: charID);

			TableManager tableMgr = BehaviourSingleton<TableManager>.Instance;
			CharacterTable charTable = tableMgr.CharacterTable;
			
			CharacterProto foundCharProto;
			if (false == charTable.TryGetCharacterProto(charID: charID, outCharacterProto: out foundCharProto))
			{
				this._CancelLoadingProtoPool(protoID: charID);
				yield break;
			}

			GameObject newCharPrefab;
			if ( false == this._TryCreateProtoObject(name: foundCharProto.CharacterID, outProtoObject: out newCharPrefab) )
			{
				this._CancelLoadingProtoPool(protoID: charID);
				yield break;
			}

			var newCharView = newCharPrefab.GetComponent<CharacterView>();
			newCharView.BindCharacterProto(foundCharProto);
			// Waits until the view has finished loading before controllers and movers are attached
			// to the prefab.
			yield return StartCoroutine(newCharView.AsyncLoad());

			CharacterController newCharController = BehaviourSingleton<CharacterFactory>.Instance.AddCharacterController(targetObject: newCharPrefab, charProto: foundCharProto);
			newCharPrefab.AddComponent<HexMover>();
			var newCharHexMoverController = newCharPrefab.AddComponent<HexMoverController>();
			// The mover is bound to the stage's map manager before the controller receives it.
			newCharHexMoverController.BindHexMapManager(WorldStageControllable.MapManager);
			newCharController.BindHexMoverController(newCharHexMoverController);
			
			// The pool is a component on this manager's own GameObject, one for each character ID.
			CharacterPool newCharPool = base.gameObject.AddComponent<CharacterPool>();
			newCharPool.BindCharacterProto(foundCharProto);
			newCharPool.BindPrefab(charPrefab: newCharPrefab);
			newCharController.BindCharacterPool(newCharPool);
			// Registers the pool and ends the loading mark, which releases any coroutines waiting
			// on this ID.
			_EndLoadingProtoPool(charID, newCharPool);

			onResult(newCharPool);
		}

		public YieldInstruction AsyncAddCharacter(CharacterModel charModel)
		{
			// Returns the coroutine so callers can yield on it. The character is fully set up only
			// when onResult has run and TryPrepare succeeded.
			return base.StartCoroutine(this._AsyncPrepareCharacter(
				charID: charModel.CharacterID,
				onResult: delegate(CharacterPool charPool){
					GameObject poolObject;
					// If the pool can't supply an object, the character is silently not added.
					if (false == charPool.TryAllocObject(objectID: charModel.ObjectID, charObject: out poolObject)) {
						return;
					}

					CharacterProto charProto = charPool.CharacterProto;
					charModel.BindCharacterProto(charProto);

					TableManager tableMgr = BehaviourSingleton<TableManager>.Instance;
					TraitTable traitTable = tableMgr.TraitTable;
					TraitProto foundTraitProto = null;
					// A trait is optional, and characters with no trait entry go on without one.
					if (traitTable.TryGetTraitProto (charProto.CharacterID, out foundTraitProto)) {
						charModel.BindTraitProto (foundTraitProto);
					}

					// bind team model to character model
					TeamManager teamManager = WorldStageControllable.TeamManager;
					// The team model is bound before the view, because the skeleton rule below
					// reads it.
					TeamModel teamModel = teamManager.GetTeamModel (charModel.TeamID);
					charModel.BindTeamModel(teamModel);

					/// CharacterView
					CharacterView charView = poolObject.GetComponent<CharacterView>();
					charView.BindCharacterProto(charProto);
					charView.BindCharacterModel(charModel);
					charView.RefreshCharView();
					charView.TryLoadFooting();
					// NOTE
					// - monster team, setSkeletonEnable becomes false -> setAnimtionTime becomes reverted
					// - monster team, setSkeletonEnable becomes true -> problem is not resolved
					if (false == teamModel.IsHumanTeam)
						charView.SetSkeletonEnable (false);
					// Only bosses reach this call, so the footing is always switched on here.
					if (charModel.IsBoss)
						charView.SetFootingAble (charModel.IsBoss);


					/// CharacterController
					CharacterController charController = poolObject.GetComponent<CharacterController>();
					charController.BindCharacterPool(charPool);
					charController.BindCharacterModel(charModel);
					charController.BindCharacterView(charView);
					charController.BindWorldStageControllable(WorldStageControllable);

					/// CharFaceController
					InGameCharFaceController charFaceController = poolObject.GetComponent<InGameCharFaceController>();
					charFaceController.BindModel(charModel);
					charFaceController.BindView(charView);

					/// CharConditionController
					InGameCharConditionController charCondController = poolObject.GetComponent<InGameCharConditionController>();
					charCondController.BindWorldStageControllable(WorldStageControllable);
					charCondController.BindModel(charModel);
					charCondController.BindView(charView);

					/// CharDamageController
					InGameCharDamageController charDamController = poolObject.GetComponent<InGameCharDamageController>();
					charDamController.BindModel(charModel);
					charDamController.BindCharacterManager(this);

					// CharCursorController
					InGameGuideLineController charCursorController = poolObject.GetComponent<InGameGuideLineController>();
					charCursorController.BindModel (charModel);
					charCursorController.BindCharacterManager (this);

					/// CharacterActionController
					CharacterActionController charActionController = poolObject.GetComponent<CharacterActionController>();
					charActionController.BindWorldStageControllable(WorldStageControllable);
					charActionController.BindCharacterModel(charModel);
					charActionController.BindCharacterView(charView);
					charActionController.BindHexMover(charController.Mover);

					/// CharacterAutoActionController
					CharacterAutoActionController charAutoActionController = poolObject.GetComponent<CharacterAutoActionController>();
					charAutoActionController.BindWorldStageControllable(WorldStageControllable);
					charAutoActionController.BindCharacterModel(charModel);

					ActorCollisionController charColController = poolObject.GetComponent<ActorCollisionController>();
					// A collision controller is added when the pooled object lacks one, and
					// TryPrepare runs only after both bindings.
					if (charColController == null){
						charColController = poolObject.AddComponent<ActorCollisionController> ();
					}

					charColController.BindWorldStageControllable(WorldStageControllable);
					charColController.BindCharacterModel(charModel);
					charColController.TryPrepare();

					// NOTE Need to prepare after binding
					if (charModel.TryPrepare()) {
						charView.PrepareImmuneGradient();
						_AddActorController(charController);
						// Dictionary.Add throws if the object ID is already registered, so each ID
						// may be added once until it is removed.
						_AddCharacterController(charModel.ObjectID, charController);

						// Apply trait condition to the character
						charCondController.ApplyTraitCondition ();
					}
				}
			));
		}

		public void ResurrectCharacterController(string objID, CharacterController charController)
		{
			// Re-adds a revived controller to both collections; as with normal adds, a duplicate
			// ID in the dictionary throws.
			this._AddActorControllerResurrect(charController);
			this._objIDCharControllerDict.Add(objID, charController);
		}

		private void _AddCharacterController(string objID, CharacterController newCharController)
		{
			this._objIDCharControllerDict.Add(objID, newCharController);
		}

		private void _RemoveCharacterControllerByObjectID(string objID)
		{
			this._objIDCharControllerDict.Remove(objID);
		}

		public void AddCharacterInWave(CharacterModel charModel)
		{
			// Marks the model as in-wave so TryFindActiveControllers can find it. There is no
			// duplicate check, so adding a model twice lists it twice.
			charModel.IsInCurrentWave = true;
			this._currentWaveEnemies.Add(charModel);
		}

		public void SetCurrentWaveEnemies(List<CharacterModel> enemies)
		{
			// Replaces the list contents without setting IsInCurrentWave on the given models.
			_currentWaveEnemies.Clear();
			_currentWaveEnemies.AddRange(enemies);
		}

		public Dictionary<string, CharacterController> CharCtrlDict
		{
			get
			{
				// Returns the live dictionary, so changes made through it bypass
				// _AddCharacterController and _RemoveCharacterControllerByObjectID.
				return this._objIDCharControllerDict;
			}
		}

		private Dictionary<string, CharacterController> _objIDCharControllerDict = new Dictionary<string, CharacterController>();

		public List<CharacterModel> CurrentWaveEnemies
		{
			get
			{
				// Builds a fresh list of the living wave enemies on every read.
				List<CharacterModel> retList = _currentWaveEnemies
				.Where(
					(model) => model.IsAlive
				)
					.ToList();
				return retList;
			}
		}

		private List<CharacterModel> _currentWaveEnemies = new List<CharacterModel>();

		/// <summary>
		/// Gets the total dealing for the character with the object identifier the given key
		/// </summary>
		/// <returns>Total dealing, nonnegative</returns>
		/// <param name="objID">Object identifier for debug battle board</param>
		public float GetTotalDealing(string objID)
		{
			float totalDamage = 0;

			// A null or empty ID returns zero before the dictionary is touched.
			if (String.IsNullOrEmpty(objID))
			{
				return 0.0f;
			}

			// An ID that has never dealt damage also yields zero.
			if (this._totalDealingDict.TryGetValue(objID, out totalDamage)){
				return totalDamage;
			}

			return 0.0f;
		}

		public float BiggestDealing
		{
			get
			{
				// Starting at zero means an empty board gives 0, and only positive totals can
				// raise it; for totals {50, 120} it returns 120.
				float ret = 0;
				foreach(float temp in this._totalDealingDict.Values)
				{
					ret = Mathf.Max(ret, temp);
				}
				return ret;
			}
		}

		private Dictionary<string, float> _totalDealingDict = new Dictionary<string, float>();

		public void BindPhysicalSpaceTransform(Transform physicsSpaceTransform)
		{
			this._physicsSpaceTransform = physicsSpaceTransform;
		}

		private Transform _physicsSpaceTransform;
	}
}
