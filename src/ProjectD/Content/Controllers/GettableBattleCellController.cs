/*
 * Shows one battle the player can go to, identified by a battle ID. Binding the ID reads the
 * battle's proto and world-map spot from the tables, then sets the titles and the icon. It also
 * decides whether the move button is enabled and shows or hides the battle-type badge. Clicking
 * the button looks the proto up again and routes to the campaign handler for NORMAL and HARD, or
 * to the assault handler for RUINS and COLONY. The only state kept between calls is _battleID.
 */
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.States;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Models;
using UnityEngine;

namespace Telreto.ProjectD.Content.Controllers
{
    public class GettableBattleCellController : WindowController
	{
        /// <summary>
        /// Until BindGettableBattleID is called, the empty ID fails the table lookups, so the view
        /// and the click handler do nothing.
        /// </summary>
        private string _battleID = string.Empty;

        public void BindGettableBattleID(string battleID)
        {
            // The view is refreshed immediately, so binding a new ID redraws the cell straight
            // away.
            _battleID = battleID;
            _RefreshView();
        }

        protected override void _OnStartSucceeded()
        {
            BindButtonClickEvent("_MoveBattle", _OnClickedMoveToBattle);
        }

        private void _RefreshView()
        {
            BattleProto battleProto;
            BattleTable battleTable = BehaviourSingleton<TableManager>.Instance.BattleTable;
            // An unknown ID, or a proto whose world map and spot have no spot info, returns before
            // any label, icon or button is touched. The cell then keeps whatever it showed before.
            if(!battleTable.TryGetProto(_battleID, out battleProto))
                return;

            WorldMapProto.SpotInfo spotInfo;
            WorldMapTable worldMapTable = BehaviourSingleton<TableManager>.Instance.WorldMapTable;
            if (!worldMapTable.TryGetSpotInfo(battleProto.WorldMapIndex, battleProto.SpotIndex, out spotInfo))
                return;

            TextTable textTable = BehaviourSingleton<TableManager>.Instance.TextTable;
            UserModel userModel = BehaviourSingleton<ModelManager>.Instance.UserModel;
            // A null campaign selects the assault branch below. Only RUINS and COLONY can open
            // there, so any other type without a campaign stays closed.
            CampaignModel campaign = userModel.GetCampaignModel(battleProto.BattleType);
            string worldMapTitle = string.Empty;
            
            int worldMapIndex = battleProto.WorldMapIndex;
            int spotIndex = battleProto.SpotIndex;

            SetLabel("_BattleTitle", battleProto.GetBattleTitle());
            // If no title text exists for the world map, the previous _WorldMapTitle text stays.
            if (textTable.TryGetWorldMapTitle(worldMapIndex, out worldMapTitle))
            {
                SetLabel("_WorldMapTitle", worldMapTitle);
            }
            
            UI2DSprite iconSprite;
            if (TryFindFirstUIView("_BattleIcon", out iconSprite))
            {
                Sprite sprite;
                string spriteFilePath = spotInfo.DungeonIconFilePath(battleProto.BattleType);
                // The icon path depends on the battle type as well as the spot. If the sprite
                // fails to load, the old sprite is kept.
                if (BehaviourSingleton<ResourceManager>.Instance.TryLoadSprite(spriteFilePath, out sprite))
                {
                    iconSprite.sprite2D = sprite;
                }
            }

            bool isOpen = false;
            if (campaign != null)
            {
                // A campaign battle opens when its map and spot are unlocked. A HARD battle also
                // needs hard mode unlocked on the adventurer.
                isOpen = campaign.IsUnlocked(worldMapIndex, spotIndex);
                if (battleProto.BattleType == BattleType.HARD && !userModel.AdventurerModel.HardModeUnlocked)
                    isOpen = false;
            }
            else
            {
                if (battleProto.BattleType == BattleType.RUINS || battleProto.BattleType == BattleType.COLONY)
                {
                    AssaultModel assaultModel;
                    userModel.GetAssaultModel(battleProto.AssaultType, out assaultModel);
                    // An assault battle opens only on its open day while the clear count is below
                    // the maximum. For example, 2 of 3 clears is open and 3 of 3 is closed.
                    isOpen = assaultModel.IsOpenDay && assaultModel.ClearCount < assaultModel.MaxClearCount;
                }
            }
            
            SetButtonEnabled("_MoveBattle", isOpen, true);

            switch (battleProto.BattleType)
            {
                case BattleType.NORMAL:
                    HideWidget("_BattleTypeIcon");
                    break;
                case BattleType.HARD:
                case BattleType.RUINS:
                case BattleType.COLONY:
                    ShowWidget("_BattleTypeIcon");
                    
                    // The localization key uses the enum name, for example "BattleType.HARD".
                    // Battle types not listed leave the badge as it was.
                    string battleTypeKey = string.Format("BattleType.{0}", battleProto.BattleType);
                    SetLabel("_BattleTypeName", StringHelper.GetText(battleTypeKey));
                    
                    break;
            }
         }

        private void _OnClickedMoveToBattle()
        {
            BattleProto battleProto;
            BattleTable battleTable = BehaviourSingleton<TableManager>.Instance.BattleTable;
            if (!battleTable.TryGetProto(_battleID, out battleProto))
                return;

            // The proto is read again on each click rather than cached, so the click always
            // follows the currently bound ID.
            switch (battleProto.BattleType)
            {
                case BattleType.NORMAL:
                case BattleType.HARD:
                    _OpenCampaignPopUp(battleProto);
                    break;
                case BattleType.RUINS:
                case BattleType.COLONY:
                    _OpenAssaultPopUp(battleProto);
                    break;
            }
        }
        
        private void _OpenCampaignPopUp(BattleProto battleProto)
        {
            
        }

        private void  _OpenAssaultPopUp(BattleProto battleProto)
        {

        }
	}
}
