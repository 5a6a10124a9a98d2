/*
 * Keeps the live actor controllers of a world stage, together with a cache of per-proto object
 * pools built from one template prefab. Subclasses load the template through
 * _TryLoadTemplatePrefab. They then build a pool by marking its ID as loading, creating the pool,
 * and either ending the load, which stores the pool, or cancelling it. Other requests for the same
 * ID poll _IsLoadingProtoPool and _TryGetProtoPool until one of those happens. Actors join through
 * _AddActorController, which binds them to their team, raises add events and starts them thinking.
 * Removal is deferred: ReserveToRemoveObjectByID only records an ID, and _UpdateRemovingObjects,
 * called from Update, stops, unbinds and frees or destroys the matching actors.
 */
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Pools;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Models;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

namespace Telreto.ProjectD.Framework.Managers
{
    public class ActorManager : WorldObjectManager
    {
        #region templates
        /// <summary>
        /// Set only by a successful _TryLoadTemplatePrefab and cloned by _TryCreateProtoObject, so
        /// a template must be loaded before any proto object is made.
        /// </summary>
        protected GameObject _templatePrefab = null;
        /// <summary>
        /// Validation callback for _TryLoadTemplatePrefab; returning false rejects the loaded
        /// prefab.
        /// </summary>
        protected delegate bool TryValidatePrefab(GameObject inPrefab);

        /// <summary>
        /// 템플릿 프리팹을 찾아 내부에 등록해놓습니다
        /// </summary>
        public virtual bool TryLoadTemplates()
        {
            // The base default reports failure; subclasses override this to load their own
            // template.
            return false;
        }

        protected bool _TryLoadTemplatePrefab(string templatePath, TryValidatePrefab tryValidatePrefab)
        {
            GameObject loadedPrefab = null;
            // The validator runs only after the load succeeds, because || short-circuits; on
            // either failure _templatePrefab keeps its previous value.
            if(BehaviourSingleton<ResourceManager>.Instance.TryLoadPrefab(templatePath, out loadedPrefab) == false ||
                tryValidatePrefab(loadedPrefab) == false)
            {
                return false;
            }
            _templatePrefab = loadedPrefab;
            return true;
        }
        
        protected virtual bool _TryValidateTemplatePrefab(GameObject templatePrefab)
        {
            // The base default rejects every prefab.
            return false;
        }

        protected bool _HasTempaltePrefab
        {
            get
            {
                return _templatePrefab != null;
            }
        }
        #endregion

        #region protopools
        /// <summary>
        /// 로딩이 끝난 프로토풀을 얻습니다 
        /// </summary>
        /// <param name="protoID">프로토 아이디</param>
        protected bool _TryGetProtoPool<T>(string protoID, out T outProtoPool) where T : ObjectPool
        {
            ObjectPool eachProtoPool;
            if(_loadedProtoIDPoolDict.TryGetValue(protoID, out eachProtoPool) == false)
            {
                outProtoPool = null;
                return false;
            }
            // If the stored pool is of another type, the cast yields null and the method returns
            // false, as if no pool were loaded.
            outProtoPool = eachProtoPool as T;
            if(outProtoPool == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 현재 프로토풀을 로드중인 객체인지 알려줍니다 
        /// </summary>
        /// <param name="protoID">프로토 아이디</param>
        protected bool _IsLoadingProtoPool(string protoID)
        {
            return _loadingProtoIDs.Contains(protoID);
        }

        /// <summary>
        /// 프로토 ID를 로딩중으로 기입합니다 
        /// </summary>
        /// <param name="protoID">프로토 아이디</param>
        protected void _StartLoadingProtoPool(string protoID)
        {
            // HashSet.Add ignores a duplicate ID, so marking twice is harmless; a single end or
            // cancel clears the mark.
            _loadingProtoIDs.Add(protoID);
        }

        /// <summary>
        /// 프로토 풀 로딩을 종료합니다. 로딩중 목록에서 지우고, 
        /// 생성한 프로토풀을 딕셔너리에 보관합니다 
        /// </summary>
        /// <param name="protoID">프로토 아이디</param>
        protected void _EndLoadingProtoPool(string protoID, ObjectPool newProtoPool)
        {
            _loadingProtoIDs.Remove(protoID);
            // Dictionary.Add throws if the ID is already stored, so a loader must check for a
            // finished pool before starting, as _AsyncPrepareAOE does.
            _loadedProtoIDPoolDict.Add(protoID, newProtoPool);
        }

        /// <summary>
        /// Takes the ID off the loading list when its pool could not be made, so the requests
        /// waiting on it stop waiting and try the load themselves.
        /// </summary>
        /// <param name="protoID">프로토 아이디</param>
        protected void _CancelLoadingProtoPool(string protoID)
        {
            _loadingProtoIDs.Remove(protoID);
        }

        /// <summary>
        /// 현재 로딩되지 않은 프로토풀을 만듭니다 
        /// </summary>
        protected virtual bool _TryCreateProtoPool(string protoID, out ObjectPool outProtoPool)
        {
            outProtoPool = null;
            // The base default creates no pool.
            return false;
        }

        /// <summary>
        /// 현재 템플릿 객체를 하나 생성합니다 
        /// </summary>
        /// <param name="name">게임 오브젝트 이름</param>
        protected bool _TryCreateProtoObject(string name, out GameObject outProtoObject)
        {
            GameObject newProtoObject = Instantiate<GameObject>(_templatePrefab);
            if (newProtoObject == null)
            {
                outProtoObject = null;
                return false;
            }

            // The clone is deactivated at once, so the prototype kept under the manager stays
            // hidden in the scene.
            newProtoObject.SetActive(false);
            // 프로토의 Transform 하나 템플릿의 Transform 하나 
            Transform newProtoTransform = _templatePrefab.transform;
            Transform newObjectTransform = newProtoObject.transform;

            newProtoObject.name = name;
            // The clone is parented to the manager, keeps the template's local rotation and is
            // moved to the manager's local origin.
            newObjectTransform.parent = CachedTransform;
            newObjectTransform.localRotation = newProtoTransform.localRotation;
            newObjectTransform.localPosition = Vector3.zero;

            outProtoObject = newProtoObject;
            return true;
        }

        public int ProtoPoolCount
        {
            get
            {
                // Counts only finished pools; IDs still loading are not included.
                return _loadedProtoIDPoolDict.Count;
            }
        }

        /// <summary>
        /// IDs whose pool is being built; cleared by end or cancel.
        /// </summary>
        private HashSet<string> _loadingProtoIDs = new HashSet<string>();
        /// <summary>
        /// Finished pools by proto ID; this class adds entries but never removes them.
        /// </summary>
        private Dictionary<string, ObjectPool> _loadedProtoIDPoolDict = new Dictionary<string, ObjectPool>();
        #endregion
        #region actors
        /// <summary>
        /// Actor를 추가합니다  
        /// </summary>
        /// <param name="actorController">추가하고자 하는 액터 컨트롤러</param>
        protected void _AddActorController(ActorController newActorController)
        {
            TeamManager teamManager = WorldStageControllable.TeamManager;
            ActorModel newActorModel = newActorController.ActorModel;

            // The actor joins its team's member list and then binds that team back to itself, so
            // each side references the other.
            TeamModel teamModel = teamManager.GetTeamModel(newActorModel.TeamID);
            teamModel.AddMemberActorModel(newActorModel);
            
            newActorModel.BindTeamModel(teamModel);

            // The controller is added to the list before the events are raised, so it is already
            // in TotalActorControllers when they fire.
            _totalActorControllers.Add(newActorController);

            bool showActor = true;
            // An actor for which IsObjectID("Encounterer") is true is still added, but showActor =
            // false travels with its ActorAddedObjectEvent.
            if (newActorModel.IsObjectID("Encounterer"))
            {
                showActor = false;
            }
            ObjectEventManager.RaiseEvent(new ActorAddedObjectEvent(newActorController.ActorModel, newActorController.CachedTransform, newActorController.TopTransform, newActorController.BodyTransform, showActor));
            WindowEventManager.RaiseEvent(new ActorAddedWindowEvent(newActorController.ActorModel));

            // Thinking starts last, after the actor is registered and announced.
            newActorController.StartThinking();
        }

        /// <summary>
        /// Actor를 부활 상태로 추가합니다  
        /// </summary>
        /// <param name="actorController">추가하고자 하는 액터 컨트롤러</param>
        protected void _AddActorControllerResurrect(ActorController newActorController)
        {
            // Does the same team binding and list entry as _AddActorController, but raises neither
            // add event.
            TeamManager teamManager = WorldStageControllable.TeamManager;
            ActorModel newActorModel = newActorController.ActorModel;

            TeamModel teamModel = teamManager.GetTeamModel(newActorModel.TeamID);
            teamModel.AddMemberActorModel(newActorModel);

            newActorModel.BindTeamModel(teamModel);

            _totalActorControllers.Add(newActorController);

            newActorController.StartThinking();
        }


        /// <summary>
        /// 매니저가 가진 액터의 삭제를 예약합니다 
        /// </summary>
        public void ReserveToRemoveObjectByID(string objectID)
        {
            // This only records the ID; the actor stays in the list and keeps thinking until the
            // next removal pass. An ID that matches no actor stays reserved, and it would catch an
            // actor added later with that ID.
            _removingObjectIDs.Add(objectID);
        }

        /// <summary>
        /// 삭제가 예약된 Actor를 정리합니다. 다른 Actor를 순회하거나 탐색하는동안 변경하는 것을 방지하기 위해 Update시에만 삭제가 일어나도록 합니다. 
        /// </summary>
        protected void _UpdateRemovingObjects()
        {
            if(_removingObjectIDs.Count <= 0)
            {
                return;
            }

            // RemoveAll runs this predicate once per controller, and the removal steps are its
            // side effects. Each match also takes its ID out of the reserved set. If two actors
            // share ObjectID "A" and "A" was reserved once, the first is removed and the second
            // stays.
            _totalActorControllers.RemoveAll(eachActorController =>
            {
                ActorModel comparingActorModel = eachActorController.ActorModel;

                // 삭제 대상이라면 
                if(_removingObjectIDs.Contains(comparingActorModel.ObjectID) == true)
                {
                    // 액터에게 기본적으로 해야할일을 함 
                    eachActorController.StopThinking();

                    // 액터별 다른 삭제 절차 
                    _OnRemoveActorController(eachActorController);

                    // 삭제되었다 이벤트 발생
                    ObjectEventManager.RaiseEvent(new ActorRemovedObjectEvent(comparingActorModel));

                    // 팀에서 까임 
                    ActorModel removingActorModel = eachActorController.ActorModel;
                    // Unbinding happens after ActorRemovedObjectEvent is raised, so the model is
                    // still bound to its team when the event fires.
                    removingActorModel.UnbindTeamModel();

                    // 프리 혹은 파괴 
                    GameObject actorObject = eachActorController.gameObject;
                    if (eachActorController.ObjectPool.TryFreeObject(actorObject) == false)
                    {
                        // 풀이 관리하지 않는 액터일 경우 강제로 파괴 
                        Destroy(actorObject);
                    }

                    // 삭제 예약 목록에서 지움 
                    _removingObjectIDs.Remove(comparingActorModel.ObjectID);

                    // 삭제 
                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// 총괄 액터 정리시 각각의 액터마다 실행되는 기능을 등록합니다 
        /// </summary>
        protected virtual void _OnRemoveActorController(ActorController removingActorController)
        {
        }
        #endregion

        #region query functions
        /// <summary>
        /// Filter for TryFindAllActorModels; returning true keeps the candidate.
        /// </summary>
        public delegate bool TryValidateCandidateDelegate<T>(T casterActorModel, T candidateActorModel) where T : ActorModel;
        /// <summary>
        /// Scoring callback for TrySortAllActorModels; returning false leaves the candidate out,
        /// and the out score sets its place.
        /// </summary>
        public delegate bool TryGetCandidateScoreDelegate<T>(T casterActorModel, T candidateActorModel, out float outScore) where T : ActorModel;

        /// <summary>
        /// 액터들에 대해하나하나에 대해 기능을 수행합니다 
        /// </summary>
        /// <param name="applyActorController">훑을 기능</param>
        public void ApplyActors(Action<ActorController> applyActorController)
        {
            // The callback walks the live list, so adding an actor inside it changes the list
            // mid-foreach, which List<T> rejects with InvalidOperationException.
            foreach (ActorController eachActorController in _totalActorControllers)
            {
                applyActorController(eachActorController);
            }
        }

        /// <summary>
        /// Controllers whose model is not a T are skipped. The caster is only passed to the filter
        /// and is itself a candidate if it is in the list. When nothing passes, the method returns
        /// false with an empty list, not null.
        /// </summary>
        public bool TryFindAllActorModels<T>(T casterActorModel, out List<T> outActorModels, TryValidateCandidateDelegate<T> tryValidateCandidate) where T : ActorModel
        {
            List<T> actorModels = new List<T>();

            foreach (ActorController eachActorController in _totalActorControllers)
            {
                T eachActorModel = eachActorController.ActorModel as T;
                if(eachActorModel == null)
                {
                    continue;
                }
                if(tryValidateCandidate(casterActorModel, eachActorModel))
                {
                    actorModels.Add(eachActorModel);
                }
            }

            outActorModels = actorModels;
            return outActorModels.Count > 0;
        }

        public bool TrySortAllActorModels<T>(T casterActorModel, out List<KeyValuePair<float, T>> outPairs, TryGetCandidateScoreDelegate<T> tryGetCandidateScore) where T : ActorModel
        {
            List<KeyValuePair<float, T>> candidates = new List<KeyValuePair<float, T>>();

            foreach (ActorController eachActorController in _totalActorControllers)
            {
                T eachActorModel = eachActorController.ActorModel as T;
                if (eachActorModel == null)
                {
                    continue;
                }
                float score;
                if (tryGetCandidateScore(casterActorModel, eachActorModel, out score))
                {
                    candidates.Add(new KeyValuePair<float, T>(score, eachActorModel));
                }
            }

            // Sorts ascending, so scores 3, 1 and 2 come out as 1, 2, 3, with the lowest first.
            // List.Sort is not stable, so equal scores may come out in any order.
            candidates.Sort((KeyValuePair<float, T> lhs, KeyValuePair<float, T> rhs) => {
                return lhs.Key.CompareTo(rhs.Key);
            });

            outPairs = candidates;
            return outPairs.Count > 0;
        }
        

        public IList<ActorController> TotalActorControllers
        {
            get
            {
                // Read-only wrapper over the live list: it cannot change the list, but it shows
                // later adds and removals.
                return _totalActorControllers.AsReadOnly();
            }
        }
        #endregion

        #region
        private List<ActorController> _totalActorControllers = new List<ActorController>();
        /// <summary>
        /// Object IDs waiting for the next removal pass.
        /// </summary>
        private HashSet<string> _removingObjectIDs = new HashSet<string>();


        public virtual void Update()
        {
            // Removals are applied here; a subclass that overrides Update without calling
            // base.Update leaves reserved actors in place.
            _UpdateRemovingObjects();
        }
        #endregion
    }
}
