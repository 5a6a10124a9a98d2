/*
 * Runs the lobby window: it shows coin and cash totals from the shared RunnerOutGameInfo
 * singleton, lists the runners as a horizontally scrolling grid of cells, and lets the player put
 * the centered runner in the front, mid or tail slot. _OnStartSucceeded first binds the buttons,
 * which also stores the slot button references. It then finds the slot labels and scroll view, and
 * builds the runner list last, because that step ends in _OnChangeSelectRunner, which repaints
 * those buttons and labels. _selectCellIndex is the shared state: dragging recomputes it each
 * frame, and the slot, purchase and rental actions all act on the model at that index. Slot
 * assignments are stored in RunnerOutGameInfo, and _RefreshRunnerPosition copies them back onto
 * each model.
 */
using Telreto.ProjectD.Content.Controllers;
using Telreto.ProjectD.Content.Infos;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Content.Supervisor;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Controllers;
using System.Collections.Generic;
using UnityEngine;

namespace Telreto.ProjectD.Content.Controllers
{
	public class RunOutGameController : WindowController
	{
		/// <summary>
		/// _BindRunners fills _runnerCells and _runnerModels in the same order, so one index
		/// addresses both a runner's cell and its model.
		/// </summary>
		private List<OutGameRunnerCellController> _runnerCells = new List<OutGameRunnerCellController>();
		/// <summary>
		/// Starts at the cell of the front runner when the list is built, and is then moved by
		/// dragging; if no runner matches the front ID, the value it already had is kept.
		/// </summary>
		private int _selectCellIndex;
		private OutGameRunnerModel _curSelectedRunnerModel;
		private List<OutGameRunnerModel> _runnerModels = new List<OutGameRunnerModel>();
		private bool _isDraging;
		/// <summary>
		/// Pixel width of one grid cell, used to turn the panel's clip offset into a cell index.
		/// </summary>
		private int _cellWidth = 250;
		private UIPanel _runnerView;
		private UILabel _frontLabel;
		private UILabel _midLabel;
		private UILabel _tailLabel;
		private UIButton _frontButton;
		private UIButton _midButton;
		private UIButton _tailButton;
		/// <summary>
		/// Counts logo presses that each come less than _logoPressInterval seconds after the
		/// previous one.
		/// </summary>
		private int _logoPressCount;
		private float _lastLogoPressed;
		private float _logoPressInterval = 1f;
		/// <summary>
		/// Lets the first selection, made while the list is built, skip the slide sound.
		/// </summary>
		private bool _isFirstChanged = true;

		protected override void _OnStartSucceeded()
		{
			RunnerOutGameInfo instance = BehaviourSingleton<RunnerOutGameInfo>.Instance;

			SetLabel("_CoinLabel", instance.GameMoney.ToString());
			SetLabel("_CashLabel", instance.GameCash.ToString());

			// Keeps the coin and cash labels current when possessions change outside this window.
			instance.SetChangedPossession(_OnPossessionChanged);

			_BindButtons();
			_BindRunnerView();
			_BindRunners();
		}

		protected override void _OnDestroy()
		{
			// Walks the model list last returned by GetAllOutGameRunners.
			foreach (OutGameRunnerModel runnerModel in _runnerModels)
			{
				runnerModel.ClearViewGroupDict();
			}
		}

		private void _OnPossessionChanged()
		{
			RunnerOutGameInfo instance = BehaviourSingleton<RunnerOutGameInfo>.Instance;

			SetLabel("_CoinLabel", instance.GameMoney.ToString());
			SetLabel("_CashLabel", instance.GameCash.ToString());
		}

		private void _BindRunnerView()
		{
			// These labels are recolored by _RefreashPositionButton to mark the selected runner's
			// slot.
			if (!TryFindFirstUIView<UILabel>("Text", "RunOutGame.FrontPosition", out _frontLabel))
			{
			}

			if (!TryFindFirstUIView<UILabel>("Text", "RunOutGame.MidPosition", out _midLabel))
			{
			}

			if (!TryFindFirstUIView<UILabel>("Text", "RunOutGame.TailPosition", out _tailLabel))
			{
			}

			// Without the panel, the drag handlers are never hooked, so dragging cannot change the
			// selection.
			if (!TryFindFirstUIView<UIPanel>("_RunnerView", out _runnerView))
			{
				return;
			}

			UIScrollView scrollView = _runnerView.GetComponent<UIScrollView>();

			// Drag start only raises a flag that Update polls, and onStoppedMoving fires once
			// movement ends, which is when the view snaps to the selected cell.
			scrollView.onDragStarted += _OnDragStart;
			scrollView.onStoppedMoving += _OnDragEnd;
		}

		private void _BindRunners()
		{
			_runnerCells.Clear();

			RunnerOutGameInfo info = BehaviourSingleton<RunnerOutGameInfo>.Instance;

			_runnerModels = info.GetAllOutGameRunners();

			// Example: a locked runner with SortOrder 1 sorts after an unlocked runner with
			// SortOrder 5, because the unlock test decides before SortOrder is compared.
			_runnerModels.Sort(delegate(OutGameRunnerModel l, OutGameRunnerModel r)
			{
				// 언락 여부
				if (l.IsUnlock && r.IsUnlock == false)
				{
					return -1;
				}
				else if (l.IsUnlock == false && r.IsUnlock)
				{
					return 1;
				}

				// 정렬 순서
				return l.SortOrder.CompareTo(r.SortOrder);
			});

			// Cells are rebuilt from scratch, so calling this again does not duplicate entries.
			ClearGridCell("_Runners");

			int index = 0;

			foreach (OutGameRunnerModel model in _runnerModels)
			{
				OutGameRunnerCellController cell = AddGridCell<OutGameRunnerCellController>("_Runners");

				cell.SetRunnerModel(model);
				_runnerCells.Add(cell);

				if (info.FrontRunnerID == model.RunnerID)
				{
					_selectCellIndex = index;
				}

				++index;
			}

			RefreshGrid("_Runners");

			// Slots are copied onto the models before the selection is applied, so the highlighted
			// slot button matches the stored assignment; the selected cell is then scrolled to the
			// center.
			_RefreshRunnerPosition();
			_OnChangeSelectRunner();
			_runnerCells[_selectCellIndex].OnCenterOnChild();
		}

		private void _BindButtons()
		{
			BindButtonClickEvent("_Logo", _OnClickedLogo);
			BindButtonClickEvent("_NormalModeStart", _OnClickedNormalStart);
			BindButtonClickEvent("_InfiniteModeStart", _OnClickedInfiniteStart);
			BindButtonClickEvent("_AchieveButton", _OnClickedAchieveButton);
			BindButtonClickEvent("_LeaderboardButton", _OnClickedLeaderboardButtons);
			BindButtonClickEvent("_AddCoinButton", _OnClickedAddCoinButton);
			BindButtonClickEvent("_AddCashButton", _OnClickedAddCashButton);
			BindButtonClickEvent("_ConfigButton", _OnClickedConfigButton);

			BindButtonClickEvent("_FrontButton", _OnClickedFrontRunnerButton);
			BindButtonClickEvent("_MidButton", _OnClickedMidRunnerButton);
			BindButtonClickEvent("_TailButton", _OnClickedTailRunnerButton);

			BindButtonClickEvent("_PurchaseButton", _OnClickedRunnerPurchaseButton);
			BindButtonClickEvent("_RentalOpenButton", _OnClickedRunnerRentalOpenButton);
			BindButtonClickEvent("_RentalChargeButton", _OnClickedRentalChargeButton);

			BindButtonClickEvent("_AccountInfoButton", _OnClickedAccountInfoButton);

			// Kept so _RefreashPositionButton can swap their sprites.
			TryFindFirstUIView<UIButton>("_FrontButton", out _frontButton);
			TryFindFirstUIView<UIButton>("_MidButton", out _midButton);
			TryFindFirstUIView<UIButton>("_TailButton", out _tailButton);
		}

		/// <summary>
		/// A press within one second of the previous one adds to the count, and a longer gap
		/// restarts it at 1. Example: twenty presses each under a second apart reach 20 on the
		/// twentieth, and every further quick press calls UnlockAchievement again because the count
		/// keeps rising.
		/// </summary>
		private void _OnClickedLogo()
		{
			float now = Time.realtimeSinceStartup;
			float delta = now - _lastLogoPressed;
			if (delta < _logoPressInterval)
			{
				++_logoPressCount;
				if (_logoPressCount >= 20)
				{
					StaticSingleton<GameServiceSupervisor>.Instance.UnlockAchievement("ACHIEVEMENT_ID_PLACEHOLDER", null);
				}
			}
			else
			{
				_logoPressCount = 1;
			}
			_lastLogoPressed = now;
		}

		private void _OnClickedNormalStart()
		{
			_OpenTeamViewPopup(RunGameMode.NORMAL);
		}

		private void _OnClickedInfiniteStart()
		{
			_OpenTeamViewPopup(RunGameMode.INFINITE);
		}

		private void _OpenTeamViewPopup(RunGameMode runGameMode)
		{
			// Two checks run in order: with no runner IDs the empty-runner alert opens, and if
			// CheckIsStartRunGameRunners fails the rental alert opens. Either way the team popup
			// is not opened.
			if (BehaviourSingleton<RunnerOutGameInfo>.Instance.GetRunnerIDs().Count == 0)
			{
				WindowController windowController;
				if (WindowManager.TryOpenWindow("RunGame/UI/Popups/SimpleAlertPopup", out windowController))
				{
					windowController.SetLabelWithTextKey("_Title", "AlertTitle.EmptyRunner");
					windowController.SetLabelWithTextKey("_Message", "AlertMessage.EmptyRunner");
					windowController.BindButtonClickEvent("_CloseButton", windowController.CloseWindow);
				}

				return;
			}

			if (BehaviourSingleton<RunnerOutGameInfo>.Instance.CheckIsStartRunGameRunners() == false)
			{
				WindowController windowController;
				if (WindowManager.TryOpenWindow("RunGame/UI/Popups/SimpleAlertPopup", out windowController))
				{
					windowController.SetLabelWithTextKey("_Title", "AlertTitle.EmptyRental");
					windowController.SetLabelWithTextKey("_Message", "AlertMessage.EmptyRental");
					windowController.BindButtonClickEvent("_CloseButton", windowController.CloseWindow);
				}

				return;
			}

			TeamViewPopupController teamViewPopup;
			if (WindowManager.TryOpenWindow("RunGame/UI/Popups/TeamViewPopup", out teamViewPopup))
			{
				// The popup gets this window's WindowManager and the mode chosen by the clicked
				// start button.
				teamViewPopup.BindWindowManager(WindowManager);
				teamViewPopup.SetGameMode(runGameMode);
			}
		}

		private void _OnClickedAchieveButton()
		{
			var gpgs = StaticSingleton<GameServiceSupervisor>.Instance;

			// When not signed in, achievements are shown only if the sign-in callback reports
			// success. The commit below is reached whether or not sign-in was needed.
			if (gpgs.Authenticated == false)
			{
				gpgs.SignIn((b) =>
				{
					if (b)
					{
						gpgs.ShowAchievement();
					}
				});
			}
			else
			{
				gpgs.ShowAchievement();
			}

			BehaviourSingleton<RunnerOutGameInfo>.Instance.CommitCachedDataBundle(null);
		}

		private void _OnClickedLeaderboardButtons()
		{
			var gpgs = StaticSingleton<GameServiceSupervisor>.Instance;
			gpgs.ShowAllLeaderboards();

			BehaviourSingleton<RunnerOutGameInfo>.Instance.CommitCachedDataBundle(null);
		}

		private void _OnClickedAddCoinButton()
		{
			// The old and new totals are read around AddGameMoney so the label can count up from
			// one to the other.
			int oldMoney = BehaviourSingleton<RunnerOutGameInfo>.Instance.GameMoney;

			BehaviourSingleton<RunnerOutGameInfo>.Instance.AddGameMoney(1000);

			int newMoney = BehaviourSingleton<RunnerOutGameInfo>.Instance.GameMoney;

			UILabel label;
			if (TryFindFirstUIView<UILabel>("_CoinLabel", out label))
			{
				var tweener = label.FindTweener();

				tweener.SetTweenLabel(oldMoney, newMoney, "{0}");
				// The tween is reset before it plays, so a repeated click replays it from the new
				// starting value.
				tweener.ResetToBeginning();
				tweener.PlayForward();
			}
		}

		private void _OnClickedAddCashButton()
		{
			_OpenInAppPurchasePopup();
		}

		private void _OnClickedConfigButton()
		{
			RunGameSettingPopupController runGameSettingPopup;
			WindowManager.TryOpenWindow("RunGame/UI/Popups/RunGameSettingPopup", out runGameSettingPopup);
		}

		private void _OnClickedFrontRunnerButton()
		{
			// The assignment changes first, and the buttons are then repainted from the updated
			// model.
			_OnChangeRunnerPosition(RunnerPositionType.FRONT);
			_RefreashPositionButton();
		}

		private void _OnClickedMidRunnerButton()
		{
			_OnChangeRunnerPosition(RunnerPositionType.MID);
			_RefreashPositionButton();
		}

		private void _OnClickedTailRunnerButton()
		{
			_OnChangeRunnerPosition(RunnerPositionType.TAIL);
			_RefreashPositionButton();
		}

		private void _OnClickedRunnerPurchaseButton()
		{
			// The same unlock popup serves both buying and rental opening;
			// SetOnlockPurchase(false) here and true in the rental handler pick the mode. Closing
			// it reselects the runner so the lock widgets and buttons reflect the result.
			RunnerOnlockPopupController runnerOnlockPopup;
			if (WindowManager.TryOpenWindow("RunGame/UI/Popups/RunnerOnlockPopup", out runnerOnlockPopup))
			{
				BehaviourSingleton<GoogleAnalyticsSupervisor>.Instance.Join();

				runnerOnlockPopup.SetRunnerModel(_curSelectedRunnerModel);
				runnerOnlockPopup.SetOnlockPurchase(false);
				runnerOnlockPopup.AddOnClose(delegate
				{
					_OnChangeSelectRunner();
				});
			}
		}

		private void _OnClickedRunnerRentalOpenButton()
		{
			RunnerOnlockPopupController runnerOnlockPopup;
			if (WindowManager.TryOpenWindow("RunGame/UI/Popups/RunnerOnlockPopup", out runnerOnlockPopup))
			{
				BehaviourSingleton<GoogleAnalyticsSupervisor>.Instance.RentOpen();

				runnerOnlockPopup.SetRunnerModel(_curSelectedRunnerModel);
				runnerOnlockPopup.SetOnlockPurchase(true);
				runnerOnlockPopup.AddOnClose(delegate
				{
					_OnChangeSelectRunner();
				});
			}
		}

		private void _OnClickedRentalChargeButton()
		{
			RentalChargePopupController rentalChargePopup;
			if (WindowManager.TryOpenWindow("RunGame/UI/Popups/RentalChargePopup", out rentalChargePopup))
			{
				rentalChargePopup.SetRunnerModel(_curSelectedRunnerModel);
				// Reselects on close so any change from the charge popup is shown.
				rentalChargePopup.AddOnClose(delegate
				{
					_OnChangeSelectRunner();
				});
			}
		}

		private void _OnClickedAccountInfoButton()
		{
			WindowController accountInfoPopup;
			if (WindowManager.TryOpenWindow("RunGame/UI/Popups/AccountInfoPopup", out accountInfoPopup))
			{
				RunnerOutGameInfo info = BehaviourSingleton<RunnerOutGameInfo>.Instance;

				accountInfoPopup.BindDocument("_AccountModel", info.AccountModel);
				accountInfoPopup.BindButtonClickEvent("_CloseButton", accountInfoPopup.CloseWindow);
			}
		}

		void _RefreashPositionButton()
		{
			RunnerOutGameInfo info = BehaviourSingleton<RunnerOutGameInfo>.Instance;

			// Shows as many slot buttons as SelectableRunnerCount when it is 1 to 3; any other
			// count leaves visibility as it was.
			int count = info.SelectableRunnerCount;
			if (count == 1)
			{
				ShowWidget("_FrontButton");
				HideWidget("_MidButton");
				HideWidget("_TailButton");
			}
			else if (count == 2)
			{
				ShowWidget("_FrontButton");
				ShowWidget("_MidButton");
				HideWidget("_TailButton");
			}
			else if (count == 3)
			{
				ShowWidget("_FrontButton");
				ShowWidget("_MidButton");
				ShowWidget("_TailButton");
			}

			string buttonNormal = "btn_top_01";
			string buttonSelect = "btn_top_01_on";

			string labelSelect = "[fef2e2]";
			string labelNormal = "[AA7F5E]";

			// Every button and label is reset to the normal look first, so only the selected
			// runner's slot is highlighted, and a runner in NONE highlights nothing.
			_frontButton.normalSprite = buttonNormal;
			_midButton.normalSprite = buttonNormal;
			_tailButton.normalSprite = buttonNormal;

			_frontLabel.color = NGUIText.ParseColor(labelNormal);
			_midLabel.color = NGUIText.ParseColor(labelNormal);
			_tailLabel.color = NGUIText.ParseColor(labelNormal);

			OutGameRunnerModel curRunnerModel = _runnerModels[_selectCellIndex];
			RunnerPositionType type = curRunnerModel.RunnerPositionType;
			if (type == RunnerPositionType.FRONT)
			{
				_frontButton.normalSprite = buttonSelect;
				_frontLabel.color = NGUIText.ParseColor(labelSelect);
			}
			else if (type == RunnerPositionType.MID)
			{
				_midButton.normalSprite = buttonSelect;
				_midLabel.color = NGUIText.ParseColor(labelSelect);
			}
			else if (type == RunnerPositionType.TAIL)
			{
				_tailButton.normalSprite = buttonSelect;
				_tailLabel.color = NGUIText.ParseColor(labelSelect);
			}
		}

		/// <summary>
		/// The selected runner's current slot is cleared first. An unassigned runner takes the
		/// target slot, and that slot's occupant moves to an empty slot if one is found. Tapping
		/// the runner's own slot leaves it unassigned. Otherwise the two runners swap. Example: A
		/// in FRONT and B in MID, A taps MID: FRONT is cleared, B goes to FRONT and A to MID.
		/// </summary>
		private void _OnChangeRunnerPosition(RunnerPositionType positionType)
		{
			RunnerOutGameInfo info = BehaviourSingleton<RunnerOutGameInfo>.Instance;

			OutGameRunnerModel curRunnerModel = _runnerModels[_selectCellIndex];
			RunnerPositionType oriPositionType = curRunnerModel.RunnerPositionType;

			info.SetRunnerPosition(oriPositionType, string.Empty);

			if (oriPositionType == RunnerPositionType.NONE)
			{
				string oriRunnerID;
				RunnerPositionType emptyPositionType;

				if (info.TryGetRunnerID(positionType, out oriRunnerID) && info.TryGetEmptyPosition(out emptyPositionType))
				{
					info.SetRunnerPosition(emptyPositionType, oriRunnerID);
				}

				info.SetRunnerPosition(positionType, curRunnerModel.RunnerID);
			}
			else if (oriPositionType == positionType)
			{
				info.SetRunnerPosition(positionType, string.Empty);
			}
			else
			{
				string oriRunnerID;
				if (info.TryGetRunnerID(positionType, out oriRunnerID))
				{
					info.SetRunnerPosition(oriPositionType, oriRunnerID);
				}

				info.SetRunnerPosition(positionType, curRunnerModel.RunnerID);
			}

			_RefreshRunnerPosition();
		}

		private void _RefreshRunnerPosition()
		{
			RunnerOutGameInfo info = BehaviourSingleton<RunnerOutGameInfo>.Instance;

			string frontRunnerID = info.FrontRunnerID;
			string midRunnerID = info.MidRunnerID;
			string tailRunnerID = info.TailRunnerID;

			// Each model is matched against the front, mid and tail IDs in that order and gets the
			// first slot that matches, or NONE.
			foreach (OutGameRunnerModel model in _runnerModels)
			{
				if (model.RunnerID == frontRunnerID)
				{
					model.SetRunnerPosition(RunnerPositionType.FRONT);
				}
				else if (model.RunnerID == midRunnerID)
				{
					model.SetRunnerPosition(RunnerPositionType.MID);
				}
				else if (model.RunnerID == tailRunnerID)
				{
					model.SetRunnerPosition(RunnerPositionType.TAIL);
				}
				else
				{
					model.SetRunnerPosition(RunnerPositionType.NONE);
				}
			}
		}

		protected void Update()
		{
			// The selection is recomputed only while a drag is in progress.
			if (_isDraging)
			{
				_OnDragScrollView();
			}
		}

		private void _OnDragScrollView()
		{
			// Adding half a cell before the truncating division rounds to the nearest cell.
			// Example: offset 380 gives 505/250 = 2, and 370 gives 495/250 = 1. Because the cast
			// truncates toward zero, offsets from -374 to 124 all map to 0.
			int harfWidth = _cellWidth / 2;
			int res = (int)((_runnerView.clipOffset.x + harfWidth) / _cellWidth);

			if (_selectCellIndex != res)
			{
				// This checks the new index, so a res outside the cells is never stored and the
				// selection stays on the current cell.
				if (res < 0 || res >= _runnerCells.Count)
				{
					return;
				}

				// The old cell is released before the index moves, so only one cell is in the
				// selected state.
				_runnerCells[_selectCellIndex].OnReleaseCell();
				_selectCellIndex = res;
				_OnChangeSelectRunner();
			}
		}

		private void _OnDragStart()
		{
			_isDraging = true;
		}

		private void _OnDragEnd()
		{
			_isDraging = false;

			// If the index is past the last cell, the view is not snapped to a cell.
			if (_selectCellIndex >= _runnerCells.Count)
			{
				return;
			}

			// Snaps the scroll view so the selected cell sits in the center.
			_runnerCells[_selectCellIndex].OnCenterOnChild();
		}

		private void _OnChangeSelectRunner()
		{
			if (_selectCellIndex >= _runnerModels.Count)
			{
				return;
			}

			// Publishes the selected model to the "_RunnerModel" binding and marks its cell as
			// selected.
			_curSelectedRunnerModel = _runnerModels[_selectCellIndex];

			_runnerCells[_selectCellIndex].OnSelectCell();

			BindDocument("_RunnerModel", _runnerModels[_selectCellIndex]);

			// The first call, from _BindRunners, is silent; later changes play the slide sound.
			if (_isFirstChanged)
			{
				_isFirstChanged = false;
			}
			else
			{
				SoundPlayer.PlaySound("sound_runner_slide");
			}

			RunnerOutGameInfo info = BehaviourSingleton<RunnerOutGameInfo>.Instance;

			bool isUnlockRunner = info.IsUnlockedRunner(_runnerModels[_selectCellIndex].RunnerID);

			// A runner that is neither unlocked nor open for rental shows the unlock widget, and
			// any other runner shows the team setup widget.
			if (isUnlockRunner == false && _curSelectedRunnerModel.IsRentalOpen == false)
			{
				ShowWidget("_UnLocked");
				HideWidget("_TeamSet");
			}
			else
			{
				ShowWidget("_TeamSet");
				HideWidget("_UnLocked");
			}

			_RefreashPositionButton();
		}

		private void _OpenInAppPurchasePopup()
		{
			InAppStorePopupController controller;
			if (WindowManager.TryOpenWindow("RunGame/UI/Popups/InAppStorePopup", out controller))
			{
				controller.SetLabel("_Title", StringHelper.GetText("CashStore.Title"));
				// When a purchase succeeds, the cash label is refreshed from the singleton and the
				// store window closes.
				controller.AddOnPurchaseSucceed(delegate
				{
					RunnerOutGameInfo outGameInfo = BehaviourSingleton<RunnerOutGameInfo>.Instance;
					if (outGameInfo != null)
					{
						SetLabel("_CashLabel", outGameInfo.GameCash.ToString());
					}
					controller.CloseWindow();
				});
			}
		}
	}
}
