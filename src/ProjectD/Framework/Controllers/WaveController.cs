/*
 * Runs a stage's enemy waves as a coroutine-driven state machine. StartThink takes the wave queue
 * from the stage proto, counts the waves, notes whether any enemy is a boss, preloads two entry
 * effects, prepares the first wave's enemies, and starts _Think. _Think dispatches by name to the
 * _OnState coroutine for the current state. The states cycle MOVE_START, MOVING, WAVE_ENTER,
 * WAVE_PROGRESS, then WAVE_END once a character death leaves no living wave enemy, and back to
 * MOVE_START until the queue is empty. Every state change raises both a window event and an object
 * event that carry the current and maximum wave counts.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.States;
using Telreto.ProjectD.Framework.Types;

namespace Telreto.ProjectD.Framework.Controllers
{
    public class WaveController : WorldObjectController
    {
        /// <summary>
        /// These are effect clones parented under this object by StartThink; either one stays null
        /// if its prefab fails to load.
        /// </summary>
        private GameObject _waveEnterEffectGO;
        private GameObject _bossWaveEnterEffectGO;

        // 웨이브 진입 모델 큐
        private Queue<WaveModel> _waveModelQueue = new Queue<WaveModel>();
        // 현재 웨이브 모델
        private WaveModel _currentWaveModel;

        // 누적 웨이브 카운트
        private int _maxWaveCount, _curWaveCount;

        // 보스 여부
        private bool _hasBoss;

        /// <summary>
        /// This controller supplies TriggerCheckPosition to the MOVING state, so
        /// BindWorldCameraController must run before the first wave starts moving.
        /// </summary>
        private WorldCameraController _worldCameraController;

        // 상태
        private WaveState _waveState;

        // 생각중?
        private bool _isThinking;

        public WaveController() : base()
        {
            // Do Nothing
        }

        /// <summary>
        /// The death handler is subscribed for the object's whole lifetime, and _OnDestroy removes
        /// the same delegate.
        /// </summary>
        protected override void _OnAwake()
        {
            _RegisterEvents();
        }

        protected override void _OnDestroy()
        {
            _UnregisterEvents();
        }

        private void _RegisterEvents()
        {
            ObjectEventManager.RegisterEvent<CharacterDiedObjectEvent>(_OnCharacterDied);
        }

        private void _UnregisterEvents()
        {
            ObjectEventManager.UnregisterEvent<CharacterDiedObjectEvent>(_OnCharacterDied);
        }

        /// <summary>
        /// Runs on every character death, including allies. List.Find returns null when no
        /// current-wave enemy is alive, and that includes an empty list, so either case sends the
        /// state to WAVE_END.
        /// </summary>
        private void _OnCharacterDied(CharacterDiedObjectEvent ev)
        {
            if (WorldStageControllable == null)
            {
                return;
            }

            CharacterManager characterManager = WorldStageControllable.CharacterManager;
            List<CharacterModel> waveEnemyModels = characterManager.CurrentWaveEnemies;

            // 교전 대상 적들 중 아직 살아있는 적이 있는지 체크
            CharacterModel foundModel = waveEnemyModels.Find(model => model.IsAlive);
            if (foundModel == null)
            {
                // 웨이브 내 적들 전멸
                _ChangeState(WaveState.WAVE_END);
            }
        }

        public WaveModel CurrentWaveModel => _currentWaveModel;

        /// <summary>
        /// The out argument replaces the queue field. If the proto yields no queue or an empty one,
        /// the method returns before the counters reset and nothing starts.
        /// </summary>
        public void StartThink(StageProto stageProto)
        {
            if (!stageProto.TryGetWaveModelQueue(out _waveModelQueue))
            {
                return;
            }

            if (_waveModelQueue.Count == 0)
            {
                return;
            }

            // 누적 카운트 초기화
            _curWaveCount = 0;
            // The maximum is read before any dequeue. With 3 queued waves, the increments in
            // _TryPrepareNextWave produce counts of 1/3, 2/3 and 3/3.
            _maxWaveCount = _waveModelQueue.Count;

            _hasBoss = false;
            // 보스체크
            foreach (var item in stageProto.EnemyModels)
            {
                if (item.Value.IsBoss)
                {
                    _hasBoss = true;
                    break;
                }
            }

            // 웨이브 이팩트
            if (!_TryLoadWaveEffect("wave_switch", out _waveEnterEffectGO))
            {
            }
            if (!_TryLoadWaveEffect("wave_switch_boss", out _bossWaveEnterEffectGO))
            {
            }

            // The think loop starts only when the first wave's enemy list was built successfully.
            if (_TryPrepareNextWave())
            {
                _StartThink();
            }
        }

        /// <summary>
        /// Clones the prefab as a child at the local origin with its world rotation reset, and
        /// leaves it inactive until a wave entry turns it on. The replay setup is applied only when
        /// NcEffectBehaviour.IsSafe() holds; the clone is returned either way.
        /// </summary>
        private bool _TryLoadWaveEffect(string effectName, out GameObject effectObj)
        {
            effectObj = null;
            if (ResourceManager.Instance.TryLoadPrefab(effectName, out GameObject waveEnterEffectGO))
            {
                Transform effectTF = CloningHelper.Clone(transform, waveEnterEffectGO.transform);
                effectTF.localPosition = Vector3.zero;
                effectTF.rotation = Quaternion.identity;
                GameObject effectGo = effectTF.gameObject;
                effectGo.SetActive(false);

                // 1회성
                if (NcEffectBehaviour.IsSafe())
                {
                    NsEffectManager.SetReplayEffect(effectGo);
                    NsEffectManager.PreloadResource(effectGo);
                }
                effectObj = effectGo;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The counter is incremented and the wave dequeued before enemies are requested, so a
        /// failed enemy lookup still uses up and counts that wave. A false result means either the
        /// queue was empty or no enemy list could be built.
        /// </summary>
        private bool _TryPrepareNextWave()
        {
            if (_waveModelQueue.Count == 0)
            {
                return false;
            }

            _curWaveCount += 1;
            _currentWaveModel = _waveModelQueue.Dequeue();

            CharacterManager characterManager = WorldStageControllable.CharacterManager;
            InGameDataModel inGameDataModel = WorldStageControllable.InGameDataModel;
            // 웨이브별 적 생성
            List<CharacterModel> waveEnemies;
            if (!inGameDataModel.TryGetCurrentWaveEnemies(_currentWaveModel, out waveEnemies))
            {
                return false;
            }
            characterManager.SetCurrentWaveEnemies(waveEnemies);
            return true;
        }

        public void BindWorldCameraController(WorldCameraController worldCamera)
        {
            _worldCameraController = worldCamera;
        }

        public bool IsInState(WaveState state)
        {
            return _waveState.Equals(state);
        }

        /// <summary>
        /// Window and object listeners receive the same values. For example, when the second of
        /// five waves is cleared they get WAVE_END with 2 and 5; after the next wave is prepared,
        /// MOVE_START carries 3 and 5.
        /// </summary>
        private void _ChangeState(WaveState state)
        {
            _waveState = state;
            WindowEventManager.RaiseEvent(new WaveStateChangedWindowEvent(_waveState, _curWaveCount, _maxWaveCount));
            ObjectEventManager.RaiseEvent(new WaveStateChangedObjectEvent(_waveState, _curWaveCount, _maxWaveCount));
        }

        /// <summary>
        /// _isThinking stops a second _Think from starting. The coroutine is started by name, which
        /// is what allows StopCoroutine with the same string to end it.
        /// </summary>
        private void _StartThink()
        {
            if (_isThinking)
            {
                return;
            }
            _isThinking = true;
            StartCoroutine(nameof(_Think));
        }
        private void _StopThink()
        {
            if (!_isThinking)
            {
                return;
            }
            _isThinking = false;
            StopCoroutine(nameof(_Think));
        }

        /// <summary>
        /// The dispatch only works if StringHelper.PascalCase turns each state name into the suffix
        /// of one of the _OnState methods below, such as _OnStateWaveEnd. Each state coroutine is
        /// yielded, so the next state's coroutine starts only after the current one finishes.
        /// </summary>
        private IEnumerator _Think()
        {
            while (WorldStageControllable.IsStageMaking)
            {
                yield return null;
            }

            // This loop never exits by itself; only _StopThink ends it.
            while (true)
            {
                string stateCoroutineName = string.Format("_OnState{0}", StringHelper.PascalCase(_waveState.ToString()));
                yield return StartCoroutine(stateCoroutineName);
            }
        }

        /// <summary>
        /// With 3 waves and a boss on the stage, wave 1 shows no effect, wave 2 shows the normal
        /// effect and wave 3 shows the boss effect.
        /// </summary>
        private IEnumerator _OnStateMoveStart()
        {
            // 최초 웨이브에서도 연출을 타서 확인하고 싶은 경우, 
            // 다음 if 조건문에서 'curWaveCount > 1' 조건을 삭제하면 됨
            // - 기본은 최초 웨이브를 뺴고는, 웨이브 이팩트가 실행되도록 타이밍 잡음.... 근데 이팩트가 있고, 없고도, 팀원들이 잠시 멈추는 시간은 유지됨
            if (_curWaveCount > 1)
            {
                // 웨이브 이팩트
                if (_curWaveCount == _maxWaveCount && _hasBoss)
                {
                    _bossWaveEnterEffectGO.SetActive(true);
                    NsEffectManager.RunReplayEffect(_bossWaveEnterEffectGO, false);
                }
                else
                {
                    _waveEnterEffectGO.SetActive(true);
                    NsEffectManager.RunReplayEffect(_waveEnterEffectGO, false);
                }
            }

            // One frame passes before MOVING whether or not an effect played.
            yield return null;
            _ChangeState(WaveState.MOVING);
        }
        /// <summary>
        /// Polls every 0.1s until the camera's TriggerCheckPosition is strictly greater than the
        /// wave's TriggerPosition, using 0 when there is no wave model. For a trigger at 12.5, a
        /// camera at 12.5 keeps waiting and one at 12.6 proceeds. If the state changes while
        /// waiting, WAVE_ENTER is still set afterwards.
        /// </summary>
        private IEnumerator _OnStateMoving()
        {
            // 웨이브 진입지점 체크
            float nextWaveEnterPosition = 0f;
            if (_currentWaveModel != null)
            {
                nextWaveEnterPosition = _currentWaveModel.TriggerPosition;
            }

            while (IsInState(WaveState.MOVING))
            {
                yield return BehaviourSingleton<TimeManager>.Instance.WaitForTimeSpan(0.1f);
                if (_worldCameraController.TriggerCheckPosition > nextWaveEnterPosition)
                {
                    break;
                }
            }

            _ChangeState(WaveState.WAVE_ENTER);
        }
        /// <summary>
        /// Wakes every prepared enemy by flagging it as in the current wave, setting it to MOVING
        /// and turning on its skeleton when it has a controller, then goes to WAVE_PROGRESS after
        /// one frame.
        /// </summary>
        private IEnumerator _OnStateWaveEnter()
        {
            // 웨이브 생성
            var charMgr = WorldStageControllable.CharacterManager;
            List<CharacterModel> waveEnemies = charMgr.CurrentWaveEnemies;
            foreach (CharacterModel waveEnemy in waveEnemies)
            {
                waveEnemy.IsInCurrentWave = true;
                waveEnemy.ChangeState(CharacterState.MOVING);

                if (charMgr.TryGetCtrl(waveEnemy.ObjectID, out CharacterController enemyCtrl))
                {
                    enemyCtrl.CharacterView.SetSkeletonEnable(true);
                }
            }

            WaveState next;
            next = WaveState.WAVE_PROGRESS;

            yield return null;
            _ChangeState(next);
        }
        /// <summary>
        /// Only waits; the exit comes from _OnCharacterDied switching the state to WAVE_END.
        /// </summary>
        private IEnumerator _OnStateWaveProgress()
        {
            while (IsInState(WaveState.WAVE_PROGRESS))
            {
                yield return BehaviourSingleton<TimeManager>.Instance.WaitForTimeSpan(0.1f);
            }
        }
        /// <summary>
        /// The next wave is prepared first. When none remains, the think loop stops immediately, so
        /// the line-up and HP recovery below never run after the last wave.
        /// </summary>
        private IEnumerator _OnStateWaveEnd()
        {
            if (!_TryPrepareNextWave())
            {
                _StopThink();
                yield break;
            }

            // ---------------------------------------------------------------------------------------------------

            // 웨이브 종료. 마왕을 비롯한 캐릭터들 정렬 후 모든 캐릭터 HP 회복
            TeamModel humanTeamModel = WorldStageControllable.TeamManager.GetHumanTeamModel();
            // SetLineupXCoord must run before LineUpXCoord is read; the offset then stays fixed
            // for the whole line-up.
            humanTeamModel.SetLineupXCoord();
            int lineUpOffset = humanTeamModel.LineUpXCoord;

            CharacterManager charMgr = WorldStageControllable.CharacterManager;
            // Human team members are captured once as a list of characters, with non-character
            // actors left out.
            List<CharacterModel> humanTeamMembers = humanTeamModel.GetMemberActorList()
                .Where(actor => actor is CharacterModel)
                .Select(actor => actor as CharacterModel)
                .ToList();


            // Each frame issues moves and then checks for completion; the loop ends when every
            // living member stands on its target coordinate, or when the state leaves WAVE_END.
            while (IsInState(WaveState.WAVE_END))
            {
                yield return null;

                // 캐릭터 제자리로.
                foreach (CharacterModel member in humanTeamMembers)
                {
                    if (!member.IsAlive)
                    {
                        continue;
                    }

                    // A member that is playing or preparing an action skill is left alone this
                    // frame and tried again on the next one.
                    if (member.IsActionSkillPlaying || member.IsActionSkillPreparing)
                    {
                        continue;
                    }

                    member.ChangeState(CharacterState.LINE_UP);

                    HexCoord2 lineUpTargetCoord = member.GetLineUpCoord(lineUpOffset);
                    if (charMgr.TryGetCtrl(member.ObjectID, out CharacterController ctrl))
                    {
                        HexMover hexMover = ctrl.Mover as HexMover;
                        // A mover heading to a different tile is redirected, and an idle mover
                        // that is off target is started. If the first branch starts a move,
                        // IsMoving is true and the second branch does nothing.
                        if (hexMover.IsMoving)
                        {
                            // 현재 목표 타일과 다른 경우
                            if (!hexMover.TargetCoord.Equals(lineUpTargetCoord))
                            {
                                // 제정렬 이동 시작
                                hexMover.TryStartMoving(lineUpTargetCoord);
                            }
                        }

                        if (!hexMover.IsMoving)
                        {
                            if (!member.CurrentCoord.Equals(lineUpTargetCoord))
                            {
                                hexMover.TryStartMoving(lineUpTargetCoord);
                            }
                        }
                    }
                }

                // 캐릭터 정위치에 자리한 경우 종료
                bool isLineUpCompleted = true;
                foreach (CharacterModel member in humanTeamMembers)
                {
                    if (!member.IsAlive)
                    {
                        continue;
                    }

                    if (member.IsActionSkillPlaying && member.IsActionSkillPreparing)
                    {
                        isLineUpCompleted = false;
                        break;
                    }

                    // A member already on its target that faces x <= 0 is turned right and its
                    // view synced. The first member still off target ends the check for this
                    // frame, so members after it are turned on a later frame.
                    HexCoord2 lineUpTargetCoord = member.GetLineUpCoord(lineUpOffset);
                    if (!member.CurrentCoord.Equals(lineUpTargetCoord))
                    {
                        isLineUpCompleted = false;
                        break;
                    }
                    else
                    {
                        // 혹시 왼쪽 보고 있으면 다시 돌려놓기.
                        if (member.FrontDirection.x <= 0f)
                        {
                            member.ChangeFrontDirection(Vector3.right);
                            if (charMgr.TryGetCtrl(member.ObjectID, out CharacterController controller))
                            {
                                controller.CharacterView.SyncFrontDirection();
                            }
                        }
                    }
                }

                if (isLineUpCompleted)
                {
                    break;
                }
            }

            // Recovery has no alive filter here, unlike the line-up loops. The amount is
            // MaxHealthPoint times WaveClearHPRecoveryRate; for example, 1000 × 0.2 gives 200.
            foreach (CharacterModel member in humanTeamMembers)
            {
                float recoverHP = member.MaxHealthPoint * StaticSingleton<AppConfig>.Instance.WaveClearHPRecoveryRate;

                ObjectEventManager
                    .RaiseEvent(new CreateActorEffectObjectEvent("skill_buff_003_forest_01", member.ObjectID));
                member.RecoverHp(recoverHP, RecoveryType.WaveRecover);
            }

            // The half-second pause comes before MOVE_START, which plays the entry effect for the
            // wave just prepared.
            yield return new WaitForSeconds(0.5f);
            _ChangeState(WaveState.MOVE_START);
        }
    }
}
