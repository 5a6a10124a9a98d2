/*
 * Attaches a pooled overhead board to character actors and removes it again, driven by actor
 * events. On awake it adds two ObjectPool components, one for the human team and one for the other
 * team. On start it loads both board prefabs from AppConfig paths, and the start fails if either
 * load fails. Add and resurrect events allocate a board from the team's pool, bind it to the
 * character's model and transforms, and record it by ObjectID. Remove events look the board up by
 * that ID and free it to the pool chosen by the team flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Views;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Pools;

namespace Telreto.ProjectD.Framework.Managers
{
	public class BoardManager : WorldObjectManager
	{
		//================================================================
		// Variables
		//================================================================
		//----------------------------------------------------------------
		// Private

		private List<BoardController>						_totalBoardControllers		= new List<BoardController>();

		/// <summary>
		/// Maps a character's ObjectID to its board. It is kept in step with
		/// _totalBoardControllers: both are filled in _TryAddBoard and emptied in
		/// _TryRemoveBoardByObjectID.
		/// </summary>
		private Dictionary<string, BoardController>			_objIDBoardControllerDict	= new Dictionary<string, BoardController>();

		//----------------------------------------------------------------
		// Public

		public WorldStageController						WorldStageController		= null;

		/// <summary>
		/// Pool for human-team boards. It is added as a component in _OnAwake and bound to its
		/// prototype in _TryLoadBoardPrefab. A board must be freed back to the same pool it came
		/// from.
		/// </summary>
		private ObjectPool									_humanTeamBoardPool			= null;

		/// <summary>
		/// Pool for boards of every character whose team is not the human team, set up the same way
		/// as the human pool.
		/// </summary>
		private ObjectPool									_enemyTeamBoardPool			= null;

		/// <summary>
		/// Optional; when left null, _TryAddBoard skips binding balloon anchors.
		/// </summary>
		[SerializeField]
		private BalloonManager                              BalloonManager              = null;

		//================================================================
		// BaseBehaviour
		//================================================================
		override protected void						_OnAwake()
		{
			// The pools are created in awake so they exist before _OnStart binds prefabs to them.
			_InitPool();
		}

		override protected System.Collections.IEnumerator _OnStart(Action<StartState> onResult)
		{
			bool isSucceeded = _TryLoadBoardPrefab();

			// A failed load reports FAILED to the caller and ends the coroutine without reporting
			// success.
			if (isSucceeded == false)
			{
				onResult(StartState.FAILED);
				yield break;
			}

			onResult(StartState.SUCCEEDED);
		}

		//================================================================
		// Board Pool
		//================================================================
		private void		_InitPool()
		{
			_humanTeamBoardPool = gameObject.AddComponent<ObjectPool>();
			_enemyTeamBoardPool = gameObject.AddComponent<ObjectPool>();
		}

		/// <summary>
		/// Loads the human board prefab, then the enemy one. Each is cloned under this manager,
		/// given its controller, deactivated and bound as the pool prototype. It returns false at
		/// the first failed load, so an enemy-load failure leaves the human pool already bound.
		/// </summary>
		private bool		_TryLoadBoardPrefab()
		{
			AppConfig appConfig = StaticSingleton<AppConfig>.Instance;
			string humanTeamBoardTemplatePath = appConfig.HumanTeamBoardTemplatePath;
			string enemyTeamBoardTemplatePath = appConfig.EnemyTeamBoardTemplatePath;

			GameObject prefabObj;
			if (BehaviourSingleton<ResourceManager>.Instance.TryLoadPrefab(humanTeamBoardTemplatePath, out prefabObj) == false)
			{
				return false;
			}

			Transform humanBoardTransform = CloningHelper.Clone(CachedTransform, prefabObj.transform);
			GameObject humanBoardObj = humanBoardTransform.gameObject;
			// Human boards get HumanBoardController while enemy boards get BoardController;
			// _TryAddBoard later fetches either one through GetComponent<BoardController>.
			humanBoardObj.AddComponent<HumanBoardController>();
			// The prototype stays inactive so it is not shown as a board itself.
			humanBoardObj.SetActive(false);
			_humanTeamBoardPool.BindPrefab(humanBoardObj);
			_DisableDebugBoardComponents(humanBoardTransform);

			if (BehaviourSingleton<ResourceManager>.Instance.TryLoadPrefab(enemyTeamBoardTemplatePath, out prefabObj) == false)
			{
				return false;
			}

			Transform enemyBoardTransform = CloningHelper.Clone(CachedTransform, prefabObj.transform);
			GameObject enemyBoardObj = enemyBoardTransform.gameObject;
			enemyBoardObj.AddComponent<BoardController>();
			enemyBoardObj.SetActive(false);
			_enemyTeamBoardPool.BindPrefab(enemyBoardObj);
			_DisableDebugBoardComponents(enemyBoardTransform);

			return true;
		}

		/// <summary>
		/// Hides the child named LABEL:Actor.State on a prototype unless debug boards are enabled
		/// in AppConfig. A prototype without that child is left as it is.
		/// </summary>
		private void _DisableDebugBoardComponents(Transform protoBoardTransform)
		{
			if (StaticSingleton<AppConfig>.Instance.IsDebugBoardEnable == true)
			{
				return;
			}

			Transform debugBoardTransform = protoBoardTransform.FindChild("LABEL:Actor.State");
			if (debugBoardTransform == null)
			{
				return;
			}

			debugBoardTransform.gameObject.SetActive(false);
		}

		//================================================================
		// WorldObjectManager
		//================================================================
		override protected void	_RegisterEvents()
		{
			ObjectEventManager.RegisterEvent<ActorAddedObjectEvent>(_OnActorAdded);
			ObjectEventManager.RegisterEvent<ActorRemovedObjectEvent>(_OnActorRemoved);
			ObjectEventManager.RegisterEvent<ActorUpdatedObjectEvent>(_OnActorUpdated);
			ObjectEventManager.RegisterEvent<CharacterResurrectedObjectEvent>(_OnCharacterResurrected);
		}

		override protected void	_UnregisterEvents()
		{
			ObjectEventManager.UnregisterEvent<ActorAddedObjectEvent>(_OnActorAdded);
			ObjectEventManager.UnregisterEvent<ActorUpdatedObjectEvent>(_OnActorUpdated);
			ObjectEventManager.UnregisterEvent<ActorRemovedObjectEvent>(_OnActorRemoved);
			ObjectEventManager.UnregisterEvent<CharacterResurrectedObjectEvent>(_OnCharacterResurrected);
		}

		//================================================================
		// Events
		//================================================================
		private void	_OnActorAdded(ActorAddedObjectEvent actorEvent)
		{
			// Only character models that ask for a border get a board; other actors are ignored.
			if (actorEvent.ActorModel is CharacterModel == true
				&& actorEvent.IsNeedBorder == true)
			{
				_TryAddBoard(actorEvent.ActorModel,
						       actorEvent.ActorTransform,
						       actorEvent.ActorTopTransform,
						       actorEvent.ActorBodyTransform);
			}
		}

		private void	_OnActorRemoved(ActorRemovedObjectEvent actorEvent)
		{
			if (actorEvent.ActorModel is CharacterModel == true)
			{
				// The team flag picks which pool gets the board back. For a character with no
				// board, the call returns false and has no effect.
				_TryRemoveBoardByObjectID(actorEvent.ActorModel.ObjectID, actorEvent.ActorModel.TeamModel.IsHumanTeam);
			}
		}

		private void	_OnActorUpdated(ActorUpdatedObjectEvent actorEvent)
		{
			BoardController boardController;
			if(_objIDBoardControllerDict.TryGetValue(actorEvent.ActorModel.ObjectID, out boardController) == false)
			{
				return;
			}
		}

		private void                    _OnCharacterResurrected(CharacterResurrectedObjectEvent resurrectedEvent)
		{
			// Resurrected characters get a new board without the IsNeedBorder check that is used
			// on add.
			_TryAddBoard(resurrectedEvent.CharacterModel, 
						   resurrectedEvent.ActorTransform,
						   resurrectedEvent.ActorTopTransform,
						   resurrectedEvent.ActorBodyTransform);
		}

		//================================================================
		// Functions
		//================================================================
		private bool	_TryAddBoard(ActorModel characterModel,
										Transform actorTransform,
										Transform topTransform,
										Transform bodyTransform)
		{
			// Board Instantiate
			string charObjID = characterModel.ObjectID;
			// Allocation key for each character; for example, ObjectID "c1" gives "BOARD.c1".
			string requestKey = "BOARD." + charObjID;

			GameObject boardObj;
			// The team decides the pool, so _TryRemoveBoardByObjectID must later be called with
			// the same team flag.
			if (characterModel.TeamModel.IsHumanTeam == true)
			{
				if (_humanTeamBoardPool.TryAllocObject(requestKey, out boardObj) == false)
				{
					return false;
				}
			}
			else
			{
				if (_enemyTeamBoardPool.TryAllocObject(requestKey, out boardObj) == false)
				{
					return false;
				}
			}

			// Returns false when the allocated object carries no BoardController.
			BoardController boardController = boardObj.GetComponent<BoardController>();
			if (boardController == null)
			{
				return false;
			}

			// Actor View Sync
			CharacterView actorView = actorTransform.GetComponent<CharacterView>();
			if (actorView != null)
			{
				// The actor view is synced before the board binds to the character.
				actorView.Sync();
			}

			// Board Widgets Setting

			CharacterModel charModel = characterModel as CharacterModel;
			// Boss widgets are set before BindWidgets runs below.
			if(charModel.IsBoss)
			{
				boardController.SetBossWidgets();
			}


			// Board - Document
			boardController.BindCharacterModel(characterModel as CharacterModel);
			boardController.BindActorTransform(actorTransform);
			boardController.BindTopTransform(topTransform);
			boardController.BindBodyTransform(bodyTransform);
			boardController.BindDocument("Actor", characterModel);
			boardController.BindWidgets(); // caution : this after BindDocument

			// Board - Widget(View)
			Transform boardTransform = boardObj.transform;
			// The board is reparented under this manager with unit scale and zero local position.
			boardTransform.parent = CachedTransform;
			boardTransform.localScale = Vector3.one;
			boardTransform.localPosition = Vector3.zero;

			// People - Board
			_totalBoardControllers.Add(boardController);
			// Dictionary.Add throws when the ObjectID already has a board, so a character's board
			// must be removed before it is added again.
			_objIDBoardControllerDict.Add(charObjID, boardController);

            if (BalloonManager != null)
            {
                Transform elementAnchorTransform = null;
                Transform bodyAnchorTransform = null;

                // The widget found under the Tween/HPGauge names and the BodyAnchor widget serve
                // as the balloon anchors.
                if(boardController.TryFindFirstUIView("Tween", "HPGauge", out UIWidget widget))
                {
                    elementAnchorTransform = widget.transform;
                }

                if(boardController.TryFindFirstUIView("BodyAnchor", out widget))
                {
                    bodyAnchorTransform = widget.transform;
                }
                
                // Balloon anchors are bound only when both widgets were found.
                if(elementAnchorTransform != null && bodyAnchorTransform != null)
                {
                    BalloonManager.BindActorBalloonAnchors(characterModel.ObjectID, elementAnchorTransform, bodyAnchorTransform);
                }

               
            }

			// This must be executed below situations !
			// ## Tag : <READ-ME> BoardController - View
			if (actorView != null)
			{
				// Binding last hands the view a board that is already bound, registered and
				// placed.
				actorView.BindBoardController(boardController);
			}

			return true;
		}

		/// <summary>
		/// Drops the board from both lookups first, then frees its GameObject to the pool picked by
		/// isHumanTeam. Returns false if the ObjectID has no board.
		/// </summary>
		private bool _TryRemoveBoardByObjectID(string charObjID, bool isHumanTeam)
		{
			BoardController boardController;
			if (_objIDBoardControllerDict.TryGetValue(charObjID, out boardController) == false)
			{
				return false;
			}

			_objIDBoardControllerDict.Remove(charObjID);
			_totalBoardControllers.Remove(boardController);

			if(isHumanTeam == true)
			{
				_humanTeamBoardPool.FreeObject(boardController.gameObject);
			}
			else
			{
				_enemyTeamBoardPool.FreeObject(boardController.gameObject);
			}
			

			return true;
		}
	}
}
