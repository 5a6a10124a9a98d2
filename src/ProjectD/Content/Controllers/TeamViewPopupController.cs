/*
 * Drives the pre-run team screen, where the player checks action points (AP), reorders three
 * runners, rolls random stat items and starts a run. SetGameMode picks the mode and subscribes AP
 * callbacks on the RunnerOutGameInfo singleton; _OnDisable removes them by the same mode.
 * _OnStartSucceeded binds buttons, builds the exp model and sizes the stat gauges. The AP cells
 * and runner cells are built once and later only shown, hidden or rebound. Starting a run spends
 * AP, hands the last gacha result to InGameStatistics and loads the mode's scene after a delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Telreto.ProjectD.Content.Configs;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Content.Supervisor;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Content.Infos;
using Telreto.ProjectD.Content.Singletons;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.UI;

namespace Telreto.ProjectD.Content.Controllers
{
	/// <summary>
	/// Both _isStarted and _runnerSwapPlaying act as locks: while either is set, CloseWindow does
	/// nothing, and a set _isStarted also blocks further start clicks.
	/// </summary>
	public class TeamViewPopupController : WindowController
	{
		/// <summary>
		/// Seconds between rewrites of the AP charge-time label.
		/// </summary>
		const float _apStateUpdateInterval = 1f;

		RunGameMode _curGameMode;
		/// <summary>
		/// The rightmost filled AP cell, whose tweens are replayed when a charged point is spent.
		/// </summary>
		WindowController _lastChargedApCell;
		UIWidget _apUseTween;

		float _apStateUpdateRemain = 0f;

		RunGameExpModel _expModel = null;
		/// <summary>
		/// One grid cell per position, filled in _OnAwake in FRONT, MID, TAIL order.
		/// </summary>
		Dictionary<RunnerPositionType, WindowController> _runnerWinCtrlDict = new Dictionary<RunnerPositionType, WindowController>();

		bool _isStarted = false;
		bool _runnerSwapPlaying = false;
		List<RunnerStatType> _selectedStatItemList = new List<RunnerStatType>();
		List<WindowController> _chargedApCtrls = new List<WindowController>();
		/// <summary>
		/// Base gauge background width; 10 is only used until _InitGaugeSize reads the real width.
		/// </summary>
		int _gaugeBackSizeX = 10;

		/// <summary>
		/// Result of the latest stat gacha: each stat maps to a list of item types with no
		/// duplicates, and the list is passed to the run at start.
		/// </summary>
		Dictionary<RunnerStatType, List<PurchaseItemType>> _gachaedItems = new Dictionary<RunnerStatType, List<PurchaseItemType>>();
		/// <summary>
		/// Weighted table of item counts: n appears 9 - n times across 36 entries, so after a
		/// shuffle the first entry is 1 with chance 8/36 and 8 with chance 1/36.
		/// </summary>
		List<int> _itemCountGacha = new List<int>() { 1, 1, 1, 1, 1, 1, 1, 1, 2, 2, 2, 2, 2, 2, 2, 3, 3, 3, 3, 3, 3, 4, 4, 4, 4, 4, 5, 5, 5, 5, 6, 6, 6, 7, 7, 8 };
		/// <summary>
		/// Pool of item types, rebuilt before each gacha by _ResetItemTypeGacha.
		/// </summary>
		List<PurchaseItemType> _itemTypeGacha = new List<PurchaseItemType>();

		//-----------
		protected override void _OnAwake()
		{
			// Runs at awake so _runnerWinCtrlDict is filled before any refresh or swap reads it.
			_CacheRunnerWindowControllers();
		}

		//----------
		public void SetGameMode(RunGameMode runGameMode)
		{
			// Resetting _isStarted and re-enabling the start button lets the popup be reused after
			// an earlier start.
			_isStarted = false;
			ChangeButtonEnable("_StartButton", true, true);

			// Zero forces the next charge-time callback to rewrite the label at once instead of
			// waiting out the throttle.
			_apStateUpdateRemain = 0f;
			_curGameMode = runGameMode;
			// Only NORMAL and INFINITE subscribe; any other mode gets no AP updates.
			if (_curGameMode.Equals(RunGameMode.NORMAL) == true)
			{
				RunnerOutGameInfo.Instance.AddOnChargeTimeUpdated(_OnUpdateApChargeTime);
				RunnerOutGameInfo.Instance.AddOnNormalModeApChanged(_OnApChanged);
			}
			else if (_curGameMode.Equals(RunGameMode.INFINITE) == true)
			{
				RunnerOutGameInfo.Instance.AddOnInfiniteApChargeTimeUpdated(_OnUpdateApChargeTime);
				RunnerOutGameInfo.Instance.AddOnInfiniteModeApChanged(_OnApChanged);
			}
			_RefreshPopup();

			var money = RunnerOutGameInfo.Instance.GameMoney;
			SetLabel("_MoneyLabel", money.ToString());
		}

		//-----------
		protected override void _OnStartSucceeded()
		{
			// The tween widget may be absent, so _apUseTween can stay null and is null-checked
			// before use.
			TryFindFirstUIView("_PurchasedApTween", out _apUseTween);
			SetLabel("_GachaPrice", 1000.ToString());
			SetLabel("_ShadowGachaPrice", 1000.ToString());
			_BindButtons();
			_RefreshPopup();


			// Must run before _RefreshStats so the gauge widths are based on the measured width,
			// not the default 10.
			_InitGaugeSize();

			// Keeps the money label current when possessions change outside this popup.
			RunnerOutGameInfo.Instance.SetChangedPossession(_OnPossessionChanged);

			// _RefreshStats, called here and after each successful gacha, depends on this model
			// existing.
			_expModel = new RunGameExpModel();
			_expModel.ResetExp(null);
			BindDocument("_ExpModel", _expModel);

			_RefreshStats();
		}

		//-----------
		protected override void _OnDisable()
		{
			// Removes the same pair of handlers that SetGameMode added for the current mode.
			if (_curGameMode.Equals(RunGameMode.NORMAL) == true)
			{
				RunnerOutGameInfo.Instance.RemoveOnChargeTimeUpdated(_OnUpdateApChargeTime);
				RunnerOutGameInfo.Instance.RemoveOnNormalModeApChanged(_OnApChanged);
			}
			else if (_curGameMode.Equals(RunGameMode.INFINITE) == true)
			{
				RunnerOutGameInfo.Instance.RemoveOnInfiniteApChargeTimeUpdated(_OnUpdateApChargeTime);
				RunnerOutGameInfo.Instance.RemoveOnInfiniteModeApChanged(_OnApChanged);
			}
		}

		protected override void _OnOpenWindow()
		{
			if (GoogleAnalyticsSupervisor.Instance == null)
			{
				return;
			}

			GoogleAnalyticsSupervisor.Instance.TeamViewOpen();
		}

		void _OnPossessionChanged()
		{
			var money = RunnerOutGameInfo.Instance.GameMoney;
			SetLabel("_MoneyLabel", money.ToString());
		}
		 
		//-----------
		void _OnApChanged(int chargedChange, int purchasedChange)
		{
			// Reads the AP totals after the change rather than using the deltas.
			var outGameInfo = RunnerOutGameInfo.Instance;
			var chargedAp = outGameInfo.GetGameAP(_curGameMode, false);
			var purchasedAp = outGameInfo.GetGameAP(_curGameMode, true);

			// A spent charged point plays the outgoing animation on the old last cell, then moves
			// the marker: for example, AP going from 3 to 2 animates cell 2 and points
			// _lastChargedApCell at cell clamp(1, 0, 4) = 1.
			if (chargedChange < 0)
			{
				if (_lastChargedApCell != null)
				{
					var chargedTweens = _lastChargedApCell.GetComponentsInChildren<MRTweener>();
					foreach (var tween in chargedTweens)
					{
						tween.ResetToBeginning();
						tween.PlayForward();
					}
				}

				var lastChargedIndex = Mathf.Clamp(chargedAp - 1, 0, _chargedApCtrls.Count - 1);
				_lastChargedApCell = _chargedApCtrls[lastChargedIndex];
			}
			else
			{
				// A gain or no change in charged AP redraws all five cells instead.
				_RefreshRemainAP();
			}

			// Spending a purchased point updates its count label and replays the shown usage
			// tween.
			if (purchasedChange < 0)
			{
				SetLabel("_PurchasedApLabel", StringHelper.GetText("Format.X", purchasedAp));
				ShowWidget("_PurchasedApTween");

				if (_apUseTween != null)
				{
					var purchasedTweens = _apUseTween.GetComponentsInChildren<MRTweener>();
					foreach (var tween in purchasedTweens)
					{
						tween.ResetToBeginning();
						tween.PlayForward();
					}
				}
			}

			// The charge timer is shown only while charged AP is below the cap of 5.
			var isChargedApMax = chargedAp >= 5;
			ChangeWidgetEnable("_ActionPointTime", isChargedApMax == false);
		}

		//----------
		void _OnUpdateApChargeTime(float remainTime)
		{
			// Negative times are ignored and leave both the label and the throttle unchanged.
			if (remainTime < 0)
			{
				return;
			}

			// Each throttled call subtracts the current frame's Time.deltaTime, so the label is
			// rewritten once the remainder reaches zero or below.
			if (_apStateUpdateRemain > 0f)
			{
				_apStateUpdateRemain -= Time.deltaTime;
				return;
			}

			// In INFINITE mode, more than 1800 seconds left shows a fixed text with argument 6
			// instead of a countdown.
			if (_curGameMode == RunGameMode.INFINITE &&
				remainTime > 1800f)
			{
				_apStateUpdateRemain = _apStateUpdateInterval;
				SetLabelWithTextKey("_ActionPointTime", "TeamView.InfModeApChargeTime", 6);
				return;
			}

			// For example, 125.7 seconds gives min 2 and sec 125 % 60 = 5, and 45 seconds gives 0
			// and 45.
			var min = remainTime > 60 ? (int)(remainTime / 60) : 0;
			var sec = (int)(remainTime) % 60;
			SetLabelWithTextKey("_ActionPointTime", "Format.Time", min, sec);
			_apStateUpdateRemain = _apStateUpdateInterval;
		}

		//------------
		public override void CloseWindow()
		{
			// Closing is refused once a run is starting or while a swap animation plays.
			if (_isStarted == true)
			{
				return;
			}

			if (_runnerSwapPlaying == true)
			{
				return;
			}

			base.CloseWindow();
		}

		//-------------
		void _BindButtons()
		{
			BindButtonClickEvent("_StartButton", _OnClickedStartButton);
			BindButtonClickEvent("_AddAPButton", _OnClickedAddAPButton);
			BindButtonClickEvent("_CloseButton", _OnClickedCloseButton);
			BindButtonClickEvent("_AddCashButton", _OnClickedAddCashButton);
			BindButtonClickEvent("_SwapFrontMid", _OnClickedSwapFrontMid);
			BindButtonClickEvent("_SwapMidTail", _OnClickedSwapMidTail);
			BindButtonClickEvent("_StatGachaButton", _OnClickedStatGachaButton);
		}

		void _OnClickedStatGachaButton()
		{
			var outGameInfo = RunnerOutGameInfo.Instance;

			// The result arrives through a callback: success rolls new items and redraws the
			// gauges, and not enough money opens an alert.
			outGameInfo.TryGachaStat((result) => {
				switch (result)
				{
					case PURCHASE_RESULT.SUCCEED:
						_OnStatGacha();
						_RefreshStats();
						break;
					case PURCHASE_RESULT.INSUFFICIENT_MONEY:
						_OpenNoMoneyAlertPopup();
						break;
					default:
						break;
				}
			});
		}

		void _OpenNoMoneyAlertPopup()
		{
            // The alert's close button is bound to its own CloseWindow, so it needs no other
            // handling here.
            if(WindowManager.TryOpenWindow<WindowController>("RunGame/UI/Popups/SimpleAlertPopup", out WindowController controller) == true)
            {
                controller.SetLabelWithTextKey("_Title", "NoMoneyAlert.Title");
                controller.SetLabelWithTextKey("_Message", "NoMoneyAlert.Message");
                controller.BindButtonClickEvent("_CloseButton", controller.CloseWindow);
            }
		}

		//---------------
		void _OnClickedStartButton()
		{
			if (_isStarted == true)
			{
				return;
			}

			var outGameInfo = RunnerOutGameInfo.Instance;
			// With no runners, the click is silently ignored.
			var runnerCount = outGameInfo.GetRunnerIDs().Count;
			if (runnerCount == 0)
			{
				return;
			}

			var chargedAp = outGameInfo.GetGameAP(_curGameMode, false);
			var purchasedAp = outGameInfo.GetGameAP(_curGameMode, true);
			// With both AP pools empty, the AP store opens in its empty-AP state without trying to
			// spend.
			if (chargedAp <= 0 && purchasedAp <= 0)
			{
				_OpenApStore(true);
				return;
			}

			switch (_curGameMode)
			{
				case RunGameMode.NORMAL:
					{
						// Spending is left to RunnerOutGameInfo, and a failed spend also opens the
						// AP store.
						if (outGameInfo.TryUseNormalAP() == true)
						{
							StartCoroutine(_OnStartRunGame());
						}
						else
						{
							_OpenApStore(true);
						}
					}
					break;

				case RunGameMode.INFINITE:
					{
						if (outGameInfo.TryUseInfiniteAP() == true)
						{
							StartCoroutine(_OnStartRunGame());
						}
						else
						{
							_OpenApStore(true);
						}
					}
					break;
			}
		}

		//-----------
		IEnumerator _OnStartRunGame()
		{
			// Set before the delay so a second click or a close during the wait is ignored.
			_isStarted = true;
			ChangeButtonEnable("_StartButton", false, false);

			var leaderboardScore = RunConfig.GetLeaderboardID(_curGameMode);
			// The leaderboard score loads asynchronously and is stored whenever the callback
			// fires, which may be after the scene load begins.
			GameServiceSupervisor.Instance.LoadUserScore(leaderboardScore, (loaded) => {
				InGameStatistics.Instance.SetLeaderboardScore((int)loaded);
			});

			InGameStatistics.Instance.SetPurchasedItems(_gachaedItems);

			// The 1.5 second delay comes before achievements, analytics and the scene load.
			yield return new WaitForSeconds(1.5f);

			var info = RunnerOutGameInfo.Instance;
			if (info.GetRunnerIDs().Contains("runner_001_kael") == true)
			{
				GameServiceSupervisor.Instance.IncrementAchievement("YOUR_RUNNER_ACHIEVEMENT_ID", 1, null);
			}

			GoogleAnalyticsSupervisor.Instance.StartGame(_curGameMode.ToString(), info.GetRunnerIDs());

			var levelName = RunConfig.GetSceneName(_curGameMode);
			AsyncSceneLoader.LoadLevel(levelName);
		}

		void _OnClickedAddAPButton()
		{
			_OpenApStore(false);
		}

		void _OnClickedAddCashButton()
		{
			_OpenInAppStore(false);
		}

		//---------
		void _OnClickedSwapFrontMid()
		{
			if (_runnerSwapPlaying == true)
			{
				return;
			}

			var outGameInfo = RunnerOutGameInfo.Instance;
			var posA = RunnerPositionType.FRONT;
			var posB = RunnerPositionType.MID;
			// The runner data is swapped first, and the coroutine only animates and then rebinds
			// the cells.
			if (outGameInfo.TrySwapRunnerPosition(posA, posB) == true)
			{
				StartCoroutine(_PlayRunnerSwap(posA, posB));
			}
		}

		void _OnClickedSwapMidTail()
		{
			if (_runnerSwapPlaying == true)
			{
				return;
			}

			var outGameInfo = RunnerOutGameInfo.Instance;
			var posA = RunnerPositionType.MID;
			var posB = RunnerPositionType.TAIL;
			if (outGameInfo.TrySwapRunnerPosition(posA, posB) == true)
			{
				StartCoroutine(_PlayRunnerSwap(posA, posB));
			}
		}

		//--------------
		IEnumerator _PlayRunnerSwap(RunnerPositionType posA, RunnerPositionType posB)
		{
			// Both swap buttons are disabled for the whole animation.
			ChangeButtonEnable("_SwapFrontMid", false, false);
			ChangeButtonEnable("_SwapMidTail", false, false);

			if (_runnerSwapPlaying == true)
			{
				yield break;
			}

			_runnerSwapPlaying = true;

			MRTweener posATweener = null;
			// Each cell's _SlidingGroup tweener moves the runner art; the cells themselves stay in
			// place.
			if (_runnerWinCtrlDict.TryGetValue(posA, out var posACell) == true && 
				posACell.TryFindFirstUIView("_SlidingGroup", out UIView tmpWidget) == true)
			{
				posATweener = MRTweenerHelper.FindTweener(tmpWidget);
			}

			MRTweener posBTweener = null;
			if (_runnerWinCtrlDict.TryGetValue(posB, out var posBCell) == true && 
				posBCell.TryFindFirstUIView("_SlidingGroup", out tmpWidget) == true)
			{
				posBTweener = MRTweenerHelper.FindTweener(tmpWidget);
			}

			// If either tweener is missing, the coroutine skips the animation, refreshes the
			// runners, clears _runnerSwapPlaying and re-enables the buttons.
			if (posATweener == null || posBTweener == null)
			{
				_RefreshRunner();
				_runnerSwapPlaying = false;
				ChangeButtonEnable("_SwapFrontMid", true, false);
				ChangeButtonEnable("_SwapMidTail", true, false);
				yield break;
			}

			// Each group slides by the x distance to the other cell: with A at -200 and B at 0, A
			// moves +200 and B moves -200.
			var posATargetPos = new Vector3(posBCell.transform.localPosition.x - posACell.transform.localPosition.x, 0, 0);
			var posBTargetPos = new Vector3(posACell.transform.localPosition.x - posBCell.transform.localPosition.x, 0, 0);

			posATweener.SetTweenPosition(Vector3.zero, posATargetPos);
			posBTweener.SetTweenPosition(Vector3.zero, posBTargetPos);

			// Only active tweeners are replayed.
			if (posATweener.gameObject.activeInHierarchy == true)
			{
				posATweener.ResetToBeginning();
				posATweener.PlayForward();
			}

			if (posBTweener.gameObject.activeInHierarchy == true)
			{
				posBTweener.ResetToBeginning();
				posBTweener.PlayForward();
			}

			// Polls once per frame until both tweeners report enabled false.
			while (_runnerSwapPlaying == true)
			{
				yield return null;
				if (posATweener.enabled == false && posBTweener.enabled == false)
				{
					break;
				}
			}

			// Snapping back to zero and rebinding shows the swapped runners in their new cells
			// without visible movement.
			posATweener.transform.localPosition = Vector3.zero;
			posBTweener.transform.localPosition = Vector3.zero;

			_RefreshRunner();

			_runnerSwapPlaying = false;

			ChangeButtonEnable("_SwapFrontMid", true, false);
			ChangeButtonEnable("_SwapMidTail", true, false);
		}

		//-------------
		void _OnClickedCloseButton()
		{
			CloseWindow();
		}

		//----------------------
		void _RefreshPopup()
		{
			// Redraws AP, runners and title; the purchased-AP tween is hidden until a purchased
			// point is spent.
			_RefreshRemainAP();
			
			_RefreshRunner();

			HideWidget("_PurchasedApTween");

			if (_curGameMode.Equals(RunGameMode.NORMAL) == true)
			{
				SetLabelWithTextKey("_Title", "TeamView.NormalModeTitle");
			}
			else
			{
				SetLabelWithTextKey("_Title", "TeamView.InfiniteModeTitle");
			}
		}

		//-------------
		void _RefreshRemainAP()
		{
			var outGameInfo = RunnerOutGameInfo.Instance;
			var chargedAp = outGameInfo.GetGameAP(_curGameMode, false);
			var purchasedAp = outGameInfo.GetGameAP(_curGameMode, true);

			// The cell loops below set _lastChargedApCell to the highest filled cell, or leave it
			// null when AP is 0.
			_lastChargedApCell = null;
			// Later calls reuse the five cells already built; the code below builds them only on
			// the first call.
			if (_chargedApCtrls != null && _chargedApCtrls.Count > 0)
			{
				// Assumes exactly five cells: for charged AP 3, cells 0 to 2 show a point with
				// reset tweens and cells 3 and 4 are hidden.
				for (int apIndex = 0; apIndex < 5; ++apIndex)
				{
					var apCtrl = _chargedApCtrls[apIndex];
					if (apIndex < chargedAp)
					{
						_lastChargedApCell = apCtrl;

						apCtrl.ShowWidget("_ActionPoint");
						var tweens = apCtrl.transform.GetComponentsInChildren<MRTweener>();
						foreach (var tween in tweens)
						{
							tween.ResetToBeginning();
						}
					}
					else
					{
						apCtrl.HideWidget("_ActionPoint");
					}
				}

				SetLabel("_PurchasedApLabel", StringHelper.GetText("Format.X", purchasedAp));

				var isChargedApMax = chargedAp >= 5;
				ChangeWidgetEnable("_ActionPointTime", isChargedApMax == false);
				return;
			}

			// First-time build: the grid is cleared, and five cells are added and laid out before
			// they are filled in.
			_chargedApCtrls.Clear();
			ClearGridCell("_ActionPoints");

			for (int apIndex = 0; apIndex < 5; ++apIndex)
			{
				var apCtrl = this.AddGridCell<WindowController>("_ActionPoints");
				_chargedApCtrls.Add(apCtrl);
			}
			RefreshGrid("_ActionPoints");

			for (int apIndex = 0; apIndex < 5; ++apIndex)
			{
				var apCtrl = _chargedApCtrls[apIndex];
				if (apIndex < chargedAp)
				{
					_lastChargedApCell = apCtrl;

					apCtrl.ShowWidget("_ActionPoint");
					var tweens = apCtrl.transform.GetComponentsInChildren<MRTweener>();
					foreach (var tween in tweens)
					{
						tween.ResetToBeginning();
					}
				}
				else
				{
					apCtrl.HideWidget("_ActionPoint");
				}
			}

			SetLabel("_PurchasedApLabel", StringHelper.GetText("Format.X", purchasedAp));

			var isApMax = chargedAp >= 5;
			ChangeWidgetEnable("_ActionPointTime", isApMax == false);
		}

		//-----------
		void _CacheRunnerWindowControllers()
		{
			// The order of this array fixes which grid cell belongs to which position.
			Array runnerPositionTypes = new RunnerPositionType[] { RunnerPositionType.FRONT, RunnerPositionType.MID, RunnerPositionType.TAIL };

			ClearGridCell("_Runners");
			foreach (RunnerPositionType runnerPosType in runnerPositionTypes)
			{
				var runnerController = AddGridCell<WindowController>("_Runners");
				if (runnerController.TryFindFirstUIView("_SlidingGroup", out UIView slidingGroup) == true)
				{
					var tweener = MRTweenerHelper.FindTweener(slidingGroup);
					if (tweener != null)
					{
						// The sliding tweener is disabled so it does not run until a swap starts
						// it.
						tweener.enabled = false;
					}
				}
				// Runner details stay hidden until _RefreshRunner binds a model.
				runnerController.HideWidget("_RunnerSet");
				_runnerWinCtrlDict.Add(runnerPosType, runnerController);
			}

			RefreshGrid("_Runners");
		}

		//-------------
		void _RefreshRunner()
		{
			var outGameInfo = RunnerOutGameInfo.Instance;
			var runnerModels = outGameInfo.GetAllOutGameRunners();

			foreach (var pair in _runnerWinCtrlDict)
			{
				var posType = pair.Key;
				var ctrl = pair.Value;
				var runnerID = string.Empty;
				// A cell is shown only when its position has a runner ID and a matching model;
				// otherwise it is hidden.
				if (outGameInfo.TryGetRunnerID(posType, out runnerID) == true)
				{
					var runnerModel = runnerModels.Find((m) => m.RunnerID == runnerID);
					if (runnerModel != null)
					{
						ctrl.ShowWidget("_RunnerSet");
						ctrl.BindDocument("_RunnerModel", runnerModel);
						continue;
					}
				}
				ctrl.HideWidget("_RunnerSet");
			}
		}

		//-------------
		void _OpenApStore(bool isEmptyAP)
		{
			if (WindowManager.TryOpenWindow<ApStorePopupController>("RunGame/UI/Popups/ApStorePopup", out var controller) == true)
			{
				// Succeeding in the AP store redraws the AP cells and closes the store; failing
				// there opens the in-app store with its empty-AP title.
				controller.SetApStoreState(_curGameMode, isEmptyAP);
				controller.AddOnApChangeSucceed(() => {
					_RefreshRemainAP();
					controller.CloseWindow();
					
				});
				controller.AddOnApChangeFailed(() => {
					_OpenInAppStore(true);
				});
			}
		}

		//-------------
		void _OpenInAppStore(bool isEmptyAP)
		{
			if (WindowManager.TryOpenWindow<InAppStorePopupController>("RunGame/UI/Popups/InAppStorePopup", out var controller) == true)
			{
				var title = string.Empty;
				// The flag only picks the title key.
				if (isEmptyAP == true)
				{
					title = "CashStore.EmptyTitle";
				}
				else
				{
					title = "CashStore.Title";
				}

				controller.SetLabel("_Title", StringHelper.GetText(title));
				// A purchase refreshes this popup's money label and closes the store.
				controller.AddOnPurchaseSucceed(() => {
					var outGameInfo = RunnerOutGameInfo.Instance;
					SetLabel("_MoneyLabel", outGameInfo.GameMoney.ToString());
					controller.CloseWindow();
				});
			}
		}

		//---------------
		void _RefreshStats()
		{
			// Stats with MaxStat in the last gacha result get the widened gauge. Others get the
			// base width.
			var statItemTypes = Enum.GetValues(typeof(RunnerStatType));
			foreach( RunnerStatType statItemType in statItemTypes)
			{
				if( _gachaedItems.ContainsKey(statItemType) == true )
				{
					if (_gachaedItems[statItemType].Contains(PurchaseItemType.MaxStat) == true)
					{
						_SyncStatGaugeSize(statItemType, true);
					}
					else
					{
						_SyncStatGaugeSize(statItemType, false);
					}
				}
				else
				{
					_SyncStatGaugeSize(statItemType, false);
				}
			}

			// The exp model gets the same gacha result, followed by a fixed time update of 10.
			_expModel.ResetExpItem(_gachaedItems);
			_expModel.UpdateTime(10f);
		}

		//---------
		void _SyncStatGaugeSize(RunnerStatType statType, bool isMaxStat)
		{
			// A stat whose PascalCase name is Attack maps to AttackStatGauge, the gauge
			// _InitGaugeSize measures.
			var statTypePascal = StringHelper.PascalCase(statType.ToString());
			var statGaugeKey = string.Format("{0}StatGauge", statTypePascal);
			if (TryFindFirstUIView("_ExpModel", statGaugeKey, out UIProgressBar gauge) == true)
			{
				if (isMaxStat == false)
				{
					gauge.backgroundWidget.width = _gaugeBackSizeX;
				}
				else
				{
					// The widened width is 1.5 times the base, truncated: a base of 10 gives 15,
					// and a base of 11 gives 16.
					gauge.backgroundWidget.width = (int)(_gaugeBackSizeX * 1.5f);
				}
			}
		}

		//-------
		void _InitGaugeSize()
		{
			// Only the attack gauge is measured, and its width is used as the base for every stat
			// gauge.
			if (TryFindFirstUIView("_ExpModel", "AttackStatGauge", out UIProgressBar gauge) == true)
			{
				_gaugeBackSizeX = gauge.backgroundWidget.width;
			}
		}

		//------------
		void _OnStatGacha()
		{
			// Each roll replaces the previous result entirely.
			_gachaedItems.Clear();
			RandomHelper.Shuffle(ref _itemCountGacha);
			var itemCount = _itemCountGacha[0];

			_ResetItemTypeGacha();
			// Each stat goes into the pool twice and each draw removes one entry, so one stat is
			// drawn at most twice. An eight-item roll needs at least four stat values.
			List<RunnerStatType> typeList = new List<RunnerStatType>();
			var statItemTypes = Enum.GetValues(typeof(RunnerStatType));
			foreach (RunnerStatType statItemType in statItemTypes)
			{
				typeList.Add(statItemType);
				typeList.Add(statItemType);
			}

			for (int i = 0; i < itemCount; ++i)
			{
				// MaxStat is taken out once drawn, so one roll yields at most one MaxStat;
				// StartingStat stays in the pool with odds of 4 in 5 until then.
				RandomHelper.Shuffle(ref _itemTypeGacha);
				var itemTypeGached = _itemTypeGacha[0];
				if (itemTypeGached == PurchaseItemType.MaxStat)
				{
					_itemTypeGacha.RemoveAt(0);
				}

				RandomHelper.Shuffle(ref typeList);
				var itemStatGached = typeList[0];
				typeList.RemoveAt(0);

				if (_gachaedItems.ContainsKey(itemStatGached) == true)
				{
					// Drawing the same type twice for a stat does not add it again.
					if (_gachaedItems[itemStatGached].Contains(itemTypeGached) == false)
					{
						_gachaedItems[itemStatGached].Add(itemTypeGached);
					}
				}
				else
				{
					List<PurchaseItemType> newItemList = new List<PurchaseItemType>();
					newItemList.Add(itemTypeGached);
					_gachaedItems.Add(itemStatGached, newItemList);
				}
			}

		}

		//--------
		void _ResetItemTypeGacha()
		{
			// Rebuilds the 4 StartingStat and 1 MaxStat pool, since a previous roll may have
			// removed MaxStat.
			_itemTypeGacha.Clear();
			_itemTypeGacha.Add(PurchaseItemType.StartingStat);
			_itemTypeGacha.Add(PurchaseItemType.StartingStat);
			_itemTypeGacha.Add(PurchaseItemType.StartingStat);
			_itemTypeGacha.Add(PurchaseItemType.StartingStat);
			_itemTypeGacha.Add(PurchaseItemType.MaxStat);
		}

	}

}
