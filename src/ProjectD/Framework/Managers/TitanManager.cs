/*
 * Loads titan prototypes into pools and places titan instances in the world. _AsyncPrepareTitan
 * keeps one pool per titan ID. It reuses a pool that already exists, or waits while another
 * coroutine loads the same ID. Otherwise it looks up the prototype in the titan table, creates its
 * prefab, loads its view and wraps it in a TitanPool. The AsyncAddTitan overloads take an object
 * from that pool, parent it under a root registered through AddWorldTitanRoot, bind prototype,
 * model, view, controller and pool together, and register the controller as an actor.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace Telreto.ProjectD.Framework.Managers {
    using Configs;
    using Models;

    using Protos;

    using Pools;

    using Managers;

    using Controllers;

    using Tables;

    using Views;

    public class TitanManager : ActorManager {
        /// <summary>
        /// Maps a parent layer name to the transform under which titans of that layer are placed.
        /// </summary>
        Dictionary<string, Transform> _worldTitanRootDict = new Dictionary<string, Transform>();

        public override bool TryLoadTemplates () {
            if (!_TryLoadTemplatePrefab (StaticSingleton<AppConfig>.Instance.TitanTemplatePath,
                    _OnTryLoadTemplatePrefab)) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Rejects a titan template that has no TitanView component.
        /// </summary>
        bool _OnTryLoadTemplatePrefab (GameObject templatePrefab) {
            if (templatePrefab.GetComponent<TitanView> () == null) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Replaces any root already registered under the same name instead of letting Add throw.
        /// </summary>
        public void AddWorldTitanRoot (string name, Transform rootTransform) {
            if (_worldTitanRootDict.ContainsKey (name)) {
                _worldTitanRootDict.Remove (name);
            }
            _worldTitanRootDict.Add (name, rootTransform);
        }


        /// <summary>
        /// On every failure path the loading mark is cancelled and onResult is never called, so a
        /// caller's callback simply doesn't run.
        /// </summary>
        protected IEnumerator _AsyncPrepareTitan(string titanID, System.Action<TitanPool> onResult) {
            TitanPool oldTitanPool;
            if (_TryGetProtoPool (titanID, out oldTitanPool)) {
                if (onResult != null) {
                    onResult (oldTitanPool);
                }
                yield break;
            }

            // Another coroutine is loading this ID; check each frame and take its pool as soon as
            // it appears.
            while (_IsLoadingProtoPool(titanID)) {
                if (_TryGetProtoPool (titanID, out oldTitanPool)) {
                    if (onResult != null) {
                        onResult (oldTitanPool);
                    }
                    yield break;
                }
                yield return null;
            }

            //다른 행동허기전에 비어있는 상태를 기준으로 로딩중요부를 걸자
            if (_TryGetProtoPool (titanID, out oldTitanPool)) {
                if (onResult != null) {
                    onResult (oldTitanPool);
                }
                yield break;
            }

            // The ID is marked as loading before this coroutine's first yield, so concurrent calls
            // for the same ID wait in the loop above instead of loading twice.
            _StartLoadingProtoPool (titanID);

            TitanTable titanTable = BehaviourSingleton<TableManager>.Instance.TitanTable;
            TitanProto foundTitanProto;
            if (!titanTable.TryGetTitanProto (titanID, out foundTitanProto)) {
                _CancelLoadingProtoPool (titanID);
                yield break;
            }

            GameObject newTitanPrefab;

			if (!_TryCreateProtoObject (foundTitanProto.TitanID, out newTitanPrefab)) {
                _CancelLoadingProtoPool (titanID);
                yield break;
            }

            TitanView newTitanView = newTitanPrefab.GetComponent<TitanView> ();
            newTitanView.BindTitanProto (foundTitanProto);
            // The view finishes its own asynchronous load before any pool is built around it.
            yield return StartCoroutine (newTitanView.AsyncLoad ());

            // The pool lives as a component on this manager's GameObject, while the controller
            // goes on the prefab itself.
            TitanPool newTitanPool = gameObject.AddComponent<TitanPool> ();
            newTitanPool.BindTitanProto (foundTitanProto);
            newTitanPool.BindPrefab (newTitanPrefab);
            TitanController newTitanController = newTitanPrefab.AddComponent<TitanController>();
            newTitanController.BindTitanPool (newTitanPool);
            newTitanController.BindTitanProto (foundTitanProto);

            // Ends the loading mark set by _StartLoadingProtoPool and hands over the finished
            // pool.
            _EndLoadingProtoPool (titanID, newTitanPool);

            if (onResult != null) {
                onResult (newTitanPool);
            }
        }

        /// <summary>
        /// Returns the running coroutine so callers can yield on it. No titan is added if the pool
        /// can't be prepared or no object can be allocated for the model's ObjectID.
        /// </summary>
        public YieldInstruction AsyncAddTitan(TitanModel titanModel) {
            return StartCoroutine(_AsyncPrepareTitan(titanModel.TitanID, delegate(TitanPool titanPool) {
                GameObject newTitanObject;
                if (!titanPool.TryAllocObject (titanModel.ObjectID, out newTitanObject)) {
                    return;
                }

                TitanProto titanProto = titanPool.TitanProto;

                // Assigning transform.parent keeps the world transform, so localScale is saved and
                // restored to keep the object's own scale under the new root; its position is then
                // set to the prototype's InitPos.
                if (_worldTitanRootDict.ContainsKey (titanProto.ParentLayerName)) {
                    Vector3 savedScale = newTitanObject.transform.localScale;
                    newTitanObject.transform.parent = _worldTitanRootDict [titanProto.ParentLayerName];
                    newTitanObject.transform.localScale = savedScale;
                    newTitanObject.transform.localPosition = titanProto.InitPos;
                } else if (!string.IsNullOrEmpty (titanProto.ParentLayerName)) {
                }


                titanModel.BindTitanProto (titanProto);

                TitanView newTitanView = newTitanObject.GetComponent<TitanView> ();
                newTitanView.BindTitanProto (titanProto);
                newTitanView.BindTitanModel (titanModel);

                TitanController newTitanController = newTitanObject.GetComponent<TitanController> ();
                newTitanController.BindWorldStageControllable (WorldStageControllable);
                newTitanController.BindTitanProto (titanProto);
                newTitanController.BindTitanModel (titanModel);
                newTitanController.BindTitanView (newTitanView);
                newTitanController.BindTitanPool (titanPool);

                // The controller is registered last, after every binding is in place.
                _AddActorController (newTitanController);
            }));
        }

        /// <summary>
        /// Behaves like the other overload, except that the model's StateID is set to initState
        /// after all the bindings and before the controller is registered.
        /// </summary>
        public YieldInstruction AsyncAddTitan(TitanModel titanModel, string initState) {
            return StartCoroutine(_AsyncPrepareTitan(titanModel.TitanID, delegate(TitanPool titanPool) {
                GameObject newTitanObject;
                if (!titanPool.TryAllocObject (titanModel.ObjectID, out newTitanObject)) {
                    return;
                }

                TitanProto titanProto = titanPool.TitanProto;

                if (_worldTitanRootDict.ContainsKey (titanProto.ParentLayerName)) {
                    Vector3 savedScale = newTitanObject.transform.localScale;
                    newTitanObject.transform.parent = _worldTitanRootDict [titanProto.ParentLayerName];
                    newTitanObject.transform.localScale = savedScale;
                    newTitanObject.transform.localPosition = titanProto.InitPos;
                } else if (!string.IsNullOrEmpty (titanProto.ParentLayerName)) {
                }


                titanModel.BindTitanProto (titanProto);

                TitanView newTitanView = newTitanObject.GetComponent<TitanView> ();
                newTitanView.BindTitanProto (titanProto);
                newTitanView.BindTitanModel (titanModel);

                TitanController newTitanController = newTitanObject.GetComponent<TitanController> ();
                newTitanController.BindWorldStageControllable (WorldStageControllable);
                newTitanController.BindTitanProto (titanProto);
                newTitanController.BindTitanModel (titanModel);
                newTitanController.BindTitanView (newTitanView);
                newTitanController.BindTitanPool (titanPool);

                titanModel.StateID = initState;

                _AddActorController (newTitanController);
            }));
        }

        /// <summary>
        /// Prepares the pool for a titan ID without placing any titan.
        /// </summary>
        public YieldInstruction AsyncLoadTitanPool(string titanID) {
            return StartCoroutine(_AsyncPrepareTitan(titanID, null));
        }

    }

}
