/*
 * Shows the details of one battle spot in a full-size popup and lets the player start it.
 * BindBattleProto stores the BattleProto and then syncs, in order, the last description line with
 * its speaker, the spot dialogue lookup, the title with enemies and up to three rewards, and the
 * clear rank with remaining plays. Enemy and reward cells are cached by character ID and item ID
 * across binds, and they are hidden on close rather than removed. While enabled, the window
 * resyncs the clear info when either campaign session key changes. The play button opens team
 * selection only when AP and hard-mode clears allow.
 */
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Framework.Api;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Interfaces;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Types;
using Spine;
using System.Collections.Generic;
using UnityEngine;

namespace Telreto.ProjectD.Content.Controllers
{
	public class BattleInfoPopupController : WindowController, IRestorableWindow
	{
		private BattleProto								_battleProto;
		private BattleInfoEnemyCellController			_bossCellCtrl;
		/// <summary>
		/// Keyed by CharID, so enemies that share a character reuse one cell; the dictionary is
		/// emptied each time the enemy grid is rebuilt.
		/// </summary>
		private Dictionary<string, BattleInfoEnemyCellController>		_enemyCellDict		= new Dictionary<string, BattleInfoEnemyCellController>();
		/// <summary>
		/// Keyed by item ID and kept across binds; cached cells that the current battle does not
		/// use stay inactive.
		/// </summary>
		private Dictionary<string, BattleInfoRewardCellController>	_rewardCellDict		= new Dictionary<string, BattleInfoRewardCellController>();
		protected override WindowType WindowType { get { return WindowType.FULLSIZE; } }

		public WindowMetaModel MakeWindowMeta()
		{
			BattleWindowMetaModel	model = new BattleWindowMetaModel();

			model.Type			= GetType();
			model.ApiName		= string.Empty;
			model.ApiRequest	= null;
			// The restore meta carries the bound proto, so a restored window rebinds the same
			// battle.
			model.BattleProto	= _battleProto;

			return model;
		}

		public void BindWindowMeta(WindowMetaModel meta)
		{
			// If you have arguments to bind, add your properties into this condition bracket.
			if (meta is BattleWindowMetaModel)
			{
				BattleWindowMetaModel	model = meta as BattleWindowMetaModel;

				BindBattleProto(model.BattleProto);
			}
		}

		public void BindApiResult(object result)
		{
			// drop
		}

		protected override void _OnAwake()
		{
			// The inventory event stays registered from awake until destroy, while the campaign
			// session callback is only active between enable and disable.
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

		protected override void _OnEnable()
		{
			ApiManager.RegisterToSession(SessionType.OutGame, _OnCampaignModelChanged, "normal_campaign", "hard_campaign");
		}

		protected override void _OnDisable()
		{
			ApiManager.UnregisterFromSession(_OnCampaignModelChanged);
		}

		private void _RegisterEvents()
		{
			WindowEventManager.RegisterEvent<UserInventoryWindowEvent>(_OnAutoResolveTicketUpdated);
		}

		private void _UnregisterEvents()
		{
			WindowEventManager.UnregisterEvent<UserInventoryWindowEvent>(_OnAutoResolveTicketUpdated);
		}

		private void _OnClickedPlayButton()
		{
			UserModel		userModel		= BehaviourSingleton<ModelManager>.Instance.UserModel;
			PossessionModel	possessionModel	= userModel.PossessionModel;
			// For example, 5 AP against an entrance cost of 8 gives -3 and the click does nothing,
			// while exactly enough AP gives 0 and play continues.
			int				remainAP		= possessionModel.Ap - _battleProto.EntranceAP;

			if (remainAP < 0)
			{
				return;
			}

			BattleType	type		= _battleProto.BattleType;

			if (type == BattleType.HARD)
			{
				CampaignModel			hardCampaign	= userModel.GetCampaignModel(type);
				// When GetClearInfo returns null the check below is skipped and play continues.
				// With MaxClearCount 3 and ClearCount 3 the difference is 0, so the click stops.
				CampaignModel.ClearInfo	clearInfo		= hardCampaign.GetClearInfo(_battleProto.WorldMapIndex, _battleProto.SpotIndex);

				// A hard spot is played only while it has clears left.
				if (clearInfo != null && clearInfo.MaxClearCount - clearInfo.ClearCount <= 0)
				{
					return;
				}
			}

			TeamSelectPopupController	teamSelectPopup;
			if (WindowManager.TryOpenWindow("UI/Popups/TeamSelectPopup", out teamSelectPopup))
			{
				teamSelectPopup.BindBattleProto(_battleProto);
			}
		}

		private void _OnClickedQuickBattle()
		{
			// drop
		}

		private void _OnClickedQuickBattles()
		{
			// drop
		}

		private void _OnFailedAutoResolve(int code, string message)
		{
			// drop
		}

		private void _OnClickedRefreshPlayCount()
		{
		}

		public override void CloseWindow()
		{
			// Cells are only deactivated, so both dictionaries keep them for reuse if the window
			// is bound again.
			foreach (BattleInfoEnemyCellController cell in _enemyCellDict.Values)
			{
				cell.gameObject.SetActive(false);
			}

			foreach (BattleInfoRewardCellController cell in _rewardCellDict.Values)
			{
				cell.gameObject.SetActive(false);
			}

			base.CloseWindow();
		}

		private void _OnClickedOpenDialgue()
		{
			_SyncDialogue(false);
		}

		private void _OnAutoResolveTicketUpdated(UserInventoryWindowEvent e)
		{
			// drop
		}

		private void _OnCampaignModelChanged(Dictionary<string, object> previous, Dictionary<string, object> changed)
		{
			_SyncClearModelInfo();
		}

		private void _BindButtons()
		{
			BindButtonClickEvent("_Play", _OnClickedPlayButton);
			BindButtonClickEvent("_RefreshPlayCount", _OnClickedRefreshPlayCount);
			BindButtonClickEvent("_OpenDialogue", _OnClickedOpenDialgue);
		}

		public void BindBattleProto(BattleProto battleProto)
		{
			_battleProto	= battleProto;
			_SyncDescription();
			_SyncDialogue(true);
			_SyncBattleInfoView();
			_SyncClearModelInfo();
		}

		private void _SyncDescription()
		{
			if (_battleProto == null)
			{
				return;
			}

			if (_battleProto.GetBattleDescription() == null)
			{
				return;
			}

			int					index		= _battleProto.GetBattleDescription().Length - 1;
			TextProto			textProto	= _battleProto.GetBattleDescription()[index];

			SetLabel("_DescriptionText", textProto.LocaleText);

			CharacterTable	characterTable	= BehaviourSingleton<TableManager>.Instance.CharacterTable;
			CharacterProto	character		= null;
			// TextID is used as the character lookup key. When no character matches, the speaker
			// falls back to the describer text and the fixed face icon below.
			characterTable.TryGetCharacterProto(textProto.TextID, out character);

			string	charName	= string.Empty;
			string	iconPath	= string.Empty;

			if (character != null)
			{
				charName	= character.CharacterName;
				iconPath	= character.ExteriorProto.IconFilePath;
			}
			else
			{
				TextTable	textTable	= BehaviourSingleton<TableManager>.Instance.TextTable;
				textTable.TryGetText("DialoguePopup.Describer", out charName);
				iconPath	= "UI/Icons/Faces/face_describer_001";
			}

			UI2DSprite	charIcon;

			// A missing icon view stops the method here, before the name label and the dialogue
			// button are set. A missing sprite below likewise stops it before the button is
			// touched.
			if (!this.TryFindFirstUIView("_CharIcon", out charIcon))
			{
				return;
			}

			SetLabel("_CharName", charName);

			Sprite	faceSprite;

			if (!BehaviourSingleton<ResourceManager>.Instance.TryLoadSprite(iconPath, out faceSprite))
			{
				return;
			}

			charIcon.sprite2D	= faceSprite;

			UIButton	button	= null;

			if (!this.TryFindFirstUIView("_OpenDialogue", out button))
			{
				return;
			}

			button.gameObject.SetActive(true);

			// 대화가 하나 밖에 없는 경우, 더듬이 비활성화
			int dialogueCount = _battleProto.GetBattleDescription().Length;

			// A description with 0 or 1 lines hides the button, and 2 or more lines leave it
			// shown.
			if (dialogueCount < 2)
			{
				button.gameObject.SetActive(false);
			}
		}

		private void _SyncDialogue(bool checkViewed)
		{
			if (_battleProto == null)
			{
				return;
			}

			WorldSpotTextProto		worldSpotTextProto;
			TextTable				textTable		= BehaviourSingleton<TableManager>.Instance.TextTable;

			if (!textTable.TryGetWorldSpotText(_battleProto.WorldMapIndex, _battleProto.SpotIndex, out worldSpotTextProto))
			{
				return;
			}

			if (worldSpotTextProto.Description == null || worldSpotTextProto.Description.Length == 0)
			{
				return;
			}
		}

		private void _SyncBattleInfoView()
		{
			if (_battleProto == null)
			{
				return;
			}

			SetLabel("_Title", _battleProto.GetBattleTitle());
			SetLabel("_WorldMapName", _battleProto.WorldMapName);
			SetLabel("_EntranceAP", StringHelper.GetText("BattleInfo.RequireAP", _battleProto.EntranceAP));
			Set2DSprite("_MapBG", _battleProto.WorldMapBgSpritePath);

			UIGrid	enemiesGrid;

			// Without the enemy grid view, the method returns before clearing enemies or touching
			// the reward cells.
			if (!this.TryFindFirstUIView("_Enemies", out enemiesGrid))
			{
				return;
			}

			ClearGridCell("_Enemies");
			_enemyCellDict.Clear();

			// decide battle enemy models
			foreach (BattleProto.EnemyInfo enemy in _battleProto.Enemies)
			{
				// Typical enemies go to the boss slot through _SyncBattleBossModel and never get a
				// grid cell.
				if (enemy.IsTypical)
				{
					_SyncBattleBossModel(enemy);
				}
				else
				{
					BattleInfoEnemyCellController	enemyCellCtrl;

					if (!_enemyCellDict.TryGetValue(enemy.CharID, out enemyCellCtrl))
					{
						enemyCellCtrl = AddGridCell<BattleInfoEnemyCellController>("_Enemies");
						enemyCellCtrl.BindWindowManager(WindowManager);
					
						_enemyCellDict.Add(enemy.CharID, enemyCellCtrl);
					}

					enemyCellCtrl.gameObject.transform.parent = enemiesGrid.gameObject.transform;

					// A later enemy with the same CharID rebinds this same cell, so only the last
					// such enemy's info is shown.
					enemyCellCtrl.SetEnemyInfo(enemy, _battleProto);
				}
			}

			RefreshGrid("_Enemies");

			// All cached reward cells are hidden first, and the loop below shows again only the
			// ones this battle lists.
			foreach (BattleInfoRewardCellController rewardCellCtrl in _rewardCellDict.Values)
			{
				rewardCellCtrl.gameObject.SetActive(false);
			}

			BattleProto.RewardInfo	rewardProto	= _battleProto.BattleReward;

			if (rewardProto != null)
			{
				List<string> basicItemIdList	= StaticSingleton<AppConfig>.Instance.BasicRewardItems;
				int	rewardCount	= 0;

				foreach (string itemId in _battleProto.RewardItems)
				{
					// display only three reward
					if (rewardCount >= 3)
					{
						break;
					}

					// Basic items are skipped without being counted. For example, with items [X,
					// A, B, C, D] where X is basic, the cells show A, B and C.
					if (basicItemIdList.Contains(itemId))
					{
						continue;
					}

					BattleInfoRewardCellController	rewardCellCtrl;

					if (!_rewardCellDict.TryGetValue(itemId, out rewardCellCtrl))
					{
						rewardCellCtrl = AddTableCell<BattleInfoRewardCellController>("_Rewards");
						rewardCellCtrl.BindWindowManager(WindowManager);

						_rewardCellDict.Add(itemId, rewardCellCtrl);
					}

					rewardCellCtrl.gameObject.SetActive(true);

					rewardCellCtrl.SetRewardItemID(itemId);

					rewardCount++;
				}
			}
			
			// RefreshTable runs whether or not any reward cell was shown.
			RefreshTable("_Rewards");
		}

		private void _SyncBattleBossModel(BattleProto.EnemyInfo bossInfo)
		{
			BattleTypeCharModel		bossModel	= new BattleTypeCharModel(bossInfo);
			bossModel.SetBattleProto(_battleProto);

			// If preparation fails, the boss document, boss cell and animation all keep whatever
			// an earlier bind set.
			if (!bossModel.TryPrepare())
			{
				return;
			}

			BindDocument("_BossModel", bossModel);

			UIView	bossButtonView;

			// The boss cell component is added to the button view once and reused on later binds.
			if (_bossCellCtrl == null && this.TryFindFirstUIView("_BossButton", out bossButtonView))
			{
				_bossCellCtrl = bossButtonView.gameObject.AddComponent<BattleInfoEnemyCellController>();
				_bossCellCtrl.BindWindowManager(WindowManager);
			}

			_bossCellCtrl.SetEnemyInfo(bossInfo, _battleProto);

			// Animation 적용
			UIView	bodyView;

			if (!this.TryFindFirstUIView("_BossModel", "Body", out bodyView))
			{
				return;
			}

			SkeletonAnimation	skeletonAnim	= bodyView.gameObject.GetComponent<SkeletonAnimation>();
			string	animationName		= _battleProto.BattleInfoBossAnimationName;
			// FindAnimation returns null for a name the skeleton lacks, and the current animation
			// is then left playing. Otherwise track 0 loops the named clip.
			Spine.Animation	animation	= skeletonAnim.state.Data.skeletonData.FindAnimation(animationName);

			if (animation != null)
			{
				skeletonAnim.state.SetAnimation(0, animationName, true);
			}
		}

		private void _SyncClearModelInfo()
		{
			if (_battleProto == null)
			{
				return;
			}

			BattleType		battleType	= _battleProto.BattleType;

			// Parallel expeditions hide the hard counter and skip the clear rank and spot handling
			// entirely.
			if (battleType == BattleType.PARALLEL_EXPEDITION)
			{
				HideWidget("_RemainHardBattles");
				return;
			}

			int				worldMapId	= _battleProto.WorldMapIndex;
			int				spotId		= _battleProto.SpotIndex;

			int				clearRank		= 0;
			int				remainPlayCount	= 0;
			int				maxPlayCount	= 0;

			CampaignModel			campaignModel	= BehaviourSingleton<ModelManager>.Instance.UserModel.GetCampaignModel(battleType);
			CampaignModel.ClearInfo	clearInfo		= campaignModel.GetClearInfo(worldMapId, spotId);

			// A null clear info counts as rank 0 with 0 of 0 plays, which for HARD shows the
			// refresh button.
			if (clearInfo == null)
			{
				clearRank		= 0;
				remainPlayCount	= 0;
				maxPlayCount	= 0;
			}
			else
			{
				clearRank		= clearInfo.Rank;
				remainPlayCount	= clearInfo.MaxClearCount - clearInfo.ClearCount;
				maxPlayCount	= clearInfo.MaxClearCount;
			}

			if (battleType == BattleType.CHALLENGE)
			{
				HideWidget("_RemainHardBattles");
				remainPlayCount = 10;
			}
			else if (battleType == BattleType.HARD)
			{
				ShowWidget("_RemainHardBattles");
				SetLabel("_RemainBattleCount", StringHelper.GetText("BattleInfo.RemainBattleCount", remainPlayCount, maxPlayCount));

				// For example, MaxClearCount 3 with ClearCount 3 gives 0 and shows the refresh
				// button, while ClearCount 1 gives 2 and hides it.
				if (remainPlayCount == 0)
				{
					ShowWidget("_RefreshPlayCount");
				}
				else
				{
					HideWidget("_RefreshPlayCount");
				}
			}

			WorldMapProto.SpotInfo	spotInfo;

			if (BehaviourSingleton<TableManager>.Instance.WorldMapTable.TryGetSpotInfo(worldMapId, spotId, out spotInfo))
			{
				if (spotInfo.SpotType == SpotType.NONE)
				{
					HideWidget("_BattleClear");
				}
				else if (spotInfo.SpotType == SpotType.DUNGEON)
				{
					ShowWidget("_BattleClear");

					UISprite	clearRankSprite;

					// success binding,
					if (this.TryFindFirstUIView("_ClearRank", out clearRankSprite))
					{
						// The rank bar is one atlas sprite width per rank. For example, a 20-pixel
						// sprite at rank 3 gives width 60, and rank 0 gives width 0.
						int	oneRankBarWidth	= clearRankSprite.GetAtlasSprite().width;
						clearRankSprite.width		= clearRank * oneRankBarWidth;
					}
				}
			}

			_OnAutoResolveTicketUpdated(null);
		}
	}
}
