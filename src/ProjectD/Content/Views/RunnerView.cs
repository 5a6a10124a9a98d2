/*
 * Drives the visuals of one runner: it loads a Spine skeleton and pooled effect prefabs, then
 * plays movement, attack, hit, dying, winning and face animations when asked. TryPrepare must run
 * first to record the spine path, body scale and animation names and to build the weapon, hit and
 * common effect pools. SyncLoad or AsyncLoad then loads the skeleton, and Sync subscribes the
 * Spine event handler. Spine events named "trail_show", or starting with "projectile_show", fire
 * during attack animations and spawn effects or projectiles from the pool of the last attack type,
 * reported through OnCreateWeaponFx and OnCreateProjectile. Update counts down to random eye
 * blinks, and coroutines run the dying and invincibility blinking.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Telreto.ProjectD.Content.Controllers;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Protos;
using Telreto.ProjectD.Content.Tables;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Pools;
using Telreto.ProjectD.Functors;
using Telreto.Tools;
using Spine;
using UnityEngine;

using System.Linq;

// ReSharper disable once CheckNamespace
namespace Telreto.ProjectD.Content.Views
{
    /// <summary>
    /// Unity adds these components with this one, so the GetComponent calls in _OnAwake find them.
    /// </summary>
    [RequireComponent(typeof(SpineGlitter), typeof(AniExtensioner))]
    [RequireComponent(typeof(SpineFaceHelper))]
    [RequireComponent(typeof(Slitherer))]
    [RequireComponent(typeof(SortingLayerSetter))]
    public class RunnerView : BaseBehaviour
    {
        /// <summary>
        /// Resource names passed to ResourceManager.TryLoadPrefab for the level-up template and for
        /// the template shared by every hit effect pool.
        /// </summary>
        private const string LEVEL_UP_TEMP_PATH = "fx_levelup";
        private const string HIT_TEMP_PATH = "hit_000_common_01";

        /// <summary>
        /// Assigned to the skeleton's timeScale in _TryLoadBodySpine, so every Spine animation
        /// plays at twice its authored speed.
        /// </summary>
        private const float DEFAULT_SPINE_TIME_SCALE = 2;
        /// <summary>
        /// With a 2.5 second duration and 0.05 second steps, the dying loop in _OnDying toggles the
        /// skeleton's visibility about 50 times.
        /// </summary>
        private const float DYING_BLINK_INTERVAL = 0.05f;
        private const float DYING_BLINK_DURATION = 2.5f;

        /// <summary>
        /// In _OnShowInvincible the shown phase lasts this interval and the hidden phase lasts
        /// twice as long, so one hide-and-show cycle takes 0.15 seconds.
        /// </summary>
        private const float INVINCIBLE_BLINK_INTERVAL = 0.05f;

        /// <summary>
        /// Raised from a "trail_show" Spine event with the last attack type; the GameObject is null
        /// when that type has no weapon effect pool.
        /// </summary>
        public Action<AttackType, GameObject> OnCreateWeaponFx;
        /// <summary>
        /// The int is the loop index in _DefaultProjectileCallback: 0 to 2 for a MULTILINE skill,
        /// otherwise only 0.
        /// </summary>
        public Action<AttackType, int, GameObject> OnCreateProjectile;

        /// <summary>
        /// Set by BindSkillProto. MakeExAttackObject and _DefaultProjectileCallback dereference it
        /// on skill attacks, so it must be bound before a SKILL attack fires.
        /// </summary>
        private RunnerSkillProto _runnerSkillProto = null; //< 스킬 1 프로토

        #region Inspector

        /// <summary>
        /// SetJumpHeight moves this transform's local y, and SyncLoad looks up TopPivot among its
        /// children.
        /// </summary>
        [SerializeField]
        private Transform _jumpRootTransform = null;

        /// <summary>
        /// Not serialized; SyncLoad fills it by looking up a child named "TopPivot" under the jump
        /// root.
        /// </summary>
        private Transform _topPivotTransform = null;

        /// <summary>
        /// Hit effect pools are added as components on this object in _TryLoadHitFx.
        /// </summary>
        [SerializeField]
        private Transform _bodyPivotTransform;

        /// <summary>
        /// Holds the dust cloud clone and the level-up and overheat pools, plus any attack pool
        /// whose PivotName is "FootingPivot".
        /// </summary>
        [SerializeField]
        private Transform _footPivotTransform = null;

        /// <summary>
        /// Used by CenterWorldPos, the barrier effects, every ex-attack pool, and as the height
        /// source for projectiles.
        /// </summary>
        [SerializeField]
        private Transform _centerPivotTransform = null;

        /// <summary>
        /// Parent of attack pools whose PivotName is "WeaponPivot".
        /// </summary>
        [SerializeField]
        private Transform _weaponPivotTransform = null;


        /// <summary>
        /// Most public methods return early while this is unassigned.
        /// </summary>
        [SerializeField]
        private SkeletonAnimation _skelAni = null;

        /// <summary>
        /// Rescaled by body scale in SyncLoad and hidden when the runner dies.
        /// </summary>
        [SerializeField]
        private GameObject _shadowQuad = null;

        /// <summary>
        /// Hidden in _OnAwake; other code reaches it through the ProgressCircle property.
        /// </summary>
        [SerializeField]
        private ProgressCircle _progressCircle = null;

        #endregion

        /// <summary>
        /// One dust cloud instance, created once by _TryLoadCommonFx; SetJumpHeight hides it in the
        /// air and shows it on the ground.
        /// </summary>
        private GameObject _dustFx = null;

        private Slitherer _slitherer = null;

        private SpineGlitter _glitter = null;
        private SpineFaceHelper _faceHelper = null;
        private AniExtensioner _aniExtensioner = null;

        private SortingLayerSetter _sortingLayerSetter = null;

        /// <summary>
        /// Resolved through AppConfig in TryPrepare and consumed by _TryLoadBodySpine during
        /// SyncLoad.
        /// </summary>
        private string _spinePath = string.Empty;
        /// <summary>
        /// Prepended by _GetSpineAnimationName; _GetStateAnimationName uses only the part before
        /// the first underscore.
        /// </summary>
        private string _spineAniPrefix = string.Empty;
        /// <summary>
        /// Its x component scales the shadow, and the whole vector times 0.01 becomes the
        /// skeleton's local scale.
        /// </summary>
        private Vector3 _bodyScale = Vector3.one;

        //< true = 오른쪽
        private bool _isRightDirection = true;

        /// <summary>
        /// Filled by _PrepareAnimationNames. With a prefix of "hero_", these become
        /// "hero_waiting_1", "hero_moving_1" and "hero_clearing_1".
        /// </summary>
        private string _waitingAniName = string.Empty;
        private string _movingAniName = string.Empty;
        private string _winningAniName = string.Empty;

        /// <summary>
        /// A state name. With a prefix of "hero_", this becomes "hero_state_dying_1".
        /// </summary>
        private string _dyingAniName = string.Empty;

        /// <summary>
        /// A state name built the same way, for example "hero_state_tired_1".
        /// </summary>
        private string _tiredAniName = string.Empty;

        /// <summary>
        /// Maps each attack type to RunnerAttackProto.AniName. The full animation name is resolved
        /// only at play time, by _TryGetAnimationFullName.
        /// </summary>
        private Dictionary<AttackType, string> _attackAniNameDict = new Dictionary<AttackType, string>();
        /// <summary>
        /// Rebuilt in _PrepareAnimationNames with four entries: DEFAULT, SKILL, UP and DOWN.
        /// HitAttack plays no hit animation for any other attack type.
        /// </summary>
        private Dictionary<AttackType, string> _hitAniNameDict = new Dictionary<AttackType, string>();

        /// <summary>
        /// Maps face types to skin attachment names. SyncLoad makes the Normal entry the face
        /// helper's default attachment.
        /// </summary>
        private Dictionary<RunnerFaceType, string> _faceToAttachment = new Dictionary<RunnerFaceType, string>()
        {
            { RunnerFaceType.Normal, "face01" },
            { RunnerFaceType.ClosingEyes, "face02" },
            { RunnerFaceType.Smiling, "face03" },
            { RunnerFaceType.Pained, "face04" },
            { RunnerFaceType.Angry, "face05" },
            { RunnerFaceType.Feared, "face06" },
        };

        /// <summary>
        /// Keeps StartMoving from restarting the moving loop. StopMoving, attack animations,
        /// knockdown and Die all clear it.
        /// </summary>
        private bool _isMoving = false;

        /// <summary>
        /// Remaining invincibility blink time in seconds. While it is above zero, the blink
        /// coroutine is running, and ShowInvincible only extends it.
        /// </summary>
        private float _invincibleDuration = 0;

        /// <summary>
        /// Set by PlayAttackAnimation and read by the Spine event callbacks to pick a pool.
        /// _DefaultProjectileCallback turns UP and DOWN back into DEFAULT after spawning a
        /// projectile.
        /// </summary>
        private AttackType _lastAttackType = AttackType.DEFAULT;
        private int _lastAttackCoordY = 0;

        /// <summary>
        /// One pool per attack type, each added as a component on its pivot. Repeated TryPrepare
        /// calls skip types that already have a pool.
        /// </summary>
        private Dictionary<AttackType, ObjectPool> _attackPoolDict = new Dictionary<AttackType, ObjectPool>();
        /// <summary>
        /// Rebuilt by each TryLoadSubWeaponFxTemplate call. Each list holds the sub-attack pools
        /// plus the main pool, and _MakeAttackTypeProjectile picks one of them at random.
        /// </summary>
        private Dictionary<AttackType, List<ObjectPool>> _subAttackPoolsDict = new Dictionary<AttackType, List<ObjectPool>>();
        /// <summary>
        /// Keyed by ex-attack id, the same id used as the allocation key in MakeExAttackObject.
        /// </summary>
        private Dictionary<string, ObjectPool> _exAttackPoolDict = new Dictionary<string, ObjectPool>();
        /// <summary>
        /// One pool per AttackType enum value, all bound to the same hit prefab.
        /// </summary>
        private Dictionary<AttackType, ObjectPool> _hitFxPoolDict = new Dictionary<AttackType, ObjectPool>();

        private ObjectPool _levelUpPool = null;

        private ObjectPool _overheatPool = null;

        /// <summary>
        /// Replaced in _OnAwake by the shadow's authored scale. SyncLoad multiplies this stored
        /// base, so repeated loads don't compound the scale.
        /// </summary>
        private Vector3 _originShadowQuadScale = new Vector3(2f, 0.666f, 0.666f);

        /// <summary>
        /// Shown by PrepareBarrier and hidden by BreakBarrier.
        /// </summary>
        private GameObject _barrierEffectObject = null;

        /// <summary>
        /// Created inactive by PrepareBarrier and replayed by BreakBarrier.
        /// </summary>
        private GameObject _barrierBreakEffectObject = null;

        // 눈 깜빡임
        private Rangef EYE_BLINK_INTERVAL = new Rangef(1.5f, 2.5f);
        /// <summary>
        /// Seconds until the next blink attempt. It starts at 0, so the first Update drives it
        /// below zero and tries a blink right away.
        /// </summary>
        private float _eyeBlinkCoolTime = 0f;

        #region shake pop

        /// <summary>
        /// Returns the center pivot's world position, or Vector3.zero when no pivot is assigned.
        /// </summary>
        public Vector3 CenterWorldPos
        {
            get
            {
                if (_centerPivotTransform == null)
                {
                    return Vector3.zero;
                }

                return _centerPivotTransform.position;
            }
        }

        public ProgressCircle ProgressCircle { get { return _progressCircle; } }

        #endregion


        /// <summary>
        /// Caches the required components and records the shadow's authored scale before SyncLoad
        /// rescales it. Public methods that use these cached components depend on this having run.
        /// </summary>
        protected override void _OnAwake()
        {
            _faceHelper = GetComponent<SpineFaceHelper>();
            _glitter = GetComponent<SpineGlitter>();

            _slitherer = GetComponent<Slitherer>();
            _aniExtensioner = GetComponent<AniExtensioner>();
            _sortingLayerSetter = GetComponent<SortingLayerSetter>();

            if (_shadowQuad != null)
            {
                _originShadowQuadScale = _shadowQuad.transform.localScale;
            }

            // The progress circle stays hidden until other code shows it through the property.
            if (_progressCircle != null)
            {
                _progressCircle.gameObject.SetActive(false);
            }
        }

        private void Update()
        {
            // Runs every frame to count down and trigger eye blinks.
            _UpdateEyeBlink();
        }


        /// <summary>
        /// Must be called before any skill attack, since skill handling dereferences the bound
        /// proto.
        /// </summary>
        public void BindSkillProto(RunnerSkillProto runnerSkillProto)
        {
            _runnerSkillProto = runnerSkillProto;
        }

        // 이 타이밍에 연출관련 정보를 세팅한다.
        public bool TryPrepare(string spineFileName, Vector3 bodyScale, string spineAniPrefix, Dictionary<AttackType, RunnerAttackProto> attackDict)
        {
            // Resets the jump height and motion state, then builds the effect pools. It returns
            // false as soon as hit or common effect loading fails; weapon effect loading cannot
            // make it fail. SetJumpHeight(0) also shows the dust cloud if one already exists.
            SetJumpHeight(0);
            _shadowQuad.gameObject.SetActive(true);

            _isMoving = false;
            _lastAttackType = AttackType.DEFAULT;

            // Only the path is resolved here; the skeleton itself is loaded later, in SyncLoad.
            _spinePath = StaticSingleton<AppConfig>.Instance.GetSpinePath(spineFileName);
            _bodyScale = bodyScale;

            // Must be set before _PrepareAnimationNames, because both name builders read the
            // prefix.
            _spineAniPrefix = spineAniPrefix;

            _PrepareAnimationNames(attackDict);

            if (!_TryLoadWeaponFxTemplete(attackDict))
            {
                return false;
            }

            if (!_TryLoadHitFx())
            {
                return false;
            }

            if (!_TryLoadCommonFx())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Attack names are replaced only when a dictionary is passed. Hit names are rebuilt on
        /// every call from the current prefix.
        /// </summary>
        private void _PrepareAnimationNames(Dictionary<AttackType, RunnerAttackProto> attackDict = null)
        {
            _waitingAniName = _GetSpineAnimationName("waiting_1");
            _movingAniName = _GetSpineAnimationName("moving_1");
            _winningAniName = _GetSpineAnimationName("clearing_1");

            _dyingAniName = _GetStateAnimationName("dying_1");
            _tiredAniName = _GetStateAnimationName("tired_1");

            if (attackDict != null)
            {
                // Clearing first lets repeated TryPrepare calls reuse the same keys;
                // Dictionary.Add throws on a duplicate key.
                _attackAniNameDict.Clear();

                foreach (KeyValuePair<AttackType, RunnerAttackProto> keyValuePair in attackDict)
                {
                    _attackAniNameDict.Add(keyValuePair.Key, keyValuePair.Value.AniName);
                }
            }

            // Cleared for the same reason, since the four Add calls use fixed keys.
            _hitAniNameDict.Clear();
            _hitAniNameDict.Add(AttackType.DEFAULT, _GetStateAnimationName("hit_1"));
            _hitAniNameDict.Add(AttackType.SKILL, _GetStateAnimationName("hit_back_1"));
            _hitAniNameDict.Add(AttackType.UP, _GetStateAnimationName("hit_up_1"));
            _hitAniNameDict.Add(AttackType.DOWN, _GetStateAnimationName("hit_down_1"));
        }

        /// <summary>
        /// For each attack type without a pool, this loads the FxName prefab, adds an ObjectPool on
        /// the proto's pivot and preloads 3 objects. A prefab that fails to load is skipped, and
        /// every path returns true.
        /// </summary>
        private bool _TryLoadWeaponFxTemplete(Dictionary<AttackType, RunnerAttackProto> attackDict)
        {
            if (_attackAniNameDict == null)
            {
                return true;
            }

            if (attackDict == null)
            {
                return true;
            }

            foreach (KeyValuePair<AttackType, RunnerAttackProto> keyValuePair in attackDict)
            {
                AttackType attackType = keyValuePair.Key;
                string fxName = keyValuePair.Value.FxName;

                // Types pooled by an earlier call keep their old pool, even if FxName has changed
                // since.
                if (!_attackPoolDict.ContainsKey(attackType))
                {
                    GameObject fxTemplateGo = null;
                    if (BehaviourSingleton<ResourceManager>.Instance.TryLoadPrefab(fxName, out fxTemplateGo))
                    {
                        var pivotTransform = _GetPivotTransform(keyValuePair.Value.PivotName);

                        var pool = pivotTransform.gameObject.AddComponent<ObjectPool>();
                        pool.BindPrefab(fxTemplateGo);
                        pool.PreloadObjects(attackType.ToString(), 3);
                        _attackPoolDict.Add(attackType, pool);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Run after TryPrepare. For each attack type it pools every loadable sub-attack prefab (3
        /// objects each) and then appends the main pool. The indexer lookups require that at least
        /// one sub prefab loaded for the type and that _attackPoolDict already has the type.
        /// </summary>
        public bool TryLoadSubWeaponFxTemplate(Dictionary<AttackType, List<RunnerAttackProto>> subAttacks)
        {
            _subAttackPoolsDict.Clear();

            foreach (KeyValuePair<AttackType, List<RunnerAttackProto>> keyValuePair in subAttacks)
            {
                var attackType = keyValuePair.Key;
                var attackList = keyValuePair.Value;

                foreach (var attack in attackList)
                {
                    string fxName = attack.FxName;
                    GameObject fxTemplateGo = null;
                    if (BehaviourSingleton<ResourceManager>.Instance.TryLoadPrefab(fxName, out fxTemplateGo))
                    {
                        var pivotTransform = _GetPivotTransform(attack.PivotName);

                        var pool = pivotTransform.gameObject.AddComponent<ObjectPool>();
                        pool.BindPrefab(fxTemplateGo);
                        pool.PreloadObjects(attackType.ToString(), 3);

                        if (!_subAttackPoolsDict.ContainsKey(attackType))
                        {
                            var newList = new List<ObjectPool>();
                            newList.Add(pool);
                            _subAttackPoolsDict.Add(attackType, newList);
                        }
                        else
                        {
                            _subAttackPoolsDict[attackType].Add(pool);
                        }
                    }
                }

                // The main pool becomes one more candidate. For example, two sub pools plus the
                // main pool give _MakeAttackTypeProjectile three pools to choose from.
                _subAttackPoolsDict[attackType].Add(_attackPoolDict[attackType]);
            }

            return true;
        }

        /// <summary>
        /// Every ex-attack pool is added on the center pivot and preloads 1 object under its id.
        /// Prefabs that fail to load are skipped, and the method returns true.
        /// </summary>
        public bool TryLoadExAttackExTemplate(Dictionary<string, RunnerAttackProto> exAttacks)
        {
            _exAttackPoolDict.Clear();

            foreach (KeyValuePair<string, RunnerAttackProto> keyValuePair in exAttacks)
            {
                string fxName = keyValuePair.Value.FxName;
                GameObject fxTemplateGo = null;
                if (BehaviourSingleton<ResourceManager>.Instance.TryLoadPrefab(fxName, out fxTemplateGo))
                {
                    var pool = _centerPivotTransform.gameObject.AddComponent<ObjectPool>();
                    pool.BindPrefab(fxTemplateGo);
                    pool.PreloadObjects(keyValuePair.Key, 1);

                    _exAttackPoolDict.Add(keyValuePair.Key, pool);
                }
            }

            return true;
        }

        /// <summary>
        /// Adds one pool per AttackType value on the body pivot, all bound to HIT_TEMP_PATH. On the
        /// first load failure it returns false and keeps the pools already made. A later call adds
        /// only the missing ones.
        /// </summary>
        private bool _TryLoadHitFx()
        {
            foreach (AttackType attackType in Enum.GetValues(typeof(AttackType)))
            {
                if (_hitFxPoolDict.ContainsKey(attackType))
                {
                    continue;
                }

                GameObject fxTemplateGo = null;
                if (!BehaviourSingleton<ResourceManager>.Instance.TryLoadPrefab(HIT_TEMP_PATH, out fxTemplateGo))
                {
                    return false;
                }

                var pool = _bodyPivotTransform.gameObject.AddComponent<ObjectPool>();
                pool.BindPrefab(fxTemplateGo);
                pool.PreloadObjects(attackType + "_HIT_", 1);
                _hitFxPoolDict.Add(attackType, pool);
            }

            return true;
        }

        /// <summary>
        /// Creates each common effect only once. It stops at the first missing prefab and returns
        /// false; pieces created before that are kept, so a retry resumes from the missing piece.
        /// </summary>
        private bool _TryLoadCommonFx()
        {
            GameObject fxTemplateGo = null;
            if (_dustFx == null)
            {
                if (!BehaviourSingleton<ResourceManager>.Instance.TryLoadPrefab("fx_dustcloud", out fxTemplateGo))
                {
                    return false;
                }

                // The dust cloud is a single clone rather than a pool, because SetJumpHeight only
                // toggles it.
                var dustFX = CloningHelper.Clone(_footPivotTransform, fxTemplateGo.transform);
                _dustFx = dustFX.gameObject;
            }

            if (_levelUpPool == null)
            {
                if (!BehaviourSingleton<ResourceManager>.Instance.TryLoadPrefab(LEVEL_UP_TEMP_PATH, out fxTemplateGo))
                {
                    return false;
                }

                _levelUpPool = _footPivotTransform.gameObject.AddComponent<ObjectPool>();
                _levelUpPool.BindPrefab(fxTemplateGo);
                _levelUpPool.PreloadObjects(fxTemplateGo.name, 1); // cacheObjectCount = 1
            }

            if (_overheatPool == null)
            {
                if (!BehaviourSingleton<ResourceManager>.Instance.TryLoadPrefab("fx_overheat", out fxTemplateGo))
                {
                    return false;
                }

                _overheatPool = _footPivotTransform.gameObject.AddComponent<ObjectPool>();
                _overheatPool.BindPrefab(fxTemplateGo);
                _overheatPool.PreloadObjects(fxTemplateGo.name, 1); // cacheObjectCount = 1
            }

            return true;
        }

        /// <summary>
        /// Plain concatenation: prefix "hero_" and "moving_1" give "hero_moving_1".
        /// </summary>
        private string _GetSpineAnimationName(string aniSubName)
        {
            return _spineAniPrefix + aniSubName;
        }

        /// <summary>
        /// Keeps only the text before the first underscore. For example, "hero_red_" gives "hero",
        /// so "hit_up_1" becomes "hero_state_hit_up_1".
        /// </summary>
        private string _GetStateAnimationName(string aniSubName)
        {
            var normalPrefix = _spineAniPrefix.Split('_')[0];
            return normalPrefix + "_state_" + aniSubName;
        }

        /// <summary>
        /// Maps a proto's PivotName to a pivot. Any other name falls back to this object's own
        /// transform.
        /// </summary>
        private Transform _GetPivotTransform(string pivotname)
        {
            if (pivotname == "CenterPivot")
            {
                return _centerPivotTransform;
            }
            else if (pivotname == "FootingPivot")
            {
                return _footPivotTransform;
            }
            else if (pivotname == "WeaponPivot")
            {
                return _weaponPivotTransform;
            }

            return gameObject.transform;
        }

        /// <summary>
        /// Returns null when the type has no pool; otherwise returns whatever TryAllocObject wrote
        /// to its out parameter.
        /// </summary>
        private GameObject _MakeAttackTypeWeaponFx(AttackType attackType)
        {
            if (!_attackPoolDict.ContainsKey(attackType))
            {
                return null;
            }

            var pool = _attackPoolDict[attackType];
            GameObject newObject = null;
            if (pool.TryAllocObject(attackType.ToString(), out newObject))
            {
                // TryLoadTemplate에서 미리 만들어둔 이펙트를 사용하기 때문에 TryAllocObject에서 TryMake를 호출하지 않음. 이로 인해 Awake가 실행되지 않아 FxController가 동작하지 않음
                // 때문에 아래 코드를 넣었음
                NsEffectManager.RunReplayEffect(newObject);

                // Copies this runner's sorting layer to the effect, so it draws on the same layer
                // as the body.
                var orderLayer = newObject.GetComponent<SortingLayerSetter>();
                if (orderLayer != null)
                {
                    orderLayer.SortingLayerName = _sortingLayerSetter.SortingLayerName;
                }

                // Used without a null check, so weapon effect prefabs need a PoolingObjectTimer.
                // The timer is given the pool the object came from.
                var po = newObject.GetComponent<PoolingObjectTimer>();
                po.SetTimer(_attackPoolDict[attackType]);
            }

            return newObject;
        }

        /// <summary>
        /// Uses the main pool unless sub pools exist for the type, in which case it picks one of
        /// the candidates at random.
        /// </summary>
        private GameObject _MakeAttackTypeProjectile(AttackType attackType)
        {
            if (!_attackPoolDict.ContainsKey(attackType))
            {
                return null;
            }

            ObjectPool projectilePool = _attackPoolDict[attackType];
            if (_subAttackPoolsDict.ContainsKey(attackType))
            {
                List<ObjectPool> pPoolList = _subAttackPoolsDict[attackType];
                // Shuffles the stored list in place through the ref parameter, then takes
                // whichever pool lands first.
                RandomHelper.Shuffle(ref pPoolList);
                projectilePool = pPoolList[0];
            }

            GameObject newObject = null;
            if (projectilePool.TryAllocObject(attackType.ToString(), out newObject))
            {
                // TryLoadTemplate에서 미리 만들어둔 이펙트를 사용하기 때문에 TryAllocObject에서 TryMake를 호출하지 않음. 이로 인해 Awake가 실행되지 않아 FxController가 동작하지 않음
                // 때문에 아래 코드를 넣었음
                NsEffectManager.RunReplayEffect(newObject);

                var orderLayer = newObject.GetComponent<SortingLayerSetter>();
                if (orderLayer != null)
                {
                    orderLayer.SortingLayerName = _sortingLayerSetter.SortingLayerName;
                }

                // Places the projectile at local (0, y, 0), where y is the center pivot's local
                // height. For example, a pivot at local y 1.2 gives (0, 1.2, 0).
                var newObjectPosition = newObject.transform.localPosition;
                newObjectPosition.y = _centerPivotTransform.localPosition.y;
                newObjectPosition.x = 0;
                newObjectPosition.z = 0;
                newObject.transform.localPosition = newObjectPosition;

                // The BulletController is added only the first time a pooled object is used, and
                // it is bound to the pool that object was taken from.
                var bulletController = newObject.GetComponent<BulletController>();
                if (bulletController == null)
                {
                    bulletController = newObject.AddComponent<BulletController>();
                    bulletController.BindObjectPool(projectilePool);
                }
            }

            return newObject;
        }

        /// <summary>
        /// Returns null unless the attack is SKILL, the bound skill is a TIME_BOMB, and a pool
        /// exists for the id. _runnerSkillProto must be bound before this is called.
        /// </summary>
        public GameObject MakeExAttackObject(AttackType attackType, string exAttackObjID)
        {
            if (!attackType.Equals(AttackType.SKILL))
            {
                return null;
            }

            if (!_runnerSkillProto.SkillType.Equals(SkillHitType.TIME_BOMB))
            {
                return null;
            }

            if (!_exAttackPoolDict.ContainsKey(exAttackObjID))
            {
                return null;
            }

            var pool = _exAttackPoolDict[exAttackObjID];
            GameObject newObject = null;
            if (pool.TryAllocObject(exAttackObjID, out newObject))
            {
                // TryLoadTemplate에서 미리 만들어둔 이펙트를 사용하기 때문에 TryAllocObject에서 TryMake를 호출하지 않음. 이로 인해 Awake가 실행되지 않아 FxController가 동작하지 않음
                // 때문에 아래 코드를 넣었음
                NsEffectManager.RunReplayEffect(newObject);

                var orderLayer = newObject.GetComponent<SortingLayerSetter>();
                if (orderLayer != null)
                {
                    orderLayer.SortingLayerName = _sortingLayerSetter.SortingLayerName;
                }

                var bulletController = newObject.GetComponent<BulletController>();
                if (bulletController == null)
                {
                    bulletController = newObject.AddComponent<BulletController>();
                    bulletController.BindObjectPool(_exAttackPoolDict[exAttackObjID]);
                }
            }

            return newObject;
        }

        /// <summary>
        /// Does nothing for types without a hit pool. The hit prefab needs a PoolingObjectTimer,
        /// which is used without a null check.
        /// </summary>
        private void _MakeHitFx(AttackType attackType)
        {
            if (!_hitFxPoolDict.ContainsKey(attackType))
            {
                return;
            }

            var pool = _hitFxPoolDict[attackType];
            GameObject newObject = null;
            if (pool.TryAllocObject("HIT", out newObject))
            {
                // TryLoadTemplate에서 미리 만들어둔 이펙트를 사용하기 때문에 TryAllocObject에서 TryMake를 호출하지 않음. 이로 인해 Awake가 실행되지 않아 FxController가 동작하지 않음
                // 때문에 아래 코드를 넣었음
                NsEffectManager.RunReplayEffect(newObject);

                var po = newObject.GetComponent<PoolingObjectTimer>();
                po.SetTimer(_hitFxPoolDict[attackType]);
            }
        }

        /// <summary>
        /// Does nothing if TryPrepare never reached the level-up pool.
        /// </summary>
        public void MakeLevelUpFx()
        {
            if (_levelUpPool != null)
            {
                GameObject newObject = null;
                if (_levelUpPool.TryAllocObject("LEVEL_UP", out newObject))
                {
                    // TryLoadTemplate에서 미리 만들어둔 이펙트를 사용하기 때문에 TryAllocObject에서 TryMake를 호출하지 않음. 이로 인해 Awake가 실행되지 않아 FxController가 동작하지 않음
                    // 때문에 아래 코드를 넣었음
                    NsEffectManager.RunReplayEffect(newObject);

                    var po = newObject.GetComponent<PoolingObjectTimer>();
                    po.SetTimer(_levelUpPool);
                }
            }
        }

        /// <summary>
        /// A coroutine wrapper: it loads synchronously, then yields one frame to the caller.
        /// </summary>
        public IEnumerator AsyncLoad()
        {
            SyncLoad();
            yield return null;
        }

        /// <summary>
        /// Relies on TryPrepare having set _spinePath and _bodyScale. It applies the default face,
        /// loads the skeleton, scales the shadow, activates the skeleton object and finds TopPivot.
        /// </summary>
        public void SyncLoad()
        {
            if (_faceToAttachment != null)
            {
                string defaultFaceName = _faceToAttachment[RunnerFaceType.Normal];
                _faceHelper.DefaultAttachmentName = defaultFaceName;
            }

            // The result is ignored. If loading fails, the rest of the setup still runs on
            // whatever skeleton state already exists.
            if (!_TryLoadBodySpine(_spinePath))
            {
            }

            if (_shadowQuad != null)
            {
                // For example, an authored scale of (2, 0.666, 0.666) with body scale x 1.5 gives
                // (3, 0.999, 0.999).
                _shadowQuad.transform.localScale = _originShadowQuadScale * _bodyScale.x;
            }

            if (_skelAni != null)
            {
                _skelAni.gameObject.SetActive(true);
            }

            // FindChild searches only direct children and yields null when no child has that name.
            _topPivotTransform = _jumpRootTransform.FindChild("TopPivot");
        }

        /// <summary>
        /// Returns false, with nothing changed, when there is no skeleton component or the asset
        /// fails to load. On success it configures the skeleton, runs Sync and leaves the skeleton
        /// object inactive for SyncLoad to re-enable.
        /// </summary>
        private bool _TryLoadBodySpine(string spinePath)
        {
            if (_skelAni == null)
            {
                return false;
            }

            SkeletonDataAsset skelDataAsset;
            if (!BehaviourSingleton<ResourceManager>.Instance.TryLoadSpineAsset(spinePath, out skelDataAsset))
            {
                return false;
            }

            // For example, body scale (1, 1, 1) gives a local scale of 0.01 on each axis.
            _skelAni.transform.localScale = _bodyScale * 0.01f;
            _skelAni.transform.localPosition = Vector3.zero;
            _skelAni.skeletonDataAsset = skelDataAsset;
            _skelAni.timeScale = DEFAULT_SPINE_TIME_SCALE;

            _skelAni.AnimationName = string.Empty;

            // Runs after the new data asset is assigned, so Reset and the event subscription act
            // on the new skeleton.
            Sync();

            _skelAni.gameObject.SetActive(false);

            return true;
        }

        /// <summary>
        /// Resets the skeleton, resets and rebinds every DynamicSpineBoneBinder in the children,
        /// subscribes the animation event handler and reapplies facing. Nothing happens without a
        /// skeleton component.
        /// </summary>
        public void Sync()
        {
            if (_skelAni == null)
            {
                return;
            }

            _skelAni.Reset();

            var dynamicBinders = transform.GetComponentsInChildren<DynamicSpineBoneBinder>();
            foreach (var db in dynamicBinders)
            {
                db.Reset();
                db.SyncBone();
            }

            // Each Sync call subscribes the handler to the current state object again.
            _skelAni.state.Event += _OnSkeletonAnimationEventRaised;
            _SyncFrontDirection();
        }

        /// <summary>
        /// Spawns the last attack type's weapon effect and forwards it to OnCreateWeaponFx, even
        /// when it is null.
        /// </summary>
        private void _DefaultTrailShowCallback(int trailIndex)
        {
            var fxGo = _MakeAttackTypeWeaponFx(_lastAttackType);

            if (OnCreateWeaponFx != null)
            {
                OnCreateWeaponFx(_lastAttackType, fxGo);
            }
        }

        /// <summary>
        /// Spawns one projectile, or three for a SKILL whose active type is MULTILINE, and passes
        /// each loop index to OnCreateProjectile.
        /// </summary>
        private void _DefaultProjectileCallback(int projectileIndex)
        {
            int attackCount = 1;
            if (_lastAttackType == AttackType.SKILL && _runnerSkillProto.SkillActiveType.Equals(SkillActiveType.MULTILINE))
            {
                attackCount = 3;
            }

            for (int i = 0; i < attackCount; ++i)
            {
                var fxGo = _MakeAttackTypeProjectile(_lastAttackType);

                if (OnCreateProjectile != null)
                {
                    OnCreateProjectile(_lastAttackType, i, fxGo);
                }

                // Resets an UP or DOWN type after its first projectile. For example, an UP attack
                // with two projectile_show events spawns the first from the UP pool and the second
                // from the DEFAULT pool.
                if (_lastAttackType == AttackType.UP || _lastAttackType == AttackType.DOWN)
                {
                    _lastAttackType = AttackType.DEFAULT;
                }
            }
        }

        /// <summary>
        /// "trail_show" must match exactly, but any event name starting with "projectile_show"
        /// counts. Each event's int value is passed along.
        /// </summary>
        private void _OnSkeletonAnimationEventRaised(Spine.AnimationState state, int trackIndex, Spine.Event e)
        {
            if (e.Data.Name == "trail_show")
            {
                _DefaultTrailShowCallback(e.Int);
            }
            else if (e.Data.Name.StartsWith("projectile_show"))
            {
                _DefaultProjectileCallback(e.Int);
            }
        }

        public void StartMoving()
        {
            if (_skelAni == null)
            {
                return;
            }

            // Facing is re-synced even when already moving, so ChangeDirection takes effect right
            // away.
            _SyncFrontDirection();

            if (_isMoving)
            {
                return;
            }

            _isMoving = true;

            var currentTrack = _skelAni.state.GetCurrent(0);
            // When moving is already on track 0, for example queued after an attack, the loop is
            // not restarted and only the slitherer is updated.
            if (currentTrack != null && currentTrack.Animation.name == _movingAniName)
            {
                _slitherer.SetMoveAniName(_movingAniName);
                return;
            }

            _skelAni.state.SetAnimation(0, _movingAniName, true);
            _slitherer.SetMoveAniName(_movingAniName);
            _aniExtensioner.ResetHold();
        }

        /// <summary>
        /// Stores the direction and flips the skeleton immediately if it exists; Sync reapplies it
        /// after a reload.
        /// </summary>
        public void ChangeDirection(bool right)
        {
            _isRightDirection = right;
            _SyncFrontDirection();
        }

        private void _SyncFrontDirection()
        {
            if (_skelAni == null)
            {
                return;
            }

            if (_skelAni.skeleton == null)
            {
                return;
            }

            // The skeleton faces right unflipped, so left means FlipX is true.
            _skelAni.skeleton.FlipX = !_isRightDirection;
        }

        public void StopMoving()
        {
            if (_skelAni == null)
            {
                return;
            }

            _SyncFrontDirection();

            _isMoving = false;
            // Restarts the waiting loop unconditionally, even when it is already playing.
            _skelAni.state.SetAnimation(0, _waitingAniName, true);
        }

        /// <summary>
        /// Tries the name as given first, then with the prefix. For example, "attack_1" with prefix
        /// "hero_" checks "attack_1" and then "hero_attack_1". It needs loaded skeleton data.
        /// </summary>
        private bool _TryGetAnimationFullName(string aniSubName, out string aniName)
        {
            var anim = _skelAni.state.Data.SkeletonData.FindAnimation(aniSubName);
            if (anim != null)
            {
                aniName = aniSubName;
                return true;
            }

            string fullName = _GetSpineAnimationName(aniSubName);
            anim = _skelAni.state.Data.SkeletonData.FindAnimation(fullName);
            if (anim != null)
            {
                aniName = fullName;
                return true;
            }

            aniName = string.Empty;
            return false;
        }

        /// <summary>
        /// Duration stays 0 for types without an attack animation. _lastAttackType is updated for
        /// any mapped type, even when its animation cannot be found.
        /// </summary>
        public void PlayAttackAnimation(AttackType attackType, out float duration)
        {
            duration = 0;
            if (_attackAniNameDict.ContainsKey(attackType))
            {
                _PlayAttackAnimation(_attackAniNameDict[attackType], out duration);
                _lastAttackType = attackType;
            }
        }

        /// <summary>
        /// Plays the attack once on track 0, queues the moving loop after it and returns the
        /// entry's EndTime. A StartMoving call during the attack replaces it immediately, because
        /// _isMoving is cleared here.
        /// </summary>
        private void _PlayAttackAnimation(string aniSubName, out float playDuration)
        {
            string aniName = string.Empty;
            if (!_TryGetAnimationFullName(aniSubName, out aniName))
            {
                playDuration = 0;
                return;
            }

            _isMoving = false;

            var trackEntry = _skelAni.state.SetAnimation(0, aniName, false);
            playDuration = trackEntry.EndTime;
            _skelAni.state.AddAnimation(0, _movingAniName, true, 0);
            _slitherer.SetPlayAniName(aniName);
            _aniExtensioner.ResetHold();
        }

        /// <summary>
        /// Spawns the hit effect, slithers in the attack direction and flashes 3 times. Only types
        /// with a hit animation also play it, followed by the waiting animation.
        /// </summary>
        public void HitAttack(AttackType attackType, Vector3 attackVec)
        {
            _MakeHitFx(attackType);

            _slitherer.SetAttackDirection(attackVec);
            _slitherer.StartSlithering();

            _glitter.StartFlash(3);

            if (_hitAniNameDict.ContainsKey(attackType))
            {
                _aniExtensioner.SetMomentAniName(_hitAniNameDict[attackType]);
                _aniExtensioner.SetWaitingAnimation(_waitingAniName);
                _aniExtensioner.StartMomentView();
            }
        }

        /// <summary>
        /// Only the local y changes. The dust is hidden for any positive height and shown at or
        /// below zero.
        /// </summary>
        public void SetJumpHeight(float jumpHeight)
        {
            var localPos = _jumpRootTransform.localPosition;
            localPos.y = jumpHeight;
            _jumpRootTransform.localPosition = localPos;

            if (_dustFx != null)
            {
                if (jumpHeight > 0)
                {
                    _dustFx.SetActive(false);
                }
                else
                {
                    _dustFx.SetActive(true);
                }
            }
        }

        public void HitKnockdown()
        {
            // Plays the dying animation once without the blinking; a later Die call then takes the
            // shorter 0.2 second wait in _OnDying.
            _MakeHitFx(AttackType.DEFAULT);

            _isMoving = false;
            _skelAni.state.SetAnimation(0, _dyingAniName, false);
            _slitherer.SetPlayAniName(_dyingAniName);
            _aniExtensioner.ResetHold();
        }

        /// <summary>
        /// Each call instantiates fresh effect objects under the center pivot at local zero. The
        /// barrier starts visible, while the break effect stays inactive until BreakBarrier.
        /// </summary>
        public void PrepareBarrier()
        {
            GameObject barrierPrefab = null;
            if (BehaviourSingleton<ResourceManager>.Instance.TryLoadPrefab("fx_barrier_water_01", out barrierPrefab))
            {
                var barrierObject = GameObject.Instantiate(barrierPrefab);
                barrierObject.transform.parent = _centerPivotTransform;
                barrierObject.transform.localPosition = Vector3.zero;

                _barrierEffectObject = barrierObject;
                _barrierEffectObject.SetActive(true);
            }

            if (BehaviourSingleton<ResourceManager>.Instance.TryLoadPrefab("fx_barrier_water_01_break", out barrierPrefab))
            {
                var barrierBreakObject = GameObject.Instantiate(barrierPrefab);
                barrierBreakObject.transform.parent = _centerPivotTransform;
                barrierBreakObject.transform.localPosition = Vector3.zero;

                _barrierBreakEffectObject = barrierBreakObject;
                _barrierBreakEffectObject.SetActive(false);
            }
        }

        /// <summary>
        /// Hides the barrier and replays the break effect; either step is skipped if its object is
        /// missing.
        /// </summary>
        public void BreakBarrier()
        {
            if (_barrierEffectObject != null)
            {
                _barrierEffectObject.SetActive(false);
            }
            if (_barrierBreakEffectObject != null)
            {
                NsEffectManager.RunReplayEffect(_barrierBreakEffectObject);
            }
        }

        public void Die()
        {
            // 첫 게임 복귀시 null이 발생합니다. spine 관련 처리가 마무리 전에 감염체 CC로 죽음 처리가 선발동되는거 같습니다.
            // 테스트 중 발생한거 같다는 점에서 우선 임시 처리합니다.
            if (_skelAni == null)
            {
                return;
            }

            // Cleared so that StartMoving would set up the moving animation again.
            _isMoving = false;

            StartCoroutine(_OnDying());
        }

        /// <summary>
        /// Loops the tired animation, unless the skeleton's AnimationName already equals it.
        /// </summary>
        public void Tired()
        {
            if (_skelAni == null)
            {
                return;
            }

            if (_skelAni.AnimationName.Equals(_tiredAniName))
            {
                return;
            }

            _skelAni.state.SetAnimation(0, _tiredAniName, true);
        }

        /// <summary>
        /// Hides the shadow, then blinks the skeleton. isPlayingDying is true when the current
        /// animation is none or not the dying one; only then is the dying animation started,
        /// followed by a 1 second wait. Otherwise the wait is 0.2 seconds.
        /// </summary>
        private IEnumerator _OnDying()
        {
            if (_skelAni == null)
            {
                yield break;
            }

            bool isPlayingDying = false;

            if (_skelAni.AnimationName == null)
            {
                isPlayingDying = true;
            }
            else if (!_skelAni.AnimationName.Equals(_dyingAniName))
            {
                isPlayingDying = true;
            }

            if (_shadowQuad != null)
            {
                _shadowQuad.SetActive(false);
            }

            if (isPlayingDying)
            {
                _skelAni.state.SetAnimation(0, _dyingAniName, false);
                _aniExtensioner.ResetHold();

                var dyingAniDuration = 1.0f;
                yield return BehaviourSingleton<TimeManager>.Instance.WaitForTimeSpan(dyingAniDuration);
            }
            else
            {
                yield return BehaviourSingleton<TimeManager>.Instance.WaitForTimeSpan(0.2f);
            }

            // Visibility alternates starting from hidden, using TimeManager waits every 0.05
            // seconds for about 2.5 seconds.
            var blinkDuration = DYING_BLINK_DURATION;
            bool show = false;
            while (blinkDuration > 0)
            {
                _skelAni.transform.gameObject.SetActive(show);
                show = !show;
                blinkDuration -= DYING_BLINK_INTERVAL;
                yield return BehaviourSingleton<TimeManager>.Instance.WaitForTimeSpan(DYING_BLINK_INTERVAL);
            }
        }

        /// <summary>
        /// If blinking is already running, only the remaining time is reset; for example,
        /// ShowInvincible(3) during a run restarts the countdown at 3 without a second coroutine.
        /// </summary>
        public void ShowInvincible(float duration)
        {
            if (_invincibleDuration > 0)
            {
                _invincibleDuration = duration;
                return;
            }

            _invincibleDuration = duration;
            StartCoroutine(_OnShowInvincible());
        }

        /// <summary>
        /// Alternates hidden for 0.1 seconds and shown for 0.05 seconds, starting hidden, using
        /// Unity's WaitForSeconds. It always ends with the inner glitter hidden.
        /// </summary>
        private IEnumerator _OnShowInvincible()
        {
            bool isShow = false;
            while (_invincibleDuration > 0)
            {
                if (isShow)
                {
                    _glitter.ShowInner(0);
                    _invincibleDuration -= INVINCIBLE_BLINK_INTERVAL;
                    yield return new WaitForSeconds(INVINCIBLE_BLINK_INTERVAL);
                }
                else
                {
                    _glitter.HideInner();
                    _invincibleDuration -= INVINCIBLE_BLINK_INTERVAL * 2;
                    yield return new WaitForSeconds(INVINCIBLE_BLINK_INTERVAL * 2);
                }

                isShow = !isShow;
            }

            _glitter.HideInner();
        }

        /// <summary>
        /// Flashes once and spawns the overheat effect when its pool exists.
        /// </summary>
        public void PlayOverheat()
        {
            _glitter.StartFlash(1);

            if (_overheatPool != null)
            {
                GameObject newObject = null;
                if (_overheatPool.TryAllocObject("OVERHEAT", out newObject))
                {
                    // TryLoadTemplate에서 미리 만들어둔 이펙트를 사용하기 때문에 TryAllocObject에서 TryMake를 호출하지 않음. 이로 인해 Awake가 실행되지 않아 FxController가 동작하지 않음
                    // 때문에 아래 코드를 넣었음
                    NsEffectManager.RunReplayEffect(newObject);

                    var po = newObject.GetComponent<PoolingObjectTimer>();
                    po.SetTimer(_overheatPool);
                }
            }
        }

        /// <summary>
        /// Loops the winning animation, unless the skeleton's AnimationName already equals it.
        /// </summary>
        public void Win()
        {
            if (_skelAni == null)
            {
                return;
            }

            if (_skelAni.AnimationName.Equals(_winningAniName))
            {
                return;
            }

            _skelAni.state.SetAnimation(0, _winningAniName, true);
        }

        /// <summary>
        /// Restarts the waiting loop whenever a skeleton component is present.
        /// </summary>
        public void Wait()
        {
            if (_skelAni == null)
            {
                return;
            }
            _skelAni.state.SetAnimation(0, _waitingAniName, true);
        }

        /// <summary>
        /// Looks up faceId in the face table and plays the mapped attachment for the table's
        /// duration. An unknown id or a missing table does nothing.
        /// </summary>
        public void PlayFace(string faceId, bool forced = false)
        {
            if (_faceToAttachment == null)
            {
                return;
            }

            var runnerFaceTable = StaticSingleton<RunGameTableManager>.Instance.RunnerFaceTable;
            if (runnerFaceTable != null)
            {
                var faceInfo = runnerFaceTable.GetFace(faceId);
                if (faceInfo != null)
                {
                    string attachmentName = _faceToAttachment[faceInfo.FaceType];
                    _faceHelper.PlayFace(attachmentName, faceInfo.duration, forced);
                }
            }
        }

        /// <summary>
        /// Skips the table and plays the attachment for the given face type and duration directly.
        /// </summary>
        public void PlayFace(RunnerFaceType faceType, float duration, bool forced = false)
        {
            if (_faceToAttachment == null)
            {
                return;
            }

            string attachmentName = _faceToAttachment[faceType];
            _faceHelper.PlayFace(attachmentName, duration, forced);
        }

        public bool IsFacePlaying()
        {
            return _faceHelper.IsPlaying;
        }

        /// <summary>
        /// When the countdown drops below zero, it blinks unless another face is playing, then
        /// draws a new interval either way. A blocked blink therefore waits a full new interval.
        /// </summary>
        private void _UpdateEyeBlink()
        {
            if (_faceHelper == null)
            {
                return;
            }

            _eyeBlinkCoolTime -= Time.deltaTime;

            if (_eyeBlinkCoolTime < 0f)
            {
                if (!_faceHelper.IsPlaying)
                {
                    PlayFace("eye_blink");
                }

                _eyeBlinkCoolTime = EYE_BLINK_INTERVAL.GetRandomValue();
            }
        }

        /// <summary>
        /// Passing true includes inactive descendants, so every object under the target, and the
        /// target itself, gets the named layer.
        /// </summary>
        private void _ChangeLayer(Transform targetTransform, string layerName)
        {
            var layer = LayerMask.NameToLayer(layerName);
            var childrenTransforms = targetTransform.GetComponentsInChildren<Transform>(true);
            foreach (var ct in childrenTransforms)
            {
                ct.gameObject.layer = layer;
            }
        }
    }
}
