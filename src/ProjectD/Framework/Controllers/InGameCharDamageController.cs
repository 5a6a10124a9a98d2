/*
 * Turns damage events aimed at the bound character into HP loss. SetDamageModel rolls the damage's
 * random part and raises trigger events. It then reduces the damage by defence, elemental ratio
 * and reduction rate, with a minimum of 1, and zeroes it for immune damage types. Last it raises a
 * wound event, subtracts HP and may request a knockback. The event subscription follows enable and
 * disable, so BindModel must run before the component is enabled.
 */
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Views;

using Telreto.ProjectD.Content.Tables;

using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Content.Models;

using UnityEngine;

namespace Telreto.ProjectD.Framework.Controllers
{


/// <summary>
/// 인게임에서 캐릭터가 가지는 데미지를 제어하는 컨트롤러
/// </summary>
public class InGameCharDamageController : BaseBehaviour
{
  protected CharacterModel _charModel;
  private CharacterManager _charManager;

  /// <summary>
  /// Acts as a minimum reduction rate: the character's own rate is replaced whenever this one is
  /// larger.
  /// </summary>
  private float _reduceDamageRate;

  private readonly float _constA = 100f;
  private readonly float _constB = 5f;

  public InGameCharDamageController() { }

  public void SetReduceDamageRate(float reduceDamageRate)
  {
    _reduceDamageRate = reduceDamageRate;
  }

  protected override void _OnEnable()
  {
    ObjectEventManager.RegisterEvent<ActionSkillDamageObjectEvent>(_OnActionSkillDamageEvent);
  }

  protected override void _OnDisable()
  {
    ObjectEventManager.UnregisterEvent<ActionSkillDamageObjectEvent>(_OnActionSkillDamageEvent);
  }

  private void _OnActionSkillDamageEvent(ActionSkillDamageObjectEvent ev)
  {
    // Damage events are broadcast, so only those targeting this character are handled.
    if(_charModel.ObjectID == ev.TargetObjectID)
    {
      SetDamageModel(ev.DamageModel);
    }
  }

  /// <summary>
  /// 캐릭터 모델을 바인딩
  /// </summary>
  /// <param name="model"></param>
  public void BindModel(CharacterModel model)
  {
    _charModel = model;
  }

  public void BindCharacterManager(CharacterManager charManager)
  {
    _charManager = charManager;
  }

  /// <summary>
  /// 데미지 모델을 세팅
  /// </summary>
  /// <param name="damageModel"></param>
  public void SetDamageModel(DamageModel damageModel)
  {
    if (damageModel.GiverModel == null)
    {
      // Damage with no giver, or a giver that is not a CharacterModel, is ignored with no events
      // raised.
      return;
    }

    if(damageModel.GiverModel is CharacterModel == false)
    {
      return;
    }

    // 랜덤 요소를 결과에 반영
    damageModel.Generate();

    CharacterModel damageGiver = damageModel.GiverModel;

    // Trigger events fire before mitigation, so they fire even when immunity zeroes the damage.
    ObjectEventManager.RaiseEvent(new ActionSkillTriggerObjectEvent(_charModel.ObjectID, ActionSkillTriggerType.All_DAMAGE));
    
    _charModel.LastDamageGiverObjectID = damageGiver.ObjectID;

    if (damageModel.DamageType == DamageType.SkillDamage)
    {
      ObjectEventManager.RaiseEvent(new ActionSkillTriggerObjectEvent(_charModel.ObjectID, ActionSkillTriggerType.SKILL_DAMAGE));
    }

    float finalDamage = _GetReceiverFinalDamage(damageModel);

    bool itemIgnore = false;
    bool skillIgnore = false;
    if (ImmuneHelper.IsIgnoreDamageType(_charModel.ImmuneType, damageModel.DamageType))
    {
      if (damageModel.DamageType == DamageType.ItemDamage)
      {
        itemIgnore = true;
      }
      else if (damageModel.DamageType == DamageType.SkillDamage)
      {
        skillIgnore = true;
      }
      else if (damageModel.DamageType == DamageType.AOEDamage)
      {
        skillIgnore = true;
      }

      // Immunity zeroes the damage after the minimum of 1, so immune hits are the only zero-damage
      // hits. AOE damage is reported with the skill-ignore flag.
      finalDamage = 0;
    }

    if (!damageGiver.IsObjectID(_charModel.ObjectID))
    {
      // Self-inflicted damage does not raise the giver's attack trigger.
      damageGiver.RaiseAttackTrigger();
    }

    Vector3 dir = _charModel.CurrentPosition - damageModel.KnockBackFrom;
    // Unity leaves a near-zero vector at zero, so a knockback origin at the character's own
    // position gives no direction.
    dir.Normalize();

    ObjectEventManager.RaiseEvent(new ActorWoundedObjectEvent(_charModel, finalDamage, _reduceDamageRate, damageModel.IsCritical, itemIgnore, skillIgnore, damageModel.ElementalType, dir, damageModel.DamageType, null, damageGiver));
    _charModel.AddHp(-finalDamage, damageGiver);

    if (damageModel.KnockBack)
    {
      ObjectEventManager.RaiseEvent(new CharacterKnockBackObjectEvent(_charModel.ObjectID, damageModel.KnockBackFrom, damageModel.KnockBackRange));
    }
  }

  private float _GetReceiverFinalDamage(DamageModel damageModel)
  {
    float finalDamage = damageModel.TotalGiverDamage;

    CharacterModel giverModel = damageModel.GiverModel;
    float giverDef = _GetTotalDefence(damageModel);
    // The defence comes from _GetTotalDefence, the level from the giver. With defence 100 and
    // giver level 10: 100 / (100 + 100 + 50) = 0.4, so ratio 0.6.
    float constRatio = giverModel != null ? 1f - (giverDef / (giverDef + _constA + _constB * giverModel.Level)) : 1f;
    finalDamage *= constRatio;

    /// 상성 비율 계산.
    ElementalTable elementalTable = BehaviourSingleton<TableManager>.Instance.ElementalTable;
    float elementalDamageRatio = elementalTable.GetDamageRatio(damageModel.ElementalType, _charModel.ElementalType);
    finalDamage *= elementalDamageRatio;

    float reduceDamageRatio = _charModel.GetReduceDamageRate();
    reduceDamageRatio = Mathf.Max(reduceDamageRatio, _reduceDamageRate);
    // The larger of the two reduction rates applies; with rates 0.2 and 0.35, damage is multiplied
    // by 0.65. Rates of 1 or more give 0 here.
    finalDamage *= Mathf.Max(0, 1f - reduceDamageRatio);

    // Every hit that is not immune deals at least 1 damage.
    finalDamage = Mathf.Max(1, finalDamage);
    return finalDamage;
  }

  private float _GetTotalDefence(DamageModel damageModel)
  {
    if (damageModel.IgnoreDefence)
    {
      // Ignoring defence makes the defence ratio exactly 1.
      return 0;
    }

    float totalDefence = 0f;
    
    totalDefence += _charModel.DefencePoint;

    return totalDefence;
  }
}

} // namespace Telreto.ProjectD.Framework.Controllers
