/*
 * Steers a HexMover toward a target mover on a hex map until it stands in a valid attack position,
 * and keeps the map's occupancy and reservations in step. StartThink starts a coroutine that runs
 * _Think every 0.1 seconds. _Think checks the current destination and position and marks the
 * controller dirty when either is off; a dirty flag makes _Approach choose a coordinate and pass
 * it to _Move. Mover start and stop events release and claim occupancy, and a stop also ends the
 * approach. Prepare or SetMoverInfo and BindHexMapManager must run before thinking starts, because
 * many checks call the map manager without a null check.
 */
using System.Collections;
using System.Collections.Generic;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Types;
using UnityEngine;

namespace Telreto.ProjectD.Framework.Controllers {
	[RequireComponent(typeof(HexMover))]
	public class HexMoverController : MRInspector.MRBehaviour {
		/// <summary>
		/// Seconds between think passes; each loop of _AsyncThink waits this long before calling
		/// _Think.
		/// </summary>
		const float _thinkTimeSpan = 0.1f;

		protected HexMover _mover = null;
		/// <summary>
		/// Set whenever a pass finds the mover needs a new destination; _AsyncThink clears it and
		/// calls _Approach at most once per pass, so several requests in one pass collapse into one
		/// approach.
		/// </summary>
		protected bool _isDirty = false;
		[SerializeField]
		protected HexMapManager _hexMapManager = null;
		/// <summary>
		/// Set by Prepare; decides which side the BASE_DIRECTION search tries first.
		/// </summary>
		protected bool _baseDirectionIsRight;

		protected HexMover _targetMover = null;
		/// <summary>
		/// Target coordinate seen on the last pass; a change triggers a new approach. With no
		/// target it holds the mover's own coordinate.
		/// </summary>
		protected HexCoord2 _targetMoverCoord = HexCoord2.ZERO;

		/// <summary>
		/// The accepted distance band to the target runs from _minGridRange to _gridRange
		/// inclusive; with 2 and 5, distances 2 through 5 pass IsValidPosition.
		/// </summary>
		protected int _gridRange = 5;
		protected int _minGridRange = 2;
		/// <summary>
		/// When the target is farther than _gridRange plus this buffer (7 by default), _Approach
		/// heads straight for the target instead of searching for an approachable cell.
		/// </summary>
		protected int _reserveBufferRange = 2;
		/// <summary>
		/// Sector angle passed to HexHelper.IsInAngle; SetMoverInfo and Prepare replace it with the
		/// configured ApproachableSectorAngle.
		/// </summary>
		float _approachableLimitAngle = 30f;

		float _movingSpeed = 4f;
		EasingType _easingType = EasingType.Linear;

		/// <summary>
		/// Chosen by the map manager each time StartThink runs; selects the side-search order used
		/// by _TryGetApproachableCoord.
		/// </summary>
		ApproachingMethod _curApproachingCondition;

		/// <summary>
		/// Set when the mover stops or when a pass finds a valid position; StartThink clears it.
		/// </summary>
		bool _isApproachingDone = false;
		/// <summary>
		/// True while _AsyncThink loops; stops StartThink from launching a second coroutine.
		/// </summary>
		bool _isThinking = false;

		public int GridRange { get { return _gridRange; } }

		public override string Represent ()
		{
			if (_targetMover == null) {
				return "not_bound_target_actor";
			}

			return string.Format("target_actor:{0}", _targetMover.name);
		}

		void Awake ()
		{
			_mover = GetComponent<HexMover>();
			_mover.OnStarted += _OnMoverStarted;
			_mover.OnStopped += _OnMoverStopped;
		}

		void OnDestroy ()
		{
			_mover.OnStarted -= _OnMoverStarted;
			_mover.OnStopped -= _OnMoverStopped;
		}

		/// <summary>
		/// Applies speed and easing to the mover at once; _Move re-applies the same values before
		/// every move.
		/// </summary>
		public void SetMoverInfo (float movingSpeed, EasingType easingType)
		{
			_movingSpeed = movingSpeed;
			_easingType = easingType;

			_mover.Initialize(_movingSpeed, _easingType);

			_approachableLimitAngle = AppConfig.Instance.ApproachableSectorAngle;
		}

		/// <summary>
		/// Like SetMoverInfo, but easing is always linear, and it also records the base direction
		/// used by BASE_DIRECTION.
		/// </summary>
		public void Prepare (float movingSpeed, bool baseDirectionIsRight)
		{
			_movingSpeed = movingSpeed;
			_easingType = EasingType.Linear;
			_mover.Initialize (_movingSpeed, _easingType);
			_approachableLimitAngle = AppConfig.Instance.ApproachableSectorAngle;
			_baseDirectionIsRight = baseDirectionIsRight;
		}

		public void BindHexMapManager (HexMapManager hexMapManager)
		{
			_hexMapManager = hexMapManager;
		}

		/// <summary>
		/// The mover gives up its cell as soon as it starts moving, so the cell no longer counts as
		/// occupied while it travels.
		/// </summary>
		void _OnMoverStarted ()
		{
			_hexMapManager.ReleaseOccupied(_mover.name);
		}

		/// <summary>
		/// On arrival the mover claims its cell and the approach is marked done; the think loop
		/// ends once IsApproachingDone also sees the mover stopped.
		/// </summary>
		void _OnMoverStopped ()
		{
			_hexMapManager.SetOccupied(_mover.name, _mover.CurrentFrameCoord);
			_isApproachingDone = true;
		}

		public bool IsMoving
		{
			get {
				if (_mover == null) {
					return false;
				}

				return _mover.IsMoving;
			}
		}

		public bool IsApproachingDone
		{
			get {
				// Also requires the mover to be stopped, because _Think can set _isApproachingDone
				// while the mover is still travelling.
				return _isApproachingDone && (_mover.IsMoving == false);
			}
		}

		/// <summary>
		/// A position is valid when no other occupant holds the mover's cell, the target is between
		/// _minGridRange and _gridRange away and inside the approachable sector, and, at distances
		/// below 3, the neighbouring cell on the target's side is free.
		/// </summary>
		public bool IsValidPosition {
			get {
				if (_mover == null) {
					return false;
				}

				if (_targetMover == null) {
					return false;
				}

				if (_hexMapManager.IsOccupied(_mover.CurrentFrameCoord, _mover.name)) {
					return false;
				}

				var myCoord = _mover.CurrentFrameCoord;
				var targetCoord = _targetMover.CurrentFrameCoord;

				var distance = myCoord.Distance(targetCoord);
				if (distance < 3) {
					// vs super mech distance 3 is to close so that we feel like can not attack.
					var exceptionCoord = (targetCoord.X > myCoord.X) ? 
						new HexCoord2(myCoord.X + 1, myCoord.Y) : 
						new HexCoord2(myCoord.X - 1, myCoord.Y);
					// Example: the mover is at (4,0), the target is at (6,1) and the distance is
					// 2, so cell (5,0) is checked; if it is occupied, the position is rejected.
					if (_hexMapManager.IsOccupied(exceptionCoord, string.Empty)) {
						return false;
					}
				}

				// With the defaults 5 and 2, distances 0 and 1 and anything from 6 upward are
				// rejected.
				if ((distance > _gridRange) || (distance < _minGridRange)) {
					return false;
				}

				if (HexHelper.IsInAngle(myCoord, targetCoord, _approachableLimitAngle) == false) {
					return false;
				}

				return true;
			}
		}

		public void SetTargetMover (HexMover targetMover)
		{
			_targetMover = targetMover;
		}

		public void SetTargetMover (HexMover targetMover, int gridRange)
		{
			_targetMover = targetMover;

			SetGridRange(gridRange);
		}

		public void SetGridRange (int gridRange)
		{
			_gridRange = gridRange;
		}

		[ContextMenu("Set Dirty")]
		void _SetDirty ()
		{
			_isDirty = true;
		}

		/// <summary>
		/// Clears the done flag and marks the controller dirty so the first pass approaches at
		/// once. The coroutine runs to its first wait before the condition is chosen, and _Think
		/// only runs after that wait, so the condition is set in time. The coroutine is started by
		/// name so that StopThink can stop it by name.
		/// </summary>
		[ContextMenu("Start Think")]
		public void StartThink ()
		{
			_isApproachingDone = false;
			_SetDirty();

			if (_isThinking == false) {
				StartCoroutine("_AsyncThink");
			}

			_curApproachingCondition = _SelectApproachingCondition();
		}

		/// <summary>
		/// Clears the loop flag, stops the coroutine and halts the mover in place; the mover keeps
		/// its cell if the approach had finished.
		/// </summary>
		[ContextMenu("Stop Think")]
		public void StopThink ()
		{
			_isThinking = false;
			StopCoroutine("_AsyncThink");
			_StopMoving();
		}

		/// <summary>
		/// Each pass waits, runs _Think, approaches if the controller is dirty, and leaves the loop
		/// once the approach is done and the mover is stopped.
		/// </summary>
		IEnumerator _AsyncThink ()
		{
			_isThinking = true;
			while (_isThinking) {
				yield return new WaitForSeconds(_thinkTimeSpan);

				_Think();
				
				if (_isDirty) {
					_isDirty = false;
					_Approach();
				}

				if (IsApproachingDone) {
					break;
				}
			}

			// Reached when the approach completes or when _isThinking is cleared, so the mover is
			// halted in either case.
			StopThink();
		}

		/// <summary>
		/// Decides whether a new approach is needed; each early return after _SetDirty makes the
		/// same pass call _Approach.
		/// </summary>
		protected void _Think ()
		{
			if (_targetMover == null) {
				// With no target, the mover's own cell becomes the goal and the flag stays dirty,
				// so every pass re-approaches in place.
				_targetMoverCoord = _mover.CurrentFrameCoord;
				_SetDirty();
				return;
			}

			if (_targetMover == _mover) {
				return;
			}

			var curTargetMoverCoord = _targetMover.CurrentFrameCoord;
			var myCurCoord = _mover.CurrentFrameCoord;
			var estimateDistance = curTargetMoverCoord.EstimateDistance(myCurCoord);
			// The mover's current destination, which is rejected if it is off the map, occupied or
			// reserved.
			var targetMoveCoord = _mover.TargetCoord;

			if (_hexMapManager.IsInbound(targetMoveCoord) == false) {
				_SetDirty();
				return;
			}
		
			if (_hexMapManager.IsOccupied(targetMoveCoord, _mover.name)) {
				_SetDirty();
				return;
			}

			if (_hexMapManager.IsReserved(targetMoveCoord, _mover.name)) {
				_SetDirty();
				return;
			}

			if (IsValidPosition == false) {
				_SetDirty();
				return;
			}
			
			if (IsValidPosition) {
				_isApproachingDone = true;
			}

			// Even in a valid position, a target that has moved since the last pass triggers a
			// fresh approach.
			if (_targetMoverCoord.Equals(_targetMover.CurrentFrameCoord) == false) {
				_targetMoverCoord = _targetMover.CurrentFrameCoord;
				_SetDirty();
				return;
			}
		}

		/// <summary>
		/// Falls back to APPROACHING_DIRECTION when no map manager is bound.
		/// </summary>
		protected virtual ApproachingMethod _SelectApproachingCondition ()
		{
			if (_hexMapManager == null) {
				return ApproachingMethod.APPROACHING_DIRECTION;
			}

			return _hexMapManager.SelectApproachingCondition (_mover.name);
		}

		/// <summary>
		/// Tries these steps in order: stay put without a target, keep a valid position, chase a
		/// target beyond range plus buffer, move to an approachable cell and reserve it, and
		/// otherwise chase the target directly.
		/// </summary>
		protected virtual void _Approach ()
		{
			if (_targetMover == null) {
				_Move(_mover.CurrentFrameCoord);
				_hexMapManager.SetOccupied(_mover.name, _mover.CurrentFrameCoord);
				return;
			}

			if (IsValidPosition) {
				return;
			}

			var distance0 = _targetMover.CurrentFrameCoord.Distance(_mover.CurrentFrameCoord);
			// Example: with _gridRange 5 and buffer 2, a target 8 cells away is chased directly;
			// at 7 or less an approachable cell is searched for.
			if (distance0 > (_gridRange + _reserveBufferRange)) {
				_Move(_targetMover.CurrentFrameCoord);
				return;
			}

			HexCoord2 approachableCoord;
			if (_TryGetApproachableCoord(_targetMover.CurrentFrameCoord, _curApproachingCondition, out approachableCoord)) {
				_Move(approachableCoord);
				_hexMapManager.SetReserve(_mover.name, approachableCoord);
			} else {
				_Move(_targetMover.CurrentFrameCoord);
			}
		}

		/// <summary>
		/// Re-applies speed and easing, then returns if the destination is unchanged. A moving
		/// mover is redirected and stops if the redirect fails; an idle mover starts toward the
		/// cell.
		/// </summary>
		protected void _Move (HexCoord2 targetCoord)
		{
			_mover.Initialize(_movingSpeed, _easingType);

			if (_mover.TargetCoord.Equals(targetCoord)) {
				return;
			}

			if (_mover.IsMoving) {
				if (_mover.TryChangeTargetCoord(targetCoord) == false) {
					_mover.StopMoving();
					return;
				}
			} else {
				if (_mover.TryStartMoving(targetCoord) == false) {
					return;
				}
			}
		}

		/// <summary>
		/// Halts the mover by restarting it toward its current cell, or stops it outright if that
		/// fails; a finished approach keeps its cell claimed.
		/// </summary>
		protected virtual void _StopMoving ()
		{
			if (_mover == null) {
				return;
			}

			var curCoord = _mover.CurrentFrameCoord;
			if (IsApproachingDone && (_mover.IsMoving == false)) {
				// Sustain occupied
				_hexMapManager.SetOccupied(_mover.name, curCoord);
			}

			if (_mover.TryStartMoving(curCoord) == false) {
				_mover.StopMoving();
			}
		}

		/// <summary>
		/// Selects the search order from the condition; any other condition returns false and
		/// leaves outCoord as targetCoord.
		/// </summary>
		protected bool _TryGetApproachableCoord (HexCoord2 targetCoord, ApproachingMethod condition, out HexCoord2 outCoord)
		{
			outCoord = targetCoord;
			switch (condition) {
				case ApproachingMethod.APPROACHING_DIRECTION:
				if (_targetMover != null) {
					// Compares world x positions: a mover left of the target gets true, which
					// makes the left sector be searched first.
					var approachingDirectionIsRight = _mover.CurrentPosition.x < _targetMover.CurrentPosition.x;
					if (_TryGetCoordByApproachingDirection(targetCoord, approachingDirectionIsRight, out outCoord)) {
						return true;
					}
				}
				break;

				case ApproachingMethod.BASE_DIRECTION:
				if (_TryGetCoordByBaseDirection (targetCoord, out outCoord)) {
					return true;
				}
				break;
			}

			return false;
		}

		/// <summary>
		/// A true flag searches the right sector first and then the left; false does the reverse.
		/// </summary>
		protected bool _TryGetApproachableCoord (HexCoord2 targetCoord, bool approachingFromRight, out HexCoord2 outCoord)
		{
			outCoord = targetCoord;
			if (approachingFromRight) {
				if (_TryGetRightNearestSector(targetCoord, out outCoord)) {
					return true;
				} else if (_TryGetLeftNearestSector(targetCoord, out outCoord)) {
					return true;
				}
			} else {
				if (_TryGetLeftNearestSector(targetCoord, out outCoord)) {
					return true;
				} else if (_TryGetRightNearestSector(targetCoord, out outCoord)) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// A true flag searches the left sector first and then the right; false does the reverse.
		/// </summary>
		protected bool _TryGetCoordByApproachingDirection (HexCoord2 targetCoord, bool approachingDirectionIsRight, out HexCoord2 outCoord)
		{
			outCoord = targetCoord;
			if (approachingDirectionIsRight) {
				if (_TryGetLeftNearestSector(targetCoord, out outCoord)) {
					return true;
				} else if (_TryGetRightNearestSector(targetCoord, out outCoord)) {
					return true;
				}
			} else {
				if (_TryGetRightNearestSector(targetCoord, out outCoord)) {
					return true;
				} else if (_TryGetLeftNearestSector(targetCoord, out outCoord)) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Same order as the approaching-direction search, but driven by _baseDirectionIsRight from
		/// Prepare.
		/// </summary>
		bool _TryGetCoordByBaseDirection (HexCoord2 targetCoord, out HexCoord2 outCoord)
		{
			outCoord = targetCoord;
			if (_baseDirectionIsRight) {
				if (_TryGetLeftNearestSector(targetCoord, out outCoord)) {
					return true;
				} else if (_TryGetRightNearestSector(targetCoord, out outCoord)) {
					return true;
				}
			} else {
				if (_TryGetRightNearestSector(targetCoord, out outCoord)) {
					return true;
				} else if (_TryGetLeftNearestSector(targetCoord, out outCoord)) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Both sector searches pass the mover's name, its current cell and the same min and max
		/// range that IsValidPosition enforces.
		/// </summary>
		protected bool _TryGetLeftNearestSector (HexCoord2 targetCoord, out HexCoord2 outCoord)
		{
			return _hexMapManager.TryGetLeftApproachingCoord(_mover.name, _mover.CurrentFrameCoord, targetCoord, _minGridRange, _gridRange, out outCoord);
		}

		protected bool _TryGetRightNearestSector (HexCoord2 targetCoord, out HexCoord2 outCoord)
		{
			return _hexMapManager.TryGetRightApproachingCoord(_mover.name, _mover.CurrentFrameCoord, targetCoord, _minGridRange, _gridRange, out outCoord);
		}
	}
}
