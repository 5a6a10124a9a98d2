/*
 * Builds and spawns area-of-effect actors. On the first use of an AoE ID, a coroutine looks up its
 * proto in the AoeTable and makes a hidden prototype from the shared template. It then wraps that
 * prototype in an AoePool component and attaches an AoeController. A request for the same ID that
 * comes while a build runs waits frame by frame and reuses the result. AsyncAddAreOfEffect
 * allocates an object from the pool, binds the model, a new effect model and the controller, waits
 * for the EffectManager to add the effect, and only then registers the controller as an actor.
 */
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Pools;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Tables;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Telreto.ProjectD.Framework.Managers
{
    public class AoeManager : ActorManager
    {
        public override bool TryLoadTemplates()
        {
            // The template path comes from AppConfig, and the validator below rejects only a null
            // prefab.
            if(_TryLoadTemplatePrefab(StaticSingleton<AppConfig>.Instance.AreaOfEffectTemplatePath, _OnTryLoadTemplatePrefab) == false)
            {
                return false;
            }

            return true;
        }

        private bool _OnTryLoadTemplatePrefab(GameObject templatePrefab)
        {
            if(templatePrefab == null)
            {
                return false;
            }

            return true;
        }

        #region aoe pool

        /// <summary>
        /// onResult is called only with a finished pool; if the proto lookup or the prototype
        /// creation fails, the ID is cancelled and onResult is never called.
        /// </summary>
        protected IEnumerator _AsyncPrepareAOE(string aoeID, Action<AoePool> onResult)
        {
            AoePool oldAoePool;
            if (_TryGetProtoPool(aoeID, out oldAoePool))
            {
                onResult(oldAoePool);
                yield break;
            }
            // If request B arrives while A builds the same ID, B yields each frame until A's mark
            // clears. The check after the loop then hands B A's pool; if A cancelled instead, B
            // falls through and builds the pool itself.
            while (_IsLoadingProtoPool(aoeID))
            {
                if (_TryGetProtoPool(aoeID, out oldAoePool))
                {
                    onResult(oldAoePool);
                    yield break;
                }
                yield return null;
            }
            if (_TryGetProtoPool(aoeID, out oldAoePool))
            {
                onResult(oldAoePool);
                yield break;
            }
            // No yield follows this mark, so the build completes or cancels within this same
            // coroutine step.
            _StartLoadingProtoPool(aoeID);

            // 테이블에서 aoe 프로토를 얻음 
            AoeTable aoeTable = BehaviourSingleton<TableManager>.Instance.AoeTable;

            AoeProto aoeProto;
            if (aoeTable.TryGetAOEProto(aoeID, out aoeProto) == false)
            {
                _CancelLoadingProtoPool(aoeID);
                yield break;
            }

            // 프리팹 제작

            GameObject newAOEPrefab;

            // fx 객체 생성 
            if (_TryCreateProtoObject(aoeProto.EffectID, out newAOEPrefab) == false)
            {
                _CancelLoadingProtoPool(aoeID);
                yield break;
            }

            // Each pool is a component added to this manager's own GameObject, one per AoE ID.
            AoePool newAoePool = gameObject.AddComponent<AoePool>();
            newAoePool.BindAreaOfEffectProto(aoeProto);
            newAoePool.BindPrefab(newAOEPrefab);

            // The controller is added to the prototype itself and bound to the new pool.
            AoeController newAoeController = newAOEPrefab.AddComponent<AoeController>();
            newAoeController.BindObjectPool(newAoePool);

            _EndLoadingProtoPool(aoeID, newAoePool);

            onResult(newAoePool);
        }
        #endregion

        #region regular asProject
        public UnityEngine.YieldInstruction AsyncAddAreOfEffect(AoeModel aoeModel)
        {
            // Returns the preparing coroutine, which can end before the actor is added, because
            // effect setup and registration run in a separate coroutine.
            return StartCoroutine(_AsyncPrepareAOE(aoeModel.AreaOfEffectID, (AoePool aoePool) =>
            {
                GameObject newAOEObject;
                // If allocation fails, the callback ends with nothing bound or registered.
                if (aoePool.TryAllocObject(aoeModel.AreaOfEffectID, out newAOEObject) == false)
                {
                    return;
                }

                // fx Model에 fx proto 를 복사해 넣기 
                AoeProto aoeProto = aoePool.AoeProto;
                aoeModel.BindAreaOfEffectProto(aoeProto);
                aoeModel.TryPrepare();

                EffectModel newEffectModel = new EffectModel();
                // The effect's object ID comes from the proto's EffectID, and its target is the
                // allocated object's transform.
                newEffectModel.MakeObjectID(aoeProto.EffectID);
                
                newEffectModel.BindTargetTransform(newAOEObject.transform);

                // AoeObject 에 AoeModel 연결
                AoeController newAoeController = newAOEObject.GetComponent<AoeController>();
                // The pooled object's controller is bound again to this stage, pool, manager and
                // models on every allocation.
                newAoeController.BindWorldStageControllable(WorldStageControllable);
                newAoeController.BindObjectPool(aoePool);

                newAoeController.BindActorManager(this);
                newAoeController.BindAreaOfEffectModel(aoeModel);
                newAoeController.BindEffectModel(newEffectModel);

                StartCoroutine(_AsyncAddEffect(newEffectModel, newAoeController));
            }));
        }

        /// <summary>
        /// The controller is registered as an actor only after the EffectManager's add has been
        /// yielded on, so the AoE starts thinking after its effect is added.
        /// </summary>
        private IEnumerator _AsyncAddEffect(EffectModel effectModel, AoeController aoeController)
        {
            EffectManager effectMgr = WorldStageControllable.EffectManager;
            yield return effectMgr.AsyncAddEffect(effectModel);
            _AddActorController(aoeController);
        }
        #endregion
    }
}
