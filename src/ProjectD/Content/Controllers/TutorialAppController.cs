/*
 * Runs the scripted tutorial of the run game: it builds the scene from a map prefab, spawns the
 * tutorial runner and HUD, then plays a fixed chain of lesson coroutines before loading the
 * out-of-game scene. Each lesson spawns enemies a fixed number of grid columns ahead of the runner
 * and polls their positions every frame. When an enemy comes close, the lesson pauses game time,
 * enables one gamepad button and shows a matching arrow until time is resumed. Game time is the
 * shared signal between the parts: TimeManager.Pause holds a prompt open, and a runner attack
 * event resumes it. _MakeScene must finish the map and runner setup before _OnStartTutorial runs.
 * The skip button cuts the chain short by stopping all coroutines and jumping to the ending.
 */
using UnityEngine;
using System.Collections;

using Telreto.UI;
using Telreto.ProjectD.Content.Helpers;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Events;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Content.Infos;
using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Content.Singletons;
using Telreto.ProjectD.Content.Supervisor;

using System.Collections.Generic;

namespace Telreto.ProjectD.Content.Controllers
{
    /// <summary>
    /// Hooks into the AppController lifecycle through _OnAwake, _MakeScene, _TryMakeScene and
    /// _OnDestroy, and its Update defers to the base after its own work.
    /// </summary>
    public class TutorialAppController : AppController
    {
        /// <summary>
        /// Parent under which _ChangeMap clones the map prefab. _MakeScene treats an empty child
        /// list after loading as a failed map, so this transform must hold no children before the
        /// load.
        /// </summary>
        [SerializeField]
        private Transform _mapSpaceTransform;
        [SerializeField]
        private Transform _worldSpaceTransform;
        [SerializeField]
        private Transform _stageSpaceTransform;

        /// <summary>
        /// Spawns the tutorial enemies and reports their state changes to _OnEnemyStateChanged. It
        /// also receives the world camera from _ChangeMap.
        /// </summary>
        [SerializeField]
        private EnemyManager _enemyManager;
        /// <summary>
        /// Supplies the tutorial runner, the team transform the camera tracks and the runner models
        /// for the gamepad. _MakeScene waits for its CurState to reach SUCCEEDED before using any
        /// of these.
        /// </summary>
        [SerializeField]
        private RunnerManager _runnerManager;

        /// <summary>
        /// Stage fade overlay. It is hidden while the scene is built, played forward during
        /// _TutorialEnd and kept under the camera horizontally by Update.
        /// </summary>
        [SerializeField]
        private MRTweener _stageFadeTweener;

        /// <summary>
        /// Camera controller added at runtime to the map's Camera child. It stays null if the map
        /// fails to load, and Update checks for that.
        /// </summary>
        private RunCameraController _cachedRunCamera;
        private TutorialGamePad _runGamePad;

        /// <summary>
        /// Arrow window whose four point widgets are shown one at a time during prompts; it also
        /// carries the skip button.
        /// </summary>
        private CloseProofWindowController _tutorialArrow;

        private RunnerController _runnerController;
        /// <summary>
        /// Optional banner popup; _OnEnemyStateChanged does nothing while it is null.
        /// </summary>
        protected HighlightBannerController _highlightBannerCtrl;

        /// <summary>
        /// Resets time scaling first so the tutorial starts at normal speed whatever scale was set
        /// before. It then creates the table and game-service singletons; CreateInstance must come
        /// before each Instance call.
        /// </summary>
        protected override void _OnAwake()
        {
            BehaviourSingleton<TimeManager>.Instance.ClearInGameTimeScale();
            BehaviourSingleton<TimeManager>.Instance.DebugTimeScale = 1f;

            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            StaticSingleton<RunGameTableManager>.CreateInstance();
            StaticSingleton<RunGameTableManager>.Instance.LoadTables();

            // _TutorialEnd unlocks an achievement through this supervisor, so it must exist before
            // any ending can run.
            StaticSingleton<GameServiceSupervisor>.CreateInstance();

            // A runner attack resumes game time, and that is what releases a lesson paused at an
            // attack or skill prompt. _OnDestroy must unregister it so the event manager does not
            // keep calling into a destroyed controller.
            ObjectEventManager.RegisterEvent<RunnerAttackObjectEvent>(_OnRunnerAttackObjectEvent);
        }

        protected override void _OnDestroy()
        {
            ObjectEventManager.UnregisterEvent<RunnerAttackObjectEvent>(_OnRunnerAttackObjectEvent);
        }

        /// <summary>
        /// Resumes unconditionally, so an attack during normal running does nothing beyond resuming
        /// already running time.
        /// </summary>
        private void _OnRunnerAttackObjectEvent(RunnerAttackObjectEvent ev)
        {
            TimeManager.Resume();
        }

        protected override IEnumerator _MakeScene(System.Action<BaseBehaviour.StartState> onResult)
        {
            // Statistics must exist and be initialised before the map path is read from them
            // below.
            StaticSingleton<InGameStatistics>.CreateInstance();
            StaticSingleton<InGameStatistics>.Instance.Initialize();

            Application.targetFrameRate = 60;

            // Kept hidden so the fade overlay does not cover the scene until _TutorialEnd turns it
            // on.
            if (_stageFadeTweener != null) _stageFadeTweener.gameObject.SetActive(false);

            string mapPath = StaticSingleton<InGameStatistics>.Instance.GetMapPath();
            yield return StartCoroutine(_ChangeMap(mapPath));
            // Every failure path in _ChangeMap leaves no child here. An unloaded prefab or a
            // failed clone adds nothing, and a map without a camera is removed with
            // DestroyImmediate, so the count is back at zero in the same frame.
            if (_mapSpaceTransform.childCount == 0)
            {
                onResult(BaseBehaviour.StartState.FAILED);
                yield break;
            }

            // Polls once per frame until the runner manager reports that it has started. There is
            // no timeout, so a manager that never succeeds keeps this coroutine waiting.
            while (!_runnerManager.CurState.Equals(BaseBehaviour.StartState.SUCCEEDED))
            {
                yield return null;
            }

            // The runner must exist before _LoadRunGameUIs, which binds the gamepad to the first
            // runner model, and before the lessons, which read its position every frame.
            _runnerController = _runnerManager.MakeTutorialRunner();
            _runnerManager.StartMove();

            // Routes every enemy state change to the banner logic; only deaths are acted on there.
            _enemyManager.AddOnChangeState(_OnEnemyStateChanged);

            _LoadRunGameUIs();

            // Time is resumed before the lessons start because each lesson's polling loop only
            // runs while time is not paused.
            TimeManager.Resume();

            // Started without a yield, so _MakeScene ends here while the lesson chain runs on as
            // its own coroutine.
            StartCoroutine(_OnStartTutorial());
        }

        /// <summary>
        /// Always reports that a scene can be made.
        /// </summary>
        protected override bool _TryMakeScene()
        {
            return true;
        }

        /// <summary>
        /// Opens the three HUD windows by resource path. The lessons use _runGamePad and
        /// _tutorialArrow without null checks, so both must open here; the banner may fail to open.
        /// </summary>
        private void _LoadRunGameUIs()
        {
            if (UIRootWindowManager.TryOpenWindow<TutorialGamePad>("RunGame/UI/HUDs/GamePad", out _runGamePad))
            {
                List<RunnerModel> models = _runnerManager.GetRunnerModels();

                // Binds to the first model only, so at least one runner model must exist;
                // MakeTutorialRunner is called before this method runs.
                _runGamePad.BindRunnerModel(models[0]);
                // All buttons start hidden, and each lesson shows only the widgets it teaches.
                _runGamePad.HideAllButtons();
            }

            if (UIRootWindowManager.TryOpenWindow<CloseProofWindowController>("RunGame/UI/Popups/TutorialArrow", out _tutorialArrow))
            {
                // The four pointers start hidden and are shown one at a time as each prompt
                // appears.
                _tutorialArrow.HideWidget("_OnAttackPoint");
                _tutorialArrow.HideWidget("_OnSkillPoint");
                _tutorialArrow.HideWidget("_OnUpPoint");
                _tutorialArrow.HideWidget("_OnDownPoint");

                _tutorialArrow.BindButtonClickEvent("_SkipButton", _OnSkipButtonPressed);
            }

            if (UIRootWindowManager.TryOpenWindow<HighlightBannerController>("RunGame/UI/Popups/HighlightBannerPopup", out _highlightBannerCtrl))
            {

            }
        }

        private void _OnSkipButtonPressed()
        {
            // Makes the runner invincible, with a value of 100, before the lesson is dropped,
            // because the enemies that lesson spawned stay in the scene.
            _runnerController.SetInvincible(100f);

            // Stops the lesson chain and every other coroutine on this behaviour, including a
            // lesson that is waiting on a pause.
            StopAllCoroutines();
            // A step may have paused time; the end waits in scaled time.
            TimeManager.Resume();
            // false is passed, but the skipped and cleared endings run the same steps: both unlock
            // the achievement and increment the play count.
            StartCoroutine(_TutorialEnd(false));
        }

        /// <summary>
        /// Shows a score banner when an enemy dies. The flags are checked in a fixed priority
        /// (punish, one-kill, max combo, then plain preview), and only the first true one plays.
        /// For example, a death with IsOneKill and IsMaxCombo both true plays only PlayOneShot with
        /// the default score.
        /// </summary>
        protected void _OnEnemyStateChanged(EnemyController enemyController,
                                          EnemyState fromState, EnemyState toState)
        {
            // Every state other than DIE is ignored.
            if (toState != EnemyState.DIE) { return; }

            if (_highlightBannerCtrl == null) { return; }

            if (enemyController.EnemyModel.IsPunished == true)
            {
                _highlightBannerCtrl.PlayPunish(enemyController.EnemyModel.DefaultScore, enemyController.EnemyModel.Combo);
            }
            else if (enemyController.EnemyModel.IsOneKill == true)
            {
                _highlightBannerCtrl.PlayOneShot(enemyController.EnemyModel.DefaultScore);
            }
            else if (enemyController.EnemyModel.IsMaxCombo == true)
            {
                _highlightBannerCtrl.PlayMaxCombo(enemyController.EnemyModel.DefaultScore, enemyController.EnemyModel.Combo);
            }
            else
            {
                _highlightBannerCtrl.PlayPreviewScore(enemyController.EnemyModel.DefaultScore, enemyController.EnemyModel.Combo);
            }
        }

        // Sequnece Methods....
        private IEnumerator _ChangeMap(string mapPath)
        {
            // Loads the map prefab, clones it under _mapSpaceTransform and wires up its camera. On
            // any failure it ends early, which _MakeScene detects through the child count. It
            // never yields a frame itself, so the caller resumes within the same frame.
            GameObject mapPrefab;
            if (!BehaviourSingleton<ResourceManager>.Instance.TryLoadPrefab(mapPath, out mapPrefab))
            {
                // Nothing has been cloned yet, so the map space stays empty.
                yield break;
            }

            var mapTransform = CloningHelper.Clone(_mapSpaceTransform, mapPrefab.transform);
            if (mapTransform == null) { yield break; }

            // The map must carry a child named Camera directly under its root.
            var camera = mapTransform.Find("Camera");
            if (camera == null)
            {
                // Immediate destruction drops childCount to zero before the check in _MakeScene. A
                // deferred Destroy would leave the clone counted until the end of the frame.
                DestroyImmediate(mapTransform.gameObject);
                yield break;
            }

            _cachedRunCamera = camera.gameObject.AddComponent<RunCameraController>();
            // The camera tracks the runner team's transform supplied by the runner manager.
            _cachedRunCamera.BindTrackingTarget(_runnerManager.TeamTransform);

            // Builds a bit mask of the UI, NGUI and Loading layers and culls those from the world
            // camera. With UI on Unity's built-in layer 5, for instance, that bit is 1 << 5 = 32,
            // and the inverted mask keeps every other layer visible.
            int ignoreMask = 0;
            ignoreMask |= (1 << UnityEngine.LayerMask.NameToLayer("UI"));
            ignoreMask |= (1 << UnityEngine.LayerMask.NameToLayer("NGUI"));
            ignoreMask |= (1 << UnityEngine.LayerMask.NameToLayer("Loading"));
            _cachedRunCamera.WorldCamera.cullingMask = ~ignoreMask;

            // The enemy manager gets the same world camera.
            _enemyManager.BindCamera(_cachedRunCamera.WorldCamera);

            // Captured right after the controller is added and handed to both sliders as their
            // reference position.
            var cameraInitPos = _cachedRunCamera.transform.localPosition;

            // Both sliders are optional; a map without them still loads.
            var groundSlider = mapTransform.GetComponentInChildren<GroundSlider>();
            if (groundSlider != null)
                groundSlider.BindCamera(_cachedRunCamera.WorldCamera, cameraInitPos);

            var landscapeSlider = mapTransform.GetComponentInChildren<LandscapeSlider>();
            if (landscapeSlider != null)
                landscapeSlider.BindCamera(_cachedRunCamera.WorldCamera, cameraInitPos);
        }

        /// <summary>
        /// Teaches the attack button with a single enemy. The button is shown disabled and the
        /// enemy is spawned 20 grid columns ahead of the runner's column. When the enemy comes
        /// within 5 units, time pauses and the button is enabled with its arrow until time resumes.
        /// </summary>
        private IEnumerator _OnAttackSequence()
        {
            _runGamePad.ShowWidget("_AttackButton");
            _runGamePad.ChangeButtonEnable("_AttackButton", false, true);

            float basePosX = _runnerController.transform.position.x;
            // For example, a runner in column 10 puts the enemy in column 30.
            int curGridX = GridHelper.ConvertPositionXToCoordX(basePosX) + 20;

            EnemyController ctrl = _enemyManager.MakeTutorialEnemyController(EnemyRegenInfo.Gob(curGridX, 1));
            // Without an enemy there is nothing to wait for, so the lesson is skipped.
            if (ctrl == null) { yield break; }

            bool isPlay = true;
            // Exits when this loop pauses time or when the runner has passed the enemy. If the
            // runner passed, time is still running, so the wait below ends at once and the button
            // and arrow are enabled and hidden again in the same frame.
            while (!BehaviourSingleton<TimeManager>.Instance.IsPaused && isPlay)
            {
                float worldPosX = _runnerController.transform.position.x;
                float targetPosX = ctrl.transform.position.x;

                if (targetPosX < worldPosX)
                {
                    isPlay = false;
                }
                else
                {
                    // Distance is checked only while the enemy is still ahead. For example, an
                    // enemy at x 12.0 and a runner at 7.5 gives 4.5 < 5, so time pauses and the
                    // loop ends on its next check.
                    if (targetPosX - worldPosX < 5f) TimeManager.Pause();
                }

                yield return null;
            }

            // Attack is enabled only while paused; a runner attack raises the event that resumes
            // time.
            _runGamePad.ChangeButtonEnable("_AttackButton", true, true);
            _tutorialArrow.ShowWidget("_OnAttackPoint");


            // Polls each frame until something resumes time, normally _OnRunnerAttackObjectEvent.
            while (BehaviourSingleton<TimeManager>.Instance.IsPaused)
            {
                yield return null;
            }

            // The button is disabled and the arrow hidden again, so the next lesson starts from
            // the same state.
            _runGamePad.ChangeButtonEnable("_AttackButton", false, true);
            _tutorialArrow.HideWidget("_OnAttackPoint");
        }

        /// <summary>
        /// Follows the attack lesson's pattern, but the attack button is shown disabled beside the
        /// skill button and only the skill button is enabled at the pause.
        /// </summary>
        private IEnumerator _OnSkillSequence()
        {
            _runGamePad.ShowWidget("_AttackButton");
            _runGamePad.ShowWidget("_SkillButton");

            _runGamePad.ChangeButtonEnable("_AttackButton", false, true);
            _runGamePad.ChangeButtonEnable("_SkillButton", false, true);

            float basePosX = _runnerController.transform.position.x;
            int curGridX = GridHelper.ConvertPositionXToCoordX(basePosX) + 20;

            EnemyController ctrl = _enemyManager.MakeTutorialEnemyController(EnemyRegenInfo.Gob(curGridX, 1));
            if (ctrl == null) { yield break; }

            bool isPlay = true;
            while (!BehaviourSingleton<TimeManager>.Instance.IsPaused && isPlay)
            {
                float worldPosX = _runnerController.transform.position.x;
                float targetPosX = ctrl.transform.position.x;

                if (targetPosX < worldPosX)
                {
                    isPlay = false;
                }
                else
                {
                    if (targetPosX - worldPosX < 5f) TimeManager.Pause();
                }

                yield return null;
            }

            _runGamePad.ChangeButtonEnable("_SkillButton", true, true);
            _tutorialArrow.ShowWidget("_OnSkillPoint");

            while (BehaviourSingleton<TimeManager>.Instance.IsPaused)
            {
                yield return null;
            }

            _runGamePad.ChangeButtonEnable("_SkillButton", false, true);
            _tutorialArrow.HideWidget("_OnSkillPoint");
        }

        /// <summary>
        /// Teaches moving up and then down with two enemies, each taken through the same approach,
        /// pause and prompt steps. The up-step enemy uses 2 as the second Gob argument where most
        /// single-enemy steps use 1; the down-step enemy returns to 1.
        /// </summary>
        private IEnumerator _OnLineSequence()
        {
            _runGamePad.ShowWidget("_InvisibleUpButton");
            _runGamePad.ShowWidget("_InvisibleDownButton");

            // Both move buttons are shown but disabled until their prompt comes up, and attack and
            // skill are kept disabled too.
            _runGamePad.ChangeButtonEnable("_InvisibleUpButton", false, true);
            _runGamePad.ChangeButtonEnable("_InvisibleDownButton", false, true);

            _runGamePad.ChangeButtonEnable("_AttackButton", false, true);
            _runGamePad.ChangeButtonEnable("_SkillButton", false, true);

            float basePosX = _runnerController.transform.position.x;
            int curGridX = GridHelper.ConvertPositionXToCoordX(basePosX) + 20;

            var upCtrl = _enemyManager.MakeTutorialEnemyController(EnemyRegenInfo.Gob(curGridX, 2));

            if (upCtrl == null) { yield break; }

            bool isPlay = true;
            while (!BehaviourSingleton<TimeManager>.Instance.IsPaused && isPlay)
            {
                float worldPosX = _runnerController.transform.position.x;
                float targetPosX = upCtrl.transform.position.x;

                if (targetPosX < worldPosX)
                {
                    isPlay = false;
                }
                else
                {
                    if (targetPosX - worldPosX < 5f) TimeManager.Pause();
                }

                yield return null;
            }

            // Only the up button is enabled at this pause.
            _runGamePad.ChangeButtonEnable("_InvisibleUpButton", true, true);
            _tutorialArrow.ShowWidget("_OnUpPoint");

            while (BehaviourSingleton<TimeManager>.Instance.IsPaused)
            {
                yield return null;
            }

            _runGamePad.ChangeButtonEnable("_InvisibleUpButton", false, true);
            _tutorialArrow.HideWidget("_OnUpPoint");

            if (upCtrl == null) { yield break; }

            // Placed at curGridX + 6, measured from the column computed at the start rather than
            // the runner's current position; for example, column 36 when the first enemy was at
            // 30.
            var downCtrl = _enemyManager.MakeTutorialEnemyController(EnemyRegenInfo.Gob(curGridX + 6, 1));

            isPlay = true;
            while (!BehaviourSingleton<TimeManager>.Instance.IsPaused && isPlay)
            {
                float worldPosX = _runnerController.transform.position.x;
                float targetPosX = downCtrl.transform.position.x;

                if (targetPosX < worldPosX)
                {
                    isPlay = false;
                }
                else
                {
                    if (targetPosX - worldPosX < 5f) TimeManager.Pause();
                }

                yield return null;
            }

            _runGamePad.ChangeButtonEnable("_InvisibleDownButton", true, true);
            _tutorialArrow.ShowWidget("_OnDownPoint");

            while (BehaviourSingleton<TimeManager>.Instance.IsPaused)
            {
                yield return null;
            }

            _runGamePad.ChangeButtonEnable("_InvisibleDownButton", false, true);
            _tutorialArrow.HideWidget("_OnDownPoint");
        }

        /// <summary>
        /// Spawns a row of five enemies two columns apart and prompts an attack on each in turn. It
        /// then does the same for one more enemy, and finally forces a pause that introduces the
        /// skill button.
        /// </summary>
        private IEnumerator _OnAttackCoolSequence()
        {
            _runGamePad.ShowWidget("_AttackButton");
            _runGamePad.ChangeButtonEnable("_AttackButton", false, true);

            float basePosX = _runnerController.transform.position.x;
            int curGridX = GridHelper.ConvertPositionXToCoordX(basePosX) + 20;

            var ctrls = new List<EnemyController>();
            // With curGridX at 30, the row fills columns 30, 32, 34, 36 and 38, and the extra
            // enemy below goes to 42.
            for (int i = 0; i < 5; ++i)
            {
                ctrls.Add(_enemyManager.MakeTutorialEnemyController(EnemyRegenInfo.Gob(curGridX + (i * 2), 1)));
            }

            bool isPlay = true;
            // Enemies are handled in spawn order. isPlay is reset for each one so that a passed
            // enemy does not cut short the waits for the ones after it.
            foreach (var eachCtrl in ctrls)
            {
                isPlay = true;
                while (!BehaviourSingleton<TimeManager>.Instance.IsPaused && isPlay)
                {
                    float worldPosX = _runnerController.transform.position.x;
                    float targetPosX = eachCtrl.transform.position.x;

                    if (targetPosX < worldPosX)
                    {
                        isPlay = false;
                    }
                    else
                    {
                        if (targetPosX - worldPosX < 5f) TimeManager.Pause();
                    }

                    yield return null;
                }

                _runGamePad.ChangeButtonEnable("_AttackButton", true, true);
                _tutorialArrow.ShowWidget("_OnAttackPoint");


                while (BehaviourSingleton<TimeManager>.Instance.IsPaused)
                {
                    yield return null;
                }

                _runGamePad.ChangeButtonEnable("_AttackButton", false, true);
                _tutorialArrow.HideWidget("_OnAttackPoint");
            }

            var lastCtrl = _enemyManager.MakeTutorialEnemyController(EnemyRegenInfo.Gob(curGridX + 12, 1));

            isPlay = true;
            while (!BehaviourSingleton<TimeManager>.Instance.IsPaused && isPlay)
            {
                float worldPosX = _runnerController.transform.position.x;
                float targetPosX = lastCtrl.transform.position.x;

                if (targetPosX < worldPosX)
                {
                    isPlay = false;
                }
                else
                {
                    if (targetPosX - worldPosX < 5f) TimeManager.Pause();
                }

                yield return null;
            }

            _runGamePad.ChangeButtonEnable("_AttackButton", true, true);
            _tutorialArrow.ShowWidget("_OnAttackPoint");

            while (BehaviourSingleton<TimeManager>.Instance.IsPaused)
            {
                yield return null;
            }

            _runGamePad.ChangeButtonEnable("_AttackButton", false, true);
            _tutorialArrow.HideWidget("_OnAttackPoint");

            // This pause is not tied to an enemy's distance: time stops right after the last
            // attack prompt is released.
            TimeManager.Pause();
            // Real time keeps advancing while game time is paused, so the skill prompt appears
            // after half a second of real time.
            float start = Time.realtimeSinceStartup;
            while (Time.realtimeSinceStartup < start + 0.5f)
            {
                yield return null;
            }

            _runGamePad.ShowWidget("_SkillButton");
            _runGamePad.ChangeButtonEnable("_SkillButton", true, true);
            _tutorialArrow.ShowWidget("_OnSkillPoint");

            // Released when time resumes, for example by the runner attack event.
            while (BehaviourSingleton<TimeManager>.Instance.IsPaused)
            {
                yield return null;
            }

            _runGamePad.ChangeButtonEnable("_SkillButton", false, true);
            _tutorialArrow.HideWidget("_OnSkillPoint");
        }

        /// <summary>
        /// Uses one orc as the reference for four prompts in the order up, attack, down, skill,
        /// with two Gob enemies also spawned 6 and 13 columns beyond it. Each prompt pauses time
        /// when the orc is less than 4.5 units ahead, a shorter distance than the other lessons' 5.
        /// </summary>
        private IEnumerator _OnLineUpDribbleSequence()
        {
            _runGamePad.ShowWidget("_InvisibleUpButton");
            _runGamePad.ShowWidget("_InvisibleDownButton");

            _runGamePad.ChangeButtonEnable("_InvisibleUpButton", false, true);
            _runGamePad.ChangeButtonEnable("_InvisibleDownButton", false, true);

            _runGamePad.ChangeButtonEnable("_AttackButton", false, true);
            _runGamePad.ChangeButtonEnable("_SkillButton", false, true);

            float basePosX = _runnerController.transform.position.x;
            int curGridX = GridHelper.ConvertPositionXToCoordX(basePosX) + 20;

            var dribbleCtrl = _enemyManager.MakeTutorialEnemyController(EnemyRegenInfo.Orc(curGridX, 1));
            _enemyManager.MakeTutorialEnemyController(EnemyRegenInfo.Gob(curGridX + 6, 2));
            _enemyManager.MakeTutorialEnemyController(EnemyRegenInfo.Gob(curGridX + 13, 1));

            // Only the orc is checked because the loops read only its position; the Gob enemies
            // are not kept.
            if (dribbleCtrl == null) { yield break; }

            bool isPlay = true;
            while (!BehaviourSingleton<TimeManager>.Instance.IsPaused && isPlay)
            {
                float worldPosX = _runnerController.transform.position.x;
                float targetPosX = dribbleCtrl.transform.position.x;

                if (targetPosX < worldPosX)
                {
                    isPlay = false;
                }
                else
                {
                    if (targetPosX - worldPosX < 4.5f) TimeManager.Pause();
                }

                yield return null;
            }

            _runGamePad.ChangeButtonEnable("_InvisibleUpButton", true, true);
            _tutorialArrow.ShowWidget("_OnUpPoint");

            while (BehaviourSingleton<TimeManager>.Instance.IsPaused)
            {
                yield return null;
            }

            _runGamePad.ChangeButtonEnable("_InvisibleUpButton", false, true);
            _tutorialArrow.HideWidget("_OnUpPoint");

            // A 1.2 s real-time gap after each prompt lets the run move on. If the orc were still
            // inside 4.5 units when the next loop began, that loop would pause again on its first
            // frame.
            float start = Time.realtimeSinceStartup;
            while (Time.realtimeSinceStartup < start + 1.2f)
            {
                yield return null;
            }

            isPlay = true;
            while (!BehaviourSingleton<TimeManager>.Instance.IsPaused && isPlay)
            {
                float worldPosX = _runnerController.transform.position.x;
                float targetPosX = dribbleCtrl.transform.position.x;

                if (targetPosX < worldPosX)
                {
                    isPlay = false;
                }
                else
                {
                    if (targetPosX - worldPosX < 4.5f) TimeManager.Pause();
                }

                yield return null;
            }

            _runGamePad.ShowWidget("_AttackButton");
            _runGamePad.ChangeButtonEnable("_AttackButton", true, true);
            _tutorialArrow.ShowWidget("_OnAttackPoint");

            while (BehaviourSingleton<TimeManager>.Instance.IsPaused)
            {
                yield return null;
            }

            _runGamePad.ChangeButtonEnable("_AttackButton", false, true);
            _tutorialArrow.HideWidget("_OnAttackPoint");

            start = Time.realtimeSinceStartup;
            while (Time.realtimeSinceStartup < start + 1.2f)
            {
                yield return null;
            }

            isPlay = true;
            while (!BehaviourSingleton<TimeManager>.Instance.IsPaused && isPlay)
            {
                float worldPosX = _runnerController.transform.position.x;
                float targetPosX = dribbleCtrl.transform.position.x;

                if (targetPosX < worldPosX)
                {
                    isPlay = false;
                }
                else
                {
                    if (targetPosX - worldPosX < 4.5f) TimeManager.Pause();
                }

                yield return null;
            }

            _runGamePad.ChangeButtonEnable("_InvisibleDownButton", true, true);
            _tutorialArrow.ShowWidget("_OnDownPoint");

            while (BehaviourSingleton<TimeManager>.Instance.IsPaused)
            {
                yield return null;
            }

            _runGamePad.ChangeButtonEnable("_InvisibleDownButton", false, true);
            _tutorialArrow.HideWidget("_OnDownPoint");

            start = Time.realtimeSinceStartup;
            while (Time.realtimeSinceStartup < start + 1.2f)
            {
                yield return null;
            }

            // Last approach check. If the runner has already passed the orc, the skill prompt
            // opens and closes in the same frame.
            isPlay = true;
            while (!BehaviourSingleton<TimeManager>.Instance.IsPaused && isPlay)
            {
                float worldPosX = _runnerController.transform.position.x;
                float targetPosX = dribbleCtrl.transform.position.x;

                if (targetPosX < worldPosX)
                {
                    isPlay = false;
                }
                else
                {
                    if (targetPosX - worldPosX < 4.5f) TimeManager.Pause();
                }

                yield return null;
            }

            _runGamePad.ShowWidget("_SkillButton");
            _runGamePad.ChangeButtonEnable("_SkillButton", true, true);
            _tutorialArrow.ShowWidget("_OnSkillPoint");

            while (BehaviourSingleton<TimeManager>.Instance.IsPaused)
            {
                yield return null;
            }

            _runGamePad.ChangeButtonEnable("_SkillButton", false, true);
            _tutorialArrow.HideWidget("_OnSkillPoint");
        }

        /// <summary>
        /// Matches the up-dribble lesson, except that the middle Gob uses 0 as its second argument
        /// instead of 2 and the prompt order becomes down, attack, up, skill.
        /// </summary>
        private IEnumerator _OnLineDownDribbleSequence()
        {
            _runGamePad.ShowWidget("_InvisibleUpButton");
            _runGamePad.ShowWidget("_InvisibleDownButton");

            _runGamePad.ChangeButtonEnable("_InvisibleUpButton", false, true);
            _runGamePad.ChangeButtonEnable("_InvisibleDownButton", false, true);

            _runGamePad.ChangeButtonEnable("_AttackButton", false, true);
            _runGamePad.ChangeButtonEnable("_SkillButton", false, true);

            float basePosX = _runnerController.transform.position.x;
            int curGridX = GridHelper.ConvertPositionXToCoordX(basePosX) + 20;

            var dribbleCtrl = _enemyManager.MakeTutorialEnemyController(EnemyRegenInfo.Orc(curGridX, 1));
            _enemyManager.MakeTutorialEnemyController(EnemyRegenInfo.Gob(curGridX + 6, 0));
            _enemyManager.MakeTutorialEnemyController(EnemyRegenInfo.Gob(curGridX + 13, 1));

            if (dribbleCtrl == null) { yield break; }

            bool isPlay = true;
            while (!BehaviourSingleton<TimeManager>.Instance.IsPaused && isPlay)
            {
                float worldPosX = _runnerController.transform.position.x;
                float targetPosX = dribbleCtrl.transform.position.x;

                if (targetPosX < worldPosX)
                {
                    isPlay = false;
                }
                else
                {
                    if (targetPosX - worldPosX < 4.5f) TimeManager.Pause();
                }

                yield return null;
            }

            _runGamePad.ChangeButtonEnable("_InvisibleDownButton", true, true);
            _tutorialArrow.ShowWidget("_OnDownPoint");

            while (BehaviourSingleton<TimeManager>.Instance.IsPaused)
            {
                yield return null;
            }

            _runGamePad.ChangeButtonEnable("_InvisibleDownButton", false, true);
            _tutorialArrow.HideWidget("_OnDownPoint");

            // Uses the same 1.2 s real-time gap between prompts as the up-dribble lesson.
            float start = Time.realtimeSinceStartup;
            while (Time.realtimeSinceStartup < start + 1.2f)
            {
                yield return null;
            }

            isPlay = true;
            while (!BehaviourSingleton<TimeManager>.Instance.IsPaused && isPlay)
            {
                float worldPosX = _runnerController.transform.position.x;
                float targetPosX = dribbleCtrl.transform.position.x;

                if (targetPosX < worldPosX)
                {
                    isPlay = false;
                }
                else
                {
                    if (targetPosX - worldPosX < 4.5f) TimeManager.Pause();
                }

                yield return null;
            }

            _runGamePad.ShowWidget("_AttackButton");
            _runGamePad.ChangeButtonEnable("_AttackButton", true, true);
            _tutorialArrow.ShowWidget("_OnAttackPoint");

            while (BehaviourSingleton<TimeManager>.Instance.IsPaused)
            {
                yield return null;
            }

            _runGamePad.ChangeButtonEnable("_AttackButton", false, true);
            _tutorialArrow.HideWidget("_OnAttackPoint");

            start = Time.realtimeSinceStartup;
            while (Time.realtimeSinceStartup < start + 1.2f)
            {
                yield return null;
            }

            isPlay = true;
            while (!BehaviourSingleton<TimeManager>.Instance.IsPaused && isPlay)
            {
                float worldPosX = _runnerController.transform.position.x;
                float targetPosX = dribbleCtrl.transform.position.x;

                if (targetPosX < worldPosX)
                {
                    isPlay = false;
                }
                else
                {
                    if (targetPosX - worldPosX < 4.5f) TimeManager.Pause();
                }

                yield return null;
            }

            _runGamePad.ChangeButtonEnable("_InvisibleUpButton", true, true);
            _tutorialArrow.ShowWidget("_OnUpPoint");

            while (BehaviourSingleton<TimeManager>.Instance.IsPaused)
            {
                yield return null;
            }

            _runGamePad.ChangeButtonEnable("_InvisibleUpButton", false, true);
            _tutorialArrow.HideWidget("_OnUpPoint");

            start = Time.realtimeSinceStartup;
            while (Time.realtimeSinceStartup < start + 1.2f)
            {
                yield return null;
            }

            isPlay = true;
            while (!BehaviourSingleton<TimeManager>.Instance.IsPaused && isPlay)
            {
                float worldPosX = _runnerController.transform.position.x;
                float targetPosX = dribbleCtrl.transform.position.x;

                if (targetPosX < worldPosX)
                {
                    isPlay = false;
                }
                else
                {
                    if (targetPosX - worldPosX < 4.5f) TimeManager.Pause();
                }

                yield return null;
            }

            _runGamePad.ShowWidget("_SkillButton");
            _runGamePad.ChangeButtonEnable("_SkillButton", true, true);
            _tutorialArrow.ShowWidget("_OnSkillPoint");

            while (BehaviourSingleton<TimeManager>.Instance.IsPaused)
            {
                yield return null;
            }

            _runGamePad.ChangeButtonEnable("_SkillButton", false, true);
            _tutorialArrow.HideWidget("_OnSkillPoint");
        }

        // Tutorial End.
        private IEnumerator _TutorialEnd(bool isClear)
        {
            // Ends the tutorial on both the cleared and the skipped path. It hides the skip button
            // so it cannot be pressed again during the ending, records the play, then fades out
            // and loads RunOutGame.
            _tutorialArrow.HideWidget("_SkipButton");

            // Uses the supervisor created in _OnAwake.
            StaticSingleton<GameServiceSupervisor>.Instance.UnlockAchievement("YOUR_TUTORIAL_ACHIEVEMENT_ID",
                                                                        null);


            // Counts plays in CryptoPlayerPrefs. With no key stored the count becomes 1, and a
            // stored 3 becomes 4.
            int clearCount = 1;
            if (CryptoPlayerPrefs.HasKey("tutorial_played_count"))
            {
                clearCount += CryptoPlayerPrefs.GetInt("tutorial_played_count");
            }

            CryptoPlayerPrefs.SetInt("tutorial_played_count", clearCount);

            // The two-second waits use scaled time, so time must be running (a skip resumes it).
            yield return new WaitForSeconds(2f);

            // Without a fade tweener, the scene loads straight after the first two-second wait.
            if (_stageFadeTweener != null)
            {
                _stageFadeTweener.gameObject.SetActive(true);
                _stageFadeTweener.PlayForward();

                yield return new WaitForSeconds(2f);
            }

            // Loads the out-of-game scene by name; leaving this scene destroys the controller,
            // which runs _OnDestroy.
            Application.LoadLevel("RunOutGame");
        }

        /// <summary>
        /// Spawns one slime 20 columns ahead and repeats the approach, pause and prompt cycle for
        /// it. The loop pauses only when the slime reports CanHit, so no prompt appears while it
        /// cannot be hit.
        /// </summary>
        private IEnumerator _OnComboSequence()
        {
            _runGamePad.ShowWidget("_AttackButton");
            _runGamePad.ChangeButtonEnable("_AttackButton", false, true);

            float basePosX = _runnerController.transform.position.x;
            int curGridX = GridHelper.ConvertPositionXToCoordX(basePosX) + 20;

            EnemyController ctrl = _enemyManager.MakeTutorialEnemyController(EnemyRegenInfo.Slime(curGridX, 1));
            if (ctrl == null) { yield break; }

            bool isPlay = true;
            // The slime is prompted again after each hit until it dies or the runner has passed
            // it, which shows the combo across repeated attacks.
            while (ctrl.IsAlive && isPlay)
            {
                while (!BehaviourSingleton<TimeManager>.Instance.IsPaused && isPlay)
                {
                    float worldPosX = _runnerController.transform.position.x;
                    float targetPosX = ctrl.transform.position.x;

                    if (targetPosX < worldPosX)
                    {
                        isPlay = false;
                    }
                    else
                    {
                        // Both conditions are needed, being within 5 units ahead and CanHit; an
                        // enemy that is close but not hittable keeps the loop polling.
                        if (targetPosX - worldPosX < 5f && ctrl.CanHit) TimeManager.Pause();
                    }

                    yield return null;
                }

                _runGamePad.ChangeButtonEnable("_AttackButton", true, true);
                _tutorialArrow.ShowWidget("_OnAttackPoint");

                while (BehaviourSingleton<TimeManager>.Instance.IsPaused)
                {
                    yield return null;
                }

                _runGamePad.ChangeButtonEnable("_AttackButton", false, true);
                _tutorialArrow.HideWidget("_OnAttackPoint");

                // Waits 0.2 s of scaled time after each hit before checking IsAlive again. Time is
                // running at this point because the inner wait only ends once it resumes.
                yield return new WaitForSeconds(0.2f);
            }
        }

        /// <summary>
        /// Runs the lessons strictly one after another, starting and awaiting each as a nested
        /// coroutine, then runs the cleared ending. StopAllCoroutines from the skip button halts
        /// this chain too.
        /// </summary>
        private IEnumerator _OnStartTutorial()
        {
            // Hides every button again before the first lesson, matching the state set in
            // _LoadRunGameUIs.
            _runGamePad.HideAllButtons();

            yield return StartCoroutine(_OnAttackSequence());
            yield return StartCoroutine(_OnLineSequence());
            yield return StartCoroutine(_OnSkillSequence());
            yield return StartCoroutine(_OnComboSequence());

            yield return StartCoroutine(_OnAttackCoolSequence());
            yield return StartCoroutine(_OnLineUpDribbleSequence());
            yield return StartCoroutine(_OnLineDownDribbleSequence());
            yield return StartCoroutine(_TutorialEnd(true));
        }

        /// <summary>
        /// Keeps the fade overlay's local x equal to the camera's local x every frame, so the fade
        /// follows the camera sideways while its y and z stay as authored. Both objects must be
        /// set; before _ChangeMap succeeds the camera is null and nothing moves.
        /// </summary>
        public void Update()
        {
            if (_cachedRunCamera != null && _stageFadeTweener != null)
            {
                var pos = _stageFadeTweener.transform.localPosition;
                pos.x = _cachedRunCamera.transform.localPosition.x;
                _stageFadeTweener.transform.localPosition = pos;
            }

            base.Update();
        }
    }
}
