using System.Collections;

using UnityEngine;

using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Pools;
using Telreto.ProjectD.Content.Controllers;
using Telreto.ProjectD.Content.Helpers;

namespace Telreto.ProjectD.Content.Managers
{
    public class HurdleManager : BaseManager
    {
        // Reference
        private Camera _cachedWorldCamera = null;
        private Transform _cachedTeamTransform = null;
        /// <summary>
        /// Range the regen loop draws a value from on each cycle; the 10 to 15 default is replaced
        /// by the arguments given to StartRegenHurdle.
        /// </summary>
        private Rangef _hurdleMakeInterval = new Rangef(10.0f, 15.0f);
        
        private ObjectPool _hurdlePool = null;
        private ObjectPool _hurdleAlertPool = null;

        /// <summary>
        /// Line coordinates 0, 1 and 2, shuffled in place each cycle so that index 0 (and index 1
        /// for a double alert) picks the lines to hit. Stays null until _OnStart succeeds.
        /// </summary>
        private int[] _randomLines = null;

        /// <summary>
        /// Stops the coroutine from being started twice, and is also the loop condition inside
        /// _OnStartRegenHurdle.
        /// </summary>
        private bool _isRegenStart = false;

        /// <summary>
        /// Null until SetSortingLayerName is called; alerts treat null or empty as a request to
        /// reset their sorting layer.
        /// </summary>
        private string _currentSortingLayerName = null;

        protected override IEnumerator _OnStart(System.Action<StartState> onResult)
        {
            // A pool setup failure reports FAILED and skips filling _randomLines.
            if (!_TryPrepareObjectPool())
            {
                onResult(StartState.FAILED);
                yield break;
            }

            _randomLines = new int[] { 0, 1, 2 };

            onResult(StartState.SUCCEEDED);
        }

        /// <summary>오브젝트 풀을 준비합니다.</summary>
        private bool _TryPrepareObjectPool()
        {
            // Each pool is created only once, because a non-null pool skips both the component add
            // and the prefab load. The hurdle pool preloads five objects and the alert pool one.
            if (_hurdlePool == null)
            {
                _hurdlePool = gameObject.AddComponent<ObjectPool>();
                // A missing prefab returns false after the ObjectPool component has already been
                // added to this GameObject.
                if (ResourceManager.Instance.TryLoadPrefab("fx_hurdle_meteor_01", out GameObject hurdlePrefab) == false)
                {
                    return false;
                }

                _hurdlePool.BindPrefab(hurdlePrefab);
                _hurdlePool.PreloadObjects(5);
            }

            if (_hurdleAlertPool == null)
            {
                _hurdleAlertPool = gameObject.AddComponent<ObjectPool>();
                if (ResourceManager.Instance.TryLoadPrefab("fx_caution_line", out GameObject hurdleAlertPrefab) == false)
                {
                    return false;
                }

                _hurdleAlertPool.BindPrefab(hurdleAlertPrefab);
                _hurdleAlertPool.PreloadObjects(1);
            }

            return true;
        }

        /// <summary>카메라를 바인드합니다.</summary>
        public void BindCamera(Camera camera)
        {
            _cachedWorldCamera = camera;
        }

        /// <summary>팀 transform을 바인드합니다.</summary>
        public void BindTeamTransform(Transform teamTransform)
        {
            _cachedTeamTransform = teamTransform;
        }

        public void SetSortingLayerName(string sortingLayerName)
        {
            _currentSortingLayerName = sortingLayerName;
        }

        /// <summary>허들의 재생성을 시작합니다.</summary>
        public void StartRegenHurdle(float minInterval, float maxInterval)
        {
            // A second call while regen is running is ignored, so new min and max values take
            // effect only after StopRegenHurdle has been called.
            if (_isRegenStart == true)
            {
                return;
            }

            _isRegenStart = true;
            _hurdleMakeInterval.SetMinMax(minInterval, maxInterval);
            // Started by name so that StopCoroutine can stop it by the same name; Unity's string
            // overload of StopCoroutine only stops coroutines that were started through the string
            // overload.
            StartCoroutine(nameof(_OnStartRegenHurdle));
        }

        /// <summary>허들의 재생성을 종료합니다.</summary>
        public void StopRegenHurdle()
        {
            if (_isRegenStart == false)
            {
                return;
            }

            _isRegenStart = false;
            // Stopping mid-wait ends the coroutine at once, so an alert already shown may never be
            // followed by its hurdle.
            StopCoroutine(nameof(_OnStartRegenHurdle));
        }

        /// <summary>허들을 재생성합니다.</summary>
        private IEnumerator _OnStartRegenHurdle()
        {
            while (_isRegenStart == true)
            {
                // Subtracting 3.5 makes one single-alert cycle last exactly the drawn value, since
                // the wait after the alert is 3.5 s. For example, a draw of 12 waits 8.5 s,
                // alerts, then waits 3.5 s.
                float interval = _hurdleMakeInterval.GetRandomValue() - 3.5f;
                // A double alert can happen only when the draw is at most 7, and then about one
                // time in five; with the default 10 to 15 range it never happens.
                if (interval <= 3.5f && UnityEngine.Random.value < 0.2f)
                {
                    yield return new WaitForSeconds(interval);

                    // The lines hit are whatever values sit at indices 0 and 1 after the shuffle.
                    RandomHelper.Shuffle(ref _randomLines);
                    _AddAlert(_randomLines[0]);

                    yield return new WaitForSeconds(0.5f);

                    _AddAlert(_randomLines[1]);

                    // Line [0] is alerted at 0 s and hit at 4.0 s, and line [1] is alerted at 0.5
                    // s and hit at 3.5 s. A double cycle therefore lasts the drawn value plus 0.5
                    // s.
                    yield return new WaitForSeconds(3.0f);

                    _AddHurdle(_randomLines[1]);

                    yield return new WaitForSeconds(0.5f);

                    _AddHurdle(_randomLines[0]);
                }
                else
                {
                    yield return new WaitForSeconds(interval);

                    RandomHelper.Shuffle(ref _randomLines);
                    var randomLine = _randomLines[0];
                    _AddAlert(randomLine);

                    // The same 3.5 s gap as the test path, so the alert gets its full warning
                    // before the hurdle appears.
                    yield return new WaitForSeconds(3.5f);

                    _AddHurdle(randomLine);
                }
            }
        }

        /// <summary>허들을 경고합니다.</summary>
        private HurdleAlertController _AddAlert(int coordY)
        {
            // Without a bound camera no alert is shown and null is returned; the callers here
            // ignore the return value.
            if (_cachedWorldCamera == null)
            {
                return null;
            }

            GameObject obj = null;
            if (_hurdleAlertPool.TryAllocObject("alert", out obj) == false)
            {
                return null;
            }

            // Copies the negated local X rotation of this manager onto the object while keeping
            // the object's own Y and Z angles. For example, a manager tilted 30 degrees gives the
            // object -30, which Unity reads back as 330.
            Quaternion currentQuaternion = transform.localRotation;
            Quaternion targetQuaternion = obj.transform.localRotation;

            Vector3 targeMarkEuler = targetQuaternion.eulerAngles;
            targeMarkEuler.x = -currentQuaternion.eulerAngles.x;

            targetQuaternion.eulerAngles = targeMarkEuler;
            obj.transform.localRotation = targetQuaternion;

            NsEffectManager.RunReplayEffect(obj, true);
            var worldPosition = obj.transform.localPosition;
            // Only local Y comes from the grid coordinate; X and Z keep the pooled object's values
            // until the viewport step.
            worldPosition.y = GridHelper.ConvertCoordYToPositionY(coordY);
            obj.transform.localPosition = worldPosition;

            //Convert it to viewport space
            //(1,1) is always at the top right of the screen, no matter what the current resolution
            worldPosition = obj.transform.position;
            // A round trip through viewport space keeps the screen height and camera depth but
            // forces viewport X to 0.5, the horizontal centre of the screen at any resolution.
            Vector3 viewportPoint = _cachedWorldCamera.WorldToViewportPoint(worldPosition);
            viewportPoint.x = 0.5f;
            worldPosition = _cachedWorldCamera.ViewportToWorldPoint(viewportPoint);

            obj.transform.position = worldPosition;

            var hurdleAlertCtrl = obj.GetComponent<HurdleAlertController>();
            if (hurdleAlertCtrl == null)
            {
                hurdleAlertCtrl = obj.AddComponent<HurdleAlertController>();
            }

            // The team transform may still be null here if BindTeamTransform was never called.
            hurdleAlertCtrl.BindFocus(_cachedTeamTransform);

            var poolingTimer = obj.GetComponent<PoolingObjectTimer>();
            if (poolingTimer != null)
            {
                // Hands the timer the pool this object came from, when the prefab carries a timer.
                poolingTimer.SetTimer(_hurdleAlertPool);
            }

            var sortingLayerSetter = hurdleAlertCtrl.GetComponent<SortingLayerSetter>();
            if (sortingLayerSetter != null)
            {
                // A null or empty name resets the setter instead of assigning a blank layer.
                if (string.IsNullOrEmpty(_currentSortingLayerName) == true)
                {
                    sortingLayerSetter.ResetInit();
                }
                else
                {
                    sortingLayerSetter.SortingLayerName = _currentSortingLayerName;
                }
            }

            return hurdleAlertCtrl;
        }

        /// <summary>y축 좌표값에 허들을 추가합니다.</summary>
        private void _AddHurdle(int coordY)
        {
            if (_cachedWorldCamera == null)
            {
                return;
            }

            GameObject obj = null;
            if (_hurdlePool.TryAllocObject("hurdle", out obj) == false)
            {
                return;
            }

            Quaternion currentQuaternion = transform.localRotation;
            Quaternion targetQuaternion = obj.transform.localRotation;

            Vector3 targeMarkEuler = targetQuaternion.eulerAngles;
            targeMarkEuler.x = -currentQuaternion.eulerAngles.x;

            targetQuaternion.eulerAngles = targeMarkEuler;
            obj.transform.localRotation = targetQuaternion;

            var worldPosition = obj.transform.localPosition;
            worldPosition.y = GridHelper.ConvertCoordYToPositionY(coordY);
            obj.transform.localPosition = worldPosition;

            //Convert it to viewport space
            //(1,1) is always at the top right of the screen, no matter what the current resolution
            worldPosition = obj.transform.position;
            Vector3 viewportPoint = _cachedWorldCamera.WorldToViewportPoint(worldPosition);
            // Viewport X of 1.2 lies past the right edge at 1.0, so the hurdle spawns off screen
            // at the same height as its alert.
            viewportPoint.x = 1.2f;
            worldPosition = _cachedWorldCamera.ViewportToWorldPoint(viewportPoint);

            obj.transform.position = worldPosition;

            // HurdleController is added at runtime when the pooled prefab lacks it.
            var hurdleCtrl = obj.GetComponent<HurdleController>();
            if (hurdleCtrl == null)
            {
                hurdleCtrl = obj.AddComponent<HurdleController>();
            }

            var poolingTimer = obj.GetComponent<PoolingObjectTimer>();
            if (poolingTimer != null)
            {
                poolingTimer.SetTimer(_hurdlePool);
            }

            var sortingLayerSetter = hurdleCtrl.GetComponent<SortingLayerSetter>();
            if (sortingLayerSetter != null)
            {
                // Assigned directly, including null when SetSortingLayerName was never called.
                sortingLayerSetter.SortingLayerName = _currentSortingLayerName;
            }

            // Every hurdle gets the same fixed speed of 10.
            hurdleCtrl.SetSpeed(10.0f);
        }

        /// <summary>테스트 허들</summary>
        public void AddHurdle(int coordY)
        {
            // Runs one alert-then-hurdle sequence on any coordinate regardless of the regen flag.
            // It is started through the IEnumerator overload, so StopRegenHurdle does not stop it.
            StartCoroutine(_OnTestHurdle(coordY));
        }

        /// <summary>테스트 허들</summary>
        private IEnumerator _OnTestHurdle(int coordY)
        {
            _AddAlert(coordY);

            yield return new WaitForSeconds(3.5f);

            _AddHurdle(coordY);
        }
    }
}
