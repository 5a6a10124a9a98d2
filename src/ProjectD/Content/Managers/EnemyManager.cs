/*
 * Spawns, tracks and recycles the enemies of a run stage, along with their HUD bars, hit effects
 * and off-screen indicators. On start it creates one pool per enemy category, the hit-effect pools
 * and the HUD pool, then loads the templates into them. A regen call turns stage patterns into a
 * list of EnemyRegenInfo whose positions Update advances every frame. A coroutine walks that list
 * in order and spawns each enemy once it nears the camera's right edge. Enemies that leave the
 * view on the left are marked void and returned to their pools, together with their HUDs.
 * BindCamera must run before any regen, because spawning, freeing and indicators all read the
 * cached camera.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Telreto.ProjectD.Content.Controllers;
using Telreto.ProjectD.Content.Helpers;
using Telreto.ProjectD.Content.Infos;
using Telreto.ProjectD.Content.Pools;
using Telreto.ProjectD.Content.Protos;
using Telreto.ProjectD.Content.Tables;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Pools;
using Telreto.ProjectD.Content.Singletons;
using Spine;
using Spine.Unity;

namespace Telreto.ProjectD.Content.Managers
{
    /// <summary>
    /// Manager that owns every pooled enemy object; the category keys of its pools are the only
    /// categories it can spawn.
    /// </summary>
    public class EnemyManager : BaseManager
    {
        // 1) Release Fileds ---------------------------------------------------------
        // Fields

        private List<EnemyRegenInfo> _enemyInfoList = new List<EnemyRegenInfo>();
        /// <summary>
        /// Holds a fixed 30; only this declaration and initializer touch it.
        /// </summary>
        private float _regenPositionX = 30.0f;
        /// <summary>
        /// Set by StartRegen and cleared by StopRegen and _OnStart; while set, Update moves the
        /// queued regen infos and the spawn coroutine keeps running.
        /// </summary>
        private bool _isRegenStart = false;
        /// <summary>
        /// Handle to the running _StartStage coroutine, kept so that a new StartRegen can stop the
        /// previous one first.
        /// </summary>
        private Coroutine _regenCoroutine;

        // Prefabs
        private GameObject _enemyPrefab;

        // Components
        [SerializeField] private Transform _hudRootTransform;

        // User Defined ObjectPools
        Dictionary<string, EnemyObjectPool> _enemyObjectPoolDict = new Dictionary<string, EnemyObjectPool>();
        /// <summary>
        /// Hit-effect pools keyed by effect ID; an ID whose prefab failed to load has no entry
        /// here, and hits using it show no effect.
        /// </summary>
        Dictionary<string, ObjectPool> _hitEffectObjectPools = new Dictionary<string, ObjectPool>();
        /// <summary>
        /// Component added to the HUD root by _PrepareObjectPool; it stays null if that never ran,
        /// and then the HUD steps are skipped.
        /// </summary>
        private ObjectPool _enemyHudPool;

        // Cache
        private List<EnemyController> _enemyCtrlList = new List<EnemyController>();
        /// <summary>
        /// Maps each live enemy to its HUD so both can be freed together; an entry whose enemy
        /// object is reused from the pool is replaced on the next spawn.
        /// </summary>
        private Dictionary<EnemyController, EnemyHudContoller> _enemyHudDict = new Dictionary<EnemyController, EnemyHudContoller>();
        /// <summary>
        /// Set only through BindCamera; while it is null, no enemy spawns, off-screen freeing is
        /// skipped and indicators do not update.
        /// </summary>
        private Camera _cachedWorldCamera;

        // Out Screen Enemy Indicator
        private Dictionary<int, EnemyController> _closestOutScreenCtrlDict = new Dictionary<int, EnemyController>();
        /// <summary>
        /// Filled by _TryLoadOutScreenIndicator with up to three indicators; an index whose
        /// indicator failed TryPrepare is absent here but still has a null slot in
        /// _closestOutScreenCtrlDict.
        /// </summary>
        private Dictionary<int, OutScreenIndicatorController> _outScreenIndicatorDict = new Dictionary<int, OutScreenIndicatorController>();
        /// <summary>
        /// Passed to each indicator's TryPrepare along with the camera.
        /// </summary>
        [SerializeField] private float _outScreenIndicatorHeight = 1f;

        // Event Function
        private Action<EnemyController, EnemyState, EnemyState> _onEnemyStateChanged;

        // Properties
        public bool IsRegenStart { get { return _isRegenStart; } }
        /// <summary>
        /// Not a plain read: the getter first frees every enemy that is off screen to the left or
        /// already void, so the count covers only enemies still in play.
        /// </summary>
        public int EnemyCount
        {
            get
            {
                _FreeVoidEnemy();
                return _enemyCtrlList.Count;
            }
        }

        // 2) Life Cycle --------------------------------------------------------------    
        protected override IEnumerator _OnStart(Action<StartState> onResult)
        {
            // Initial Setting
            if (_hudRootTransform == null)
            {
                // A HUD root is required because the HUD pool and the indicator clones are
                // attached under it.
                onResult(StartState.FAILED);
                yield break;
            }

            // Pool을 만들기전에 씬에서 쓰이는 적에 대한 Json 파일을 캐싱해주자.
            SkeletonDataAsset skeletonDataAsset;
            // The Spine asset is loaded once here, so its JSON is cached before the pools below
            // instantiate any enemy; a failed load just skips the caching.
            if (BehaviourSingleton<ResourceManager>.Instance.TryLoadSpineAsset("World/Spines/bone_monster_001_slime_01", out skeletonDataAsset))
            {
                TextAsset blobSkel = skeletonDataAsset.skeletonJSON;
                SkeletonMRJson.CachingJson(blobSkel);
            }

            // Pools must exist before _TryLoadTemplates, which binds the enemy template to every
            // pool in the dictionary and needs the HUD pool.
            _PrepareObjectPool();
            _PrepareHitEffectObjectPool();
            if (!_TryLoadTemplates())
            {
                onResult(StartState.FAILED);
                yield break;
            }

            // Regen stays off until a TryStartRegen or StartRegen call supplies a list.
            _isRegenStart = false;

            onResult(StartState.SUCCEEDED);
        }


        /// <summary>
        /// Registers one EnemyObjectPool for each of the five category keys;
        /// EnemyRegenInfo.EnemyCategory must match one of these strings or _AddEnemy returns
        /// without spawning.
        /// </summary>
        private void _PrepareObjectPool()
        {
            // A component is added before the key check, so a repeated call still attaches new
            // pool components even when the key already exists.
            EnemyObjectPool objectPool = base.gameObject.AddComponent<EnemyObjectPool>();
            if (!_enemyObjectPoolDict.ContainsKey("orc"))
            {
                _enemyObjectPoolDict.Add("orc", objectPool);
            }

            objectPool = base.gameObject.AddComponent<EnemyObjectPool>();
            if (!_enemyObjectPoolDict.ContainsKey("goblin"))
            {
                _enemyObjectPoolDict.Add("goblin", objectPool);
            }

            objectPool = base.gameObject.AddComponent<EnemyObjectPool>();
            if (!_enemyObjectPoolDict.ContainsKey("slime"))
            {
                _enemyObjectPoolDict.Add("slime", objectPool);
            }

            objectPool = base.gameObject.AddComponent<EnemyObjectPool>();
            if (!_enemyObjectPoolDict.ContainsKey("heavy"))
            {
                _enemyObjectPoolDict.Add("heavy", objectPool);
            }
            objectPool = base.gameObject.AddComponent<EnemyObjectPool>();
            if (!_enemyObjectPoolDict.ContainsKey("wisp"))
            {
                _enemyObjectPoolDict.Add("wisp", objectPool);
            }

            // User Interface Object Pool
            if (_enemyHudPool == null)
            {
                // The HUD pool lives on the HUD root, so pooled HUD objects end up under that
                // transform instead of under the manager.
                _enemyHudPool = _hudRootTransform.gameObject.AddComponent<ObjectPool>();
            }
        }

        /// <summary>
        /// Builds one hit-effect pool for each distinct hit effect named by the attacks of the
        /// player's runners, plus the common fallback effect.
        /// </summary>
        private void _PrepareHitEffectObjectPool()
        {
            RunnerTable table = RunGameTableManager.Instance.RunnerTable;
            RunnerOutGameInfo info = RunnerOutGameInfo.Instance;

            var runnerIDs = info.GetRunnerIDs();
            var uniqueEffectIDList = new List<string>();

            // With no runner IDs, only the common effect ends up in the list.
            if (runnerIDs.Count != 0)
            {
                RunnerProto runnerProto;
                foreach (var id in runnerIDs)
                {
                    if (table.TryGetRunnerProto(id, out runnerProto))
                    {
                        foreach (var attckProto in runnerProto.AttackDict.Values)
                        {
                            // Several attacks can share one effect; the Contains check keeps one
                            // pool per effect ID.
                            if (!uniqueEffectIDList.Contains(attckProto.HitEffectName))
                            {
                                uniqueEffectIDList.Add(attckProto.HitEffectName);
                            }
                        }
                    }
                }
            }

            // _OnEnemyStateChanged falls back to this ID when a controller has no last hit effect,
            // so its pool is always requested.
            if(!uniqueEffectIDList.Contains("hit_000_common_01"))
            {
                uniqueEffectIDList.Add("hit_000_common_01");
            }

            if (uniqueEffectIDList.Count == 0)
            {
                return;
            }

            foreach (var effectID in uniqueEffectIDList)
            {
                string hitPrefabName = effectID;
                // Skips IDs that already have a pool, so calling this twice does not preload extra
                // pools.
                if (_hitEffectObjectPools.ContainsKey(effectID))
                {
                    continue;
                }

                GameObject hitPrefab = null;
                if (!BehaviourSingleton<ResourceManager>.Instance.TryLoadPrefab(hitPrefabName, out hitPrefab))
                {
                    continue;
                }

                ObjectPool newHitPool = base.gameObject.AddComponent<ObjectPool>();
                newHitPool.BindPrefab(hitPrefab);
                // Five instances are preloaded per effect, sized for several hits showing at once.
                newHitPool.PreloadObjects(effectID, 5);

                _hitEffectObjectPools.Add(effectID,newHitPool);
            }
        }

        /// <summary>
        /// Loads the shared enemy template into every category pool and the HUD prefab into the HUD
        /// pool; returning false makes _OnStart report FAILED.
        /// </summary>
        private bool _TryLoadTemplates()
        {
            
            // Loads securely all prefabs to pool.
            if (!BehaviourSingleton<ResourceManager>.Instance.TryLoadPrefab("RunGame/Templates/EnemyTemplate", out _enemyPrefab))
            {
                return false;
            }

            foreach (var objpair in _enemyObjectPoolDict)
            {
                EnemyObjectPool objpool = objpair.Value as EnemyObjectPool;
                // All categories use the same template prefab; the category only changes which
                // EnemyProto TryPrepare later applies.
                objpool.BindPrefab(_enemyPrefab);
                // Ten enemies per category, so five categories preload fifty objects in total.
                objpool.PreloadObjects(10);
            }

            if (_enemyHudPool == null)
            {
                return false;
            }
            GameObject EnemyHudPrefab = null;
            if (!BehaviourSingleton<ResourceManager>.Instance.TryLoadPrefab("RunGame/UI/HUDs/EnemyHUD", out EnemyHudPrefab))
            {
                return false;
            }
            _enemyHudPool.BindPrefab(EnemyHudPrefab);
            _enemyHudPool.PreloadObjects("enemyHud_", 10);
            
            return true;
        }

        /// <summary>
        /// Clones three off-screen indicators under the HUD root and prepares each against the
        /// cached camera, so _cachedWorldCamera must already be set.
        /// </summary>
        private bool _TryLoadOutScreenIndicator()
        {
            GameObject outIndicatorPrefab;
            if (!BehaviourSingleton<ResourceManager>.Instance.TryLoadPrefab("RunGame/UI/HUDs/EnemyPosHUD", out outIndicatorPrefab))
            {
                return false;
            }

            for (int idx = 0; idx < 3; idx++)
            {
                var tr = CloningHelper.Clone(_hudRootTransform, outIndicatorPrefab.transform);
                var iController = tr.gameObject.AddComponent<OutScreenIndicatorController>();
                // Release is called before TryPrepare, so each fresh clone starts in the released
                // state.
                iController.Release();
                if(iController.TryPrepare(_cachedWorldCamera, _outScreenIndicatorHeight))
                {
                    _outScreenIndicatorDict.Add(idx, iController);
                }
                // This slot is added for every index, including indexes whose indicator failed
                // TryPrepare and was left out of _outScreenIndicatorDict.
                _closestOutScreenCtrlDict.Add(idx, null);
            }
            
            return true;
        }
        /// <summary>
        /// Convenience overload: starts regen 20 grid columns ahead with the level and map taken
        /// from InGameStatistics.
        /// </summary>
        public bool TryStartRegen(string stageKey,float curRunnerPosition)
        {
            return TryStartRegen(stageKey, 20, curRunnerPosition, InGameStatistics.Instance.GetCurrentEnemyLevel(), InGameStatistics.Instance.GetMapName());
        }

        // regenStart blocks = 20, 
        public bool TryStartRegen(string stageKey, int regenStartCoord, float runnerPos, int statLevel = 1, string mapTheme = "pav")
        {
            // An empty list, caused by an unknown stage key or no resolvable patterns, returns
            // false and leaves any running regen untouched.
            var regenInfoList = _GetRegenInfoList(stageKey, regenStartCoord, runnerPos);
            if (regenInfoList == null || regenInfoList.Count <= 0)
            {
                return false;
            }
            // Every info is stamped with NORMAL mode, because _AddEnemy looks up the proto by mode
            // and skips infos whose mode is neither NORMAL nor INFINITE.
            for (int i = 0; i < regenInfoList.Count; ++i)
            {
                EnemyRegenInfo regenInfo = regenInfoList[i];
                regenInfo.RunGameMode = RunGameMode.NORMAL;
                regenInfo.StatLevel   = statLevel;
                regenInfo.MapTheme    = mapTheme;
            }
            StartRegen(regenInfoList);

            return true;
        }

        /// <summary>
        /// Infinite-mode counterpart: the patterns are chosen by prefix until they cover
        /// goalDistance, and the enemy level comes from infModeLevel.
        /// </summary>
        public bool TryStartRegenInfiniteMode(string stageKey, int regenStartCoord, float runnerPos, int infModeLevel, float goalDistance, string mapTheme = "pav")
        {
            var regenInfoList = _GetInfiniteRegenInfoList(stageKey, regenStartCoord, runnerPos, goalDistance);
            if (regenInfoList == null || regenInfoList.Count <= 0)
            {
                return false;
            }


            for (int i = 0; i < regenInfoList.Count; ++i)
            {
                EnemyRegenInfo regenInfo = regenInfoList[i];
                regenInfo.RunGameMode = RunGameMode.INFINITE;
                regenInfo.StatLevel = infModeLevel;
                regenInfo.MapTheme = mapTheme;
            }
            StartRegen(regenInfoList);

            return true;
        }

        /// <summary>
        /// Lays the stage's patterns end to end along x, starting ahead of the runner, and flattens
        /// them into one list of regen infos.
        /// </summary>
        private List<EnemyRegenInfo> _GetRegenInfoList(string stageKey, int startRegenCoord, float curRunnerPos)
        {
            List<EnemyRegenInfo> regenInfoList = new List<EnemyRegenInfo>();

            PatternSetTable patternSetTable = RunGameTableManager.Instance.PatternSetTable;
            EnemyPatternTable enemyPatternTable = RunGameTableManager.Instance.EnemyPatternTable;

            List<string> patternIDList;
            if (!patternSetTable.TryGetPatternIDList(stageKey, out patternIDList))
            {
                return regenInfoList;
            }

            // The runner's speed scales the start offset, so a faster team gets a longer lead
            // distance before the first pattern.
            var runnerSpeed = InGameStatistics.Instance.RunnerTeamSpeed;
            var accRegenXPos = curRunnerPos;
            var deltaRegenXPos = GridHelper.ConvertCoordXToPositionX(startRegenCoord);

            // Defalt enemy hit grid is 8, so 8 grid pass second is runner speed;
            accRegenXPos += deltaRegenXPos * runnerSpeed / 8;

            for (int idx = 0; idx < patternIDList.Count; idx++)
            {
                var id = patternIDList[idx];

                PatternProto patternProto;
                if (enemyPatternTable.TryGetPatternProto(id, out patternProto))
                {
                    // Each pattern places its enemies relative to accRegenXPos, the running start
                    // x.
                    regenInfoList.AddRange(patternProto.MakeEnemyRegenList(accRegenXPos));
                    // The next pattern starts where this one ends; an ID missing from the table is
                    // skipped without moving the position forward.
                    accRegenXPos += GridHelper.ConvertCoordXToPositionX(patternProto.PattonLength);
                }
            }

            // Both branches return the same list, empty or not.
            if (regenInfoList.Count <= 0)
            {
                return regenInfoList;
            }
            return regenInfoList;
        }

        /// <summary>
        /// Like _GetRegenInfoList, but the pattern sequence is built by the table from a prefix and
        /// a minimum length in grid coordinates, not from a fixed set.
        /// </summary>
        private List<EnemyRegenInfo> _GetInfiniteRegenInfoList(string patternPrefix, int startRegenCoord, float curRunnerPos, float minimumLength)
        {
            List<EnemyRegenInfo> regenInfoList = new List<EnemyRegenInfo>();

            EnemyPatternTable enemyPatternTable = RunGameTableManager.Instance.EnemyPatternTable;

            // The table works in grid coordinates, so the required length is converted from world
            // x first.
            int minLengthToCoord = GridHelper.ConvertPositionXToCoordX(minimumLength);
            List<PatternProto> patternProtoList = new List<PatternProto>();
            // The placeholder list created above is replaced by the out value of this call.
            if (!enemyPatternTable.TryMakePatternProtoList(patternPrefix, minLengthToCoord, out patternProtoList))
            {
                return regenInfoList;
            }

            var runnerSpeed = InGameStatistics.Instance.RunnerTeamSpeed;
            var accRegenXPos = curRunnerPos;
            var deltaRegenXPos = GridHelper.ConvertCoordXToPositionX(startRegenCoord);

            // Defalt enemy hit grid is 8, so 8 grid pass second is runner speed;
            accRegenXPos += deltaRegenXPos * runnerSpeed / 8;

            for (int idx = 0; idx < patternProtoList.Count; idx++)
            {
                var patternProto = patternProtoList[idx];
                regenInfoList.AddRange(patternProto.MakeEnemyRegenList(accRegenXPos));
                // Patterns follow one after another with no gap, each one shifted by the previous
                // pattern's length.
                accRegenXPos += GridHelper.ConvertCoordXToPositionX(patternProto.PattonLength);
            }

            if (regenInfoList.Count <= 0)
            {
                return regenInfoList;
            }
            return regenInfoList;
        }

        /// <summary>
        /// Replaces the queue instead of appending, and restarts the spawn coroutine from its first
        /// entry; the flag must be set first or the coroutine quits after its first wait.
        /// </summary>
        public void StartRegen(List<EnemyRegenInfo> regenInfo)
        {
            _enemyInfoList.Clear();
            _enemyInfoList.AddRange(regenInfo);
            _isRegenStart = true;
            if (_regenCoroutine != null)
            {
                // Stopping the old coroutine keeps two walkers from spawning from the same list.
                StopCoroutine(_regenCoroutine);
            }
            _regenCoroutine = StartCoroutine(_StartStage());
        }

        /// <summary>
        /// Only clears the flag: regen infos stop moving at once, and the coroutine exits at its
        /// next check, within 0.05 seconds; enemies already spawned stay.
        /// </summary>
        public void StopRegen()
        {
            _isRegenStart = false;
        }

        /// <summary>
        /// Spawns one enemy from a regen info: resolves its proto by mode, allocates a pooled
        /// object, prepares and starts its controller, and attaches a HUD.
        /// </summary>
        private void _AddEnemy(EnemyRegenInfo enemyInfo)
        {
            // Void enemies are freed first, so their pooled objects can be handed out again by the
            // allocation below.
            _FreeVoidEnemy();
            if (!_enemyObjectPoolDict.ContainsKey(enemyInfo.EnemyCategory))
            {
                return;
            }

            Vector3 regenPosition = enemyInfo.CurPos;
            
            string enemyCategory = enemyInfo.EnemyCategory;

            var objectPool = _enemyObjectPoolDict[enemyCategory];

            EnemyProto enemyProto = null;
            EnemyTable enemyTable = RunGameTableManager.Instance.EnemyTable;
            int statLevel = enemyInfo.StatLevel;
            string mapTheme = enemyInfo.MapTheme;

            // NORMAL and INFINITE look up protos in different tables keyed by category, map and
            // level; a failed lookup spawns nothing.
            if (enemyInfo.RunGameMode == RunGameMode.NORMAL)
            {
                if (!enemyTable.TryGetEnemyProto(enemyCategory, mapTheme, statLevel, out enemyProto))
                {
                    return;
                }
            }
            else if (enemyInfo.RunGameMode == RunGameMode.INFINITE)
            {
                if (!enemyTable.TryGetInfModeEnemyProto(enemyCategory, mapTheme, statLevel, out enemyProto))
                {
                    return;
                }
            }
            else //아무것도 해당 되지 않으면 잡몹 풀 가져오면 안된다.
            {
                return;
            }

            GameObject newEnemyObj = null;
            // If the pool cannot allocate, the info is dropped; the coroutine has already advanced
            // past it, so it is not retried.
            if (!objectPool.TryAllocObject(enemyCategory, out newEnemyObj))
            {
                return;
            }

            // Rebind GameObject
            Transform t = newEnemyObj.transform;
            // The object is parented under the manager and given the template's rotation, since a
            // pooled object may come back with another parent or rotation.
            t.parent = this.transform;
            t.localRotation = _enemyPrefab.transform.localRotation;

            // Bind controller
            EnemyController controller = newEnemyObj.GetComponent<EnemyController>();
            // The controller, and with it the state-change subscription, is added only the first
            // time a pooled object is used, so reused objects are not subscribed twice.
            if (controller == null)
            {
                controller = newEnemyObj.AddComponent<EnemyController>();
                controller.AddOnChangeState(_OnEnemyStateChanged);
            }
            controller.TryPrepare(regenPosition, enemyProto);
            controller.StartMove();
            // The enemy is tracked before its HUD is set up, so an early return in the HUD block
            // still leaves it counted and freed normally.
            _enemyCtrlList.Add(controller);

            // HUD
            if (_enemyHudPool != null)
            {
                // A reused object can still have a HUD mapped from its earlier life; that HUD goes
                // back to the pool before a new one is taken.
                if (_enemyHudDict.ContainsKey(controller))
                {
                    _enemyHudPool.FreeObject(_enemyHudDict[controller].gameObject);
                    _enemyHudDict.Remove(controller);
                }
                GameObject newHudObject = null;
                if (!_enemyHudPool.TryAllocObject("enemyHUD", out newHudObject))
                {
                    return;
                }
                EnemyHudContoller hudCtrl = newHudObject.GetComponent<EnemyHudContoller>();
                if (hudCtrl == null)
                {
                    hudCtrl = newHudObject.AddComponent<EnemyHudContoller>();
                }
                hudCtrl.Prepare(controller.GetHUDBindTarget(), controller.EnemyModel);
                _enemyHudDict.Add(controller, hudCtrl);
            }

            // Statistics count an enemy only when the method reaches this line, which an early
            // return in the HUD block skips.
            InGameStatistics.Instance.IncreaseEnemyCount(enemyCategory);
        }

        /// <summary>
        /// Replaces any earlier handler instead of adding to it, so only the last registered
        /// callback is notified.
        /// </summary>
        public void AddOnChangeState(Action<EnemyController, EnemyState, EnemyState> onEnemyDied)
        {
            _onEnemyStateChanged = onEnemyDied;
        }

        /// <summary>
        /// Forwards every enemy state change to the external handler, then on HIT or DIE plays a
        /// pooled hit effect at the hit point.
        /// </summary>
        private void _OnEnemyStateChanged(EnemyController ctrl, EnemyState fromState, EnemyState toState)
        {
            if (_onEnemyStateChanged != null)
            {
                _onEnemyStateChanged.Invoke(ctrl, fromState, toState);
            }

            if (toState.Equals(EnemyState.HIT) || toState.Equals(EnemyState.DIE))
            {
                // Worked example: a controller with an empty LastHitEffectID uses the common
                // effect; one with an ID whose prefab failed to load finds no pool and returns.
                var lastHitEffectID = string.IsNullOrEmpty(ctrl.LastHitEffectID) ? "hit_000_common_01" : ctrl.LastHitEffectID;
                ObjectPool hitObjectPool = null;
                if(!_hitEffectObjectPools.TryGetValue(lastHitEffectID,out hitObjectPool))
                {
                    return;
                }

                GameObject hitObject = null;
                if (hitObjectPool.TryAllocObject("HIT", out hitObject))
                {
                    // Parenting to the enemy's center makes the effect follow the enemy;
                    // LastHitDeltaPos offsets it to where the hit landed.
                    hitObject.transform.parent = ctrl.GetCenterTransform();
                    hitObject.transform.localPosition = ctrl.LastHitDeltaPos;
                    NsEffectManager.RunReplayEffect(hitObject, true);

                    PoolingObjectTimer poolObjectTimer = hitObject.GetComponent<PoolingObjectTimer>();
                    if (poolObjectTimer == null)
                    {
                        poolObjectTimer = hitObject.AddComponent<PoolingObjectTimer>();
                        // The 1.0 second setting is applied only when the timer is first added;
                        // reused effect objects keep the timer they already have.
                        poolObjectTimer.SetInitTime(1.0f);
                    }
                    poolObjectTimer.SetTimer(hitObjectPool);
                }
            }
        }

        // Active Cycle
        private void _FreeVoidEnemy()
        {
            // First marks as void every tracked enemy whose viewport x is below 0, that is, past
            // the camera's left edge; enemies become void in other ways too, and the sweep below
            // frees them all.
            if (_cachedWorldCamera != null)
            {
                for (int idx = 0; idx < _enemyCtrlList.Count; idx++)
                {
                    var target = _enemyCtrlList[idx];

                    Vector3 viewPoint = _cachedWorldCamera.WorldToViewportPoint(target.transform.position);
                    if (viewPoint.x < 0.0f)
                    {
                        target.SetVoid();
                    }
                }
            }
            // Void enemies are gathered into a separate list, because removing from _enemyCtrlList
            // while walking it would skip entries.
            var freeTargetList = _enemyCtrlList.FindAll(r => r.IsVoid == true);
            for (int idx = 0; idx < freeTargetList.Count; idx++)
            {
                var target = freeTargetList[idx];
                // An enemy whose category has no pool stays in the list and is not freed.
                if(!_enemyObjectPoolDict.ContainsKey(target.EnemyCategory))
                {
                    continue;
                }

                var objPool = _enemyObjectPoolDict[target.EnemyCategory];
                objPool.FreeObject(target.gameObject);
                _enemyCtrlList.Remove(target);

                // The indexer here expects every freed enemy to have a HUD entry in _enemyHudDict.
                var hudCtrl = _enemyHudDict[target];
                if(hudCtrl != null)
                {
                    _enemyHudPool.FreeObject(hudCtrl.gameObject);
                }
                _enemyHudDict.Remove(target);
            }
        }

        /// <summary>
        /// Moves every queued regen info each frame while regen is on, so an info's position
        /// changes before its enemy spawns.
        /// </summary>
        private void Update()
        {
            // Update Regen Infos
            if (IsRegenStart)
            {
                float deltaTime = Time.deltaTime;
                for (int i = 0; i < _enemyInfoList.Count; ++i)
                {
                    _enemyInfoList[i].UpdatePosition(deltaTime);
                }
            }

            // Update OutScreen Enemy Controller
            _UpdateOutScreenEnemyController();
        }

        /// <summary>
        /// Spawns the queued infos strictly in list order, one check every 0.05 seconds, spawning
        /// at most one enemy per check.
        /// </summary>
        private IEnumerator _StartStage()
        {
            if (_cachedWorldCamera == null)
            {
                // Without a camera the coroutine ends at once, and nothing spawns until StartRegen
                // runs again after BindCamera.
                yield break;
            }

            int leftIndex = 0;
            while (_enemyInfoList.Count > leftIndex)
            {
                var pos = _enemyInfoList[leftIndex].CurPos;
                var viewPort = _cachedWorldCamera.WorldToViewportPoint(pos);

                // Viewport x below 1.95 means the info is less than 0.95 screen widths past the
                // right edge; later infos wait until this one qualifies, even if they are closer.
                if (viewPort.x < 1.95f)
                {
                    _AddEnemy(_enemyInfoList[leftIndex]);
                    leftIndex++;
                }
                yield return new WaitForSeconds(0.05f);
                // The flag is checked after each wait, so StopRegen ends the walk without spawning
                // further enemies.
                if (!_isRegenStart)
                {
                    yield break;
                }
            }
        }

        /// <summary>
        /// Caches the camera and creates the off-screen indicators, which need it; the indicator
        /// load result is not acted on.
        /// </summary>
        public void BindCamera(Camera camera)
        {
            _cachedWorldCamera = camera;
            if (!_TryLoadOutScreenIndicator())
            {
            }
        }

        /// <summary>
        /// For each indicator that is not allocated, calls BindEnemyController for every live enemy
        /// whose viewport x is at least 1.3, that is, 0.3 screen widths or more past the right
        /// edge.
        /// </summary>
        private void _UpdateOutScreenEnemyController()
        {
            if (_cachedWorldCamera == null)
            {
                return;
            }

            OutScreenIndicatorController oController = null;
            foreach (var keyvalue in _outScreenIndicatorDict)
            {
                oController = keyvalue.Value;
                if (!oController.Allocated)
                {
                    for (int idx = 0; idx < _enemyCtrlList.Count; idx++)
                    {
                        var controller = _enemyCtrlList[idx];
                        // Dead enemies that have not yet been freed are skipped.
                        if (!controller.IsAlive)
                        {
                            continue;
                        }
                        Vector3 viewPoint = _cachedWorldCamera.WorldToViewportPoint(controller.transform.position);
                        if (viewPoint.x < 1.3f)
                        {
                            continue;
                        }

                        oController.BindEnemyController(controller);
                    }

                }
            }
        }

        /// <summary>
        /// Spawns one enemy at once for the tutorial, bypassing the regen queue, the spawn distance
        /// check and the statistics count, and returns its controller.
        /// </summary>
        public EnemyController MakeTutorialEnemyController(EnemyRegenInfo enemyInfo)
        {
            if (!_enemyObjectPoolDict.ContainsKey(enemyInfo.EnemyCategory))
            {
                return null;
            }

            Vector3 regenPosition = enemyInfo.CurPos;

            string enemyCategory = enemyInfo.EnemyCategory;

            var objectPool = _enemyObjectPoolDict[enemyCategory];

            EnemyProto enemyProto = null;
            EnemyTable enemyTable = RunGameTableManager.Instance.EnemyTable;
            int statLevel = enemyInfo.StatLevel;
            string mapTheme = enemyInfo.MapTheme;
            // Proto lookup follows the same mode rules as _AddEnemy; any failure returns null with
            // nothing spawned.
            if (enemyInfo.RunGameMode == RunGameMode.NORMAL)
            {
                if (!enemyTable.TryGetEnemyProto(enemyCategory, mapTheme, statLevel, out enemyProto))
                {
                    return null;
                }
            }
            else if (enemyInfo.RunGameMode == RunGameMode.INFINITE)
            {
                if (!enemyTable.TryGetInfModeEnemyProto(enemyCategory, mapTheme, statLevel, out enemyProto))
                {
                    return null;
                }
            }
            else
            {
                return null;
            }


            GameObject newEnemyObj = null;
            if (!objectPool.TryAllocObject(enemyCategory, out newEnemyObj))
            {
                return null;
            }

            // Rebind GameObject
            Transform t = newEnemyObj.transform;
            t.parent = this.transform;
            t.localRotation = _enemyPrefab.transform.localRotation;

            // Bind controller
            EnemyController controller = newEnemyObj.GetComponent<EnemyController>();
            if (controller == null)
            {
                controller = newEnemyObj.AddComponent<EnemyController>();
                controller.AddOnChangeState(_OnEnemyStateChanged);
            }
            controller.TryPrepare(regenPosition, enemyProto);
            controller.StartMove();
            // As in _AddEnemy, the enemy is tracked before the HUD block, so later freeing and
            // counting include it.
            _enemyCtrlList.Add(controller);

            // HUD
            if (_enemyHudPool != null)
            {
                if (_enemyHudDict.ContainsKey(controller))
                {
                    _enemyHudPool.FreeObject(_enemyHudDict[controller].gameObject);
                    _enemyHudDict.Remove(controller);
                }
                GameObject newHudObject = null;
                if (!_enemyHudPool.TryAllocObject("enemyHUD", out newHudObject))
                {
                    // A null return here comes after the enemy was already spawned and tracked, so
                    // callers see null while the enemy is still in play.
                    return null;
                }
                EnemyHudContoller hudCtrl = newHudObject.GetComponent<EnemyHudContoller>();
                if (hudCtrl == null)
                {
                    hudCtrl = newHudObject.AddComponent<EnemyHudContoller>();
                }
                hudCtrl.Prepare(controller.GetHUDBindTarget(), controller.EnemyModel);
                _enemyHudDict.Add(controller, hudCtrl);
            }

            return controller;
        }
    }
}
