/*
 * Turns a character's death into pickups: a coin drop, a lucky-coin drop and a staggered burst of
 * item drops around the death position. Each drop becomes a DropModel passed to AsyncAddDrop. That
 * method gets or builds one DropPool per drop ID through a coroutine, takes an object from the
 * pool and wires its view and controller. It then registers the controller and raises
 * DropAddedObjectEvent. Loading flags on the base class let concurrent requests for the same drop
 * ID wait for a single load instead of building duplicate pools.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Controllers;

using Telreto.ProjectD.Framework.Pools;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Views;

namespace Telreto.ProjectD.Framework.Managers
{
    public class DropManager : ActorManager
    {

        public DropManager() : base() {}

        protected override void _RegisterEvents()
        {
            ObjectEventManager.RegisterEvent<CharacterDiedObjectEvent>(_OnCharacterDied);
        }

        protected override void _UnregisterEvents()
        {
            ObjectEventManager.UnregisterEvent<CharacterDiedObjectEvent>(_OnCharacterDied);
        }

        /// <summary>
        /// Money drops are made only for positive amounts. A null item list ends the handler after
        /// the coin drops have been started.
        /// </summary>
        protected void _OnCharacterDied(CharacterDiedObjectEvent charEvent)
        {
            int possessedMoney = charEvent.CharacterModel.PossessedMoney;
            int luckyMoney = charEvent.CharacterModel.LuckyMoney;
            List<string> possessedItems = charEvent.CharacterModel.PossessedItems;
            Vector3 dropPos = charEvent.CharacterModel.CurrentPosition;

            if (possessedMoney > 0)
            {
                _TryMakeCoinDrop(possessedMoney, dropPos);
            }

            if (luckyMoney > 0)
            {
                _TryMakeLuckyCoinDrop(luckyMoney, dropPos);
            }

            if (possessedItems == null)
            {
                return;
            }

            // Items are spawned over several frames by a coroutine on this manager, not all at
            // once.
            StartCoroutine(_AsyncMakeItemDrop(possessedItems, dropPos));
        }

        /// <summary>
        /// The coin drop proto is looked up by amount. When the table has none for that amount, no
        /// drop is made. Only regular coins set ShowAmountBalloon.
        /// </summary>
        private bool _TryMakeCoinDrop(int coinAmount, Vector3 dropPos)
        {
            DropTable dropTable = BehaviourSingleton<TableManager>.Instance.DropTable;
            CoinDropProto coinDropProto;
            if (!dropTable.TryGetCoinDropProto(coinAmount, out coinDropProto))
            {
                return false;
            }

            DropModel dropModel = new DropModel();
            dropModel.MakeObjectID();
            dropModel.BindDropProto(coinDropProto);
            dropModel.SetAmount(coinAmount);
            dropModel.SetCurrentPosition(dropPos);
            dropModel.ShowAmountBalloon = true;
            AsyncAddDrop(dropModel);

            return true;
        }

        /// <summary>
        /// Works like _TryMakeCoinDrop but uses the lucky-coin table lookup and leaves
        /// ShowAmountBalloon unset.
        /// </summary>
        private bool _TryMakeLuckyCoinDrop(int coinAmount, Vector3 dropPos)
        {
            DropTable dropTable = BehaviourSingleton<TableManager>.Instance.DropTable;
            CoinDropProto coinDropProto;
            if (!dropTable.TryGetLuckyCoinDropProto(coinAmount, out coinDropProto))
            {
                return false;
            }

            DropModel dropModel = new DropModel();
            dropModel.MakeObjectID();
            dropModel.BindDropProto(coinDropProto);
            dropModel.SetAmount(coinAmount);
            dropModel.SetCurrentPosition(dropPos);
            AsyncAddDrop(dropModel);

            return true;
        }

        /// <summary>
        /// Makes one drop per list entry. Each drop is offset by up to one unit in x and y from the
        /// center, and the next one waits a random 0.1 to 0.25 seconds.
        /// </summary>
        private IEnumerator _AsyncMakeItemDrop(List<string> items, Vector3 centerPos)
        {
            foreach (string item in items)
            {
                float delay = Random.Range(0.1f, 0.25f);

                Vector3 randPos = centerPos;
                randPos.x += Random.Range(-1f, 1f);
                randPos.y += Random.Range(-1f, 1f);
                _TryMakeItemDrop(randPos);
                yield return new WaitForSeconds(delay);
            }
        }

        /// <summary>
        /// The item proto comes from the table alone, with no argument. The amount is fixed at 1.
        /// </summary>
        private bool _TryMakeItemDrop(Vector3 dropPos)
        {
            DropTable dropTable = BehaviourSingleton<TableManager>.Instance.DropTable;
            ItemDropProto itemDropProto;
            if (!dropTable.TryGetItemProto(out itemDropProto))
            {
                return false;
            }

            DropModel dropModel = new DropModel();
            dropModel.BindDropProto(itemDropProto);
            dropModel.MakeObjectID();
            dropModel.SetAmount(1);
            dropModel.SetCurrentPosition(dropPos);
            AsyncAddDrop(dropModel);

            return true;
        }

        /// <summary>
        /// Fails when the configured template path cannot be loaded or its prefab has no DropView
        /// component.
        /// </summary>
        public override bool TryLoadTemplates()
        {
            if (!_TryLoadTemplatePrefab(StaticSingleton<AppConfig>.Instance.DropTemplatePath, _OnTryLoadTemplatePrefab))
            {
                return false;
            }
            return true;
        }

        private bool _OnTryLoadTemplatePrefab(GameObject templatePrefab)
        {
            if (templatePrefab.GetComponent<DropView>() == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Asks the resource manager to cache every drop prefab path listed in the drop table, and
        /// always reports success.
        /// </summary>
        public bool TryPreloadDropPrefabs()
        {
            DropTable dropTable = BehaviourSingleton<TableManager>.Instance.DropTable;
            ResourceManager resourceManager = BehaviourSingleton<ResourceManager>.Instance;
            List<string> dropPrefabPathList = dropTable.GetDropPrefabs();
            foreach(string path in dropPrefabPathList)
            {
                resourceManager.CachePrefab(path);
            }
            return true;
        }

        /// <summary>
        /// Delivers the DropPool for a proto's drop ID through onResult. An existing pool is
        /// returned at once. If another coroutine is loading the same ID, this one polls each frame
        /// until that load ends. Otherwise it builds the pool itself. When prefab creation fails,
        /// onResult is never called.
        /// </summary>
        protected IEnumerator _AsyncPrepareDrop(DropProto dropProto, System.Action<DropPool> onResult)
        {
            string dropID = dropProto.DropID;

            DropPool outPool;
            if (_TryGetProtoPool<DropPool>(dropID, out outPool))
            {
                onResult(outPool);
                yield break;
            }

            // wait until other's loads done.
            while (_IsLoadingProtoPool(dropID))
            {
                if (_TryGetProtoPool<DropPool>(dropID, out outPool))
                {
                    onResult(outPool);
                    yield break;
                }
                yield return null;
            }

            // fetch again
            if (_TryGetProtoPool<DropPool>(dropID, out outPool))
            {
                onResult(outPool);
                yield break;
            }

            // Marks the ID as loading before the first yield, so any request arriving while this
            // one is suspended waits instead of loading again.
            _StartLoadingProtoPool(dropID);

            GameObject dropPrefab;
            if (!_TryCreateProtoObject(dropProto.DropID, out dropPrefab))
            {
                // Clears the loading mark so waiting coroutines stop polling and try the load
                // themselves.
                _CancelLoadingProtoPool(dropID);
                yield break;
            }

            DropView dropView = dropPrefab.GetComponent<DropView>();
            dropView.BindDropProto(dropProto);
            yield return StartCoroutine(dropView.AsyncLoad());

            // The pool is added as a component on this manager's own GameObject.
            DropPool dropPool = gameObject.AddComponent<DropPool>();
            dropPool.BindDropProto(dropProto);
            dropPool.BindPrefab(dropPrefab);

            // The controller is attached to the prefab itself. AsyncAddDrop later fetches DropView
            // and DropController from each allocated object with GetComponent.
            DropController dropController = dropPrefab.AddComponent<DropController>();
            dropController.BindDropPool(dropPool);
            dropController.BindDropProto(dropProto);

            // Registers the pool and clears the loading mark before the callback, so waiters see
            // the finished pool.
            _EndLoadingProtoPool(dropID, dropPool);
            onResult(dropPool);
        }

        /// <summary>
        /// Returns the coroutine so a caller can yield on it. If the pool cannot be built or cannot
        /// allocate an object, nothing is added and no event is raised.
        /// </summary>
        public YieldInstruction AsyncAddDrop(DropModel dropModel)
        {
            return StartCoroutine(_AsyncPrepareDrop(dropModel.DropProto, (dropPool) =>
            {
                GameObject dropObject;
                if (!dropPool.TryAllocObject(dropModel.ObjectID, out dropObject))
                {
                    return;
                }

                DropProto dropProto = dropPool.DropProto;
                // Binds the model to the pool's proto so the model, view and controller all share
                // one proto instance.
                dropModel.BindDropProto(dropProto);

                DropView dropView = dropObject.GetComponent<DropView>();
                dropView.BindDropProto(dropProto);
                dropView.BindDropModel(dropModel);

                DropController dropController = dropObject.GetComponent<DropController>();
                dropController.BindWorldStageControllable(WorldStageControllable);
                dropController.BindDropProto(dropProto);
                dropController.BindDropModel(dropModel);
                dropController.BindDropView(dropView);
                dropController.BindDropPool(dropPool);
                // The controller is registered with the base manager before DropAddedObjectEvent
                // fires, so event listeners can already find it.
                _AddActorController(dropController);

                ObjectEventManager.RaiseEvent(new DropAddedObjectEvent(dropModel));
            }));
        }
    }
}
