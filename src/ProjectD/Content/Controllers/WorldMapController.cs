/*
 * Shows the spots of one world map by reusing cloned spot cells keyed by spot index, and tracks
 * which single spot is highlighted. SetWorldMapIndex loads the map proto, creates or reuses a cell
 * for each spot and then reapplies the remembered highlight. That highlight is turned off when the
 * battle type differs. New cells are cloned from a "_Spots" template found and hidden on first
 * use.
 */
using System.Collections.Generic;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Types;
using Transform = UnityEngine.Transform;

namespace Telreto.ProjectD.Content.Controllers
{
    public class WorldMapController : WindowController
    {
        /// <summary>
        /// Cells persist across map changes, so a spot index seen before reuses its existing cell.
        /// </summary>
        private Dictionary<int, WorldMapSpotCellController> _spotCellDict =
            new Dictionary<int, WorldMapSpotCellController>();

        private int _curWorldMapIdx = 0;
        private BattleType _battleType;
        /// <summary>
        /// Found lazily on the first clone and kept hidden; every spot cell is a copy of it.
        /// </summary>
        private Transform _spotCellPrefab = null;

        /// <summary>
        /// A value of -1 means no highlight is remembered; _OnEnable resets it to this.
        /// </summary>
        private int highlightedSpotIndex = -1;
        private BattleType highlightedBattleType;

        public WorldMapController()
        {
        }

        protected override void _OnStartSucceeded()
        {
        }

        /// <summary>
        /// The highlight is reapplied after binding, so it also covers cells created just now.
        /// </summary>
        public void SetWorldMapIndex(int index, BattleType battleType)
        {
            _curWorldMapIdx = index;
            _battleType = battleType;

            _BindModel();
            
            if (highlightedSpotIndex > -1)
            {
                if (highlightedBattleType == battleType)
                {
                    SetHighlight(highlightedSpotIndex, highlightedBattleType, true);
                }
                else
                {
                    // The stored highlight is switched off here, but SetHighlight still records
                    // the index and battle type again.
                    SetHighlight(highlightedSpotIndex, highlightedBattleType, false);
                }
            }
        }

        private void _BindModel()
        {
            WorldMapProto worldMapProto;
            if (!TableManager.Instance.WorldMapTable.TryGetProto(_curWorldMapIdx, out worldMapProto))
                return;

            // get worldSpot and bind
            WorldMapSpotCellController spotController = null;
            foreach (var eachSpotInfo in worldMapProto.SpotList)
            {
                // A cell is cloned only for a spot index not seen before; otherwise the existing
                // cell is rebound.
                if (!_spotCellDict.TryGetValue(eachSpotInfo.SpotIndex, out spotController))
                {
                    spotController = _CloneSpotCell();
                    if (spotController != null)
                        _spotCellDict.Add(eachSpotInfo.SpotIndex, spotController);
                }

                spotController.gameObject.transform.gameObject.SetActive(true);
                spotController.SetWorldMapSpotsIndex(_battleType, _curWorldMapIdx, eachSpotInfo.SpotIndex);
            }
        }
        
        protected override void _OnEnable()
        {
            highlightedSpotIndex = -1;
            highlightedBattleType = BattleType.NORMAL;
        }

        /// <summary>
        /// Lights at most one spot: the matching index gets the enable flag and every other cell is
        /// turned off. The index is stored even when enable is false.
        /// </summary>
        public void SetHighlight(int spotIndex, BattleType battleType, bool enable)
        {
            highlightedSpotIndex = spotIndex;
            highlightedBattleType = battleType;

            foreach (var eachSpot in _spotCellDict)
            {
                if (eachSpot.Key == spotIndex)
                {
                    eachSpot.Value.SetHighlight(enable);
                }
                else
                {
                    eachSpot.Value.SetHighlight(false);
                }
            }
        }

        /// <summary>
        /// Returns null when no "_Spots" view exists or cloning fails; callers then skip adding it
        /// to the dictionary.
        /// </summary>
        private WorldMapSpotCellController _CloneSpotCell()
        {
            if (_spotCellPrefab == null)
            {
                UIWidget tempSpot = null;
                if (!TryFindFirstUIView("_Spots", out tempSpot))
                    return null;

                _spotCellPrefab = tempSpot.transform;
                // The template is hidden so that only clones appear on the map.
                _spotCellPrefab.gameObject.SetActive(false);
            }

            if (_spotCellPrefab == null)
                return null;

            var cloned = CloningHelper.Clone(this.transform, _spotCellPrefab);

            if (cloned == null)
                return null;

            var spotController = cloned.gameObject.AddComponent<WorldMapSpotCellController>();
            // Gives the new cell the same window manager as this map.
            spotController.BindWindowManager(this.WindowManager);

            return spotController;
        }
    }
}
