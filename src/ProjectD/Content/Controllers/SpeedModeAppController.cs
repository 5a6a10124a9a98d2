/*
 * Runs the infinite mode as a chain of speed levels. Stage start sets level 1, plays the map's
 * music and after a second begins a 300-distance stage with enemy and hurdle regeneration. When
 * the runner manager reports the stage end, regeneration and movement stop. A failure finishes the
 * game. A clear moves to the next level: fade, wait for enemies to clear, swap the map, raise the
 * speed, restart regeneration, fade back and begin a longer stage. _curSpeedLevel is the shared
 * state behind the map theme, pattern prefix, speed, distance and hurdle intervals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Telreto;
using Telreto.ProjectD.Content.Configs;
using Telreto.ProjectD.Content.Singletons;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Infos;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Content.Protos;
using Telreto.ProjectD.Content.Tables;
using Telreto.ProjectD.Content.Supervisor;
using Telreto.ProjectD.Content.Helpers;

namespace Telreto.ProjectD.Content.Controllers
{
    public class SpeedModeAppController : RunGameAppController
    {
        /// <summary>
        /// 1-based; reset at stage start and raised only by _AsyncLevelChange.
        /// </summary>
        private int                     _curSpeedLevel                                      = 1;

        /// <summary>
        /// Levels listed here get no hurdle regeneration.
        /// </summary>
        [SerializeField]
        private List<int>               _hurdleDisableLevels                                = new List<int>();

        /// <summary>
        /// Indexed by level minus one and clamped to the last entry, so levels past 11 reuse
        /// "Stage3".
        /// </summary>
        [SerializeField]
        private List<string>            _patternPrefixList                                  = new List<string>() {"Stage1", "Stage1", "Stage1", "Stage2", "Stage2", "Stage2", "Stage2", "Stage3", "Stage3", "Stage3", "Stage3"};

        protected override RunGameMode      GameMode { get { return RunGameMode.INFINITE; } }


        /// <summary>
        /// Cycles through MAP_NAME, e.g. with three names level 4 maps to index 0.
        /// </summary>
        private string      _GetCurrentMapTheme()
        {
            return RunConfig.MAP_NAME[(_curSpeedLevel - 1) % RunConfig.MAP_NAME.Count];
        }

        /// <summary>
        /// 스테이지 시작.
        /// </summary>
        protected override IEnumerator      _OnStartStage()
        {
            _curSpeedLevel = 1;

            // The first level takes its music from the statistics map name instead of
            // _GetCurrentMapTheme.
            string mapName = StaticSingleton<InGameStatistics>.Instance.GetMapName();
            BehaviourSingleton<SoundPlayer>.Instance.PlayBGM(mapName, false);

            yield return new WaitForSeconds(1f);

            _runnerManager.BeginStage(300f, _OnSpeedLevelEnded);

            _StartEnemyRegen(10, 300f);

            if(_hurdleDisableLevels.Contains(_curSpeedLevel) == false)
            {
                // Intervals shrink by 5% per level and are clamped. Level 1 gives 10 to 15; level
                // 11 gives about 5.99 to 8.98; the minimum hits its 3 floor at level 25.
                float minInterval = Mathf.Clamp(10f * Mathf.Pow(0.95f, _curSpeedLevel - 1), 3f, 10f);
                float maxInterval = Mathf.Clamp(15f * Mathf.Pow(0.95f, _curSpeedLevel - 1), 3.5f, 15f);
                _hurdleManager.StartRegenHurdle(minInterval, maxInterval);
            }
        }

        private IEnumerator     _AsyncLevelChange()
        {
            // Raised first so every value below uses the new level.
            ++_curSpeedLevel;

            string mapName = _GetCurrentMapTheme();
            string mapPath = "World/Maps/" + mapName;

            BehaviourSingleton<SoundPlayer>.Instance.PlayBGM(mapName, false);

            if (_stageFadeTweener != null)
            {
                // The runner layer is switched while the fade plays and set back to "Default"
                // after the reverse fade.
                _ChangeRunnerLayer("CharacterHighlight");
                _stageFadeTweener.gameObject.SetActive(true);
                _stageFadeTweener.PlayForward();
                yield return new WaitForSeconds(_stageFadeTweener.duration);
            }

            // 적 대기
            while (_enemyManager.EnemyCount > 0)
            {
                yield return new WaitForSeconds(0.5f);
            }

            yield return StartCoroutine(_ChangeMap(mapPath));
            
            // Speed grows 1.2 per level from 8 and is capped at 25, e.g. level 2 is 9.2, level 15
            // is 24.8 and level 16 would be 26, so it becomes 25.
            float runnerSpeed = 8f + 1.2f*(_curSpeedLevel - 1);
            if(runnerSpeed > 25f)
            {
                runnerSpeed = 25f;
            }

            // Distance grows 100 per level from 300, e.g. level 2 is 400.
            float curLevelDistance = 300f + (_curSpeedLevel - 1) * 100f;

            StaticSingleton<InGameStatistics>.Instance.ChangeRunnerSpeed(runnerSpeed);
            RunnerTeamController teamCtrl = _runnerManager.TeamTransform.GetComponent<RunnerTeamController>();
            // Called after the statistics speed has changed.
            teamCtrl.UpdateSpeed();

            // Integer division: level 2 or 3 starts regen at 7, level 4 at 8; the first level uses
            // 10.
            _StartEnemyRegen(6 + _curSpeedLevel / 2, curLevelDistance);

            if (_stageFadeTweener != null)
            {
                _stageFadeTweener.PlayReverse();
                yield return new WaitForSeconds(_stageFadeTweener.duration);
                _stageFadeTweener.gameObject.SetActive(false);
                _ChangeRunnerLayer("Default");
            }

            _runnerManager.BeginStage(curLevelDistance, _OnSpeedLevelEnded);

            /// 난이도 증가
            if (_hurdleDisableLevels.Contains(_curSpeedLevel) == false)
            {
                float minInterval = Mathf.Clamp(10f * Mathf.Pow(0.95f, _curSpeedLevel - 1), 3f, 10f);
                float maxInterval = Mathf.Clamp(15f * Mathf.Pow(0.95f, _curSpeedLevel - 1), 3.5f, 15f);
                _hurdleManager.StartRegenHurdle(minInterval, maxInterval);
            }
        }

        /// <summary>
        /// End callback given to BeginStage; a failed stage ends the game, a cleared one starts the
        /// next level.
        /// </summary>
        private void        _OnSpeedLevelEnded(bool cleared)
        {
            // 적 정리
            _enemyManager.StopRegen();

            _hurdleManager.StopRegenHurdle();

            // 러너 이동 정지
            _runnerManager.EndStage();

            if (cleared == false)
            {
                StartCoroutine(_OnStageFinished(true));
            }
            else
            {
                StartCoroutine(_AsyncLevelChange());
            }
        }

        private void        _StartEnemyRegen(int startRegenDistance, float curLevelDist)
        {
            // The level index is clamped to the list, so high levels keep using its last prefix.
            string con = _patternPrefixList[Mathf.Clamp(_curSpeedLevel - 1, 0, _patternPrefixList.Count - 1)];
            string map = _GetCurrentMapTheme();

            bool enableRegen = _enemyManager.TryStartRegenInfiniteMode(con, startRegenDistance, _runnerManager.TeamTransform.localPosition.x, _curSpeedLevel, curLevelDist, map);
            if(enableRegen == false)
            {
                return;
            }
        }
    }
}
