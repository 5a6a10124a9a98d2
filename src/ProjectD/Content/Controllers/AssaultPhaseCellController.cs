/*
 * Shows one assault phase as a grid cell: its title, a lock cover, the boss and its possible
 * rewards. BindExpeditionPhaseInfo has to be called before start, because _OnStartSucceeded builds
 * the views and models from the cached phase info. Selecting an open phase with tries left opens
 * AssaultInfoPopup for that phase's battle.
 */
using UnityEngine;

using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Managers;



namespace Telreto.ProjectD.Content.Controllers
{
    public class AssaultPhaseCellController : WindowController
    {
		//
		// Public methods
		//
		public void BindExpeditionPhaseInfo(AssaultModel assaultModel, int phase)
		{
			// Must run before _OnStartSucceeded, which reads _cachedInfo and _cachedModel.
			_cachedModel						= assaultModel;
			_cachedInfo							= _cachedModel.GetAssaultPhase( phase );
		}
		
		
		//
		// Windget bindding
		//
	  	public void _BindViews()
	  	{
			UILabel tilteLabel;
			
			// If the label is missing, the method returns before the lock cover and select button
			// are set up, so the cell cannot be clicked.
			if( TryFindFirstUIView<UILabel>("_PhaseText", out tilteLabel ) == false )
				return;
				
			// The phase number is appended to the key: phase 2 reads AssaultPopup.Phase2.
			tilteLabel.text		= StringHelper.GetText("AssaultPopup.Phase" + _cachedInfo.Phase );
			
			UISprite coverSpriteImage;
			
			if( TryFindFirstUIView<UISprite>("_LockCover", out coverSpriteImage ) == false )
				return;
			
			// The cover is shown exactly when the phase is not open.
			coverSpriteImage.gameObject.SetActive(!_cachedInfo.IsOpenLevel);
			BindButtonClickEvent("_SelectButton", _OnClickedSelectButton);
		}

		private void _OnClickedSelectButton()
		{
			if( _cachedInfo.IsOpenLevel == true )
			{
				if( _cachedModel.RestCount > 0 )
				{
					BattleProto assaultBattle;
					AssaultInfoPopupController infoPopup;
					// The lookup runs first, so the popup opens only when the battle proto is
					// found.
					if( BehaviourSingleton<TableManager>.Instance.BattleTable.TryGetAssaultProto( _cachedInfo.BattleID, out assaultBattle )
						&& WindowManager.TryOpenWindow( "UI/Popups/AssaultInfoPopup", out infoPopup ) )
					{
						infoPopup.BindBattleProto( assaultBattle );
					}
				}
				else
				{
				}
			}
			else
			{
			}
		}
		
		private void _SyncViewModels()
		{
			//set char
			BattleProto assaultBattle;
			BehaviourSingleton<Telreto.ProjectD.Framework.Managers.TableManager>.Instance.BattleTable.TryGetAssaultProto( _cachedInfo.BattleID, out assaultBattle);
			
			// The battle lookup must succeed and list a boss; Find takes the first enemy marked
			// IsBoss.
			var bossInfo	= assaultBattle.Enemies.Find(m => m.IsBoss);
			var bossModel	= new OutGameCharModel( bossInfo );
			if( bossModel.TryPrepare() )
			{
				BindDocument("_BossModel", bossModel );
			}

			//  원정에서 나올 수 있는 아이템 표시
			BattleProto.RewardInfo rewardInfo			= assaultBattle.BattleReward;
			if( rewardInfo != null )
			{
				foreach( string rewardItemID in assaultBattle.RewardItems )
				{
					// Cells are added without clearing _Rewards first, so this step runs once per
					// start.
					BattleInfoRewardCellController cellController	= AddGridCell<BattleInfoRewardCellController>("_Rewards");
					cellController.BindWindowManager( WindowManager );
					cellController.SetRewardItemID(rewardItemID);
				}
			}
			
			RefreshGrid("_Rewards");
		}
		

       	
		
		//
		// Unity routines
		//
		protected override void _OnStartSucceeded()
		{
			_BindViews();
            _SyncViewModels();
		}

        
		
		
		
		//
		// Pivate fields, methods
		//
		private AssaultModel.AssaultPhaseInfo _cachedInfo;
		private AssaultModel _cachedModel;
    }
}
