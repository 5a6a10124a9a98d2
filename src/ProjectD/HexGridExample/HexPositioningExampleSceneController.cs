/*
 * Runs the hex positioning example scene. Awake binds the HexMapManager on the same object and
 * sets its approach angle limit. It widens the shared hex coordinate bounds to the full int range,
 * then caches every child mover controller after binding it to the map manager. Update tracks the
 * hex under the mouse and selects the mover hit by a click. OnGUI offers reset, start-all and
 * stop-all buttons, plus per-selection controls.
 */
using UnityEngine;

using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Controllers;

namespace Telreto.ProjectD.HexGridExample
{
    public class HexPositioningExampleSceneController : MonoBehaviour
    {
        /// <summary>
        /// The serialized reference is replaced by GetComponent in Awake, so the manager must be on
        /// this same object.
        /// </summary>
        [SerializeField] private HexMapManager _hexMapManager = null;
        
        private System.Collections.Generic.List<HexPositioningExampleController> _cachedHexMoverCtrls = null;
        private HexCoord2 _curMouseCoord = HexCoord2.ZERO;
        private HexMoverController _selectedCtrl = null;

        /// <summary>
        /// Passed to the map manager once in Awake; changing it later in the inspector does not
        /// reach the manager.
        /// </summary>
        [SerializeField] private float _approachingAngle = 21.0f;

        private void Awake ()
        {
            _hexMapManager = GetComponent<HexMapManager>();
            _hexMapManager.SetApproachingAngleLimit(_approachingAngle);
            
            StaticSingleton<AppConfig>.CreateInstance();

            // These are static fields, so the widened bounds stay in effect for any other code
            // that reads HexConfig afterwards.
            HexConfig.HEX_MIN_COORD_X = int.MinValue;
            HexConfig.HEX_MAX_COORD_X = int.MaxValue;

            HexConfig.HEX_MIN_COORD_Y = int.MinValue;
            HexConfig.HEX_MAX_COORD_Y = int.MaxValue;

            _CachingMoverControllers();
        }

        private void _CachingMoverControllers ()
        {
            _cachedHexMoverCtrls = new System.Collections.Generic.List<HexPositioningExampleController>();
            // Passing true includes inactive children. This is why Start Think skips inactive
            // ones, while Stop Think reaches all of them.
            HexPositioningExampleController [] controllers = transform.GetComponentsInChildren<HexPositioningExampleController>(true);
            foreach(var ctrl in controllers)
            {
                // The map manager is bound before Reset, and each controller is added to a freshly
                // built list. So pressing RESET does not add duplicates.
                ctrl.MoverController.BindHexMapManager(_hexMapManager);
                ctrl.Reset();
                _cachedHexMoverCtrls.Add(ctrl);
            }
        }

        private void Update ()
        {
            // Recomputed every frame only to feed the MOUSE readout in OnGUI.
            _curMouseCoord = new HexCoord2(Camera.main.ScreenToWorldPoint(Input.mousePosition));

            if (Input.GetMouseButtonDown(0))
            {
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

                RaycastHit hit;
                // Movers are clickable because HexPositioningExampleController requires a
                // BoxCollider. Clicking empty space, or an object without a mover, keeps the
                // previous selection.
                if (Physics.Raycast(ray, out hit))
                {
                    HexMoverController moverCtrl = hit.transform.gameObject.GetComponent<HexMoverController>();
                    if (moverCtrl != null)
                    {
                        _selectedCtrl = moverCtrl;
                    }
                }
            }
        }

        private void OnGUI ()
        {
            GUILayout.Box(string.Format("MOUSE : {0}, {1}", _curMouseCoord.X, _curMouseCoord.Y));

            GUILayout.BeginHorizontal();
            if (GUILayout.Button("RESET"))
            {
                _CachingMoverControllers();
                // The controllers are rebuilt and rebound before the map manager is reset.
                _hexMapManager.Reset();
            }

            if (GUILayout.Button("[All] Start Think"))
            {
                foreach (var ctrl in _cachedHexMoverCtrls)
                {
                    if (ctrl.gameObject.activeInHierarchy == false)
                    {
                        continue;
                    }

                    ctrl.StartThink();
                }
            }

            if (GUILayout.Button("[All] Stop Think"))
            {
                foreach (var ctrl in _cachedHexMoverCtrls)
                {
                    ctrl.StopThink();
                }
            }
            GUILayout.EndHorizontal();


            if (_selectedCtrl != null)
            {
                GUILayout.BeginHorizontal();
                if (GUILayout.Button("-"))
                {
                    _selectedCtrl = null;
                    // Returning ends this OnGUI pass early, so the remaining selection controls
                    // are not drawn this frame.
                    return;
                }

                GUILayout.Box(string.Format("SELECTED : {0}", _selectedCtrl.name));
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();

                if (GUILayout.Button("Start Think"))
                {
                    _selectedCtrl.StartThink();
                }

                if (GUILayout.Button("Start Think"))
                {
                    _selectedCtrl.StartThink();
                }
                GUILayout.EndHorizontal();
            }
        }
    }

}
