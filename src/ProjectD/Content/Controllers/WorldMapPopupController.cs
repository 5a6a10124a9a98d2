/*
 * Runs a full-size world map popup with one map cell for each world map index from 0 up to the
 * campaign's progress, for normal and hard campaigns, moved through with prev/next buttons and
 * switched with tabs. The current battle type picks both the campaign model and which of two
 * stored indexes is read or written. Focusing a map is done one frame later by a coroutine that
 * sets the title, recenters the cell and syncs the buttons. MakeWindowMeta saves the index, battle
 * type and highlight so BindWindowMeta can restore them. While enabled, changes to the normal or
 * hard campaign session data rebind the cells and jump to the newest map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Interfaces;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Api;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Framework.Protos;

namespace Telreto.ProjectD.Content.Controllers
{
    public class WorldMapPopupController : WindowController, IRestorableWindow
    {
        /// <summary>
        /// Map index to cell controller; cells are created once and then only rebound when the
        /// battle type or progress changes.
        /// </summary>
        private Dictionary<int, WorldMapController> _worldMapIdxControllerDict = new Dictionary<int, WorldMapController>();
        /// <summary>
        /// UICenter of each created cell in creation order; _AsyncFocusWorldMapByIndex reads it by
        /// map index, so list position must equal map index.
        /// </summary>
        private List<UICenter> _cachedMapUICenters = new List<UICenter>();

        /// <summary>
        /// Separate indexes per battle type let each tab keep its own position when switching tabs.
        /// </summary>
        private int _curNormalMapIndex;
        private int _curHardMapIndex;
        private bool _isHighlightSpot;
        private int _highlightSpotIndex;
        private BattleType _curBattleType;
        private UILabel _worldMapTitle;

        /// <summary>
        /// Highest reachable map index, inclusive, for the current battle type; 0 when there is no
        /// campaign model.
        /// </summary>
        private int maxWorldMapProgress
        {
            get
            {
                var campaignModel = curCampaignModel;
                if (campaignModel == null) return 0;
                return campaignModel.WorldMapProgress;
            }
        }

        private CampaignModel curCampaignModel
        {
            get { return BehaviourSingleton<ModelManager>.Instance.UserModel.GetCampaignModel(_curBattleType); }
        }

        /// <summary>
        /// Routes to the normal or hard index by _curBattleType; for any other battle type the
        /// getter returns 0 and the setter drops the value.
        /// </summary>
        private int _curWorldMapIndex
        {
            get
            {
                if (_curBattleType == BattleType.NORMAL)
                {
                    return _curNormalMapIndex;
                }
                else if (_curBattleType == BattleType.HARD)
                {
                    return _curHardMapIndex;
                }
                return 0;
            }
            set
            {
                if (_curBattleType == BattleType.NORMAL)
                {
                    _curNormalMapIndex = value;
                }
                else if (_curBattleType == BattleType.HARD)
                {
                    _curHardMapIndex = value;
                }
            }
        }

        #region IRestorableWindow implements
        
        public WindowMetaModel MakeWindowMeta()
        {
            // Only view state is captured; the API name is empty and the request null, so
            // restoring needs no request.
            var worldMetaModel = new WorldWindowMetaModel();
            worldMetaModel.Type = this.GetType();
            worldMetaModel.ApiName = string.Empty;
            worldMetaModel.ApiRequest = null;

            worldMetaModel.WorldMapIndex = _curWorldMapIndex;
            worldMetaModel.BattleType = _curBattleType;
            worldMetaModel.IsHighlightSpot = _isHighlightSpot;
            worldMetaModel.HighlightedSpotIndex = _highlightSpotIndex;

            return worldMetaModel;
        }

        public void BindWindowMeta(WindowMetaModel meta)
        {
            if (meta is WorldWindowMetaModel)
            {
                var worldMeta = meta as WorldWindowMetaModel;
                // ShowWorldMap must run first: it creates the cells SetHighlightSpot looks up, and
                // it resets the highlight flags that SetHighlightSpot then sets again.
                ShowWorldMap(worldMeta.WorldMapIndex, worldMeta.BattleType);
                if (worldMeta.IsHighlightSpot)
                {
                    SetHighlightSpot(worldMeta.WorldMapIndex, worldMeta.HighlightedSpotIndex, worldMeta.BattleType, true);
                }
            }
        }

        public void BindApiResult(object result)
        {
        }
        
        #endregion


        protected override WindowType WindowType
        {
            get { return WindowType.FULLSIZE; }
        }

        protected override void _OnEnable()
        {
            _BindButtons();
            _BindViews();
            _InitViews();

            Telreto.ProjectD.Framework.Api.ApiManager.RegisterToSession(SessionType.OutGame, new MemoryKeyValueCache.DataChanged(_OnChangeCampaigns), new string[] { "normal_campaign", "hard_campaign" });
        }

        protected override void _OnDisable()
        {
            Telreto.ProjectD.Framework.Api.ApiManager.UnregisterFromSession(new MemoryKeyValueCache.DataChanged(_OnChangeCampaigns));
        }

        public void ShowWorldMap(int worldMapIndex, BattleType battleType)
        {
            // Battle type is set first because the index setter and curCampaignModel both depend
            // on it.
            _curBattleType = battleType;
            _curWorldMapIndex = worldMapIndex;
            _isHighlightSpot = false;
            _highlightSpotIndex = 0;

            // Only the upper bound is clamped, e.g. a request for map 5 with progress 3 shows map
            // 3.
            if (curCampaignModel.WorldMapProgress < worldMapIndex)
            {
                _curWorldMapIndex = curCampaignModel.WorldMapProgress;
            }

            _BindWorldMapModel();
            _FocusWorldMapByIndex(_curWorldMapIndex, true);
            _SyncSelectButtonState();
            
            StartCoroutine(_AsyncChangeTab(battleType));
        }

        /// <summary>
        /// When no cell exists for the index, nothing changes, including the saved highlight state.
        /// </summary>
        public void SetHighlightSpot(int worldMapIndex, int spotIndex, BattleType battleType, bool enable)
        {
            WorldMapController worldMapController;
            if (_worldMapIdxControllerDict.TryGetValue(worldMapIndex, out worldMapController))
            {
                _isHighlightSpot = enable;
                _highlightSpotIndex = spotIndex;
                worldMapController.SetHighlight(spotIndex, battleType, enable);
            }
        }

        /// <summary>
        /// The prev and changed values are ignored; any change rebinds all cells and moves to the
        /// newest map with an animated recenter.
        /// </summary>
        private void _OnChangeCampaigns(Dictionary<string, object> prev, Dictionary<string, object> changed)
        {
            _BindWorldMapModel();
            _curWorldMapIndex = maxWorldMapProgress;
            _FocusWorldMapByIndex(_curWorldMapIndex, false);
        }

        private void _InitViews()
        {
            // Sets the hard index to hard progress first, then switches to normal, so the popup
            // opens on normal with both indexes at their latest map.
            _curBattleType = BattleType.HARD;
            _curWorldMapIndex = maxWorldMapProgress;

            _curBattleType = BattleType.NORMAL;
            _curWorldMapIndex = maxWorldMapProgress;
            _BindWorldMapModel();
            _FocusWorldMapByIndex(maxWorldMapProgress, true);
            _SyncSelectButtonState();
            
            StartCoroutine(_AsyncChangeTab(BattleType.NORMAL));
        }

        private void _SyncSelectButtonState()
        {
            // E.g. with progress 2, index 0 enables only Next, index 2 enables only Prev.
            var hasPrev = _curWorldMapIndex > 0;
            var hasNext = _curWorldMapIndex < maxWorldMapProgress;

            ChangeButtonEnable("_PrevMap", hasPrev);
            ChangeButtonEnable("_NextMap", hasNext);
        }

        private void _BindButtons()
        {
            BindButtonClickEvent("_PrevMap", _OnClickedPrevButton);
            BindButtonClickEvent("_NextMap", _OnClickedNextButton);
            BindButtonClickEvent("_TabNormal", _OnClickedTabNormal);
            BindButtonClickEvent("_TabHard", _OnClickedTabHard);
            BindButtonClickEvent("_TabGuild", _OnClickedTabGuild);
        }

        /// <summary>
        /// Walks map indexes 0 through progress inclusive, skipping any index with no table entry.
        /// The background sprite is set for each found map, so the last one wins. Existing cells
        /// are rebound to the current battle type.
        /// </summary>
        private void _BindWorldMapModel()
        {
            var worldMapTable = BehaviourSingleton<TableManager>.Instance.WorldMapTable;
            var worldMapProto = null as WorldMapProto;
            for (var i = 0; i <= this.maxWorldMapProgress; ++i)
            {
                if (!worldMapTable.TryGetProto(i, out worldMapProto))
                {
                    continue;
                }

                Set2DSprite("_MapBackground", worldMapProto.MapImageFilePath);

                WorldMapController worldMapController = null;
                if (!_worldMapIdxControllerDict.TryGetValue(i, out worldMapController))
                {
                    worldMapController = AddGridCell<WorldMapController>("_Maps");
                    worldMapController.BindWindowManager(this.WindowManager);

                    var uiCenter = worldMapController.GetComponent<UICenter>();
                    this._cachedMapUICenters.Add(uiCenter);

                    _worldMapIdxControllerDict.Add(i, worldMapController);
                }

                worldMapController.SetWorldMapIndex(i, _curBattleType);
            }

            RefreshGrid("_Maps");
        }

        private void _BindViews()
        {
            UILabel componentLabel;
            if (!TryFindFirstUIView("_WorldMap", "Title", out componentLabel))
            {
                return;
            }

            this._worldMapTitle = componentLabel;
        }

        private void _FocusWorldMapByIndex(int index, bool instant = false)
        {
            StartCoroutine(_AsyncFocusWorldMapByIndex(index, instant));
        }

        /// <summary>
        /// Runs one frame after the call. The title falls back to the index as text when the text
        /// table has none.
        /// </summary>
        private IEnumerator _AsyncFocusWorldMapByIndex(int index, bool instant)
        {
            yield return null;

            string worldMapTitle = index.ToString();
            var textTable = BehaviourSingleton<TableManager>.Instance.TextTable;
            if (!textTable.TryGetWorldMapTitle(index, out worldMapTitle))
            {
                worldMapTitle = index.ToString();
            }

            if (this._worldMapTitle != null)
            {
                this._worldMapTitle.text = worldMapTitle;
            }

            // Throws when index is not below the number of cached cells.
            var tmpMap = _cachedMapUICenters[index];

            if (instant)
            {
                // Spring strength is raised to 1000 just for this Recenter so the cell centers
                // almost at once, then restored so later moves animate normally.
                var prevSpringStrength = tmpMap.springStrength;
                tmpMap.springStrength = 1000f;
                tmpMap.Recenter();
                tmpMap.springStrength = prevSpringStrength;
            }
            else
            {
                tmpMap.Recenter();
            }
            _SyncSelectButtonState();
        }

        private IEnumerator _AsyncChangeTab(BattleType battleType)
        {
            // The tab toggle is set one frame later; any battle type other than HARD selects the
            // normal tab.
            yield return null;

            var selectedTabName = "_TabNormal";
            if (battleType == BattleType.HARD)
            {
                selectedTabName = "_TabHard";
            }

            UIButton tabToggle;
            if (TryFindFirstUIView(selectedTabName, out tabToggle))
            {
                var toggle = tabToggle.GetComponent<UIToggle>();
                toggle.value = true;
            }
        }

        private void _OnClickedNextButton()
        {
            // Clamped to the progress, e.g. at index 3 with progress 3 Next stays at 3.
            _curWorldMapIndex = Mathf.Clamp(_curWorldMapIndex + 1, 0, maxWorldMapProgress);
            _FocusWorldMapByIndex(_curWorldMapIndex);
        }

        private void _OnClickedPrevButton()
        {
            _curWorldMapIndex = Mathf.Clamp(_curWorldMapIndex - 1, 0, maxWorldMapProgress);
            _FocusWorldMapByIndex(_curWorldMapIndex);
        }

        private void _OnClickedTabNormal()
        {
            // Focuses the normal tab's stored index, since _curWorldMapIndex now reads the normal
            // index.
            _curBattleType = BattleType.NORMAL;
            _BindWorldMapModel();
            _FocusWorldMapByIndex(_curWorldMapIndex);
        }

        private void _OnClickedTabHard()
        {
            var userModel = BehaviourSingleton<ModelManager>.Instance.UserModel;
            var hardModeUnlocked = userModel.HardModeUnlocked;
            if (hardModeUnlocked)
            {
                _curBattleType = BattleType.HARD;
                _BindWorldMapModel();
                _FocusWorldMapByIndex(_curWorldMapIndex);
            }
            else
            {
                // When hard mode is locked, falls back to normal and turns the normal tab toggle
                // back on next frame.
                _OnClickedTabNormal();
                StartCoroutine(_AsyncChangeTab(BattleType.NORMAL));
            }
        }

        private void _OnClickedTabGuild()
        {
        }
    }
}
