/*
 * Spawns pooled money drops and credits the player when a runner collects them. Start loads a
 * money template into an ObjectPool, and an enemy death spawns one coin through MakeDropMoney.
 * Each spawned DropController is tracked in a list that Update scans every frame, returning
 * flagged drops to the pool. The stored sorting layer name is applied both to drops that already
 * exist and to ones allocated later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Pools;
using Telreto.ProjectD.Content.Controllers;
using Telreto.ProjectD.Content.Events;
using Telreto.ProjectD.Content.Singletons;

namespace Telreto.ProjectD.Content.Managers
{
    public class DropManager : BaseManager
    {
        /// <summary>
        /// Holds every allocated drop until Update sees it flagged for removal and frees it.
        /// </summary>
        private List<DropController> _moneyCtrls = new List<DropController>();

        private ObjectPool _moneyPool;

        /// <summary>
        /// Kept so drops allocated after SetSortingLayerName get the same layer; stays null until
        /// that method is called.
        /// </summary>
        private string _currentSortingLayerName;

        protected override IEnumerator _OnStart(Action<StartState> onResult)
        {
            // A missing template reports FAILED, so no drops can be made through this manager.
            if (false == _TryPrepareObjectPool())
            {
                onResult(StartState.FAILED);
                yield break;
            }
            onResult(StartState.SUCCEEDED);
        }

        protected override void _RegisterEvents()
        {
            ObjectEventManager.RegisterEvent<EnemyDiedObjectEvent>(_OnEnemyDied);
        }

        protected override void _UnregisterEvents()
        {
            ObjectEventManager.UnregisterEvent<EnemyDiedObjectEvent>(_OnEnemyDied);
        }

        /// <summary>One coin where the enemy died, thrown ahead at the team's speed.</summary>
        private void _OnEnemyDied(EnemyDiedObjectEvent e)
        {
            MakeDropMoney(1, e.Position, StaticSingleton<InGameStatistics>.Instance.RunnerTeamSpeed);
        }

        public void SetSortingLayerName(string sortingLayerName)
        {
            _currentSortingLayerName = sortingLayerName;
            // Only drops that exist now are updated here; later ones pick up the name in
            // _MakeMoney.
            foreach (var eachCtrl in _moneyCtrls)
            {
                var sortingLayerSetter = eachCtrl.GetComponent<SortingLayerSetter>();
                if (null != sortingLayerSetter)
                {
                    sortingLayerSetter.SortingLayerName = _currentSortingLayerName;
                }
            }
        }
        private bool _TryPrepareObjectPool()
        {
            // The null check keeps repeated calls from adding a second ObjectPool component.
            if(null == _moneyPool)
            {
                _moneyPool = gameObject.AddComponent<ObjectPool>();
                GameObject moneyTemplatePrefab;
                if(false == BehaviourSingleton<ResourceManager>.Instance.TryLoadPrefab("RunGame/Templates/MoneyTemplate", out moneyTemplatePrefab))
                {
                    return false;
                }
                _moneyPool.BindPrefab(moneyTemplatePrefab);
                // Creates ten instances up front.
                _moneyPool.PreloadObjects(10);
            }
            return true;
        }
        public void MakeDropMoney(int money, Vector3 dropPos, float speed)
        {
            // Spawns one drop per unit, so money of 3 gives three drops at the same position; zero
            // or a negative value spawns nothing.
            for(int i = 0; i < money; ++i)
            {
                var dropCtrl = _MakeMoney();
                // A failed allocation is skipped, so fewer drops than requested can appear.
                if(null != dropCtrl)
                {
                    dropCtrl.StartDropMoney(dropPos, speed, 5, false);
                }

            }
        }
        DropController _MakeMoney()
        {
            if(null == _moneyPool)
            {
                return null;
            }
            GameObject newMoney = null;
            if(false == _moneyPool.TryAllocObject("money", out newMoney))
            {
                return null;
            }

            // Adds a controller when the pooled object lacks one, so callers always get one back.
            var dropCtrl = newMoney.GetComponent<DropController>();
            if(null == dropCtrl)
            {
                dropCtrl = newMoney.AddComponent<DropController>();
            }
            // Registering here is what lets Update later free the object and credit its money.
            _moneyCtrls.Add(dropCtrl);
            var sortingLayerSetter = dropCtrl.GetComponent<SortingLayerSetter>();
            if (null != sortingLayerSetter)
            {
                sortingLayerSetter.SortingLayerName = _currentSortingLayerName;
            }
            return dropCtrl;
        }
        private void Update()
        {
            // One pass credits and frees every flagged drop and removes it from the list.
            _moneyCtrls.RemoveAll(eachCtrl =>
            {
                if (eachCtrl.WaitForRemove)
                {
                    // Money counts only when a runner took the drop; other removals just return
                    // the object to the pool.
                    if(eachCtrl.RemovedByRunner)
                    {
                        StaticSingleton<InGameStatistics>.Instance.AddMoney(eachCtrl.Money);
                    }

                    _moneyPool.FreeObject(eachCtrl.gameObject);
                    return true;
                }
                return false;
            });
        }
    }
}
