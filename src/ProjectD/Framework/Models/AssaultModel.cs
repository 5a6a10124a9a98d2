/*
 * Holds one assault entry's mapped status (open today or not, clear counts and per-phase info)
 * plus the AssaultProto looked up from the assault table. TryPrepare must succeed before
 * AbleCharIDs, OpenDays, the Icon view or any phase's BattleID and RequiredLevel are read, because
 * it loads _assaultProto and hands it to every phase so each can pick its matching phase data. The
 * UI sync turns the Title, SubTitle, Locked, RestCount and Icon attributes into localized text,
 * visibility and a sprite.
 */
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Types;
using System.Collections.Generic;
using UnityEngine;

namespace Telreto.ProjectD.Framework.Models
{
  [Mappable]
  public class AssaultModel : Document
  {
    /// <summary>
    /// Per-phase entry mapped from the assaults list; its phase number links it to the proto's
    /// phase data.
    /// </summary>
    [Mappable]
    public class AssaultPhaseInfo
    {
      [MappingField("id", MappingFieldOption.Required)]
      private string _assaultID = string.Empty;
      [MappingField("is_can_play", MappingFieldOption.Required)]
      private bool _isOpenLevel = false;

      [MappingField("difficult", MappingFieldOption.Required)]
      private int _phase;
      [MappingField("rank", MappingFieldOption.Required)]
      private int _rank = 0;
      [MappingField("max_rank", MappingFieldOption.Optional)]
      private int _maxRank = 3;

      private AssaultProto.AssaultPhaseData _assaultData;

      public AssaultPhaseInfo()
      {
      }

      public bool IsOpenLevel
      {
        get { return _isOpenLevel; }
      }

      public string AssaultID
      {
        get { return _assaultID; }
      }

      public int Phase
      {
        get { return _phase; }
      }

      public int ClearRank
      {
        get { return _rank; }
      }

      public int MaxClearRank
      {
        get { return _maxRank; }
      }

      /// <summary>
      /// Matches on the phase number; when no proto phase matches, Find leaves _assaultData null,
      /// and BattleID and RequiredLevel read through it.
      /// </summary>
      public void BindPhaseData(AssaultProto assaultProto)
      {
        _assaultData = assaultProto.AssaultPhases.Find(m => (m.AssaultPhase == _phase));
      }

      public AssaultProto.AssaultPhaseData ExpeditionData
      {
        get { return _assaultData; }
      }

      public string BattleID
      {
        get { return _assaultData.BattleID; }
      }

      public int RequiredLevel
      {
        get { return _assaultData.AccountLevel; } 
      }
    }

    [MappingField("is_open_today", MappingFieldOption.Required)]
    private bool _isOpenDay;

    [MappingField("clear_count", MappingFieldOption.Optional)]
    private int _clearCount;
    [MappingField("max_clear_count", MappingFieldOption.Optional)]
    private int _maxClearCount;

    [MappingField("kind", MappingFieldOption.Optional)]
    private BattleType _battleType = BattleType.RUINS;
    [MappingField("type", MappingFieldOption.Optional)]
    private AssaultType _assaultType;

    [MappingField("assaults", MappingFieldOption.Optional)]
    private List<AssaultPhaseInfo> _assaultPhases = new List<AssaultPhaseInfo>();

    private AssaultProto _assaultProto;

    public AssaultModel()
    {
    }

    public bool IsOpenDay
    {
      get { return _isOpenDay; }
    }

    public int ClearCount
    {
      get { return _clearCount; }
    }

    public int MaxClearCount
    {
      get { return _maxClearCount; }
    }

    /// <summary>
    /// Remaining clears: with a max of 5 and 2 clears, 3 remain; both counts are optional when
    /// mapped.
    /// </summary>
    public int RestCount
    {
      get { return _maxClearCount - _clearCount; }
    }

    public BattleType BattleType
    {
      get { return _battleType; }
    }

    public AssaultType AssaultType
    {
      get { return _assaultType; }
    }

    public List<AssaultPhaseInfo> AssaultPhases
    {
      get { return _assaultPhases; }
    }

    public AssaultPhaseInfo GetAssaultPhase(int phase)
    {
      return _assaultPhases.Find(m => (m.Phase == phase));
    }

    public AssaultProto AssaultProto
    {
      get { return _assaultProto; }
    }

    public List<string> AbleCharIDs
    {
      get { return _assaultProto.AbleCharIDs; }
    }

    public List<Types.DAY> OpenDays
    {
      get { return _assaultProto.OpenDays; }
    }

    /// <summary>
    /// Joins the localized Day.&lt;day&gt; text of each open day with a comma and space; no open
    /// days give an empty string.
    /// </summary>
    public string GetOpenDaysString()
    {
      string openDayString = string.Empty;
      foreach (var openDay in this.OpenDays)
      {
        if (openDayString != string.Empty)
        {
          openDayString += ", ";
        }

        string key = $"Day.{openDay}";
        openDayString += StringHelper.GetText(key);
      }

      return openDayString;
    }

    /// <summary>
    /// Overwrites the mapped kind and type with the arguments before the lookup; a failed lookup
    /// returns false without binding any phase.
    /// </summary>
    public bool TryPrepare(BattleType battleType, AssaultType assaultType)
    {
      var assaultTable = BehaviourSingleton<TableManager>.Instance.AssaultTable;

      _battleType = battleType;
      _assaultType = assaultType;

      if (assaultTable.TryFindAssaultProto(_battleType, _assaultType, out _assaultProto) == false)
      {
        return false;
      }

      foreach (var assaultPhase in _assaultPhases)
      {
        assaultPhase.BindPhaseData(_assaultProto);
      }

      return true;
    }

    protected override bool _TrySyncUIView(string attrName, UIView view)
    {
      switch (attrName)
      {
        case "Title":
          return _TrySetLabel(view, StringHelper.GetText("AssaultType." + this._assaultType.ToString()));
        case "SubTitle":
          string attrKey = $"AssaultDesc.{this._assaultType}";
          return _TrySetLabel(view, StringHelper.GetText(attrKey));
        case "Locked":
          // Shows the lock view only when the assault is not open today.
          view.gameObject.SetActive(!_isOpenDay);
          return true;
        case "RestCount":
          return _TrySetLabel(view, StringHelper.GetText("Format.Count", RestCount));
        case "Icon":
          // Needs a prepared proto for its icon path.
          return _TrySet2DSprite(view, this._assaultProto.IconPath);
      }

      return base._TrySyncUIView(attrName, view);
    }
  }
}
