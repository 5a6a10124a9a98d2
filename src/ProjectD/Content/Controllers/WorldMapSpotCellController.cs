/*
 * Shows one spot on a world map cell: from a battle type, map index and spot index it reads the
 * spot's table entry, moves to its position, sets icons and dungeon labels, then picks a locked,
 * unlocked or cleared look from campaign progress. The spot matching both map and spot progress is
 * highlighted and keeps its button active. Clicking looks up the battle and opens a battle info
 * popup bound to it. SetWorldMapSpotsIndex must be called first because the other methods read
 * _curSpot and _SpotButton.
 */
using UnityEngine;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Framework.Protos;

namespace Telreto.ProjectD.Content.Controllers
{
    public class WorldMapSpotCellController : WindowController
    {
        private int _worldMapIndex;
        private BattleType _battleType;
        /// <summary>
        /// Filled by SetWorldMapSpotsIndex and read by every other method.
        /// </summary>
        private WorldMapProto.SpotInfo _curSpot;
        /// <summary>
        /// Found in _SyncSpotView; _SyncSpotState switches its game object on or off.
        /// </summary>
        private UIButton _SpotButton;

        public void SetWorldMapSpotsIndex(BattleType battleType, int worldMapIndex, int spotIndex)
        {
            _worldMapIndex = worldMapIndex;
            _battleType = battleType;

            var worldMapTable = BehaviourSingleton<TableManager>.Instance.WorldMapTable;

            // On a failed lookup the method returns before positioning or syncing views, though
            // the map index and battle type are already stored.
            if (!worldMapTable.TryGetSpotInfo(worldMapIndex, spotIndex, out _curSpot))
            {
                return;
            }

            var localPos = new Vector3(_curSpot.SpotPos.x, _curSpot.SpotPos.y, 0);
            gameObject.transform.localPosition = localPos;

            // View sync comes first because _SyncSpotState uses the _SpotButton it finds.
            _SyncSpotView();
            _SyncSpotState();
        }

        /// <summary>
        /// Enabling shows the highlight mark plus one arrow, the dungeon arrow for dungeon spots;
        /// disabling hides all three.
        /// </summary>
        public void SetHighlight(bool enable)
        {
            if (enable)
            {
                ShowWidget("_HighlightMark");
                if (_curSpot.SpotType == SpotType.DUNGEON)
                {
                    ShowWidget("_DungeonProgressArrow");
                    HideWidget("_ProgressArrow");
                }
                else
                {
                    ShowWidget("_ProgressArrow");
                    HideWidget("_DungeonProgressArrow");
                }
            }
            else
            {
                HideWidget("_HighlightMark");
                HideWidget("_DungeonProgressArrow");
                HideWidget("_ProgressArrow");
            }
        }

        private void _OnClickedSpotButton()
        {
            BattleProto battleProto;
            // The battle is keyed by battle type, map index and spot index; with no match no popup
            // opens.
            if (!BehaviourSingleton<TableManager>.Instance.BattleTable.TryGetProto(_battleType, _worldMapIndex, _curSpot.SpotIndex, out battleProto))
            {
                return;
            }

            BattleInfoPopupController battleInfoPopup;
            if (WindowManager.TryOpenWindow("UI/Popups/BattleInfoPopup", out battleInfoPopup))
            {
                battleInfoPopup.BindBattleProto(battleProto);
            }
        }

        private void _SyncSpotView()
        {
            UIButton componentButton;
            if (TryFindFirstUIView("_SpotButton", out componentButton))
            {
                _SpotButton = componentButton;
            }

            this.BindButtonClickEvent("_SpotButton", _OnClickedSpotButton);

            UISprite componentSprite;
            // Each icon gets its sprite name from the spot info and its native size; which one is
            // visible is decided later by _SetSpotEnables.
            if (TryFindFirstUIView("_LockIcon", out componentSprite))
            {
                componentSprite.spriteName = _curSpot.LockedIconFileName;
                componentSprite.MakePixelPerfect();
            }
            if (TryFindFirstUIView("_UnlockIcon", out componentSprite))
            {
                componentSprite.spriteName = _curSpot.UnlockedIconFileName;
                componentSprite.MakePixelPerfect();
            }
            if (TryFindFirstUIView("_ClearIcon", out componentSprite))
            {
                componentSprite.spriteName = _curSpot.ClearIconFileName;
                componentSprite.MakePixelPerfect();
            }

            // Spots of type NONE skip the battle lookup except in normal battles; dungeon labels
            // and icons are only set for DUNGEON spots.
            if (_curSpot.SpotType == SpotType.NONE && _battleType != BattleType.NORMAL)
            {
                return;
            }

            var battleTable = BehaviourSingleton<TableManager>.Instance.BattleTable;
            BattleProto battleProto;
            if (!battleTable.TryGetProto(_battleType, _worldMapIndex, _curSpot.SpotIndex, out battleProto))
            {
                return;
            }

            if (_curSpot.SpotType == SpotType.DUNGEON)
            {
                SetLabel("_DungeonTitle", battleProto.GetBattleTitle());
                SetLabel("_DungeonLockTitle", battleProto.GetBattleTitle());
                // The dungeon icon path depends on the battle's own battle type.
                var iconPath = _curSpot.DungeonIconFilePath(battleProto.BattleType);
                Set2DSprite("_DungeonIcon", iconPath);
                Set2DSprite("_DungeonLockIcon", iconPath);
            }
        }

        private void _SyncSpotState()
        {
            var campaignModel = BehaviourSingleton<ModelManager>.Instance.UserModel.GetCampaignModel(_battleType);
            var isUnlocked = campaignModel.IsUnlocked(_worldMapIndex, _curSpot.SpotIndex);
            // Only the spot matching both progress values is current, e.g. with map progress 2 and
            // spot progress 4, only spot 4 on map 2.
            var isCurrentSpot = (_worldMapIndex == campaignModel.WorldMapProgress && _curSpot.SpotIndex == campaignModel.SpotProgress);

            SetHighlight(isCurrentSpot);

            if (_curSpot.SpotType == SpotType.DUNGEON)
            {
                ChangeWidgetEnable("_DungeonInfo", isUnlocked);
                ChangeWidgetEnable("_DungeonInfoLock", !isUnlocked);
            }
            else
            {
                ChangeWidgetEnable("_DungeonInfo", false);
                ChangeWidgetEnable("_DungeonInfoLock", false);
            }

            // Locked spots show the lock icon with the button hidden. An unlocked current spot
            // shows the unlock icon with the button active. Other unlocked spots show the clear
            // icon in normal battles; in other battle types dungeons show clear and the rest show
            // locked.
            if (isUnlocked)
            {
                if (_curSpot.SpotType != SpotType.DUNGEON)
                {
                    HideWidget("_ClearRank");
                    // Hidden here for every unlocked non-dungeon spot and switched on again below
                    // only for the current spot.
                    _SpotButton.gameObject.SetActive(false);
                }
                else
                {
                    ShowWidget("_ClearRank");
                    UISprite componentSprite;
                    if (TryFindFirstUIView("_ClearRank", out componentSprite))
                    {
                        var clearInfo = campaignModel.GetClearInfo(_worldMapIndex, _curSpot.SpotIndex);
                        // Width scales with the rank, e.g. a 20-pixel atlas sprite at rank 3 gets
                        // width 60.
                        var originWidth = componentSprite.GetAtlasSprite().width;
                        componentSprite.width = originWidth * clearInfo.Rank;
                    }
                }

                if (isCurrentSpot)
                {
                    _SetSpotUnlock();
                    _SpotButton.gameObject.SetActive(true);
                }
                else
                {
                    if (_battleType == BattleType.NORMAL)
                    {
                        _SetSpotClear();
                    }
                    else
                    {
                        if (_curSpot.SpotType == SpotType.DUNGEON)
                        {
                            _SetSpotClear();
                        }
                        else
                        {
                            _SetSpotLocked();
                        }
                    }
                }
            }
            else
            {
                HideWidget("_ClearRank");
                _SetSpotLocked();
                _SpotButton.gameObject.SetActive(false);
            }
        }

        private void _SetSpotUnlock()
        {
            _SetSpotEnables(false, true, false);
        }

        private void _SetSpotLocked()
        {
            _SetSpotEnables(true, false, false);
        }

        private void _SetSpotClear()
        {
            _SetSpotEnables(false, false, true);
        }

        /// <summary>
        /// Each wrapper above enables exactly one of the three icons.
        /// </summary>
        private void _SetSpotEnables(bool showLock, bool showUnlock, bool showClear)
        {
            ChangeWidgetEnable("_LockIcon", showLock);
            ChangeWidgetEnable("_UnlockIcon", showUnlock);
            ChangeWidgetEnable("_ClearIcon", showClear);
        }
    }
}
