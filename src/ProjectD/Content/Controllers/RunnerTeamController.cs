/*
 * Moves a runner team along x at a speed taken from InGameStatistics and tracks the distance
 * toward a stage goal. StartMove begins the movement, BeginStage adds stage distance and registers
 * the goal callback, and Update advances the position every frame while moving. Distance counts
 * into the model only between BeginStage and EndStage. Slot lookups and swaps go to the
 * RunnerTeamSlotBinder on the same GameObject.
 */
using System;
using Telreto.ProjectD.Content.Binders;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Content.Singletons;
using UnityEngine;

namespace Telreto.ProjectD.Content.Controllers
{
    public class RunnerTeamController : BaseBehaviour
    {
        private Action<bool> _OnApprochGoal;

        private RunnerTeamModel _teamModel;

        /// <summary>
        /// -1 marks "not read yet". _RunSpeed fetches the value on first use, and UpdateSpeed
        /// refreshes it when stats change.
        /// </summary>
        private float _cachedRunSpeed = -1f;

        private bool _isMoving;

        private bool _isStartedStage;

        private RunnerTeamSlotBinder _slotBinder;

        private float _RunSpeed
        {
            get
            {
                if (_cachedRunSpeed < 0f)
                {
                    _cachedRunSpeed = InGameStatistics.Instance.RunnerTeamSpeed;
                }
                return _cachedRunSpeed;
            }
        }

        /// <summary>
        /// Created on first access. Update, StartMove and BeginStage use the _teamModel field
        /// directly, so Prepare or this property must run before them.
        /// </summary>
        public RunnerTeamModel RunnerTeamModel
        {
            get
            {
                if (_teamModel == null)
                {
                    _teamModel = new RunnerTeamModel ();
                }
                return _teamModel;
            }
        }

        protected override void _OnAwake ()
        {
            _slotBinder = GetComponent<RunnerTeamSlotBinder> ();
            _slotBinder.RefreshSlots ();
        }

        public void Prepare ()
        {
            _isMoving = false;
            _isStartedStage = false;
            RunnerTeamModel.Reset ();
        }

        private void Update ()
        {
            if (!_isMoving)
                return;

            // Frame-rate independent step: speed 5 at deltaTime 0.02 moves the team 0.1 units.
            var amount = _RunSpeed * Time.deltaTime;
            var localPos = transform.localPosition;
            localPos.x += amount;
            transform.localPosition = localPos;

            if (_isStartedStage)
            {
                var beforeIsGoal = _teamModel.IsGoal;
                _teamModel.UpdateDistance(amount);
                // Fires only on the frame the goal is first reached, so it fires once per
                // transition.
                if (!beforeIsGoal && _teamModel.IsGoal && _OnApprochGoal != null)
                {
                    _OnApprochGoal (true);
                }
            }
        }

        public Transform GetTeamSlotParent (int slotNum)
        {
            return _slotBinder.GetTeamSlotParent (slotNum);
        }

        public int GetSlotIndex (Transform slotTransform)
        {
            return _slotBinder.GetSlotIndex (slotTransform);
        }

        public void SwitchTeamSlot (int switchCount)
        {
            _slotBinder.SwitchTeamSlot (switchCount);
        }

        public void StartMove ()
        {
            _isMoving = true;
            _teamModel.Reset ();
        }

        public void StopMove ()
        {
            // Freezes the position and stops distance counting, since Update returns early.
            _isMoving = false;
        }

        public void BeginStage (float stageDist, Action<bool> onApprochedGoal)
        {
            _isStartedStage = true;
            // Extends the goal through the model and replaces any earlier goal callback.
            _teamModel.AddGoalDistance (stageDist);
            _OnApprochGoal = onApprochedGoal;
        }

        public void EndStage ()
        {
            // The team keeps moving after this call; only the distance and goal tracking stop.
            _isStartedStage = false;
        }

        /// <summary>
        /// Call this after InGameStatistics changes the team speed, because _RunSpeed otherwise
        /// keeps the cached value.
        /// </summary>
        public void UpdateSpeed ()
        {
            _cachedRunSpeed = InGameStatistics.Instance.RunnerTeamSpeed;
        }
    }
}
