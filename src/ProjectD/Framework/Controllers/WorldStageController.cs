/*
 * Builds and owns the in-game battle stage on one GameObject. On Awake it fetches each sibling
 * manager component and hands it this object as its IWorldStageControllable, then binds the
 * serialized ground and selection controllers. AsyncMakeStage runs as a coroutine: it loads every
 * manager's templates, instantiates the map or reuses one already placed under the map space, and
 * builds a world camera from the map's "Camera" and "Ground/LeaderPivot" children. It then creates
 * teams and characters and reports progress steps 0 to 8 on both event channels.
 * BindInGameDataModel has to run before AsyncMakeStage, because the build reads the map path,
 * teams and characters from that model. After the build, the class serves as a lookup hub for the
 * managers and converts hit and world positions for UI use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Interfaces;
using DropManager = Telreto.ProjectD.Framework.Managers.DropManager;

namespace Telreto.ProjectD.Framework.Controllers
{
    /// <summary>
    /// The RequireComponent list makes Unity add each manager next to this controller, which is
    /// what lets _CacheComponents fetch them with plain GetComponent calls.
    /// </summary>
    [RequireComponent(typeof(EffectManager))]
    [RequireComponent(typeof(CharacterHighlightManager))]
    [RequireComponent(typeof(CharacterTargetingManager))]
    [RequireComponent(typeof(CharacterManager))]
    [RequireComponent(typeof(ProjectileManager))]
    [RequireComponent(typeof(TraitEmphasisManager))]
    [RequireComponent(typeof(HexMapManager))]
    [RequireComponent(typeof(ActionSkillEmphasisManager))]
    [RequireComponent(typeof(DropManager))]
    [RequireComponent(typeof(TeamManager))]
    [RequireComponent(typeof(TitanManager))]
    [RequireComponent(typeof(AoeManager))]
    [RequireComponent(typeof(WaveController))]

    public class WorldStageController : BaseBehaviour, IWorldStageControllable
    {
        /// <summary>
        /// Scene references assigned in the inspector. The ground and selection controllers are
        /// dereferenced in Awake without null checks, so they need to be set in the scene.
        /// </summary>
        [SerializeField] private WorldSelectionController _worldSelectionController = null;
        [SerializeField] private WorldGroundController _worldGroundController = null;
        [SerializeField] private Transform _worldSpaceTransform = null;
        [SerializeField] private Transform _physicsSpaceTransform = null;
        /// <summary>
        /// Parent of the map instance; map building, HasTestMap and the skill overlay all treat its
        /// child 0 as the map.
        /// </summary>
        [SerializeField] private Transform _mapSpaceTransform = null;

        /// <summary>
        /// Holds this GameObject's own transform, as _cachedTransform does; it is handed to the
        /// camera and ground controllers as the stage space.
        /// </summary>
        private Transform _stageSpaceTransform;

        private InGameDataModel _inGameDataModel;

        private WorldCameraController _worldCameraController;
        private Transform _cachedTransform;

        /// <summary>
        /// Set only on AsyncMakeStage's success path; IsStageMaking returns its inverse.
        /// </summary>
        private bool _isStageMade = false;
        private Camera _uiCamera = null;

        protected override void _OnAwake()
        {
            // Set before _BindControllers, which passes it to the ground controller.
            _stageSpaceTransform = transform;
            _CacheComponents();
            _BindControllers();
        }

        /// <summary>
        /// Stores the model that AsyncMakeStage reads, then starts the wave controller on the
        /// cached stage proto.
        /// </summary>
        public void BindInGameDataModel(InGameDataModel inGameDataModel)
        {
            _inGameDataModel = inGameDataModel;

            // Wave
            Queue<WaveModel> waveModelQueue = null;
            // Returns without starting the wave controller when a cached proto is found but gives
            // no wave queue; the queue is only checked here, not used.
            if(BehaviourSingleton<ModelManager>.Instance.AppModel.TryLoadCachedStageProto(out StageProto stageProto) && !stageProto.TryGetWaveModelQueue(out waveModelQueue))
                { return; }

            WaveController.StartThink(stageProto);
        }

        public InGameDataModel InGameDataModel => _inGameDataModel;

        public void _CachUsingTitanPool() { return; }

        /// <summary>
        /// Coroutine that reports through onResult once on every path. Each failed step reports
        /// FAILED and stops, which leaves IsStageMaking true. The order matters: templates load
        /// before any character is spawned, and the map step creates the camera controller that is
        /// later bound to the character manager.
        /// </summary>
        public IEnumerator AsyncMakeStage(Action<StartState> onResult)
        {
            _RaiseMakeStageEvent(0);
            if(!CharacterManager.TryLoadTemplates()) { onResult(StartState.FAILED); yield break; }

            _RaiseMakeStageEvent(1);
            if(!ProjectileManager.TryLoadTemplates()) { onResult(StartState.FAILED); yield break; }

            _RaiseMakeStageEvent(2);
            if(!EffectManager.TryLoadTemplates()) { onResult(StartState.FAILED); yield break; }

            _RaiseMakeStageEvent(3);
            if(!AreaOfEffectManager.TryLoadTemplates()) { onResult(StartState.FAILED); yield break; }

            _RaiseMakeStageEvent(4);
            if(!DropManager.TryLoadTemplates()) { onResult(StartState.FAILED); yield break; }

            _RaiseMakeStageEvent(5);
            if(!TitanManager.TryLoadTemplates()) { onResult(StartState.FAILED); yield break; }

            _RaiseMakeStageEvent(6);
            if(!_MakeMap(_inGameDataModel.MapPrefabPath)) { onResult(StartState.FAILED); yield break; }
            // Applied right after the map exists, before any character is added.
            MapManager.SetApproachingAngleLimit(StaticSingleton<AppConfig>.Instance.ApproachableSectorAngle);

            ObjectEventManager.RaiseEvent(new MakeMapCompleteObjectEvent(_inGameDataModel.MapFileName));
            
            // Overlay creation fails silently; the stage build continues without it.
            _MakeSkillOverlay();

            _RaiseMakeStageEvent(7);

            TeamManager.MakeTeams(_inGameDataModel.TeamModels);

            // Characters are added one at a time, each awaited as a nested coroutine: party
            // members first, then enemies.
            foreach(CharacterModel eachCharModel in _inGameDataModel.PartyMemberChars.Values)
            {
                yield return CharacterManager.AsyncAddCharacter(eachCharModel);
            }

            List<CharacterModel> enemies = null;
            if(_inGameDataModel.TryGetAllEnemies(out enemies))
            {
                foreach(CharacterModel eachCharModel in enemies)
                {
                    yield return CharacterManager.AsyncAddCharacter(eachCharModel);
                    // Enemies are spawned up front but flagged as outside the current wave once
                    // their add finishes.
                    eachCharModel.IsInCurrentWave = false;
                }
            }

            // Relies on the _worldCameraController created during the map step (progress 6).
            WorldCameraController.BindTargetTransform(CharacterManager);

            _CachUsingTitanPool();

            // onResult runs before _isStageMade is set, so code in the callback still sees
            // IsStageMaking as true.
            onResult(StartState.SUCCEEDED);
            _isStageMade = true;

            // Step 8 equals maxProgress in _RaiseMakeStageEvent and marks the load as complete; it
            // is raised after SUCCEEDED has been reported.
            _RaiseMakeStageEvent(8);

            // Runs after success is reported, and its result is ignored, so it cannot change the
            // stage outcome.
            DropManager.TryPreloadDropPrefabs();

            yield return null;
        }

        /// <summary>
        /// Sends the same progress to object and window listeners under the category "stage", on a
        /// fixed scale of 0 to 8 with an empty description. For example, progress 4 is halfway.
        /// </summary>
        private void _RaiseMakeStageEvent(int progress)
        {
            string category = "stage";
            const int maxProgress = 8;
            string description = string.Empty;
            
            ObjectEventManager.RaiseEvent(new LoadingProgressChangedObjectEvent(category, progress, maxProgress, description));
            WindowEventManager.RaiseEvent(new LoadingProgressChangedWindowEvent(category, progress, maxProgress, description));
        }

        private void _MakeSkillOverlay()
        {
            GameObject overlayTemplatePrefab;
            if(!BehaviourSingleton<ResourceManager>.Instance.TryLoadPrefab("UI/Templates/InGameSkillLandscapeOverlay", out overlayTemplatePrefab))
                { return; }

            Transform skillOverlayTransform = CloningHelper.Clone(_mapSpaceTransform, overlayTemplatePrefab.transform);

            InGameSkillLandscapeOverlayController skillLandscapeOverlayController = skillOverlayTransform.gameObject.GetComponent<InGameSkillLandscapeOverlayController>();
            if(skillLandscapeOverlayController == null)
                { return; }

            // Treats child 0 of the map space as the map instance. The overlay gets the map's
            // "Camera" only when that child exists.
            Transform mapChildTransform = _mapSpaceTransform.GetChild(0);
            Transform CameraTransform;
            if(_FindChildTransform(mapChildTransform, "Camera", out CameraTransform))
                { skillLandscapeOverlayController.BindCamera(CameraTransform); }
        }

        /// <summary>
        /// For a map already under the map space (HasTestMap), only the camera is set up before
        /// returning true. TitanRootPanel registration happens only after a fresh instantiate.
        /// </summary>
        private bool _MakeMap(string mapPrefabPath)
        {
            if(_mapSpaceTransform.childCount > 0)
            {    
                if(!_TryMakeCameraController())
                    { return false; }

                // 맵이 이미 로딩된 상황
                return true;
            }

            GameObject mapPrefab;
            // A load or camera failure returns false, which AsyncMakeStage turns into FAILED.
            if(!BehaviourSingleton<ResourceManager>.Instance.TryLoadPrefab(mapPrefabPath, out mapPrefab))
                { return false; }

            // [Map]
            CloningHelper.Clone(_mapSpaceTransform, mapPrefab.transform);

            if(!_TryMakeCameraController())
                { return false; }

            // 맵 최초 로딩 후
            TitanRootPanel[] titanRootPanels = _mapSpaceTransform.GetComponentsInChildren<TitanRootPanel>();
            // Each TitanRootPanel anywhere under the map registers its transform with TitanManager
            // under its panel name.
            foreach(TitanRootPanel titanRootPanel in titanRootPanels)
                { TitanManager.AddWorldTitanRoot(titanRootPanel.PanelName, titanRootPanel.transform); }

            return true;
        }

        /// <summary>
        /// Expects the map as child 0, with "Camera" and "Ground/LeaderPivot" children; if either
        /// is missing, it returns false before adding any component.
        /// </summary>
        private bool _TryMakeCameraController()
        {
           if(_mapSpaceTransform.childCount == 0)
                { return false; }

            Transform mapChildTransform = _mapSpaceTransform.GetChild(0);
            // Snaps the map root to the map space's origin.
            if(mapChildTransform.localPosition != Vector3.zero)
                { mapChildTransform.localPosition = Vector3.zero; }

            Transform cameraTransform;
            if(!_FindChildTransform(mapChildTransform, "Camera", out cameraTransform))
                { return false; }

            Transform cameraPivotTransform;
            if(!_FindChildTransform(mapChildTransform, "Ground/LeaderPivot", out cameraPivotTransform))
                { return false; }

            GameObject cameraObject = cameraTransform.gameObject;
            // Added without checking for existing ones, so each successful call adds another
            // WorldCameraController and UICamera to the camera object.
            WorldCameraController worldCameraController = cameraObject.AddComponent<WorldCameraController>();
            cameraObject.AddComponent<UICamera>();

            worldCameraController.BindWorldSpaceTransform(_worldSpaceTransform);
            worldCameraController.BindStageSpaceTransform(_stageSpaceTransform);
            worldCameraController.InitTargetPosition(cameraPivotTransform.position);

            // Reparenting under the pivot (Transform.parent keeps the world position) makes
            // localPosition read as the camera's offset from the pivot. For example, a camera at
            // (0,10,-8) and an unrotated, unscaled pivot at (0,0,2) give (0,10,-10). The parent is
            // then restored and the pivot hidden.
            Transform originalParent = cameraTransform.parent;
            cameraTransform.parent = cameraPivotTransform;
            worldCameraController.InitTargetDelta(cameraTransform.localPosition);
            cameraTransform.parent = originalParent;
            cameraPivotTransform.gameObject.SetActive(false);

            Camera worldCamera = cameraTransform.GetComponent<Camera>();
            if(worldCamera == null)
                { return false; }

            // Each shift count is masked with 31 to stay in Unity's 0–31 layer range; an undefined
            // name gives NameToLayer -1, which masks to 31. Inverting the combined mask makes the
            // world camera draw every layer except these UI and highlight ones.
            int uiLayerMask = 0;
            uiLayerMask |= (1 << (LayerMask.NameToLayer("UI")              & 31));
            uiLayerMask |= (1 << (LayerMask.NameToLayer("NGUI")            & 31));
            uiLayerMask |= (1 << (LayerMask.NameToLayer("Loading")         & 31));
            uiLayerMask |= (1 << (LayerMask.NameToLayer("CharacterHighlight") & 31));
            uiLayerMask |= (1 << (LayerMask.NameToLayer("CarpetHighlight") & 31));

            worldCamera.cullingMask = ~uiLayerMask;

            DynamicHorizontalFOV dynamicHorizontalFOV = worldCamera.gameObject.AddComponent<DynamicHorizontalFOV>();
            dynamicHorizontalFOV.BindCamera(worldCamera);

            // Ground and Landscape are optional children; when found, their slider component is
            // fetched and bound to the world camera.
            Transform groundTransform;
            if(_FindChildTransform(mapChildTransform, "Ground", out groundTransform))
                {
                    GroundSlider groundSlider = groundTransform.GetComponent<GroundSlider>();
                    groundSlider.BindCamera(worldCamera);
                }
            
            Transform landscapeTransform;
            if(_FindChildTransform(mapChildTransform, "Landscape", out landscapeTransform))
                {
                    LandscapeSlider landscapeSlider = landscapeTransform.GetComponent<LandscapeSlider>();
                    landscapeSlider.BindCamera(worldCamera);
                }

            worldCameraController.SetTargetMovableRange(StaticSingleton<AppConfig>.Instance.DefaultCameraTargetRange);

            // The WorldCameraController property returns null until this assignment. The
            // controller is then passed to the wave and highlight controllers.
            _worldCameraController = worldCameraController;
            WaveController.BindWorldCameraController(_worldCameraController);

            // Highlight
            InGameHighlightController inGameHighlightController = this.GetOrAddComponent<InGameHighlightController>();
            inGameHighlightController.BindWorldCamera(_worldCameraController);
            // A failed highlight preparation fails the camera setup, and with it the map step.
            if(! inGameHighlightController.TryPrepare()) { return false; }

            return true;
        }

        /// <summary>
        /// Transform.Find resolves a slash-separated path relative to parentTransform, such as
        /// "Ground/LeaderPivot".
        /// </summary>
        private bool _FindChildTransform(Transform parentTransform, string childPath, out Transform outChildTransform)
        {
            outChildTransform = parentTransform.Find(childPath);
            if(outChildTransform == null)
                { return false; }

            return true;
        }

        /// <summary>
        /// Runs in Awake. Each manager gets this controller so it can reach the others through the
        /// properties below. WaveController is fetched with GetOrAddComponent instead.
        /// </summary>
        private void _CacheComponents()
        {
            _cachedTransform = this.transform;
            CharacterManager = GetComponent<CharacterManager>();
            CharacterManager.BindWorldStageControllable(this);
            CharacterManager.BindPhysicalSpaceTransform(_physicsSpaceTransform);

            MapManager = GetComponent<HexMapManager>();
            MapManager.BindWorldStageControllable(this);
            ProjectileManager = GetComponent<ProjectileManager>();
            ProjectileManager.BindWorldStageControllable(this);
            EffectManager = GetComponent<EffectManager>();
            EffectManager.BindWorldStageControllable(this);
            AreaOfEffectManager = GetComponent<AoeManager>();
            AreaOfEffectManager.BindWorldStageControllable(this);
            TeamManager = GetComponent<TeamManager>();
            TeamManager.BindWorldStageControllable(this);
            DropManager = GetComponent<DropManager>();
            DropManager.BindWorldStageControllable(this);
            TitanManager = GetComponent<TitanManager>();
            TitanManager.BindWorldStageControllable(this);

            MapManager = GetComponent<HexMapManager>();
            MapManager.BindWorldStageControllable(this);

            CharacterTargetingManager = GetComponent<CharacterTargetingManager>();
            CharacterTargetingManager.BindWorldStageControllable(this);
            CharacterHighlightManager = GetComponent<CharacterHighlightManager>();
            CharacterHighlightManager.BindWorldStageControllable(this);

            ActionSkillEmphasisManager = GetComponent<ActionSkillEmphasisManager>();
            ActionSkillEmphasisManager.BindWorldStageControllable(this);
            TraitEmphasisManager = GetComponent<TraitEmphasisManager>();
            TraitEmphasisManager.BindWorldStageControllable(this);

            WaveController = this.GetOrAddComponent<WaveController>();
            WaveController.BindWorldStageControllable(this);
        }

        /// <summary>
        /// Gives the serialized ground and selection controllers this controller, and gives the
        /// ground controller the stage space.
        /// </summary>
        private void _BindControllers()
        {
            _worldGroundController.BindWorldStageControllable(this);
            _worldSelectionController.BindWorldStageControllable(this);
            _worldGroundController.BindStageSpace(_stageSpaceTransform);
        }

        public WorldCameraController WorldCameraController => _worldCameraController;
        public WorldGroundController WorldGroundController => _worldGroundController;

        /// <summary>
        /// True both while building and after a failed build; only a completed AsyncMakeStage makes
        /// it false.
        /// </summary>
        public bool IsStageMaking
        {
            get
            {
                if(_isStageMade)
                    { return false; }

                return true;
            }
        }

        /// <summary>
        /// Filled by _CacheComponents during Awake; null before that.
        /// </summary>
        public CharacterManager CharacterManager { get; private set; } = null;
        public ProjectileManager ProjectileManager { get; private set; } = null;
        public EffectManager EffectManager { get; private set; } = null;
        public AoeManager AreaOfEffectManager { get; private set; } = null;
        public TeamManager TeamManager { get; private set; } = null;
        public DropManager DropManager { get; private set; } = null;
        public TitanManager TitanManager { get; private set; } = null;
        public HexMapManager MapManager { get; private set; } = null;
        public ActionSkillEmphasisManager ActionSkillEmphasisManager { get; private set; } = null;
        public TraitEmphasisManager TraitEmphasisManager { get; private set; } = null;
        public CharacterHighlightManager CharacterHighlightManager { get; private set; } = null;
        public CharacterTargetingManager CharacterTargetingManager { get; private set; } = null;
        public WaveController WaveController { get; private set; } = null;
        /// <summary>
        /// True when something already sits under the map space, which is the case where _MakeMap
        /// reuses it.
        /// </summary>
        public bool HasTestMap => _mapSpaceTransform.childCount > 0;
        
        /// <summary>
        /// Converts NGUI's last raycast hit into stage-local 2D coordinates: it subtracts this
        /// transform's position and maps world x,z to x,y. For example, a hit at (3,0,5) with the
        /// stage at (1,0,1) gives (2,4,0).
        /// </summary>
        public Vector3 LastStageHitPosition
        {
            get
            {
                Vector3 hitPos = UICamera.lastHit.point;
                hitPos -= _cachedTransform.position;
                return new Vector3(hitPos.x, hitPos.z, 0.0f);
            }
        }

        /// <summary>
        /// Searches only while no UI camera is cached. Among the enabled cameras, it keeps the last
        /// one whose culling mask includes the "NGUI" layer.
        /// </summary>
        void BindUICamera()
        {
            if(_uiCamera != null)
                { return; }

            int uiLayer = LayerMask.NameToLayer("NGUI");
            foreach (var cam in Camera.allCameras)
            {
                int layerMask = 1 << uiLayer;
                if ((cam.cullingMask & layerMask) != 0)
                    _uiCamera = cam; 
            }
        }
        
        /// <summary>
        /// Projects the world position to viewport space through the world camera, then back out
        /// through the UI camera. The viewport z, the distance from the world camera, becomes the
        /// depth in front of the UI camera. Returns false with uiPos at zero when either camera is
        /// missing.
        /// </summary>
        public bool TryGetWorldToUIPosition(Vector3 worldPos, out Vector3 uiPos)
        {
            BindUICamera();

            uiPos = Vector3.zero;

            Camera worldCamera = WorldCameraController.WorldCamera;
            if(_uiCamera == null)
                { return false; }
                     
            if(worldCamera == null)
                { return false; }

            Vector3 viewPos = worldCamera.WorldToViewportPoint(worldPos);
            uiPos = _uiCamera.ViewportToWorldPoint(viewPos);

            return true;
        }
    }
}
