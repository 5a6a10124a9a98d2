/*
 * Holds one actor's mapped state: its object ID, state ID, team, positions tied to hex
 * coordinates, facing and moving directions, a mark, a chat message and an approach offset. Setup
 * runs through an InitObjectID overload. TryPrepare then copies the initial position and direction
 * into the current ones and calls the _OnTryPrepare hook that subclasses override. State changes
 * go through _TryChangeState, which raises an actor-updated event only when the state really
 * changes. Position checks share one static error tolerance across every actor, and UI views read
 * the State, Chat and Mark attributes through _TrySyncUIView.
 */
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.States;
using Telreto.ProjectD.Framework.Types;
using UnityEngine;

namespace Telreto.ProjectD.Framework.Models
{
  [Mappable]
  public class ActorModel : Document
  {
    [MappingField("obj_id", MappingFieldOption.Optional)]
    protected string _objectID = string.Empty;
    [MappingField("state_id", MappingFieldOption.Optional)]
    public string StateID = "RESTING";
    [MappingField("team_id", MappingFieldOption.Optional)]
    public string TeamID = "TEAM0000";

    [MappingField("init_pos", MappingFieldOption.Optional)]
    protected Vector3 _initPos = Vector3.zero;
    [MappingField("init_dir", MappingFieldOption.Optional)]
    protected Vector3 _initDir = Vector3.zero;
    [MappingField("cur_pos", MappingFieldOption.Optional)]
    protected Vector3 _curPos = Vector3.zero;
    [MappingField("cur_dir", MappingFieldOption.Optional)]
    protected Vector3 _frontDir = Vector3.zero;
    /// <summary>
    /// Not mapped; it is set only at run time by SetTargetPosition or SetTargetCoord, which keep it
    /// and _targetCoord in step.
    /// </summary>
    protected Vector3 _targetPos = Vector3.zero;

    private HexCoord2 _curCoord = HexCoord2.ZERO;
    private HexCoord2 _targetCoord = HexCoord2.ZERO;

    private bool _isMoving = false;

    private MarkType _markType;
    private string _chatMessage = string.Empty;

    private Vector3 _approachDelta = Vector3.zero;
    /// <summary>
    /// Static, so SetErrorTolerance widens IsInCircle and IsCurrentPosition for all actors at once;
    /// it starts at zero.
    /// </summary>
    private static float _errorTolerance = 0.0f;

    private TeamModel _teamModel;

    public string ObjectID
    {
      get { return _objectID; }
    }

    public void InitObjectID(string objID)
    {
      _objectID = objID;
    }

    public void InitObjectID(string objID, Vector3 initPos, Vector3 initDir)
    {
      _objectID = objID;
      _initPos = initPos;
      _initDir = initDir;
    }

    /// <summary>
    /// Adds to whatever _initPos.x already holds rather than replacing it: with x at 2 and an
    /// offset of 1.5 the start x becomes 3.5, and a second call would add again. The y and z of
    /// _initPos are kept.
    /// </summary>
    public void InitObjectID(string objID, float lineUpOffset, Vector3 initDir)
    {
      _objectID = objID;
      _initPos.x += lineUpOffset;
      _initDir = initDir;
    }

    /// <summary>
    /// Needs the start values from an InitObjectID overload first. Writing the position into
    /// _curCoord and reading it back moves _curPos onto the position that coordinate yields, so the
    /// current position and coordinate agree from the start. The result is whatever the subclass
    /// hook returns.
    /// </summary>
    public bool TryPrepare()
    {
      _curPos = _initPos;
      _frontDir = _initDir;

      _curCoord.SetPosition3(_curPos);
      _curPos = _curCoord.ExtractPosition3();

      return _OnTryPrepare();
    }

    protected virtual bool _OnTryPrepare()
    {
      return true;
    }

    public void InitFrontDirection(Vector3 frontDir)
    {
      _initDir = frontDir;
      _frontDir = _initDir;
    }

    public void ChangeFrontDirection(Vector3 frontDir)
    {
      _frontDir = frontDir;
    }

    public void ChangeFrontDirectionForTargetPosition(Vector3 targetPos)
    {
      Vector3 dir;
      // The facing is left untouched when the helper reports that no turn is needed.
      if (_TryGetFrontDirectoinForTargetPosition(targetPos, out dir) == false)
      {
        return;
      }
      ChangeFrontDirection(dir);
    }

    //  현재위치가 목표위치 좌/우를 판단하고, 현재 방향과 일치하는 지 판단
    private bool _TryGetFrontDirectoinForTargetPosition(Vector3 targetPos, out Vector3 outDir)
    {
      // Only the x axis counts, and a dead zone of DirectionTurnTolerance on each side keeps the
      // facing as it is. With current x 0 and tolerance 0.5, a target at 0.3 turns nothing, while
      // a target at 2 flips a left-facing actor (dirX below zero) to Vector3.right and returns
      // true. When no flip is needed, outDir carries the current facing and the result is false.
      float toleranceRange = StaticSingleton<AppConfig>.Instance.DirectionTurnTolerance;
      float curX = this.CurrentPosition.x;
      float dirX = this.FrontDirection.x;

      if (targetPos.x > curX + toleranceRange)
      {
        if (dirX < 0.0f)
        {
          outDir = Vector3.right;
          return true;
        }
      }
      else if (targetPos.x < curX - toleranceRange)
      {
        if (dirX > 0.0f)
        {
          outDir = Vector3.left;
          return true;
        }
      }

      outDir = this.FrontDirection;
      return false;
    }

    public Vector3 FrontDirection
    {
      get { return _frontDir; }
    }

    /// <summary>
    /// Virtual, so subclasses may add work, but the base keeps _curCoord in step with the new
    /// position; unlike TryPrepare it does not snap _curPos to the coordinate.
    /// </summary>
    public virtual void SetCurrentPosition(Vector3 pos)
    {
      _curPos = pos;
      _curCoord.SetPosition3(pos);
    }

    public void SetTargetPosition(Vector3 targetPos)
    {
      _targetPos = targetPos;
      _targetCoord.SetPosition3(targetPos);
    }

    /// <summary>
    /// Going from a coordinate, the target position is derived from it, so the pair stays
    /// consistent whichever setter is used.
    /// </summary>
    public void SetTargetCoord(HexCoord2 targetCoord)
    {
      _targetCoord = targetCoord;
      _targetPos = targetCoord.ExtractPosition3();
    }

    public HexCoord2 CurrentCoord
    {
      get { return _curCoord; }
    }

    public HexCoord2 TargetCoord
    {
      get { return _targetCoord; }
    }

    public Vector3 CurrentPosition
    {
      get { return _curPos; }
    }

    public Vector3 TargetPosition
    {
      get { return _targetPos; }
    }

    /// <summary>
    /// The moving direction is the unit vector from the current to the target position, so the
    /// target must be set first; when both positions coincide, Vector3.Normalize yields the zero
    /// vector.
    /// </summary>
    public virtual void StartMoving()
    {
      _isMoving = true;

      var moveDir = _GetTargetDirection(_targetPos);
      _SetMovingDirection(moveDir);
    }

    /// <summary>
    /// Resets MovingDirection to zero as well as clearing the flag.
    /// </summary>
    public void StopMoving()
    {
      _SetMovingDirection(Vector3.zero);
      _isMoving = false;
    }

    public bool IsMoving
    {
      get { return _isMoving; }
    }

    public void ResetMarkType()
    {
      _markType = MarkType.NONE;
    }

    public void SetMarkType(MarkType markType)
    {
      _markType = markType;
    }

    public bool HasMarkType
    {
      // MarkType.NONE means no mark; the Mark view is shown only for other values.
      get { return _markType != MarkType.NONE; }
    }

    public MarkType MarkType
    {
      get { return _markType; }
    }

    public void ResetChatMessage()
    {
      _chatMessage = string.Empty;
    }

    public void SetChatMessage(string msg)
    {
      _chatMessage = msg;
    }

    public void SetChatMessage(string format, params System.Object[] args)
    {
      SetChatMessage(string.Format(format, args));
    }

    public string ChatMessage
    {
      get { return _chatMessage; }
    }

    public Vector3 MovingDirection { get; protected set; }

    private void _SetMovingDirection(Vector3 dir)
    {
      this.MovingDirection = dir;
    }

    public void ChangeMovingDirection(Vector3 dir)
    {
      this._SetMovingDirection(dir);
    }

    /// <summary>
    /// Points the moving direction at any position without changing _targetPos or IsMoving.
    /// </summary>
    public void ChangeMovingDirectionForTargetPosition(Vector3 targetPos)
    {
      var moveDir = _GetTargetDirection(targetPos);
      _SetMovingDirection(moveDir);
    }

    private Vector3 _GetTargetDirection(Vector3 targetPos)
    {
      return Vector3.Normalize(targetPos - this.CurrentPosition);
    }

    /// <summary>
    /// _TryChangeState calls this after every real state change, so listeners of the event learn of
    /// each change.
    /// </summary>
    public void Refresh()
    {
      ObjectEventManager.RaiseEvent(new ActorUpdatedObjectEvent(this));
    }

    public bool IsObjectID(string objID)
    {
      return this.ObjectID == objID;
    }

    /// <summary>
    /// _OnMakeVoid runs only when the state really changes to VOID, so a second call on a voided
    /// actor returns false and skips the hook.
    /// </summary>
    public bool TryMakeVoid()
    {
      if (_TryChangeState(ActorState.VOID) == false)
      {
        return false;
      }

      _OnMakeVoid();

      return true;
    }

    protected virtual void _OnMakeVoid()
    {
    }

    public virtual void ChangeState(string stateID)
    {
      if (this._TryChangeState(stateID) == false)
      {
        return;
      }
    }

    /// <summary>
    /// Setting the state it already has is a no-op that returns false and raises no event.
    /// </summary>
    protected bool _TryChangeState(string stateID)
    {
      if (this.StateID == stateID)
      {
        return false;
      }

      this.StateID = stateID;
      this.Refresh();

      return true;
    }

    /// <summary>
    /// True when the current state matches any given ID; an empty list yields false.
    /// </summary>
    public bool IsInStateIDs(params string[] stateIDs)
    {
      foreach (var stateID in stateIDs)
      {
        if (IsStateID(stateID) == true)
        {
          return true;
        }
      }
      return false;
    }

    public bool IsStateID(string stateID)
    {
      return (this.StateID == stateID);
    }

    /// <summary>
    /// Every state except VOID counts as alive, including HIDE.
    /// </summary>
    public virtual bool IsAlive
    {
      get
      {
        return (StateID != ActorState.VOID);
      }
    }

    public virtual bool IsHide
    {
      get
      {
        return (StateID == ActorState.HIDE);
      }
    }

    /// <summary>
    /// Copies the team's ID and keeps the reference; BindTeamID only sets the ID and leaves
    /// TeamModel and IsLeader tied to any earlier binding.
    /// </summary>
    public void BindTeamModel(TeamModel teamModel)
    {
      TeamID = teamModel.TeamID;
      _teamModel = teamModel;
    }

    public void BindTeamID(string teamID)
    {
      this.TeamID = teamID;
    }

    /// <summary>
    /// Asks the bound team to remove this actor; the stored TeamID and team reference are not
    /// cleared here, and a team must have been bound.
    /// </summary>
    public void UnbindTeamModel()
    {
      _teamModel.RemoveMemberActorModel(this);
    }

    public bool IsTeamID(string teamID)
    {
      return TeamID == teamID;
    }

    public TeamModel TeamModel
    {
      get { return _teamModel; }
    }

    public bool IsLeader
    {
      get
      {
        // An actor with no team counts as its own leader; otherwise its object ID is compared with
        // the team's LeaderID.
        if (_teamModel == null)
        {
          return true;
        }
        return this.IsObjectID(_teamModel.LeaderID);
      }
    }

    /// <summary>
    /// Requires a bound team; the index comes from the team's member lookup by object ID.
    /// </summary>
    public int TeamIndex
    {
      get
      {
        return _teamModel.GetMemberIndex(_objectID);
      }
    }

    /// <summary>
    /// Returns an offset, not a world position: the direction from the target toward this actor,
    /// scaled to the smaller of their distance and maxDist. With this actor at (4,0,0), the target
    /// at (1,0,0) and maxDist 2, the result is (2,0,0).
    /// </summary>
    public Vector3 GetAwayPosition(ActorModel target, float maxDist)
    {
      var diffDist = this.CurrentPosition - target.CurrentPosition;
      var awayDir = diffDist.normalized;
      var distance = diffDist.magnitude;

      var safeDist = Mathf.Min(distance, maxDist);
      var awayPos = awayDir * safeDist;

      return awayPos;
    }

    public float GetDistance(ActorModel target)
    {
      return (this.CurrentPosition - target.CurrentPosition).magnitude;
    }
    /// <summary>
    /// A zero radius means an exact match, apart from the shared error tolerance.
    /// </summary>
    public bool IsCurrentPosition(Vector3 pos)
    {
      return this.IsInCircle(pos, 0.0f);
    }

    /// <summary>
    /// Compares hex coordinates, so two positions that map to the same coordinate match even where
    /// IsCurrentPosition would not.
    /// </summary>
    public bool IsCurrentCoord(HexCoord2 coord)
    {
      return this.CurrentCoord.Equals(coord);
    }

    public bool IsInCircle(ActorModel target, float radiusRange)
    {
      return this.IsInCircle(target.CurrentPosition, radiusRange);
    }

    public bool IsInCircle(Vector3 targetPos, float radiusRange)
    {

      // The shared static tolerance is added to every radius here.
      return Vector3Helper.IsInCircle(targetPos, this.CurrentPosition, (radiusRange + _errorTolerance));
    }

    public void ResetApproachDelta()
    {
      _approachDelta = Vector3.zero;
    }

    public void SetApproachDelta(Vector3 delta)
    {
      _approachDelta = delta;
    }

    public Vector3 ApproachDelta
    {
      get { return _approachDelta; }
    }

    public static void SetErrorTolerance(float tolerance)
    {
      _errorTolerance = tolerance;
    }

    /// <summary>
    /// Returns true for the three attributes handled here, even when the view lacks the widget type
    /// asked for; other names fall through to Document. The State label displays the object ID.
    /// </summary>
    protected override bool _TrySyncUIView(string attrName, UIView view)
    {
      switch (attrName)
      {
        case "State":
          UILabel stateLabel;
          if (this._TryGetUIWidget(view, out stateLabel) == true)
          {
            stateLabel.text = this.ObjectID;
          }
          break;
        case "Chat":
          UILabel chatLabel;
          if (this._TryGetUIWidget(view, out chatLabel) == true)
          {
            chatLabel.text = this.ChatMessage;
          }
          break;
        case "Mark":
          UIWidget markSprite;
          if (this._TryGetUIWidget(view, out markSprite) == true)
          {
            markSprite.gameObject.SetActive(this.HasMarkType);
          }
          break;
        default:
          return base._TrySyncUIView(attrName, view);
      }

      return true;
    }
  }
}
