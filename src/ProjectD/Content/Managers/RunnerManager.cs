/*
 * Keeps the runner team and its runners for a run stage. On start it loads the runner and HUD
 * prefabs and clones the team template, then clones runners into team slots as they are added,
 * each with an optional HUD. Attack events go to the runner that is flagged first and alive;
 * attacks it cannot play yet are queued briefly and retried each frame from Update. Up and down
 * attacks make each alive runner change line in turn, and the _isLineMoving flag set by that
 * coroutine both stops queued attacks from expiring and delays slot switches. Runner deaths lead
 * to a slot switch or, with nobody left, to the stage-end callback.
 */
using Telreto.ProjectD.Content.Configs;
using Telreto.ProjectD.Content.Controllers;
using Telreto.ProjectD.Content.Events;
using Telreto.ProjectD.Content.Helpers;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Content.Protos;
using Telreto.ProjectD.Content.Singletons;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Framework.Managers;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Telreto.ProjectD.Content.Managers
{
    public class RunnerManager : BaseManager
    {
        /// <summary>
        /// Parent for cloned runner HUDs; when it is unset, AddRunner still adds the runner but
        /// creates no HUD.
        /// </summary>
        [SerializeField]
        private Transform _HUDRootTransform = null;

        /// <summary>
        /// Both prefabs are filled by _TryLoadTemplates during _OnStart; AddRunner and
        /// MakeTutorialRunner clone _runnerPrefab and expect it to be loaded.
        /// </summary>
        private GameObject _runnerPrefab = null;
        private GameObject _hudPrefab = null;

        private RunnerTeamController _teamController = null;
        /// <summary>
        /// Dead runners stay in this list, so most queries filter on IsAlive; after _RefreshRunners
        /// the list is ordered by team slot index.
        /// </summary>
        private List<RunnerController> _runnerControllers = new List<RunnerController>();

        /// <summary>
        /// Attacks that could not be played at once, each paired with the Time.timeSinceLevelLoad
        /// value at which it was queued; at most 3 are held and the oldest is retried first.
        /// </summary>
        private List<KeyValuePair<AttackType, float>> _reservedAttacks = new List<KeyValuePair<AttackType, float>>();

        /// <summary>
        /// Creates the team on first access, so callers can get the transform before _OnStart has
        /// run; returns null if the team template cannot be loaded.
        /// </summary>
        public Transform TeamTransform
        {
            get
            {
                if (_teamController == null)
                {
                    if (!_TryLoadRunnerTeam())
                    {
                        return null;
                    }
                }

                return _teamController.transform;
            }
        }

        /// <summary>
        /// Unlike TeamTransform this does not load the team, and it returns null until the team
        /// exists.
        /// </summary>
        public RunnerTeamModel RunnerTeamModel
        {
            get
            {
                if (_teamController != null)
                {
                    return _teamController.RunnerTeamModel;
                }

                return null;
            }
        }

        /// <summary>
        /// Returns the runner whose first flag is set and who is alive; between the first runner
        /// dying and the next _RefreshRunners call this can be null even though others survive.
        /// </summary>
        public RunnerController _FindFirstRunnerController()
        {
            foreach (RunnerController eachController in _runnerControllers)
            {
                if (eachController.IsFirst && eachController.IsAlive)
                {
                    return eachController;
                }
            }

            return null;
        }

        /// <summary>
        /// Set by BeginStage and called with false from _OnRunnerDie once no runner is left alive.
        /// </summary>
        private Action<bool> _onStageEnd = null;
        private Action<AttackType, bool> _onAttacked = null;
        /// <summary>
        /// Subscribes with +=, so adding the same delegate twice makes it run twice for each played
        /// attack.
        /// </summary>
        public void AddOnAttack(Action<AttackType, bool> onAttack)
        {
            _onAttacked += onAttack;
        }

        /// <summary>
        /// Counts live runners only, since dead controllers stay in the list.
        /// </summary>
        public int AliveRunnerCount()
        {
            int count = 0;
            foreach (RunnerController runner in _runnerControllers)
            {
                if (runner.IsAlive)
                {
                    count++;
                }
            }

            return count;
        }

        #region Life Cycle

        /// <summary>
        /// Start fails if either the templates or the team cannot be loaded, and the team is
        /// prepared only after both succeed; the coroutine never waits, so it finishes in the frame
        /// it starts.
        /// </summary>
        protected override IEnumerator _OnStart(Action<StartState> onResult)
        {
            // 런너 템플릿
            if (!_TryLoadTemplates())
            {
                onResult(StartState.FAILED);
                yield break;
            }

            // 런너 팀 로드
            if (!_TryLoadRunnerTeam())
            {
                onResult(StartState.FAILED);
                yield break;
            }

            _teamController.Prepare();
            onResult(StartState.SUCCEEDED);
        }

        private bool _TryLoadTemplates()
        {
            ResourceManager resourceManager = ResourceManager.Instance;

            if (!resourceManager.TryLoadPrefab("RunGame/Templates/RunnerTemplate", out _runnerPrefab))
            {
                return false;
            }

            if (!resourceManager.TryLoadPrefab("RunGame/UI/HUDs/RunnerHUD", out _hudPrefab))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true at once when a team controller already exists. Otherwise it clones the team
        /// template under this manager and gets or adds its RunnerTeamController, so the controller
        /// is present even if the prefab lacks one.
        /// </summary>
        private bool _TryLoadRunnerTeam()
        {
            if (_teamController != null)
            {
                return true;
            }

            GameObject teamPrefab = null;
            ResourceManager resourceManager = ResourceManager.Instance;
            if (resourceManager.TryLoadPrefab("RunGame/Templates/TeamTemplate", out teamPrefab))
            {
                Transform team = CloningHelper.Clone(transform, teamPrefab.transform);
                _teamController = team.gameObject.GetComponent<RunnerTeamController>();
                if (_teamController == null)
                {
                    _teamController = team.gameObject.AddComponent<RunnerTeamController>();
                }

                return true;
            }

            return false;
        }

        protected override void _RegisterEvents()
        {
            ObjectEventManager.RegisterEvent<RunnerAttackObjectEvent>(_OnRunnerAttackEvent);
        }

        protected override void _UnregisterEvents()
        {
            ObjectEventManager.UnregisterEvent<RunnerAttackObjectEvent>(_OnRunnerAttackEvent);
        }

        // 런너에게 공격 명령을 내림
        private void _OnRunnerAttackEvent(RunnerAttackObjectEvent evt)
        {
            // With no living first runner the attack is dropped, not queued.
            RunnerController controller = _FindFirstRunnerController();
            if (controller == null)
            {
                return;
            }

            // A refused skill, or an attack refused because of overheat, cancels every queued
            // attack instead of being queued itself. Other refused attacks are queued with a
            // timestamp while fewer than 3 are waiting, so a fourth is dropped.
            if (!controller.TryPlayAttack(evt.AttackType))
            {
                if (evt.AttackType == AttackType.SKILL)
                {
                    _reservedAttacks.Clear();
                }
                else if (controller.IsOverheat(evt.AttackType))
                {
                    _reservedAttacks.Clear();
                }
                else if (_reservedAttacks.Count < 3)
                {
                    _reservedAttacks.Add(new KeyValuePair<AttackType, float>(evt.AttackType, Time.timeSinceLevelLoad));
                }
                return;
            }

            // Listeners hear only attacks that were played, and the overheat state they get is
            // read after TryPlayAttack has returned.
            if (_onAttacked != null)
            {
                _onAttacked(evt.AttackType, controller.IsOverheat(evt.AttackType));
            }

            // A played attack empties the queue, so older inputs still waiting are discarded once
            // a newer one gets through.
            _reservedAttacks.Clear();

            // Only UP and DOWN move the runners between lines; other attack types play without a
            // line change.
            if (evt.AttackType == AttackType.UP)
            {
                StartCoroutine(_StartRunnerChangeLine(true));
            }
            else if (evt.AttackType == AttackType.DOWN)
            {
                StartCoroutine(_StartRunnerChangeLine(false));
            }
        }

        private void Update()
        {
            _UpdateReservedAttacks();
        }

        /// <summary>
        /// Runs each frame: it first expires old entries, then retries only the oldest one, at most
        /// once per frame.
        /// </summary>
        private void _UpdateReservedAttacks()
        {
            if (_reservedAttacks.Count == 0)
            {
                return;
            }

            // Entries expire more than 0.3 seconds after being queued, but not while a line change
            // runs, so an attack queued during a move waits for it. For example, an entry queued
            // at 10.0 is dropped on the first frame after 10.3 in which no line change is running.
            if (!_isLineMoving)
            {
                _reservedAttacks.RemoveAll(eachPair =>
                {
                    float terms = Time.timeSinceLevelLoad - eachPair.Value;
                    if (terms > 0.3f)
                    {
                        return true;
                    }
                    return false;
                });
            }

            if (_reservedAttacks.Count == 0)
            {
                return;
            }

            // With no first runner the whole queue is discarded rather than kept for later.
            RunnerController firstRunner = _FindFirstRunnerController();
            if (firstRunner == null)
            {
                _reservedAttacks.Clear();
                return;
            }

            AttackType attackType = _reservedAttacks[0].Key;
            // A successful retry removes only that entry and starts a line change for UP or DOWN.
            // Unlike the event path, it does not call the _onAttacked listeners or clear the
            // remaining entries.
            if (firstRunner.TryPlayAttack(attackType))
            {
                _reservedAttacks.RemoveAt(0);
                if (attackType == AttackType.UP)
                {
                    StartCoroutine(_StartRunnerChangeLine(true));
                }
                else if (attackType == AttackType.DOWN)
                {
                    StartCoroutine(_StartRunnerChangeLine(false));
                }
            }
        }


        #endregion Life Cycle

        #region Runner Handlers

        /// <summary>
        /// True from the start to the end of a _StartRunnerChangeLine run; read by
        /// _UpdateReservedAttacks and _OnStartSwitch.
        /// </summary>
        bool _isLineMoving = false; 
        /// <summary>
        /// Iterates a copy of the runner list because the loop yields and AddRunner may add to the
        /// list meanwhile, which would break a foreach over the list itself. Each alive runner
        /// waits 0.08 seconds and then gets StartChangeLine with 0.1, so three alive runners start
        /// at about 0.08, 0.16 and 0.24 seconds. Liveness is checked before the wait, not after it.
        /// </summary>
        private IEnumerator _StartRunnerChangeLine(bool isUp)
        {
            _isLineMoving = true;

            List<RunnerController> runners = new List<RunnerController>();
            runners.AddRange(_runnerControllers);

            foreach (RunnerController eachRunner in runners)
            {
                if (!eachRunner.IsAlive)
                {
                    continue;
                }

                yield return new WaitForSeconds(0.08f);

                eachRunner.StartChangeLine(isUp, 0.1f);
            }

            _isLineMoving = false;
        }

        #endregion Runner Handlers

        #region Util

        /// <summary>
        /// 팀 전진, 후진
        /// </summary>
        public void StartMove()
        {
            // Hands off to the team, which must already be loaded; neither move method calls
            // _TryLoadRunnerTeam.
            _teamController.StartMove();
        }

        public void StopMove()
        {
            _teamController.StopMove();
        }

        #endregion Util

        #region Method

        /// <summary>
        /// Clears attacks queued in the previous stage and re-sorts runners and re-picks the first
        /// one before the team begins the stage. It then calls SetInvincible(0f) on each alive
        /// runner. The same onStageEnd callback goes to the team and is kept for _OnRunnerDie.
        /// </summary>
        public void BeginStage(float stageDistance, Action<bool> onStageEnd)
        {
            _reservedAttacks.Clear();

            _onStageEnd = onStageEnd;

            _RefreshRunners();
            _teamController.BeginStage(stageDistance, onStageEnd);

            List<RunnerController> aliveRunners = _runnerControllers.FindAll(r => { return r.IsAlive; });
            if(aliveRunners.Count != 0)
            {
                foreach (RunnerController each in _runnerControllers)
                {
                    if (each.IsAlive)
                    {
                        each.SetInvincible(0f);
                    }
                }
            }
        }

        /// <summary>
        /// After the team ends the stage, each alive runner gets SetInvincible(999f), against 0f in
        /// BeginStage and 2f after a death.
        /// </summary>
        public void EndStage()
        {
            _teamController.EndStage();

            List<RunnerController> aliveRunners = _runnerControllers.FindAll(r => { return r.IsAlive; });
            if (aliveRunners.Count != 0)
            {
                foreach (RunnerController each in _runnerControllers)
                {
                    if (each.IsAlive)
                    {
                        each.SetInvincible(999f);
                    }
                }
            }
        }

        /// <summary>
        /// The new runner takes the team slot given for the current alive count, so with two alive
        /// runners the team is asked for slot 2. If the team returns no slot, no runner is created.
        /// </summary>
        public void AddRunner(RunnerProto runnerProto)
        {
            int aliveCount = 0;
            foreach (RunnerController eachRunner in _runnerControllers)
            {
                if (eachRunner.IsAlive)
                {
                    aliveCount++;
                }
            }

            Transform teamSlotParent = _teamController.GetTeamSlotParent(aliveCount);
            if (teamSlotParent == null)
            {
                return;
            }

            // 런너 클론
            Transform runnerTransform = CloningHelper.Clone(teamSlotParent, _runnerPrefab.transform);
            // Sets the runner's local height to what GridHelper gives for coordinate 1, with x and
            // z at 0 inside its slot.
            float runnerCoordY = GridHelper.ConvertCoordYToPositionY(1);
            runnerTransform.localPosition = new Vector3(0f, runnerCoordY, 0f);
            GameObject runnerGo = runnerTransform.gameObject;
            RunnerController controller = runnerGo.GetComponent<RunnerController>();
            if(controller == null)
            {
                controller = runnerGo.AddComponent<RunnerController>();
            }
            // The death callback is attached to each runner here, and it is how _OnRunnerDie
            // learns of deaths.
            controller.TryPrepare(runnerProto);
            controller.OnRunnerDie = _OnRunnerDie;

            // AddRunner does not call _RefreshRunners, so the new runner is not sorted in or
            // eligible as first until the next BeginStage or slot switch; MakeTutorialRunner does
            // refresh.
            _runnerControllers.Add(controller);

            //Runner HUD
            if (_hudPrefab != null)
            {
                // Returning here comes after the runner was registered, so only the HUD is
                // skipped.
                if(_HUDRootTransform == null)
                {
                    return;
                }

                Transform cloneHUDTransform = CloningHelper.Clone(_HUDRootTransform, _hudPrefab.transform);
                RunnerHudContoller hudController = cloneHUDTransform.gameObject.GetComponent<RunnerHudContoller>();
                if(hudController == null)
                {
                    hudController = cloneHUDTransform.gameObject.AddComponent<RunnerHudContoller>();
                }
                // The HUD is bound to this runner's transform and model.
                hudController.Prepare(controller.transform, controller.RunnerModel);
            }
        }

        /// <summary>
        /// The alive count is taken now and passed to the switch, which runs once any line change
        /// has finished.
        /// </summary>
        public void SwitchRunners()
        {
            List<RunnerController> runners = _runnerControllers.FindAll(r => { return r.IsAlive; });
            StartCoroutine(_OnStartSwitch(runners.Count));
        }

        /// <summary>
        /// Waits frame by frame while a line change runs, so slots are not swapped under moving
        /// runners. Afterwards it re-sorts and re-picks the first runner to match the new slots.
        /// </summary>
        private IEnumerator _OnStartSwitch(int switchCount)
        {
            while (_isLineMoving)
            {
                yield return null;
            }

            _teamController.SwitchTeamSlot(switchCount);
            _RefreshRunners();
        }

        public void UpdateRunnerStats()
        {
            foreach (RunnerController eachController in _runnerControllers)
            {
                eachController.UpdateRunnerStats();
            }
        }

        /// <summary>
        /// With survivors left, it counts the death in the game statistics, calls SetInvincible(2f)
        /// on each survivor and switches slots with the survivor count plus one, so two survivors
        /// give 3. With none left, it calls the stage-end callback with false and counts no death.
        /// </summary>
        private void _OnRunnerDie()
        {
            List<RunnerController> aliveRunners = _runnerControllers.FindAll(r => { return r.IsAlive; });
            if (aliveRunners.Count != 0)
            {
                StaticSingleton<InGameStatistics>.Instance.AddRunnerDieCount();

                foreach (RunnerController eachController in _runnerControllers)
                {
                    if (eachController.IsAlive)
                    {
                        eachController.SetInvincible(2f);
                    }
                }

                StartCoroutine(_OnStartSwitch(aliveRunners.Count + 1));
            }
            else
            {
                if (_onStageEnd != null)
                {
                    _onStageEnd(false);
                }
            }
        }

        /// <summary>
        /// Sorts runners by the team's index of each runner's parent slot. It then sets the first
        /// flag on the first alive runner in that order and clears it on all others, calling the
        /// setter only when a flag must change. For example, dead A in slot 0 with alive B in slot
        /// 1 and alive C in slot 2 makes B first and leaves A and C unflagged.
        /// </summary>
        private void _RefreshRunners()
        {
            _runnerControllers.Sort((a, b) =>
            {
                int aSlotIndex = _teamController.GetSlotIndex(a.transform.parent);
                int bSlotIndex = _teamController.GetSlotIndex(b.transform.parent);
                return aSlotIndex.CompareTo(bSlotIndex);
            });

            bool isFirstFounded = false;
            foreach (RunnerController eachController in _runnerControllers)
            {
                if (eachController.IsAlive && !isFirstFounded)
                {
                    isFirstFounded = true;
                    if (!eachController.IsFirst)
                    {
                        eachController.SetFisrtRunner(true);
                    }
                    continue;
                }
                if(eachController.IsFirst)
                {
                    eachController.SetFisrtRunner(false);
                }
            }
        }

        /// <summary>
        /// Returns models of alive runners only, in the list's current order.
        /// </summary>
        public List<RunnerModel> GetRunnerModels()
        {
            List<RunnerModel> runners = new List<RunnerModel>();
            foreach (RunnerController runner in _runnerControllers)
            {
                if (runner.IsAlive)
                {
                    runners.Add(runner.RunnerModel);
                }
            }

            return runners;
        }

        /// <summary>
        /// Reports false when no runner is first; otherwise the first runner decides.
        /// </summary>
        public bool TryFirstRunnerDrawLucky()
        {
            RunnerController firstRunner = _FindFirstRunnerController();
            if (firstRunner == null)
            {
                return false;
            }

            return firstRunner.TryDrawLucky();
        }

        /// <summary>
        /// Falls back to a multiplier of 1 when no runner is first.
        /// </summary>
        public float CurrentExpMultiplier()
        {
            RunnerController firstRunner = _FindFirstRunnerController();
            if (firstRunner == null)
            {
                return 1f;
            }

            return firstRunner.RunnerModel.ExpMultiplier;
        }

        /// <summary>
        /// Builds a runner from the fixed RunTest.Kael proto in the same way as AddRunner, but with
        /// no HUD. It refreshes the first flag at once so the returned controller is ready to use,
        /// and returns null when the team gives no slot.
        /// </summary>
        public RunnerController MakeTutorialRunner()
        {
            RunnerProto runnerProto = RunTest.Kael;

            int aliveCount = 0;
            foreach (RunnerController eachRunner in _runnerControllers)
            {
                if (eachRunner.IsAlive)
                {
                    aliveCount++;
                }
            }

            Transform teamSlotParent = _teamController.GetTeamSlotParent(aliveCount);
            if (teamSlotParent == null)
            {
                return null;
            }

            // 런너 클론
            Transform runnerTransform = CloningHelper.Clone(teamSlotParent, _runnerPrefab.transform);
            float runnerCoordY = GridHelper.ConvertCoordYToPositionY(1);
            runnerTransform.localPosition = new Vector3(0f, runnerCoordY, 0f);
            GameObject runnerGo = runnerTransform.gameObject;
            RunnerController controller = runnerGo.GetComponent<RunnerController>();
            if (controller == null)
            {
                controller = runnerGo.AddComponent<RunnerController>();
            }
            controller.TryPrepare(runnerProto);
            controller.OnRunnerDie = _OnRunnerDie;

            _runnerControllers.Add(controller);

            _RefreshRunners();

            return controller;
        }


        #endregion Method

    }
}
