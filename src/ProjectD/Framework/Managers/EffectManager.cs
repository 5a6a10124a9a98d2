/*
 * Spawns visual effects in response to object events, either at a world position or attached to a
 * character's transform. Each request builds an EffectModel and passes it to AsyncAddEffect, whose
 * coroutine finds or builds one EffectPool per effect ID, allocates an object from it, wires
 * proto, model, view and pool into its EffectView and EffectController, and registers that
 * controller with the base manager. The base class's loading bookkeeping makes concurrent requests
 * for one ID wait instead of loading twice. Highlight events are forwarded to the registered
 * controllers.
 */
using System.Collections.Generic;

using UnityEngine;
using System.Collections;

using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Pools;
using Telreto.ProjectD.Framework.Views;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Controllers;

namespace Telreto.ProjectD.Framework.Managers
{
  public class EffectManager : ActorManager
  {
    #region Behaviour methods

    protected override string _OnRepresent()
    {
      return string.Join("\n", new string[] { });
    }

    #endregion
    #region Event

    /// <summary>
    /// _UnregisterEvents mirrors this list handler for handler, so any event added here needs a
    /// matching unregister line there.
    /// </summary>
    protected override void _RegisterEvents()
    {
      // global
      ObjectEventManager.RegisterEvent<CreateEffectObjectEvent>(_OnCreateEffect);

      // actor effect.
      ObjectEventManager.RegisterEvent<CreateActorEffectObjectEvent>(_OnCreateActorEffectObjectEvent);
      ObjectEventManager.RegisterEvent<DropAddedObjectEvent>(_OnDropAdded);
      ObjectEventManager.RegisterEvent<ActorHighlightEvent>(_OnActorHighlighted);
      ObjectEventManager.RegisterEvent<ActorUnhighlightEvent>(_OnActorUnhighlighted);
    }

    protected override void _UnregisterEvents()
    {
      // global
      ObjectEventManager.UnregisterEvent<CreateEffectObjectEvent>(_OnCreateEffect);

      // actor effect.
      ObjectEventManager.UnregisterEvent<CreateActorEffectObjectEvent>(_OnCreateActorEffectObjectEvent);
      ObjectEventManager.UnregisterEvent<DropAddedObjectEvent>(_OnDropAdded);
      ObjectEventManager.UnregisterEvent<ActorHighlightEvent>(_OnActorHighlighted);
      ObjectEventManager.UnregisterEvent<ActorUnhighlightEvent>(_OnActorUnhighlighted);
    }

    protected void _OnDropAdded(DropAddedObjectEvent dropEvent)
    {
    }

    /// <summary>
    /// Builds a free-standing effect from the event's position and direction; the looping duration
    /// is overridden only when LoopingDurationModify is set, otherwise the model keeps its own
    /// default.
    /// </summary>
    protected void _OnCreateEffect(CreateEffectObjectEvent ev)
    {
      var effectModel = new EffectModel();
      effectModel.MakeObjectID(ev.EffectID);
      effectModel.SetCurrentPosition(ev.Position);
      effectModel.InitFrontDirection(ev.Direction);

      if (ev.LoopingDurationModify)
      {
        effectModel.SetLoopingDuration(ev.LoopingDuration);
      }

      AsyncAddEffect(effectModel);
    }

    /// <summary>
    /// Attaches an effect to a character: the model takes the character's object ID, transform,
    /// facing and current highlight state. If the ID does not resolve to a character controller,
    /// the event is dropped without any effect being created.
    /// </summary>
    protected void _OnCreateActorEffectObjectEvent(CreateActorEffectObjectEvent ev)
    {
      var effectID = ev.EffectID;
      var actorObjectID = ev.ObjectID;

      // WorldStageControllable.CharacterManager를 WorldStageControllable.ActorManager로 변경해도 상관없긴 한데,
      // Controller간 참조 강결합을 허용하진 않으니 일단은 놔두자.
      var characterManager = WorldStageControllable.CharacterManager;
      CharacterController characterActor;
      var characterExists = characterManager.TryGetCtrl(actorObjectID, out characterActor);
      if (characterExists)
      {
        var effectModel = new EffectModel();
        effectModel.MakeObjectID(effectID);
        effectModel.BindActorObjectID(actorObjectID);
        effectModel.BindTargetTransform(characterActor.transform);
        effectModel.InitFrontDirection(characterActor.CharacterModel.FrontDirection);
        // Seeds the highlight state for an effect created while its actor is already highlighted;
        // later changes reach the effect only through the forwarded highlight events.
        effectModel.IsActorHighlight = characterActor.Highlighted;

        if (ev.LoopingDurationModify)
        {
          effectModel.SetLoopingDuration(ev.LoopingDuration);
        }

        AsyncAddEffect(effectModel);
      }
    }

    /// <summary>
    /// Forwards to every registered controller, not just those bound to the highlighted actor; any
    /// filtering is left to each controller's TransmitEvent.
    /// </summary>
    protected void _OnActorHighlighted(ActorHighlightEvent ev)
    {
      _TransmitEventToTotalActorControllers(ev);
    }

    protected void _OnActorUnhighlighted(ActorUnhighlightEvent ev)
    {
      _TransmitEventToTotalActorControllers(ev);
    }

    /// <summary>
    /// Sends the event to each controller whose model ObjectID equals objID; several may match, and
    /// when none does nothing happens.
    /// </summary>
    private void _TransmitEventToSingleActorController(string objID, ObjectEvent eventBase)
    {
      foreach (var actorController in this.TotalActorControllers)
      {
        if (actorController.ActorModel.ObjectID == objID)
        {
          actorController.TransmitEvent(eventBase);
        }
      }
    }

    private void _TransmitEventToTotalActorControllers(ObjectEvent eventBase)
    {
      foreach (var actorController in this.TotalActorControllers)
      {
        actorController.TransmitEvent(eventBase);
      }
    }

    /// <summary>
    /// Both overloads only queue the effect and return true at once; the result says nothing about
    /// whether loading or allocation later succeeds in the coroutine.
    /// </summary>
    private bool _TryMakeEffect(string effectID, Vector3 effectPos)
    {
      var effectModel = new EffectModel();
      effectModel.MakeObjectID(effectID);
      effectModel.SetCurrentPosition(effectPos);

      AsyncAddEffect(effectModel);

      return true;
    }

    private bool _TryMakeEffect(string effectID, Vector3 effectPos, Vector3 direction)
    {
      var effectModel = new EffectModel();
      effectModel.MakeObjectID(effectID);
      effectModel.SetCurrentPosition(effectPos);
      effectModel.InitFrontDirection(direction);

      AsyncAddEffect(effectModel);

      return true;
    }

    #endregion
    #region ActorManager implements

    /// <summary>
    /// Fails when the base loader cannot load the configured template or _OnTryLoadTemplatePrefab
    /// rejects it.
    /// </summary>
    public override bool TryLoadTemplates()
    {
      if (!_TryLoadTemplatePrefab(StaticSingleton<AppConfig>.Instance.EffectTemplatePath,
        _OnTryLoadTemplatePrefab))
      {
        return false;
      }

      return true;
    }

    #endregion
    #region EffectManager implements

    /// <summary>
    /// Rejects a template without an EffectView, since effect objects are read through that
    /// component.
    /// </summary>
    private bool _OnTryLoadTemplatePrefab(GameObject templatePrefab)
    {
      if (templatePrefab.GetComponent<EffectView>() == null)
        return false;

      return true;
    }

    #endregion
    #region Coroutines

    /// <summary>
    /// Resolves the pool for effectID, calling onResult at most once and only on success; on any
    /// failure it ends without calling it, so the caller gets no notice. It first checks for an
    /// existing pool, then waits frame by frame while another coroutine loads the same ID,
    /// re-checking each frame.
    /// </summary>
    protected IEnumerator _AsyncPrepareEffect(string effectID, System.Action<EffectPool> onResult)
    {
      EffectPool oldEffectPool;
      if (this._TryGetProtoPool<EffectPool>(effectID, out oldEffectPool))
      {
        onResult(oldEffectPool);
        yield break;
      }

      while (_IsLoadingProtoPool(effectID))
      {
        if (this._TryGetProtoPool<EffectPool>(effectID, out oldEffectPool))
        {
          onResult(oldEffectPool);
          yield break;
        }

        yield return null;
      }

      // The wait ends when the other load finished or was cancelled; a pool exists only in the
      // first case, otherwise this coroutine loads it itself.
      if (this._TryGetProtoPool<EffectPool>(effectID, out oldEffectPool))
      {
        onResult(oldEffectPool);
        yield break;
      }

      // Marks the ID as loading before the yield below, so other requests wait instead of starting
      // a duplicate load; every failure path afterwards must cancel the mark or waiters would loop
      // forever.
      _StartLoadingProtoPool(effectID);
      var effectTable = BehaviourSingleton<TableManager>.Instance.EffectTable;

      EffectProto foundEffectProto;
      if (!effectTable.TryGetEffectProto(effectID, out foundEffectProto))
      {
        _CancelLoadingProtoPool(effectID);
        yield break;
      }

      GameObject newEffectPrefab;
      if (!_TryCreateProtoObject(foundEffectProto.EffectID, out newEffectPrefab))
      {
        _CancelLoadingProtoPool(effectID);
        yield break;
      }

      var newEffectView = newEffectPrefab.GetComponent<EffectView>();
      newEffectView.BindEffectProto(foundEffectProto);
      // The view's assets finish loading before any pool exists, so no object is handed out from a
      // half-loaded prefab.
      yield return StartCoroutine(newEffectView.AsyncLoad());

      // One pool component per effect ID is added to the manager's own GameObject.
      var newEffectPool = gameObject.AddComponent<EffectPool>();
      newEffectPool.BindEffectProto(foundEffectProto);
      newEffectPool.BindPrefab(newEffectPrefab);

      var newEffectController = newEffectPrefab.AddComponent<EffectController>();
      newEffectController.BindObjectPool(newEffectPool);
      newEffectController.BindEffectProto(foundEffectProto);

      // Publishes the pool under effectID, which is what waiting coroutines and later requests
      // pick up through _TryGetProtoPool.
      _EndLoadingProtoPool(effectID, newEffectPool);
      onResult(newEffectPool);
    }

    #endregion
    #region Interactions

    /// <summary>
    /// Returns the coroutine so callers can yield on it. The callback runs only once a pool
    /// resolves, and if allocation fails the effect is dropped.
    /// </summary>
    public YieldInstruction AsyncAddEffect(EffectModel effectModel)
    {
      return StartCoroutine(_AsyncPrepareEffect(effectModel.EffectID, effectPool =>
          {
            GameObject effectObject;
            if (!effectPool.TryAllocObject(effectModel.ObjectID, out effectObject))
            {
              return;
            }

            var effectProto = effectPool.EffectProto;
            effectModel.BindEffectProto(effectProto);

            var effectView = effectObject.GetComponent<EffectView>();
            effectView.BindEffectProto(effectProto);
            effectView.BindEffectModel(effectModel);

            var effectController = effectObject.GetComponent<EffectController>();
            effectController.BindWorldStageControllable(WorldStageControllable);
            effectController.BindEffectProto(effectProto);
            effectController.BindEffectModel(effectModel);
            effectController.BindEffectView(effectView);
            effectController.BindObjectPool(effectPool);

            // Clears any rotation left on the allocated object; facing comes from the model's
            // front direction instead.
            effectObject.transform.rotation = Quaternion.identity;
            // Registering puts the controller into TotalActorControllers, so it receives forwarded
            // highlight events.
            _AddActorController(effectController);
          }));
    }

    #endregion
  }
}
