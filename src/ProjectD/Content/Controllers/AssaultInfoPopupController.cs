/*
 * Shows a full-size popup for one assault battle: its title, AP cost, last description line with
 * the speaker's name and icon, enemies, rewards, remaining clear count and clear rank.
 * BindBattleProto stores the battle proto and runs four sync steps; each one returns at once when
 * no proto is set. As a restorable window, MakeWindowMeta saves the proto in a
 * BattleWindowMetaModel and BindWindowMeta feeds it back through BindBattleProto. Inventory window
 * events, subscribed from awake to destroy, refresh the auto-resolve ticket count. The play button
 * checks AP and remaining tries before handing the same proto to the team select popup.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Api;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Interfaces;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Configs;


namespace Telreto.ProjectD.Content.Controllers
{
    public class AssaultInfoPopupController : WindowController, IRestorableWindow
    {
		//
		// IRestorableWindow
		//
		protected override WindowType WindowType
		{
			get { return WindowType.FULLSIZE; }
		}
		
		public WindowMetaModel MakeWindowMeta()
		{
			// The proto is the only state saved; ApiName and ApiRequest stay empty, so a restored
			// window depends only on BattleProto.
			var batleMeta					= new BattleWindowMetaModel();
			batleMeta.Type					= GetType();
			batleMeta.ApiName				= string.Empty;
			batleMeta.ApiRequest			= null;
			batleMeta.BattleProto			= _battleProto;
			
			return batleMeta;
		}
		
		public void BindWindowMeta(WindowMetaModel meta)
		{
			// Metas of any other type are ignored, and the window stays unbound.
			if( meta is BattleWindowMetaModel )
			{
				BattleWindowMetaModel batleMeta		= meta as BattleWindowMetaModel;
				BindBattleProto( batleMeta.BattleProto );
			}
		}
		
		public void BindApiResult(object result)
		{
		}
		
		
		//
		// Private fields
		//
		private BattleProto												_battleProto;
		/// <summary>
		/// Cells are keyed by enemy CharID so a rebind can reuse them; enemies that share a CharID
		/// end up in one cell showing the last of them.
		/// </summary>
		private Dictionary<string, BattleInfoEnemyCellController>		_enemyCellDict		= new Dictionary<string, BattleInfoEnemyCellController>();
		/// <summary>
		/// Reward cells are keyed by item ID and kept across rebinds; they are only hidden or
		/// shown.
		/// </summary>
		private Dictionary<string, BattleInfoRewardCellController>		_rewardCellDict		= new Dictionary<string, BattleInfoRewardCellController>();
		
		
		//
		// Mono routines
		//
	  	protected override void _OnAwake()
	  	{
			_RegisterEvents();
		}

		protected override void _OnDestroy()
		{
			_UnregisterEvents();
		}
		
	  	protected override void _OnStartSucceeded()
	  	{
			_BindButtons();
		}
		
		
		//
		// Event handler
		//
		private void _RegisterEvents()
		{
			// Inventory window events update the remaining ticket count through
			// _OnAutoResolveTicketUpdated.
			WindowEventManager.RegisterEvent<UserInventoryWindowEvent>( _OnAutoResolveTicketUpdated );
		}
		
		private void _UnregisterEvents()
		{
			WindowEventManager.UnregisterEvent<UserInventoryWindowEvent>( _OnAutoResolveTicketUpdated );
		}
		
		
		private void _OnClickedPlayButton()
		{
            UserModel userModel			= BehaviourSingleton<Telreto.ProjectD.Content.Managers.ModelManager>.Instance.UserModel;
			PossessionModel	possession	= userModel.PossessionModel;
			// Example: Ap 10 with EntranceAP 12 gives -2, and the click is ignored; exactly enough
			// AP (0 left) passes.
			int remainAP				= possession.Ap - _battleProto.EntranceAP;
			AssaultModel assaultModel	= null;
			// GetAssaultModel must yield a model here, since the RestCount check below reads it
			// without a null check.
			userModel.GetAssaultModel( _battleProto.BattleType, _battleProto.AssaultType, out assaultModel );
			
			if( remainAP < 0 )
			{
				return;
			}
			
			// Neither this check nor the AP check shows any message; the click simply does
			// nothing.
			if( assaultModel.RestCount <= 0 )
			{
				return;
			}

			TeamSelectPopupController teamSelectPopup;
			if( WindowManager.TryOpenWindow( "UI/Popups/TeamSelectPopup", out teamSelectPopup ) )
			{
				teamSelectPopup.BindBattleProto( _battleProto );
			}
		}
		
		
		private void _OnClickedQuickBattle()
		{
		}

		
		private void _OnClickedQuickBattles()
		{
		}
		
		private void _OnFailedAutoResolve( int code, string message )
		{
			if (code == -32067)
			{
				return;
			}
		}
		
		
		private void _OnClickedRefreshPlayCount()
		{
		}
		
		
		private void _OnClickedOpenDialgue()
		{
			_SyncDialogue();
		}
		
		
		private void _OnAutoResolveTicketUpdated(UserInventoryWindowEvent e)
		{
			int cashRelatedItemCount				= 0;
			
			// The event argument is not read, which lets _SyncClearModelInfo call this with null;
			// the label shows how many autoresolve_001_01 items the user holds.
			BehaviourSingleton<Telreto.ProjectD.Content.Managers.ModelManager>.Instance.UserModel.TryGetItemCount( "autoresolve_001_01", out cashRelatedItemCount);
			SetLabel( "_RemainTickets", cashRelatedItemCount.ToString() );
		}
        
		
		
		//
		// Binders
		//
		private	void _BindButtons()
		{
			BindButtonClickEvent("_Play",					_OnClickedPlayButton);
			BindButtonClickEvent("_RefreshPlayCount",		_OnClickedRefreshPlayCount);
			BindButtonClickEvent("_QuickOnce",				_OnClickedQuickBattle);
			BindButtonClickEvent("_QuickSeveral",			_OnClickedQuickBattles);
			BindButtonClickEvent("_OpenDialogue",			_OnClickedOpenDialgue);
		}
		
		
		public void BindBattleProto(BattleProto battleProto)
		{
			// The proto is stored before the sync steps, since each of them reads _battleProto.
			_battleProto						= battleProto;
			
			_SyncDescription();
			_SyncDialogue();
			_SyncBattleInfoView();
			_SyncClearModelInfo();
		}
		
		private void _SyncDescription()
		{
			if( _battleProto == null )
				return;
			if( _battleProto.GetBattleDescription() == null )
				return;
			
			//마지막에 맵에 대한 설명이 위치지만, 로직이 언어별 차이가 생길 수 있으므로, 이쪽에서 로직을 확실히 명시해준다.
			int descriptionCount				= _battleProto.GetBattleDescription().Length;
			// An empty description array passes the null check and gives index -1 here, which the
			// array access rejects.
			int descriptionVisibleIdx		= descriptionCount - 1;
			TextProto descirptionTp				= _battleProto.GetBattleDescription()[descriptionVisibleIdx];
			SetLabel("_DescriptionText", descirptionTp.LocaleText );

            TableManager tableManager           		= BehaviourSingleton<Telreto.ProjectD.Framework.Managers.TableManager>.Instance;
			CharacterTable characterTable				= tableManager.CharacterTable;
			CharacterProto characterProto       		= null;
			// The entry's TextID is also used as a character ID; a match supplies the speaker's
			// name and icon.
			characterTable.TryGetCharacterProto( descirptionTp.TextID, out characterProto);
			
			string characterName						= string.Empty;
			string characterIconFilePath				= string.Empty;
			
			if( characterProto != null )
			{
				characterName					= characterProto.CharacterName;
				characterIconFilePath			= characterProto.ExteriorProto.IconFilePath;
			}
			else	//Describer 케이스
			{
				// With no matching character, the speaker is shown with the describer text and a
				// fixed face icon.
				TextTable textTable				= tableManager.TextTable;
                textTable.TryGetText("DialoguePopup.Describer", out characterName );
				characterIconFilePath			= "UI/Icons/Faces/face_describer_001";				
			}
				
			UI2DSprite characterIconWidget;
			// Each early return below also skips everything after it. Without the icon widget, for
			// example, the name label, dialogue button and map background are all left as they
			// were.
			if( TryFindFirstUIView<UI2DSprite>("_CharIcon", out characterIconWidget ) == false )
				return;
			
			SetLabel( "_CharName", characterName );
			
			Sprite characterIcon;
			if( BehaviourSingleton<ResourceManager>.Instance.TryLoadSprite(characterIconFilePath, out characterIcon ) == false )
				return;
			
			characterIconWidget.sprite2D = characterIcon;
			
			
			UIButton readDialogueButton	= null;
			if( TryFindFirstUIView<UIButton>("_OpenDialogue", out readDialogueButton ) == false )
				return;

			readDialogueButton.gameObject.SetActive( true );
			
			// The dialogue button stays visible only when there are two or more description
			// entries.
			int dialogCount			= _battleProto.GetBattleDescription().Length;
			
			//대사 보기가 필요한지..
			if( dialogCount < 2 )
				readDialogueButton.gameObject.SetActive( false );

			UI2DSprite mapBGIcon;
			Sprite mapBGSprite;
			// WorldMapIndex indexes AppConfig.BattleBG directly, so it must be within that array.
			if( TryFindFirstUIView<UI2DSprite>("_MapBG", out mapBGIcon ) &&
				BehaviourSingleton<ResourceManager>.Instance.TryLoadSprite(StaticSingleton<AppConfig>.Instance.BattleBG[_battleProto.WorldMapIndex], out mapBGSprite ) == true )
			{
				mapBGIcon.sprite2D			= mapBGSprite;
			}
		}
		
		private void _SyncDialogue()
		{
			if( _battleProto == null )
				return;
			
			WorldSpotTextProto wsTextProto;
			TableManager tableManager			= BehaviourSingleton<Telreto.ProjectD.Framework.Managers.TableManager>.Instance;
			TextTable textTable					= tableManager.TextTable;
			
			if( textTable.TryGetWorldSpotText( _battleProto.WorldMapIndex, _battleProto.SpotIndex, out wsTextProto ) == false )
				return;
			
			if( wsTextProto.Description == null || wsTextProto.Description.Length == 0 )
				return;
		}
		
		private void _SyncBattleInfoView()
		{
			if( _battleProto == null )
				return;
			
			SetLabel( "_Title", _battleProto.GetBattleTitle() );
			SetLabel( "_EntranceAP", StringHelper.GetText("BattleInfo.RequireAP", new object[]{ _battleProto.EntranceAP } ) );
			
			UIGrid enemyGrid				= null;
			// Without the enemy grid the method returns before the reward section, so rewards are
			// left as they were.
			if( TryFindFirstUIView<UIGrid>("_Enemies", out enemyGrid ) == false )
				return;
			
			ClearGridCell("_Enemies");
			// Cleared together with the grid, so the dictionary refers only to cells created after
			// this point.
			_enemyCellDict.Clear();

			foreach( BattleProto.EnemyInfo enemyInfo in _battleProto.Enemies )
			{
				// Bosses are not put in the grid. Each boss that prepares is bound to _BossModel,
				// so with several bosses the last one wins.
				if( enemyInfo.IsBoss == true )
				{
					var bossModel				= new BattleTypeCharModel( enemyInfo );
					bossModel.SetBattleProto( _battleProto );
					if( bossModel.TryPrepare() == true )
					{
						BindDocument("_BossModel", bossModel );
					}
				}
				else
				{
					//생성해 둔 쎌이 있는지 확인
					BattleInfoEnemyCellController characterCellController;
					
					if( _enemyCellDict.TryGetValue( enemyInfo.CharID, out characterCellController ) == false )
					{
						characterCellController						= AddGridCell<BattleInfoEnemyCellController>("_Enemies");
						characterCellController.BindWindowManager( WindowManager );
						_enemyCellDict.Add(enemyInfo.CharID, characterCellController);
					}
					
					characterCellController.gameObject.transform.parent = enemyGrid.gameObject.transform;
					characterCellController.SetEnemyInfo( enemyInfo, _battleProto );
				}
			}
			
			RefreshGrid("_Enemies");
			
			//모두 숨기기
			foreach( BattleInfoRewardCellController cellController in _rewardCellDict.Values )
			{
				// Hiding every cached cell first means reward cells not in the current proto stay
				// hidden, while the cells stay available for reuse.
				cellController.gameObject.SetActive( false );
			}
			
            BattleProto.RewardInfo rewardInfo			= _battleProto.BattleReward;
			// Rewards are listed only when BattleReward is set, although the item IDs come from
			// RewardItems.
			if( rewardInfo != null )
			{
				foreach( string rewardItemID in _battleProto.RewardItems )
				{
					BattleInfoRewardCellController cellController;
					
					if( _rewardCellDict.TryGetValue(rewardItemID, out cellController) == false )
					{
						cellController			= AddTableCell<BattleInfoRewardCellController>("_Rewards");
						cellController.BindWindowManager( WindowManager );
						_rewardCellDict.Add(rewardItemID, cellController);
					}
					
					cellController.gameObject.SetActive( true );
					
					cellController.SetRewardItemID(rewardItemID);
				}
			}
			
			RefreshTable("_Rewards");
		}
		
		private void _SyncClearModelInfo()
		{
			if( _battleProto == null )
				return;
			
            UserModel userModel			= BehaviourSingleton<Telreto.ProjectD.Content.Managers.ModelManager>.Instance.UserModel;
			AssaultModel assaultModel	= null;
			userModel.GetAssaultModel( _battleProto.BattleType, _battleProto.AssaultType, out assaultModel );
			// The clear rank comes from the phase matching this battle's AssaultPhase; the counts
			// come from the assault as a whole.
			AssaultModel.AssaultPhaseInfo info		= assaultModel.GetAssaultPhase( _battleProto.AssaultPhase );
			
			int battleRank						= info.ClearRank;
			int maxBattleCount					= assaultModel.MaxClearCount;
			// Example: MaxClearCount 5 and ClearCount 3 give 2, shown together with 5, and the
			// quick-battle labels show 2 as well. Only a value of exactly zero shows the refresh
			// button.
			int remainBattleCount				= maxBattleCount - assaultModel.ClearCount;
			
			ShowWidget("_RemainHardBattles");
			SetLabel("_RemainBattleCount", StringHelper.GetText("BattleInfo.RemainBattleCount", new object[]{remainBattleCount, maxBattleCount}));
			
			//남아있는 횟수가 없다면 초기화할 수 있는 버튼 표시
			if (remainBattleCount == 0)
			{
				ShowWidget("_RefreshPlayCount");
			}
			else
			{
				HideWidget("_RefreshPlayCount");
			}
			
			UILabel times;
			if (TryFindFirstUIView<UILabel>("_QuickBattle", "SeveralTime", out times))
			{
				times.text				= StringHelper.GetText("BattleInfo.QuickBattleTimes", new object[]{remainBattleCount});
			}

			UILabel prices;
			if (TryFindFirstUIView<UILabel>("_QuickBattle", "SeveralPrice", out prices) == true )
			{
				prices.text				= string.Format("{0}", remainBattleCount);
			}
			
			
			//판단 결과
			if( battleRank != 0 )
			{
				ShowWidget("_BattleClear");
				UISprite star;
				if( TryFindFirstUIView<UISprite>("_ClearRank", out star ) == true )
				{
					// The star sprite is widened to rank times its atlas width; rank 3 with a
					// 40-pixel sprite gives 120.
					int width				= star.GetAtlasSprite().width;
					star.width				= battleRank * width;
				}
			}
			else
			{
				HideWidget("_BattleClear");
			}
			
			// Refreshes the ticket label on every rebind, not only when an inventory event
			// arrives.
			_OnAutoResolveTicketUpdated(null);
		}
    }
}
