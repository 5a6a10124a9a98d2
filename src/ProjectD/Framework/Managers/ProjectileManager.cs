/*
 * Turns CreateProjectileObjectEvent payloads into live projectiles and relays actor highlight
 * changes to living actor controllers. Each projectile ID gets one ProjectilePool, built by a
 * coroutine that loads the prefab and its view, adds the pool to this manager's GameObject and
 * adds a ProjectileController to the prefab. Concurrent requests for the same ID wait for that
 * load instead of starting another. Once a pool exists, an object is allocated and its view and
 * controller are bound to the model, and the controller is added to the manager. The list of
 * highlighted source IDs decides each new projectile's render layer.
 */
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Pools;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Views;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Telreto.ProjectD.Framework.Managers
{
    public class ProjectileManager : ActorManager
    {
        //====================================================================================================
        // 변수
        //====================================================================================================
        private List<string> _highlightCharIDs = new List<string>();


        //====================================================================================================
        // 메소드
        //====================================================================================================
        public ProjectileManager() : base()
        {
            // do nothing
        }

        protected override string _OnRepresent()
        {
            // Joining an empty array yields an empty string, so this manager reports no details.
            return string.Join("\n", new string[]
            {
            });
        }

        protected override void _RegisterEvents()
        {
            // Each registration here is matched in _UnregisterEvents with the same handler.
            ObjectEventManager.RegisterEvent<CreateProjectileObjectEvent>(_OnGenerateProjectile);
            ObjectEventManager.RegisterEvent<ActorHighlightEvent>(_OnActorHighlighted);
            ObjectEventManager.RegisterEvent<ActorUnhighlightEvent>(_OnActorUnhighlighted);
        }

        protected override void _UnregisterEvents()
        {
            ObjectEventManager.UnregisterEvent<CreateProjectileObjectEvent>(_OnGenerateProjectile);
            ObjectEventManager.UnregisterEvent<ActorHighlightEvent>(_OnActorHighlighted);
            ObjectEventManager.UnregisterEvent<ActorUnhighlightEvent>(_OnActorUnhighlighted);
        }

        private void _TransmitEventToTotalActorControllers(ObjectEvent eventBase)
        {
            // Dead actors are skipped, so only living controllers receive the event.
            foreach (var actorController in TotalActorControllers)
            {
                if (actorController.ActorModel.IsAlive == false)
                {
                    continue;
                }

                // 유닛 컨트롤러를 기반으로 구독자에게 전파한다.
                actorController.TransmitEvent(eventBase);
            }
        }

        private void _OnActorHighlighted(ActorHighlightEvent ev)
        {
            // Recording the source ID before relaying lets projectiles spawned afterwards start on
            // the highlight layer; an ID already in the list is not added again.
            if (_highlightCharIDs.Contains(ev.ObjectID) == false)
            {
                _highlightCharIDs.Add(ev.ObjectID);
            }

            // 하이라이팅 이벤트는 전단계에 모두 전파한다.
            _TransmitEventToTotalActorControllers(ev);
        }

        private void _OnActorUnhighlighted(ActorUnhighlightEvent ev)
        {
            // Removing the ID makes later projectiles from that source use the Default layer;
            // projectiles already spawned keep their layer as far as this list is concerned.
            if (_highlightCharIDs.Contains(ev.ObjectID))
            {
                _highlightCharIDs.Remove(ev.ObjectID);
            }

            // 하이라이팅 해제 이벤트는 전단계에 모두 전파한다.
            _TransmitEventToTotalActorControllers(ev);
        }

        private void _OnGenerateProjectile(CreateProjectileObjectEvent ev)
        {
            ProjectileModel projectileModel = ev.ProjectileModel;
            // The coroutine handle is not kept, so creation completes in later frames.
            AsyncAddProjectile(projectileModel);
        }

        public override bool TryLoadTemplates()
        {
            if (!_TryLoadTemplatePrefab(StaticSingleton<AppConfig>.Instance.ProjectileTemplatePath, _OnTryLoadTemplatePrefab))
            {
                return false;
            }

            return true;
        }

        private bool _OnTryLoadTemplatePrefab(GameObject templatePrefab)
        {
            // The template is accepted only if it carries a ProjectileView component.
            ProjectileView projectileView = templatePrefab.GetComponent<ProjectileView>();
            if (projectileView == null)
            {
                return false;
            }

            return true;
        }

        protected IEnumerator _AsyncPrepareProjectile(ProjectileModel projectileModel, Action<ProjectilePool> onResult)
        {
            #region Download Objects Part
            string projectileID = projectileModel.ProjectileID;
            ProjectilePool oldProjectilePool;
            // Fast path when a pool for this ID already exists.
            if (_TryGetProtoPool(projectileID, out oldProjectilePool))
            {
                onResult(oldProjectilePool);
                yield break;
            }

            // While another coroutine is loading this ID, this one polls once per frame until the
            // pool appears. It checks once more after loading stops, because a cancelled load
            // leaves no pool, and then starts its own load.
            while (_IsLoadingProtoPool(projectileID))
            {
                if (_TryGetProtoPool(projectileID, out oldProjectilePool))
                {
                    onResult(oldProjectilePool);
                    yield break;
                }

                yield return null;
            }

            if (_TryGetProtoPool(projectileID, out oldProjectilePool))
            {
                onResult(oldProjectilePool);
                yield break;
            }

            // Marking the ID as loading before any yield makes later requests for the same ID wait
            // in the loop above.
            _StartLoadingProtoPool(projectileID);

            ProjectileProto foundProjectileProto = projectileModel.ProjectileProto;
            GameObject newProjectilePrefab;
            if (!_TryCreateProtoObject(foundProjectileProto.ProjectileID, out newProjectilePrefab))
            {
                // On failure the loading mark is cleared so waiters stop waiting. onResult is
                // never called, so the requested projectile is not spawned.
                _CancelLoadingProtoPool(projectileID);
                yield break;
            }

            // 비동기 로드 및 대상 객체의 필요한 정보로만 초기화
            ProjectileView newProjectileView = newProjectilePrefab.GetComponent<ProjectileView>();
            newProjectileView.BindProjectileProto(foundProjectileProto);
            yield return StartCoroutine(newProjectileView.AsyncLoad());

            // The pool is added as a component on the manager's GameObject, one per projectile ID.
            ProjectilePool newProjectilePool = gameObject.AddComponent<ProjectilePool>();
            newProjectilePool.BindProjectileProto(foundProjectileProto);
            newProjectilePool.BindPrefab(newProjectilePrefab);
            
            // AsyncAddProjectile later reads ProjectileView and ProjectileController from
            // allocated objects with GetComponent, so both are set up on the prefab here.
            ProjectileController newProjectileController = newProjectilePrefab.AddComponent<ProjectileController>();
            newProjectileController.BindProjectilePool(newProjectilePool);
            newProjectileController.BindProjectileProto(foundProjectileProto);

            // Registering the pool ends the loading state, and waiting coroutines pick it up on
            // their next poll.
            _EndLoadingProtoPool(projectileID, newProjectilePool);

            onResult(newProjectilePool);
            #endregion
        }

        public YieldInstruction AsyncAddProjectile(ProjectileModel projectileModel)
        {
            // Returns the coroutine so a caller can yield until the projectile is prepared and
            // spawned.
            return StartCoroutine(_AsyncPrepareProjectile(projectileModel, projectilePool =>
            {
                #region Institiate Object Part
                GameObject newProjectileObject;
                // A failed allocation silently drops this projectile.
                if (!projectilePool.TryAllocObject(projectileModel.ObjectID, out newProjectileObject))
                {
                    return; // 투사체는 실패하면 넘어간다. (제거해도 무관하다)
                }

                ProjectileProto projectileProto = projectileModel.ProjectileProto;
                ProjectileView projectileView = newProjectileObject.GetComponent<ProjectileView>();
                projectileView.BindProjectileProto(projectileProto);
                projectileView.BindProjectileModel(projectileModel);
                // The layer reflects whether the firing object is highlighted at spawn time.
                if (_highlightCharIDs.Contains(projectileModel.SourceObjectID))
                {
                    projectileView.ChangeLayer(
                        projectileView.transform, "CharacterHighlight", true);
                }
                else
                {
                    projectileView.ChangeLayer(
                        projectileView.transform, "Default", true);
                }

                ProjectileController projectileController = newProjectileObject.GetComponent<ProjectileController>();
                projectileController.BindWorldStageControllable(WorldStageControllable);
                projectileController.BindProjectileProto(projectileProto);
                projectileController.BindProjectileModel(projectileModel);
                projectileController.BindProjectileView(projectileView);
                projectileController.BindProjectilePool(projectilePool);
                // Registration comes last, after the controller is bound to the stage, proto,
                // model, view and pool.
                _AddActorController(projectileController);
                #endregion
            }));
        }
    }
}
