/*
 * Shows which hex cells the HexMapManager reports for a left or right sector around a center cell.
 * It places pooled copies of a template, each labelled with its coordinate and its distance from
 * the center. OnGUI edits the sector angle and the minimum and maximum grid ranges, and triggers
 * left, right or both views. Update redraws both sides every frame while the realtime toggle is
 * on. Every show call is preceded by _HideAllSectors, which frees all pooled copies for reuse.
 * _ShowTemplate then takes the first inactive copy, or instantiates a new one when none is free.
 */
using System;
using UnityEngine;

using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Managers;

namespace Telreto.ProjectD.HexGridExample
{
    public class HexSectorExampleController : MonoBehaviour
    {
        /// <summary>
        /// Replaced by GetComponent in Awake, so the manager must be on this object.
        /// </summary>
        [SerializeField] private HexMapManager _hexMapManager = null;

        // templates
        [SerializeField] private Transform _sectorTemplate = null;

        // Should attach with 'HexPlacer.cs'  
        [SerializeField] private HexPlacer _centerPlacer = null;

        /// <summary>
        /// Set from the IMGUI toggle; it is not serialized, so it starts off.
        /// </summary>
        private bool _realtimeUpdate = false;

        // control info
        [SerializeField] private float _sectorAngle = 30;
        [SerializeField] private int _minGridRange = 2;
        /// <summary>
        /// The GUI buttons keep both ranges between 0 and 10 independently of each other.
        /// </summary>
        [SerializeField] private int _maxGridRange = 2;

        // cached transform, with cached templates. (for pooling)
        private System.Collections.Generic.List<Transform> _cachedTemplateList = new System.Collections.Generic.List<Transform>();


        private void Awake ()
        {
            _hexMapManager = GetComponent<HexMapManager>();
            _hexMapManager.Reset();

            // These static bounds are shared, so the widened range persists for other code using
            // HexConfig.
            HexConfig.HEX_MAX_COORD_X = int.MaxValue;
            HexConfig.HEX_MIN_COORD_X = int.MinValue;

            HexConfig.HEX_MAX_COORD_Y = int.MaxValue;
            HexConfig.HEX_MIN_COORD_Y = int.MinValue;

            // hide sector template
            if (_sectorTemplate != null)
            {
                // The source template is hidden and is not in the pool. Hiding sectors never
                // touches it, and copies made from it start inactive until entryBlock activates
                // them.
                _sectorTemplate.gameObject.SetActive(false);
            }

        }

        private HexCoord2 _centerCoord
        {
            get
            {
                if (_centerPlacer == null)
                {
                    // Without a placer, sectors are centered on HexCoord2.ZERO.
                    return HexCoord2.ZERO;
                }

                return _centerPlacer.CurrentCoord;
            }
        }

        private void Update ()
        {
            if (_realtimeUpdate)
            {
                // Hiding first returns every copy to the pool, so a realtime redraw reuses objects
                // instead of instantiating new ones each frame.
                _HideAllSectors();
                _ShowAllSectors();
            }


        }

        private void OnGUI ()
        {
            _realtimeUpdate = GUILayout.Toggle(_realtimeUpdate, "Toggle RealTime Update");
            
            GUILayout.Box(string.Format("Sector Angle : {0}", _sectorAngle));
            // The int cast keeps the angle in whole degrees; a slider value of 45.7 is stored as
            // 45.
            _sectorAngle = (int)GUILayout.HorizontalSlider(_sectorAngle, 0.0f, 90.0f);

            GUILayout.Box(string.Format("Sector Angle : {0}", _sectorAngle));
            GUILayout.BeginHorizontal();
            GUILayout.Box(string.Format("Minimum Grid Range : {0}", _minGridRange));
            if (GUILayout.Button("-"))
            {
                // The decrement is applied first and then clamped. From 0 it goes to -1, and Max
                // brings it back to 0.
                _minGridRange = Mathf.Max(0, _minGridRange -= 1);
            }

            if (GUILayout.Button("+"))
            {
                // Likewise, from 10 the increment gives 11, and Min clamps it to 10.
                _minGridRange = Mathf.Min(10, _minGridRange += 1);
            }
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Box(string.Format("Maxumum Grid Range : {0}", _maxGridRange));            
            if (GUILayout.Button("-"))
            {
                _maxGridRange = Mathf.Max(0, _maxGridRange -= 1);               
            }

            if (GUILayout.Button("+"))
            {
                _maxGridRange = Mathf.Min(10, _maxGridRange += 1);                
            }

            GUILayout.EndHorizontal();


            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Show Left"))
            {
                _HideAllSectors();
                _ShowLeftSectors();
            }

            if (GUILayout.Button("Show All"))
            {
                _HideAllSectors();
                _ShowAllSectors();
            }

            if (GUILayout.Button("Show Right"))
            {
                _HideAllSectors();
                _ShowRightSectors();
            }

            GUILayout.EndHorizontal();

        }

        private void _ShowAllSectors ()
        {
            _ShowRightSectors();
            _ShowLeftSectors();
        }

        private void _ShowRightSectors ()
        {
            System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<HexCoord2>> sectorCoords = null;
            // Nothing is shown when the manager returns false. Otherwise every coordinate list in
            // the dictionary is shown, whatever its int key.
            if (_TryGetSectorCoords(true, out sectorCoords))
            {
                foreach (var coordList in sectorCoords.Values)
                {
                    foreach (var coord in coordList)
                    {
                        _ShowTemplate(coord);
                    }
                }
            }
        }

        private void _ShowLeftSectors ()
        {
            System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<HexCoord2>> sectorCoords = null;
            if (_TryGetSectorCoords(false, out sectorCoords))
            {
                foreach (var coordList in sectorCoords.Values)
                {
                    foreach (var coord in coordList)
                    {
                        _ShowTemplate(coord);
                    }
                }
            }
        }

        private void _HideAllSectors ()
        {
            foreach (var cachedTransform in _cachedTemplateList)
            {
                cachedTransform.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The center is read fresh on each call, so a moved placer shifts the next drawn sector.
        /// </summary>
        private bool _TryGetSectorCoords (bool isRight, out System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<HexCoord2>> sectorCoords)
        {
            return _hexMapManager.TryGetSectorCoords(_centerCoord, isRight, _minGridRange, _maxGridRange, _sectorAngle, out sectorCoords);
        }

        private void _ShowTemplate (HexCoord2 hexCoord)
        {
            bool isCached = false;

            Action<Transform, HexCoord2> entryBlock = new Action<Transform, HexCoord2>((Transform template, HexCoord2 coord) => 
            {
                // The distance shown in the label is measured from the current center cell.
                int centerDist = _centerCoord.Distance(coord);

                // toggle to active
                template.gameObject.SetActive(true);
                
                // setting informations
                template.gameObject.GetComponent<HexPlacer>().SetCoord(hexCoord);

                // For example, coordinate 3,-1 at distance 3 shows as "3.-1" on the first line and
                // "Dist:3" on the second.
                template.gameObject.GetComponent<TextMesh>().text = string.Format("{0}.{1}\nDist:{2}", hexCoord.X, hexCoord.Y, centerDist);
            });

            // find and reuse from the pool
            foreach (var template in _cachedTemplateList)
            {
                // Active copies are already placed in this pass, because every show is preceded by
                // a full hide. Only inactive ones may be reused.
                if (template.gameObject.activeInHierarchy)
                {
                    continue;
                }

                entryBlock.Invoke(template, hexCoord);
                isCached = true;
                break;
            }

            if (isCached == false)
            {
                // The copy is not parented and keeps the template's placement until HexPlacer sets
                // its coordinate. It joins the pool only after setup.
                GameObject hexTemplateObject = GameObject.Instantiate(_sectorTemplate.gameObject);
                entryBlock.Invoke(hexTemplateObject.transform, hexCoord);                
                _cachedTemplateList.Add(hexTemplateObject.transform);
            }
        }

    }

}
