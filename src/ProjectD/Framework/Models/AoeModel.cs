/*
 * Runs an area-of-effect actor that finds the characters inside an ellipse around it on each tick
 * and heals, damages or stuns them according to its proto's AoeType. Callers bind the proto and
 * set the duration, affect value and caster before TryPrepare, because _OnTryPrepare reads
 * EffectGap and AreaSize and builds the ellipse checker. Each tick then calls RefreshTargetList,
 * which refills _targetList, and then ApplyDotEffectTargetList, which acts on that list.
 * Per-target tick counts and the once-only applied list persist across ticks until OnClosing
 * clears them.
 */
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.States;
using Telreto.ProjectD.Framework.Types;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Telreto.ProjectD.Framework.Models
{
  public class AoeModel : ActorModel
  {
    private string _areaOfEffectID = string.Empty;
    private List<CharacterController> _targetList = new List<CharacterController>();
    private ElementalType ElementalType;

    /// <summary>
    /// Number of ticks over the whole duration; it scales both the damage model and per-tick
    /// healing.
    /// </summary>
    private int _ticCount = 0;
    /// <summary>
    /// Counts, per target object ID, how many ticks that target has been seen in the area.
    /// </summary>
    private Dictionary<string, int> _cachedTickList = new Dictionary<string, int>();

    private AoeProto _proto;
    private CharacterModel _casterModel;

    /// <summary>
    /// Object IDs that already received a non-repeatable condition; only OnClosing clears it.
    /// </summary>
    private List<string> _appliedTargetObjIDs = new List<string>();
    private float _duration = 0.0f;

    private float _affectValue = 0.0f;

    private EllipseAreaChecker _ellipseAreaChecker;

    public AoeModel(string aoeID)
    {
      this._areaOfEffectID = aoeID;
      StateID = AreaOfEffectState.LOOPING;
    }

    public string AreaOfEffectID
    {
      get { return _areaOfEffectID; }
    }

    public List<CharacterController> TartgetList
    {
      get { return _targetList; }
    }

    // 피해를 입히거나, 응급조치를 하는 틱 간격
    public float EffectGap
    {
      get { return _proto.EffectGap; }
    }

    public void SetDuration(float duration)
    {
      _duration = duration;
    }

    public void SetAffectValue(float affectValue)
    {
      _affectValue = affectValue;
    }

    public float EffectDuration
    {
      get { return _duration; }
    }

    /// <summary>
    /// A zero duration makes preparation fail. Tick count is duration divided by EffectGap,
    /// truncated: 5 s with a 1.5 s gap gives 3 ticks. A duration shorter than the gap still counts
    /// one tick, as the controller runs one.
    /// </summary>
    protected override bool _OnTryPrepare()
    {
      if (_duration == 0.0f)
      {
        return false;
      }

      _ticCount = Math.Max((int)(_duration / _proto.EffectGap), 1);
      _ellipseAreaChecker = new EllipseAreaChecker(_proto.AreaSize, this.CurrentPosition.x, this.CurrentPosition.y, Vector3.right);
      return true;
    }

    public void SetCasterCharacterModel(CharacterModel casterModel)
    {
      _casterModel = casterModel;
    }

    public void SetElementalType(ElementalType elementalType)
    {
      this.ElementalType = elementalType;
    }

    public void BindAreaOfEffectProto(AoeProto proto)
    {
      _proto = proto;
    }

    public void RefreshTargetList(CharacterManager charMgr)
    {
      // The ellipse checker must exist, so TryPrepare has to have succeeded; it is re-centred on
      // the current position before each search. Without a caster, the search uses TEAM0001 as the
      // caster's team.
      _ellipseAreaChecker.ChangePosition(this.CurrentPosition);

      charMgr.TryFindSkillAreaControllers(
                              this._casterModel == null ? "TEAM0001" : this._casterModel.TeamID,
                              _proto.IsIgnoreEnemy,
                              _proto.IsIgnoreSameTeam,
                              _ellipseAreaChecker,
                              out _targetList);
    }

    public void ApplyDotEffectTargetList()
    {
      switch (_proto.AoeType)
      {
        case AoeType.RECOVER_HP:
          _OnHealEffect();
          break;
        case AoeType.GIVE_DAMAGE:
          _OnDamageEffect();
          break;
        case AoeType.STUN_2_TICK:
          _On2TickStunEffect();
          break;
        default:
          break;
      }
    }

    private void _OnDamageEffect()
    {
      // Damage comes from a negative affect value: -30 gives 30 damage, while zero or positive
      // values deal none. One DamageModel, carrying the total tick count, is shared by every
      // target.
      float finalAttackPoint = -_affectValue;
      if (finalAttackPoint <= 0.0f)
      {
        return;
      }

      if (_targetList.Count == 0)
      {
        return;
      }

      var damageModel = new DamageModel(finalAttackPoint, this._casterModel, false);
      damageModel.SetDamageType(DamageType.AOEDamage);
      damageModel.SetElementalType(this.ElementalType);
      damageModel.SetTotalAOETic(_ticCount);
      damageModel.SetAttackScale(1.0f);

      foreach (var controller in _targetList)
      {
        // Each target rolls its own dodge; a dodge raises a dodged event instead of damage.
        if (controller.CharacterModel.IsDodgeSucceed() == false)
        {
          ObjectEventManager.RaiseEvent(new ActionSkillDamageObjectEvent(this.ObjectID, string.Empty, controller.CharacterModel.ObjectID, damageModel));
        }
        else
        {
          ObjectEventManager.RaiseEvent(new ActorDodgedObjectEvent(controller.CharacterModel));
        }
      }
    }

    private void _OnHealEffect()
    {
      // Per-tick healing is caster attack plus affect value, split over the ticks and then varied
      // by up to one percent either way: attack 50 and value 10 over 3 ticks gives 20, landing
      // between 19.8 and 20.2.
      float finalRecoverPoint = _casterModel == null ? 0.0f : _casterModel.AttackPoint;
      finalRecoverPoint += _affectValue;
      finalRecoverPoint /= _ticCount;

      float failureRatio = UnityEngine.Random.Range(-0.01f, 0.01f);
      finalRecoverPoint += (finalRecoverPoint * failureRatio);

      foreach (var controller in _targetList)
      {
        controller.CharacterModel.RecoverHp(finalRecoverPoint, RecoveryType.AOERecovery);
      }
    }

    private void _On2TickStunEffect()
    {
      // Applies the stun with a one-second duration and zero affect value on every second counted
      // tick, at most once per target, and cancels that target's skill whenever it is applied.
      this._ApplyPeriodicCondition("condition_cc_001_stunned", 2, 1,0, false, onConditionApply: (objID) =>
            {
              ObjectEventManager.RaiseEvent(new ActionSkillCancelObjectEvent(objID, string.Empty));
            });
    }

    private void _ApplyPeriodicCondition
      (
        string conditionID,
        int tick,
        float duration,
        float affectValue,
        bool repeatable = true,
        Action<string> onConditionApply = null
      )
    {
      // A target's first tick only records it with a count of 1. Later ticks apply when the count
      // read before incrementing divides evenly by tick: with tick 2 the counts read are 1, 2, 3,
      // 4, so the condition lands on the target's third and fifth ticks. With repeatable false,
      // the first application adds the ID to _appliedTargetObjIDs and later ones are skipped.
      foreach (var cont in _targetList)
      {
        var objID = cont.CharacterModel.ObjectID;
        if (_cachedTickList.ContainsKey(objID))
        {
          if (_cachedTickList[objID]++ % tick == 0)
          {
            if (repeatable == false)
            {
              if (_appliedTargetObjIDs.Contains(objID))
              {
                continue;
              } else
              {
                _appliedTargetObjIDs.Add(objID);
              }
            }
            var mgr = cont.ConditionController;
            mgr.AddCondition(
                _casterModel,
                this.AreaOfEffectID, conditionID,
                duration, affectValue,
                true);

            onConditionApply?.Invoke(objID);
          }
        }
        else
        {
          _cachedTickList.Add(objID, 1);
        }
      }
    }

    /// <summary>
    /// Clears the per-target tick counts and the applied list; the target list itself is left as it
    /// is.
    /// </summary>
    public void OnClosing()
    {
      this._cachedTickList.Clear();
      this._appliedTargetObjIDs.Clear();
    }
  }
}
