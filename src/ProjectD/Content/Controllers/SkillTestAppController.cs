/*
 * Test stage for trying out one runner's skill, built on RunGameAppController. On awake it sets
 * the time scale, loads tables and creates the info and game-service singletons. At stage start it
 * begins an endless stage, then stops enemy and hurdle regeneration and makes the first runner
 * invincible. _MakeRunners builds the runner named in the inspector with the skill types chosen
 * there and a very short cooldown. Keys 1, 2 and 3 each spawn an orc ten coordinates ahead of the
 * team.
 */
using UnityEngine;
using Telreto;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Infos;
using Telreto.ProjectD.Content.Supervisor;
using Telreto.ProjectD.Content.Tables;
using Telreto.ProjectD.Content.Protos;
using Telreto.ProjectD.Content.Configs;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Content.Controllers;
using Telreto.ProjectD.Content.Singletons;
using Telreto.ProjectD.Content.Helpers;
using System.Collections;
using System.Collections.Generic;

namespace Telreto.ProjectD.Content.Controllers
{
    public class SkillTestAppController : RunGameAppController
    {
        /// <summary>
        /// These inspector values replace the skill settings of the runner proto in _MakeRunners.
        /// </summary>
        public SkillActiveType      _skillActiveType;
        public SkillHitType         _skillType;

        /// <summary>
        /// Looked up in RunnerTable; an unknown id is logged and no runner is added.
        /// </summary>
        public string               _testRunnerID       = "runner_006_piona";

        /// <summary>
        /// The time scale is reset to 1 and the screen is kept from sleeping while testing.
        /// </summary>
        protected override void _OnAwake()
        {
            BehaviourSingleton<TimeManager>.Instance.ClearInGameTimeScale();
            BehaviourSingleton<TimeManager>.Instance.DebugTimeScale = 1f;

            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            StaticSingleton<RunGameTableManager>.CreateInstance();
            // Tables are loaded here so _MakeRunners can read RunnerTable.
            StaticSingleton<RunGameTableManager>.Instance.LoadTables();
            BehaviourSingleton<RunnerOutGameInfo>.CreateInstance();

            StaticSingleton<GameServiceSupervisor>.CreateInstance();
            StaticSingleton<GameServiceSupervisor>.Instance.TryPrepare();
        }

        protected override IEnumerator      _OnStartStage()
        {
            // float.MaxValue as distance with no end callback gives a stage without a practical
            // end.
            _runnerManager.BeginStage(float.MaxValue, null);
            
            yield return StartCoroutine(base._OnStartStage());

            // Regeneration is stopped after the base start, so only enemies spawned from the
            // keyboard appear.
            _enemyManager.StopRegen();
            _hurdleManager.StopRegenHurdle();
            RunnerController runnerController = _runnerManager._FindFirstRunnerController();
            runnerController.SetInvincible(float.MaxValue);
        }

        protected override void     _MakeRunners()
        {
            RunnerTable runnerTable = StaticSingleton<RunGameTableManager>.Instance.RunnerTable;

            List<string> testRunners = new List<string>();

            // The loop adds the test id once.
            for(int i=0; i<1; ++i)
            {
                testRunners.Add(_testRunnerID);
            }

            if (testRunners.Count > 0)
            {
                RunnerProto tmpRunnerProto = null;
                foreach (string runnerID in testRunners)
                {
                    if (runnerTable.TryGetRunnerProto(runnerID, out tmpRunnerProto) == true)
                    {
                        tmpRunnerProto.SkillProto.SkillActiveType = _skillActiveType;
                        tmpRunnerProto.SkillProto.SkillType = _skillType;
                        // A cooldown stat of 0.1 makes the skill fire again almost at once.
                        tmpRunnerProto.SkillCool = new RunnerGlowStat(0.1f, 0.1f);

                        _runnerManager.AddRunner(tmpRunnerProto);
                    }
                    else
                    {
                        Log.Debug("RunnerID validate failed.", "Content", "ID " + runnerID);
                    }
                }
            }
            else
            {
                _runnerManager.AddRunner(RunTest.Kael);
            }

            // Movement starts only after the runners are added.
            _runnerManager.StartMove();
        }

        protected override void     _UpdateGame()
        {
            base._UpdateGame();

            // Spawn coordinate is 10 plus the team's current grid coordinate, e.g. a team at 25
            // spawns at 35; keys 1 to 3 pass 0, 1 or 2 as the last argument. SendMessage calls
            // _AddEnemy by name.
            if(Input.GetKeyDown(KeyCode.Alpha1))
            {
                EnemyRegenInfo regenInfo = new EnemyRegenInfo("orc", 10 + GridHelper.ConvertPositionXToCoordX(_runnerManager.TeamTransform.localPosition.x), 0);
                _enemyManager.SendMessage("_AddEnemy", regenInfo);
            }

            if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                EnemyRegenInfo regenInfo = new EnemyRegenInfo("orc", 10 + GridHelper.ConvertPositionXToCoordX(_runnerManager.TeamTransform.localPosition.x), 1);
                _enemyManager.SendMessage("_AddEnemy", regenInfo);
            }

            if (Input.GetKeyDown(KeyCode.Alpha3))
            {
                EnemyRegenInfo regenInfo = new EnemyRegenInfo("orc", 10 + GridHelper.ConvertPositionXToCoordX(_runnerManager.TeamTransform.localPosition.x), 2);
                _enemyManager.SendMessage("_AddEnemy", regenInfo);
            }
        }
    }
}
