/*
 * Applies status conditions to one bound character and turns their lifecycle into HP changes, stat
 * changes, targeting changes, animations and visual effects. AddCondition is the way in: it checks
 * that the character is alive, looks the condition up in the table, rolls the probability and
 * checks immunity. It then builds a ConditionModel that gets this controller as its handler,
 * clears conflicting conditions and hands the model to the character. The On* handler methods
 * apply the condition's affect value, scaled by _CalcAffectValue. Object events then add or remove
 * animations and effects, with one looping effect per condition ID tracked in
 * _conditionEffectModelDict. BindModel and BindView must run before conditions are added or events
 * arrive, because most paths dereference the bound model and view without a null check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.States;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Views;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Content.Protos;
using Telreto.ProjectD.Content.Interfaces;
using Telreto.ProjectD.Content.Tables;
using Telreto.ProjectD.Content.Events;

using UnityEngine;

namespace Telreto.ProjectD.Framework.Controllers
{


/// <summary>
/// 인게임에서 캐릭터가 가지는 상태이상을 제어하는 컨트롤러
/// </summary>
public class InGameCharConditionController : WorldObjectController, IConditionTriggerEventHandler
{
  /// <summary>
  /// Set only through BindModel; ApplyTraitCondition is the one method that tolerates it being
  /// null.
  /// </summary>
  protected CharacterModel _charModel;
  /// <summary>
  /// Set only through BindView and used for condition animations in _OnCharacterConditionChanged.
  /// </summary>
  protected CharacterView _charView;

  // 캐릭터모델에 붙을 수 있는 상태이상 모델 -> 이펙트 모델 매핑
  private Dictionary<string, EffectModel> _conditionEffectModelDict = new Dictionary<string, EffectModel>();

  /// <summary>
  /// 캐릭터 모델을 바인딩
  /// </summary>
  /// <param name="model"></param>
  public void BindModel(CharacterModel model)
  {
    _charModel = model;
  }

  /// <summary>
  /// 캐릭터 뷰를 바인딩
  /// </summary>
  /// <param name="charView"></param>
  public void BindView(CharacterView charView)
  {
    _charView = charView;
  }
    
  /// <summary>
  /// 초기화 시점에 호출됨
  /// </summary>
  protected override void _OnAwake()
  {
    base._OnAwake();

    // These events are broadcast for every actor, so both handlers filter on this character's
    // ObjectID.
    ObjectEventManager.RegisterEvent<ActorConditionObjectEvent>(_OnCharacterConditionChanged);
    ObjectEventManager.RegisterEvent<CharacterDiedObjectEvent>(_OnCharacterDied);
  }

  /// <summary>
  /// 파괴 시점에 호출됨
  /// </summary>
  protected override void _OnDestroy()
  {
    // Mirrors the registrations in _OnAwake so a destroyed controller stops receiving broadcasts.
    ObjectEventManager.UnregisterEvent<ActorConditionObjectEvent>(_OnCharacterConditionChanged);
    ObjectEventManager.UnregisterEvent<CharacterDiedObjectEvent>(_OnCharacterDied);

    base._OnDestroy();
  }
    
  /// <summary>
  /// 이능에따른 캐릭터 상태 이상 적용
  /// </summary>
  public void ApplyTraitCondition()
  {
    if(_charModel == null)
    {
      return;
    }

    TraitProto traitProto = _charModel.TraitProto;
    if(traitProto == null)
    {
      return;
    }

    if (string.IsNullOrEmpty(traitProto.TraitConditionID))
    {
      return;
    }

    // The character is its own source, so the skill type comes from GetSkillType with an empty
    // skill ID. Duration -1 with isTimeLimited false is passed straight to the ConditionModel, and
    // probability 1 can never lose the roll because Random.value never exceeds 1.
    AddCondition(_charModel, traitProto.TraitConditionID, -1, traitProto.TraitConditionAffectValue, false, 1f);
  }

  /// <summary>
  /// Waits 0.2 seconds, then raises a ConditionHit balloon for the bound character with empty main
  /// text; both rejection paths in AddCondition start it.
  /// </summary>
  private IEnumerator _ShowBalloon()
  {
    yield return new WaitForSeconds(0.2f);

    BalloonModel balloonModel = new BalloonModel();
    balloonModel.BalloonText = string.Empty;
    balloonModel.BalloonSubText = "상태이상 무시";
    balloonModel.BalloonType = BalloonType.ConditionHit;

    WindowEventManager.RaiseEvent(new CreateBalloonWindowEvent(_charModel, balloonModel));
  }

  /// <summary>
  /// 캐릭터 상태 이상 적용
  /// </summary>
  /// <param name="conditionID"></param>
  /// <param name="duration"></param>
  /// <param name="affectValue"></param>
  /// <param name="isTimeLimited"></param>
  /// <param name="conditionProb"></param>
  public void AddCondition(ActorModel conditionSourceModel, string sourceSkillID, string conditionID, float duration, float affectValue = 0f, bool isTimeLimited = true, float conditionProb = 1f)
  {
    // Dead characters take no new conditions, and no balloon is shown for them.
    if(_charModel.IsAlive == false)
    {
      return;
    }

    ConditionProto conditionProto = null;
    if (StaticSingleton<ConditionTable>.Instance.TryGetConditionProto(conditionID, out conditionProto) == false)
    {
      // An ID the ConditionTable does not know is dropped silently.
      return;
    }

    // 상태 이상이 발생할 가능성보다 높다면 무시
    if (UnityEngine.Random.value > conditionProb)
    {
      // Random.value is in [0,1], so with conditionProb 0.3 a roll of 0.45 ends here and a roll of
      // 0.2 goes on. The immunity balloons below only appear after a successful roll.
      return;
    }

    if (ImmuneHelper.IsIgnoreConditionAdd(_charModel.ImmuneType, conditionProto.HasBanType))
    {
      // The character's ImmuneType rules out this condition's ban type, so the balloon is shown
      // and nothing is added.
      StartCoroutine(_ShowBalloon());
      return;
    }

    ActionSkillModel actionSkillModel = _charModel.CurrentActionSkillModel;
    // While an action skill is playing, any condition that carries a ban type is refused with the
    // same balloon, whatever the immunity.
    if (actionSkillModel != null && actionSkillModel.IsPlaying && conditionProto.HasBanType)
    {
      StartCoroutine(_ShowBalloon());
      return;
    }

    // Passing this controller lets the condition call back into the On* handler methods below.
    ConditionModel newConditionModel = new ConditionModel(conditionProto, duration, affectValue, isTimeLimited, conditionSourceModel, this);

    // 캐릭터 모델이라면 스킬 타입을 세팅
    if (conditionSourceModel is CharacterModel)
    {
      CharacterModel sourceCharacterModel = conditionSourceModel as CharacterModel;
      // The skill type is looked up by sourceSkillID on the source character. Non-character
      // sources get DEFAULT instead.
      SkillType skillType = sourceCharacterModel.GetSkillType(sourceSkillID);
      newConditionModel.SetSkillType(skillType);
    }
    else
    {
      newConditionModel.SetSkillType(SkillType.DEFAULT);
    }

    // 상태이상 상호 작용(면역) 적용
    if (_TryApplyConditionRelation(newConditionModel) == false)
    {
      return;
    }

    // 상태이상 중첩 적용
    _ApplyConditionOverlap(newConditionModel);

    // The model is added only after the same-category removal and the overlap trimming, so those
    // removals never see the new condition.
    _charModel.AddConditionModel(newConditionModel);
  }

  /// <summary>
  /// Returns false when an existing condition ignores this category. Otherwise it removes every
  /// current condition of the same category so the new one replaces them.
  /// </summary>
  private bool _TryApplyConditionRelation(ConditionModel newCondition)
  {
    if (_charModel.HasConditionIgnoreRelation(newCondition.ConditionCategory))
    {
      return false;
    }

    // 카테고리를 공유하는 상태이상은 모두 삭제
    _charModel.RemoveConditionByCategory(newCondition.ConditionCategory);

    return true;
  }

  private void _ApplyConditionOverlap(ConditionModel newCondition)
  {
    // The model trims existing conditions that share the new one's overlap name, using its overlap
    // count, before the new condition joins them.
    _charModel.RemoveConditionByOverlapInfo(newCondition.OverlapName, newCondition.OverlapCount);
  }

  /// <summary>
  /// 캐릭터 딜레이 단발 상태 이상 적용
  /// </summary>
  /// <param name="conditionID"></param>
  /// <param name="duration"></param>
  /// <param name="affectValue"></param>
  /// <param name="isTimeLimited"></param>
  /// <param name="delay"></param>
  public void AddDelayedCondition(ActorModel conditionSourceModel, string actionSkillID, string conditionID, float duration, float affectValue, bool isTimeLimited, float delay)
  {
    // The coroutine runs on this component, so the condition is only applied if the component is
    // still running after the delay.
    StartCoroutine(_AddDelayedCondition(conditionSourceModel, actionSkillID, conditionID, duration, affectValue, isTimeLimited, delay));
  }

  private IEnumerator _AddDelayedCondition(ActorModel conditionSourceModel, string actionSkillID, string conditionID, float duration, float affectValue, bool isTimeLimited, float delay)
  {
    yield return new WaitForSeconds(delay);

    // The alive check and the table lookup happen when the delay ends, not when the condition is
    // scheduled; probability 1 means the roll always passes.
    AddCondition(conditionSourceModel, conditionID, duration, affectValue, isTimeLimited, 1f);
  }

  public void AddCondition(ActorModel conditionSourceModel, string conditionID, float duration, float affectValue, bool isTimeLimited, float conditionProb = 1f)
  {
    // Forwards with an empty source skill ID, so a character source resolves its skill type from
    // an empty ID.
    AddCondition(conditionSourceModel, string.Empty, conditionID, duration, affectValue, isTimeLimited, conditionProb);
  }

  /// <summary>
  /// 상태이상이 성공적으로 캐릭터에 추가되었을 때 호출된다
  /// </summary>
  /// <param name="conditionID"></param>
  /// <param name="conditionModel"></param>
  public void OnConditionAdded(string conditionID, ConditionModel conditionModel)
  {
    // For TARGET_MAX_HP with a relative value of 0.05 and a MaxHealthPoint of 2000, affectValue
    // becomes 100.
    ConditionAffect conditionAffect = conditionModel.ConditionAffect;
    ConditionAffectType conditionAffectType = conditionAffect.Type;
    ElementalType elementalType = conditionAffect.ElementalType;

    float affectValue = _CalcAffectValue(conditionAffect.RelativeType, conditionModel.AffectRelativeValue);

    if (conditionModel.HasConditionBanType(ConditionBanType.TAUNTED))
    {
      // Taunt drops the current target and locks onto the source actor's ObjectID, so
      // SourceActorModel must be set for taunting conditions. The guide-line window event lasts
      // the condition's duration.
      _charModel.UnbindTargetActorModel();
      _charModel.SetTauntObjectID(conditionModel.SourceActorModel.ObjectID);
      WindowEventManager.RaiseEvent(new ActorGuideLineWindowEvent(_charModel.ObjectID, conditionModel.ConditionDuration));
    }
    if (conditionModel.HasConditionBanType(ConditionBanType.CONFUSED))
    {
      // Confusion only drops the current target; choosing a new one is left to other code.
      _charModel.UnbindTargetActorModel();
    }

    switch (conditionAffectType)
    {
      case ConditionAffectType.HEAL:
          {
        _charModel.AddHp(affectValue);
      }
      break;
      case ConditionAffectType.DAMAGE:
          {
        _charModel.AddHp(-affectValue);
      }
      break;
      case ConditionAffectType.ATK_UP:
      case ConditionAffectType.ATK_DOWN:
      case ConditionAffectType.DEF_UP:
      case ConditionAffectType.DEF_DOWN:
      case ConditionAffectType.CRI_PROB_UP:
      case ConditionAffectType.CRI_PROB_DOWN:
      case ConditionAffectType.CRI_SCALE_UP:
      case ConditionAffectType.CRI_SCALE_DOWN:
      case ConditionAffectType.DODGE_PROB_UP:
      case ConditionAffectType.DODGE_PROB_DOWN:
          {
        // Stat affects are added here and subtracted with the same formula in OnConditionRemoved.
        // Relative types read the character's stat again at each call.
        _charModel.AddConditionStat(conditionAffectType, affectValue);
      }
      break;
      default:
          {
        // do nothing
      }
      break;
    }

    // Lets windows refresh which of the character's action skills can be used now that a condition
    // may ban some.
    WindowEventManager.RaiseEvent(new CharActionSkillEnableChangedWindowEvent(_charModel.ObjectID));
  }

  /// <summary>
  /// 상태이상이 캐릭터에서 제거되었을 때 호출된다.
  /// </summary>
  /// <param name="conditionID"></param>
  /// <param name="conditionModel"></param>
  public void OnConditionRemoved(string conditionID, ConditionModel conditionModel)
  {
    // HEAL and DAMAGE act once more on removal, while stat affects are reversed. Taunt is cleared
    // only through TryClearTauntObjectID.
    ConditionAffect conditionAffect = conditionModel.ConditionAffect;
    ConditionAffectType conditionAffectType = conditionAffect.Type;
    ElementalType elementalType = conditionAffect.ElementalType;

    float affectValue = _CalcAffectValue(conditionAffect.RelativeType, conditionModel.AffectRelativeValue);

    if (conditionModel.HasConditionBanType(ConditionBanType.TAUNTED))
    {
      _charModel.TryClearTauntObjectID();
    }
    if (conditionModel.HasConditionBanType(ConditionBanType.CONFUSED))
    {
      _charModel.UnbindTargetActorModel();
    }

    switch (conditionAffectType)
    {
      case ConditionAffectType.HEAL:
          {
        _charModel.AddHp(affectValue);
      }
      break;
      case ConditionAffectType.DAMAGE:
          {
        _charModel.AddHp(-affectValue);
      }
      break;
      case ConditionAffectType.ATK_UP:
      case ConditionAffectType.ATK_DOWN:
      case ConditionAffectType.DEF_UP:
      case ConditionAffectType.DEF_DOWN:
      case ConditionAffectType.CRI_PROB_UP:
      case ConditionAffectType.CRI_PROB_DOWN:
      case ConditionAffectType.CRI_SCALE_UP:
      case ConditionAffectType.CRI_SCALE_DOWN:
      case ConditionAffectType.DODGE_PROB_UP:
      case ConditionAffectType.DODGE_PROB_DOWN:
          {
        _charModel.AddConditionStat(conditionAffectType, -affectValue);
      }
      break;
      default:
          {
        // do nothing
      }
      break;
    }
  }

  protected void _OnCharacterDied(CharacterDiedObjectEvent ev)
  {
    // Only this character's own death clears its tracked looping effects.
    if (ev.CharacterModel.IsObjectID(_charModel.ObjectID))
    {
      // 모든 이펙트 제거
      _ClearAllConditionEffects();
    }
  }

  /// <summary>
  /// 상태이상이 자연 만료되었을 때 호출된다.
  /// </summary>
  /// <param name="conditionID"></param>
  /// <param name="conditionModel"></param>
  public void OnConditionExpired(string conditionID, ConditionModel conditionModel)
  {
    // Natural expiry applies only the HP affects; every other affect type falls to the default
    // case.
    ConditionAffect conditionAffect = conditionModel.ConditionAffect;
    float affectValue = _CalcAffectValue(conditionAffect.RelativeType, conditionModel.AffectRelativeValue);
    switch (conditionAffect.Type)
    {
      case ConditionAffectType.HEAL:
          {
        _charModel.AddHp(affectValue);
      }
      break;
      case ConditionAffectType.DAMAGE:
          {
        _charModel.AddHp(-affectValue);
      }
      break;
      default:
          {
        // do nothing
      }
      break;
    }
  }

  public void OnConditionPerSecond(string conditionID, ConditionModel conditionModel)
  {
    // All five periodic triggers share _OnConditionPerSomething, so each tick applies the same HP
    // change whatever the trigger.
    _OnConditionPerSomething(conditionID, conditionModel);
  }

  public void OnConditionPerDamaged(string conditionID, ConditionModel conditionModel)
  {
    _OnConditionPerSomething(conditionID, conditionModel);
  }

  public void OnConditionPerKilled(string conditionID, ConditionModel conditionModel)
  {
    _OnConditionPerSomething(conditionID, conditionModel);
  }

  public void OnConditionPerAttack(string conditionID, ConditionModel conditionModel)
  {
    _OnConditionPerSomething(conditionID, conditionModel);
  }

  public void OnConditionPerUseAllSkill(string conditionID, ConditionModel conditionModel)
  {
    _OnConditionPerSomething(conditionID, conditionModel);
  }

  private void _OnConditionPerSomething(string conditionID, ConditionModel conditionModel)
  {
    ConditionAffect conditionAffect = conditionModel.ConditionAffect;
    float affectValue = _CalcAffectValue(conditionAffect.RelativeType, conditionModel.AffectRelativeValue);
    switch (conditionAffect.Type)
    {
      case ConditionAffectType.HEAL:
          {
        _charModel.AddHp(affectValue);
      }
      break;
      case ConditionAffectType.DAMAGE:
          {
        // Periodic damage raises a wound event before HP drops. The event has zero reduce rate, no
        // critical, no ignore flags and a zero direction, and it carries the condition ID and the
        // source actor.
        ObjectEventManager.RaiseEvent(new ActorWoundedObjectEvent(_charModel, affectValue, 0f, false, false, false, conditionAffect.ElementalType, Vector3.zero, DamageType.ConditionDamage, conditionID, conditionModel.SourceActorModel));
        _charModel.AddHp(-affectValue);
      }
      break;
      default:
          {
        // do nothing
      }
      break;
    }
  }

  private float _CalcAffectValue(ConditionRelativeType conditionRelativeType, float affectValue)
  {
    // NONE and any relative type not listed keep the raw value. The other cases multiply it by one
    // base stat of this character.
    float ret = affectValue;

    switch (conditionRelativeType)
    {
      case ConditionRelativeType.NONE:
        break;
      case ConditionRelativeType.TARGET_HP:
        ret *= _charModel.GetBaseStatValue("HealthPoint");
        break;
      case ConditionRelativeType.TARGET_MAX_HP:
        ret *= _charModel.GetBaseStatValue("MaxHealthPoint");
        break;
      case ConditionRelativeType.TARGET_ATTACK_POINT:
        ret *= _charModel.GetBaseStatValue("AttackPoint");
        break;
      case ConditionRelativeType.TARGET_DEFENCE_POINT:
        ret *= _charModel.GetBaseStatValue("DefencePoint");
        break;
    }

    return ret;
  }

  /// <summary>
  /// 캐릭터에 상태이상이 변동되었을 때 처리해주는 함수
  /// </summary>
  /// <param name="charConditionEvent"></param>
  private void _OnCharacterConditionChanged(ActorConditionObjectEvent charConditionEvent)
  {
    // Events for other actors are ignored.
    if (charConditionEvent.CharacterModel.ObjectID != _charModel.ObjectID)
    {
      return;
    }

    if (charConditionEvent.ConditionStateType == ConditionStateType.ADDED)
    {
      _AddConditionEffect(charConditionEvent.ConditionModel);

      string animationSubName = charConditionEvent.ConditionModel.AnimationSubName;
      string introAniSubName = charConditionEvent.ConditionModel.IntroAniSubName;
      string outroAniSubName = charConditionEvent.ConditionModel.OutroAniSubName;

      // When all three animation names are present, an intro–loop–outro sequence plays for the
      // condition's duration. With only a loop name, just the loop plays.
      if (!string.IsNullOrEmpty(introAniSubName) && !string.IsNullOrEmpty(animationSubName) && !string.IsNullOrEmpty(outroAniSubName))
      {
        _charView.PlayConditionAnimation(introAniSubName, animationSubName, outroAniSubName, charConditionEvent.ConditionModel.ConditionDuration);
      }
      else if (string.IsNullOrEmpty(animationSubName) == false)
      {
        _charView.PlayConditionAnimation(animationSubName, true);
      }

      WindowEventManager.RaiseEvent(new CharActionSkillEnableChangedWindowEvent(_charModel.ObjectID));
    }
    else if (charConditionEvent.ConditionStateType == ConditionStateType.REMOVED)
    {
      string animationSubName = charConditionEvent.ConditionModel.AnimationSubName;
      if (string.IsNullOrEmpty(animationSubName) == false)
      {
        // Only conditions that had a loop animation send the character back to its idle animation.
        string idleAnimationName = _charModel.IdleAnimationName;
        _charView.PlayConditionAnimation(idleAnimationName, true);
      }

      // The effect is removed after the animation change, and _RemoveConditionEffect keeps it if
      // the same model is still on the character.
      _RemoveConditionEffect(charConditionEvent.ConditionModel);

      WindowEventManager.RaiseEvent(new CharActionSkillEnableChangedWindowEvent(_charModel.ObjectID));
    }
  }

  /// <summary>
  /// 상태이상 이펙트 바탕으로 생성
  /// </summary>
  /// <param name="conditionModel">상태이상 모델</param>
  private void _AddConditionEffect(ConditionModel conditionModel)
  {
    CharacterManager characterManager = WorldStageControllable.CharacterManager;
    EffectManager effectManager = WorldStageControllable.EffectManager;

    CharacterController charController;
    // No effects are created for a character that CharacterManager has no controller for.
    if (characterManager.TryGetCtrl(_charModel.ObjectID, out charController) == false)
    {
      return;
    }

    // 상태이상이 발생할 때 잠시 발생하는 이펙트
    string conditionOpeningEffectID = conditionModel.ConditionOpeningEffectID;
    // An opening effect is created on every add and never tracked in the dictionary, so death does
    // not clear it.
    if (string.IsNullOrEmpty(conditionOpeningEffectID) == false)
    {
      EffectModel charEffectModel = new EffectModel();
      charEffectModel.MakeObjectID(conditionOpeningEffectID);
      charEffectModel.SetLoopingDuration(conditionModel.ConditionDuration);
      charEffectModel.BindTargetTransform(transform);
      charEffectModel.BindActorObjectID(_charModel.ObjectID);

      effectManager.AsyncAddEffect(charEffectModel);
    }

    // 상태이상이 진행될 때마다 발생하는 이펙트
    string conditionLoopingEffectID = conditionModel.ConditionLoopingEffectID;
    if (string.IsNullOrEmpty(conditionLoopingEffectID) == false)
    {
      // One looping effect is kept per condition ID. A re-applied condition extends the live
      // effect's duration instead of stacking a second one.
      if(_conditionEffectModelDict.ContainsKey(conditionModel.ConditionID) == true)
      {
        EffectModel effectModel = _conditionEffectModelDict[conditionModel.ConditionID];
        if(effectModel.IsStateID(EffectState.CLOSING) == true || effectModel.IsStateID(ActorState.VOID) == true)
        {
          // An effect that is closing or VOID is forgotten, and a fresh one is created below.
          _conditionEffectModelDict.Remove(conditionModel.ConditionID);
        }
        else
        {
          effectModel.SetLoopingDuration(conditionModel.ConditionDuration);
          return;
        }
      }
      
      EffectModel charEffectModel = new EffectModel();
      charEffectModel.MakeObjectID(conditionLoopingEffectID);
      charEffectModel.SetLoopingDuration(conditionModel.ConditionDuration);
      charEffectModel.BindTargetTransform(transform);
      charEffectModel.BindActorObjectID(_charModel.ObjectID);

      effectManager.AsyncAddEffect(charEffectModel);

      // The key is absent at this point, because it was either never there or just removed, so Add
      // cannot hit a duplicate.
      _conditionEffectModelDict.Add(conditionModel.ConditionID, charEffectModel);
    }
  }

  private void _RemoveConditionEffect(ConditionModel conditionModel)
  {
    // If the character still lists this condition model, the looping effect stays.
    if(_charModel.ConditionModels.Contains(conditionModel) == true)
    {
      return;
    }

    EffectModel charEffectModel = null;
    if(_conditionEffectModelDict.TryGetValue(conditionModel.ConditionID, out charEffectModel) == false)
    {
      return;
    }

    // The effect closes itself through its CLOSING state. Dropping the entry lets a later add of
    // the same ID start a new effect.
    charEffectModel.ChangeState(EffectState.CLOSING);
    _conditionEffectModelDict.Remove(conditionModel.ConditionID);
  }

  private void _ClearAllConditionEffects()
  {
    foreach (KeyValuePair<string, EffectModel> keyValue in _conditionEffectModelDict)
    {
      EffectModel effectModel = keyValue.Value;
      // On death the effects are queued for removal by ObjectID rather than closed, and the
      // dictionary is emptied so later adds start fresh.
      WorldStageControllable.EffectManager.ReserveToRemoveObjectByID(effectModel.ObjectID);
    }     

    _conditionEffectModelDict.Clear();
  }

}

} // namespace Telreto.ProjectD.Framework.Controllers
