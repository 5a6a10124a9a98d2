/*
 * Loads a map prefab by path, clones it under the map space, and sets up a camera controller on
 * its Camera child that the background sliders are bound to.
 */
using UnityEngine;

using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Content.Events;

namespace Telreto.ProjectD.Content
{
    /// <summary>
    /// 배경 등을 임시로 로드하는 컴포넌트 입니다.
    /// </summary>
    public class TestMapLoader : MonoBehaviour
    {
        [SerializeField]
        private Transform _mapSpaceTransform;
        [SerializeField]
        private Transform _worldSpaceTransform;
        [SerializeField]
        private Transform _stageSpaceTransform;

        [SerializeField, HideInInspector]
        public WorldCameraController MapCamera;

        /// <summary>
        /// 테스트 맵을 프로젝트 내부에 임시 위치에서 로드합니다.
        /// </summary>
        public bool TryLoadTestMap(string mapPath)
        {
            // Any missing transform or failed load returns false before anything is cloned, so a
            // false result leaves the scene unchanged.
            if (_mapSpaceTransform == null)
            {
                return false;
            }

            if (_worldSpaceTransform == null)
            {
                return false;
            }

            if (_stageSpaceTransform == null)
            {
                return false;
            }

            GameObject testMapObject;
            if (!BehaviourSingleton<ResourceManager>.Instance.TryLoadPrefab(mapPath, out testMapObject))
            {
                return false;
            }

            var mapCloned = CloningHelper.Clone(_mapSpaceTransform, testMapObject.transform);

            // Transform.Find with a plain name only searches direct children, so the prefab needs
            // a child named Camera at its top level.
            var mapCameraObject = mapCloned.Find("Camera");
            // Each successful call adds another clone and controller, and MapCamera keeps only the
            // latest.
            MapCamera = mapCameraObject.gameObject.AddComponent<WorldCameraController>();
            MapCamera.SetTargetMovableRange(new Rangef(8f, 8f));
            MapCamera.BindWorldSpaceTransform(_worldSpaceTransform);
            MapCamera.BindStageSpaceTransform(_stageSpaceTransform);

            // Both sliders get this controller's WorldCamera; GetComponentInChildren takes the
            // first one found in the clone.
            var groundSlider = mapCloned.GetComponentInChildren<GroundSlider>();
            groundSlider.BindCamera(MapCamera.WorldCamera);

            var landscapeSlider = mapCloned.GetComponentInChildren<LandscapeSlider>();
            landscapeSlider.BindCamera(MapCamera.WorldCamera);

            return true;
        }
    }
}
