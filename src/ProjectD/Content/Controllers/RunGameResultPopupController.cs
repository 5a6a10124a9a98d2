/*
 * Shows the end-of-run result popup. StartShowResult stores the mode and models in fields, waits
 * for a lookup of the player's neighbouring leaderboard entries, then binds the experience and end
 * documents and starts a coroutine that updates achievements. On a best score the coroutine
 * reports to the leaderboard, rebuilds the end model from the returned score and looks the
 * neighbours up again. Only after that are the four buttons enabled. Retry spends mode-specific AP
 * before reloading the run scene.
 */
using Telreto.ProjectD.Content.Configs;
using Telreto.ProjectD.Content.Infos;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Content.Protos;
using Telreto.ProjectD.Content.Singletons;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Content.Supervisor;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.SocialPlatforms;

namespace Telreto.ProjectD.Content.Controllers
{
	public class RunGameResultPopupController : WindowController
	{
		private bool _isClear;

		/// <summary>
		/// Set in StartShowResult; it selects the leaderboard, the play-count key, the AP type
		/// spent on retry and the scene to reload.
		/// </summary>
		private RunGameMode _curGameMode;
		private RunGameExpModel _cachedExpModel;
		/// <summary>
		/// Bound as _EndModel; the ranker lookup writes rank and names into it, and a best-score
		/// report replaces it with a new instance.
		/// </summary>
		private RunGameEndModel _cachedEndModel;

		public RunGameResultPopupController()
		{
		}

		protected override void _OnAwake()
		{
			BindButtonClickEvent("_ShowAds", new EventDelegate.Callback(_OnClickedShowAd));
			BindButtonClickEvent("_CloseButton", new EventDelegate.Callback(_OnClickedCloseWindow));
			BindButtonClickEvent("_RetryButton", new EventDelegate.Callback(_OnClickedRetry));
			BindButtonClickEvent("_LeaderboardButton", new EventDelegate.Callback(_OnClickedShowLeaderboard));
		}

		protected override void _OnEnable()
		{
			var userInfo = BehaviourSingleton<RunnerOutGameInfo>.Instance;
			var gInst = StaticSingleton<InGameStatistics>.Instance;
			// Credits the run's money every time the popup is enabled.
			userInfo.AddGameMoney(gInst.Money);
			base._OnEnable();
			// Buttons stay disabled until the result sequence calls _OnScoreShowEnded.
			_ChangeButtonVisible(false);
			string[] allButtonNames = {
				"_ShowAds",
				"_CloseButton",
				"_RetryButton",
				"_LeaderboardButton"
			};
			foreach (var name in allButtonNames)
			{
				ChangeWidgetEnable (name, false);
			}
			// The ad reward panel, new-score icon and ranking spinner start hidden; the ad handler
			// and _AsyncResultShow turn them on.
			HideWidget("_AdRewardGroup");
			ChangeWidgetEnable("_IconNewScore", false);
			ChangeWidgetEnable ("_RankingLoadingGroup", false);
		}

		protected override void _OnOpenWindow()
		{
			if (BehaviourSingleton<GoogleAnalyticsSupervisor>.Instance == null) 
			{
				return;
			}
			BehaviourSingleton<GoogleAnalyticsSupervisor>.Instance.GameResultOpen();
		}

		public void StartShowResult(bool isClear, RunGameExpModel expModel, RunGameMode gameMode)
		{
			// The high score is the larger of the stored best and this run's score: a best of 900
			// with a score of 1200 gives 1200.
			var score = StaticSingleton<InGameStatistics> .Instance.CalculateFinalScore();

			var highScore = StaticSingleton<InGameStatistics>.Instance.BestScore;
			if (highScore < score)
			{
				highScore = score;
			}

			_cachedEndModel = new RunGameEndModel(score, highScore, 
				StaticSingleton<InGameStatistics>.Instance.Money, StaticSingleton<InGameStatistics>.Instance.RunDistance);

			StartShowResult(isClear, _cachedEndModel, expModel, gameMode);
		}

		public void StartShowResult(bool isClear, RunGameEndModel endModel, RunGameExpModel expModel, RunGameMode gameMode)
		{
			// Fields are set first because the lookup callbacks and _AsyncResultShow read
			// _curGameMode and _cachedEndModel.
			_isClear = isClear;
			_curGameMode = gameMode;
			_cachedExpModel = expModel;
			_cachedEndModel = endModel;
			ChangeWidgetEnable ("_ClearGroup", isClear);
			ChangeWidgetEnable ("_GameOverGroup", !isClear);

			// isSucceed is ignored, so a failed lookup still binds the models and starts the
			// result coroutine.
			_BindLatestBothSideRankers(delegate(bool isSucceed) {
				BindDocument ("_ExpModel", _cachedExpModel);
				BindDocument ("_EndModel", _cachedEndModel);

				var bestScored = endModel.IsBestScored;
				StartCoroutine(_AsyncResultShow(bestScored));
			});

			_SavePlayCount(gameMode);
		}

		/// <summary>
		/// Adds one to a per-mode counter; a missing key counts as zero, so the first run stores 1
		/// and a stored 4 becomes 5. Modes other than INFINITE use the normal key.
		/// </summary>
		private void _SavePlayCount(RunGameMode gameMode)
		{
			if (gameMode == RunGameMode.INFINITE) {
				int playCount = 1;

				if (CryptoPlayerPrefs.HasKey ("infinite_mode_play_count")) {
					playCount += CryptoPlayerPrefs.GetInt ("infinite_mode_play_count");
				}

				CryptoPlayerPrefs.SetInt ("infinite_mode_play_count", playCount);
			} else {
				int playCount = 1;

				if (CryptoPlayerPrefs.HasKey ("normal_mode_play_count")) {
					playCount += CryptoPlayerPrefs.GetInt ("normal_mode_play_count");
				}

				CryptoPlayerPrefs.SetInt ("normal_mode_play_count", playCount);
			}


		}

		private IEnumerator _AsyncResultShow(bool bestScored)
		{
			var inst = StaticSingleton<InGameStatistics>.Instance;
			yield return null;

			var gpgs = StaticSingleton<GameServiceSupervisor>.Instance;
			// The distance is cast before dividing, so 1234.5 gives 123; money is divided and then
			// cast, so 2500 gives 250 steps and 25 steps.
			gpgs.IncrementAchievement ("ACHIEVEMENT_ID_TOTAL_DISTANCE", (int)StaticSingleton<InGameStatistics>.Instance.RunDistance / 10);
			gpgs.IncrementAchievement ("ACHIEVEMENT_ID_MONEY_100K", (int)(StaticSingleton<InGameStatistics>.Instance.Money / 10));
			gpgs.IncrementAchievement ("ACHIEVEMENT_ID_MONEY_1M", (int)(StaticSingleton<InGameStatistics>.Instance.Money / 100));

			if (bestScored)
			{
				yield return new WaitForSeconds (0.25f);

				ChangeWidgetEnable ("_IconNewScore", true);
				ChangeWidgetEnable ("_RankingLoadingGroup", true);

				// Both report callbacks clear this flag, so the wait ends on success or failure.
				var waitingReport = true;
				inst.ReportIngameStatistics (_curGameMode, 
					delegate(IScore userScore) {
						// The new model uses the reported value as both score and high score and
						// drops the earlier rank data, hence the second lookup below.
						if (userScore != null)
						{
							_cachedEndModel = new RunGameEndModel((int) userScore.value, (int)userScore.value, 
								StaticSingleton<InGameStatistics>.Instance.Money, StaticSingleton<InGameStatistics>.Instance.RunDistance);
						}
						waitingReport = false;
					}, delegate() 
					{
						waitingReport = false;
					});

				while(waitingReport)
				{
					yield return null;
				}

				// The spinner hides and the buttons show whether or not this lookup succeeds.
				_BindLatestBothSideRankers (delegate(bool isSucceed) {
					ChangeWidgetEnable ("_RankingLoadingGroup", false);

					BindDocument ("_EndModel", _cachedEndModel);
					_OnScoreShowEnded ();
				});

				while(waitingReport)
				{
					yield return null;
				}
			}
			else
			{
				// Without a best score the buttons appear at once, with no leaderboard round trip.
				ChangeWidgetEnable ("_IconNewScore", false);
				_OnScoreShowEnded ();
			}
		}

		private void _OnScoreShowEnded()
		{
			_ChangeButtonVisible (true);
		}

		/// <summary>
		/// Finds the local user in the mode's leaderboard by user id, stores its rank and the
		/// adjacent entries in _cachedEndModel, then loads those neighbours' profiles for names.
		/// onBindEnded gets false only when loading the scores fails.
		/// </summary>
		private void _BindLatestBothSideRankers(Action<bool> onBindEnded)
		{
			var gpgs = StaticSingleton<GameServiceSupervisor>.Instance;
			var leaderboardID = RunConfig.GetLeaderboardID (_curGameMode);

			gpgs.LoadUserScores (leaderboardID, true, 
				delegate(List<IScore> loadedScores) {
					var userID = gpgs.UserID;

					var myScoreIndex = loadedScores.FindIndex(score=> score.userID.Equals(userID));
					if (myScoreIndex < 0)
					{
						// not found
						if (onBindEnded != null)
						{
							onBindEnded (true);
						}
						return;
        		}
        		else
        		{
						// found!
						IScore prevScore = null, nextScore = null;
						var openUserIDs = new List<string>();
						// With five scores and the user at index 0, only index 1 is taken, as
						// next; at index 4, only index 3 is taken, as previous.
						if (myScoreIndex > 0)
						{
							prevScore = loadedScores[myScoreIndex-1];
							openUserIDs.Add (prevScore.userID);
						}
						if (myScoreIndex < loadedScores.Count-1)
						{
							nextScore = loadedScores[myScoreIndex+1];
							openUserIDs.Add (nextScore.userID);
						}

						// Rank is set before the profile request, so it is on the model even
						// before the names arrive.
						_cachedEndModel.SetRankScore (loadedScores[myScoreIndex].rank, prevScore, nextScore);

						gpgs.LoadUsers (openUserIDs.ToArray(), 
							delegate(List<IUserProfile> profileList) {
								_cachedEndModel.SetUserName(gpgs.LocalUser.userName);
								if (prevScore != null)
								{
									// A neighbour id missing from the returned profiles gives null
									// here and leaves that name unset.
									var prevUserProfile = profileList.Find(p=>p.id.Equals(prevScore.userID));
									if (prevUserProfile != null)
									{
										_cachedEndModel.SetPrevRankerName(prevUserProfile.userName);
									}
								}
								if (nextScore != null)
								{
									var nextUserProfile = profileList.Find(p=>p.id.Equals(nextScore.userID));
									if (nextUserProfile != null)
									{
										_cachedEndModel.SetNextRankerName(nextUserProfile.userName);
									}
								}

								BindDocument ("_EndModel", _cachedEndModel);

								if (onBindEnded != null)
								{
									onBindEnded (true);
								}
							});
					}
				}, delegate() {
					if (onBindEnded != null)
					{
						onBindEnded (false);
					}
			});
		}

		private void _OnClickedShowAd()
		{
			var info = BehaviourSingleton<RunnerOutGameInfo>.Instance;
			BehaviourSingleton<AdSupervisor> .Instance.ShowVideoAd(AdvertiseType.ADDITIONAL_REWARD, 
				delegate(bool result, string rewardName, int rewardAmount) {
					if (result)
					{
						var amount = rewardAmount;
						// A non-positive amount falls back to 1000; only a reward named Money is
						// credited below.
						if (amount <= 0)
							amount = 1000;

						BehaviourSingleton<GoogleAnalyticsSupervisor>.Instance.AdPurchase("free_reward", rewardName);
						ShowWidget("_AdRewardGroup");
						HideWidget("_ShowAds");

						SetLabelWithTextKey("_ReceivedBonusTitle", string.Format("FreeReward.{0}", rewardName));
						SetLabel("_ReceivedBonusAmount", amount.ToString());
						if (rewardName == "Money")
						{
							info.AddGameMoney(amount);
						}
					}
			});
		}

		private void _OnClickedCloseWindow()
		{
			SceneManager.LoadScene ("RunOutGame");
		}

		private void _OnClickedRetry()
		{
			// Without runners available to start, retry shows an alert and spends nothing.
			if (!BehaviourSingleton<RunnerOutGameInfo> .Instance.CheckIsStartRunGameRunners())
			{
				WindowController controller;
				if (WindowManager.TryOpenWindow<WindowController>("RunGame/UI/Popups/SimpleAlertPopup", out controller))
				{
					controller.SetLabelWithTextKey("_Title", "AlertTitle.EmptyRental");
					controller.SetLabelWithTextKey("_Message", "AlertMessage.EmptyRental");
					controller.BindButtonClickEvent("_CloseButton", controller.CloseWindow);
				}
				return;
			}

			var userInfo = BehaviourSingleton<RunnerOutGameInfo>.Instance;
			// Failing to spend AP opens the AP store instead of loading the scene; other modes
			// spend no AP.
			if (_curGameMode == RunGameMode.NORMAL)
			{
				if (!userInfo.TryUseNormalAP())
				{
					_OpenApStore ();
					return;
				}
			}
			else if (_curGameMode == RunGameMode.INFINITE)
			{
				if (!userInfo.TryUseInfiniteAP())
				{
					_OpenApStore ();
					return;
				}
			}
			// The score request is fired before the scene load, and its callback writes into the
			// statistics singleton whenever it answers.
			StaticSingleton<GameServiceSupervisor>.Instance.LoadUserScore(RunConfig.GetLeaderboardID(_curGameMode), (loaded) => {
				StaticSingleton<InGameStatistics>.Instance.SetLeaderboardScore((int)loaded);
			});
			AsyncSceneLoader.LoadLevel(RunConfig.GetSceneName(_curGameMode));
		}

		private void _OnClickedShowLeaderboard()
		{
			var gpgs = StaticSingleton<GameServiceSupervisor>.Instance;
			var leaderboardID = RunConfig.GetLeaderboardID(_curGameMode);
			// The weekly leaderboard opens only for an authenticated user; otherwise the click
			// does nothing.
			if (gpgs.Authenticated)
			{
				gpgs.ShowLeaderboard (leaderboardID, LeaderboardTime.Weekly);
			}
		}

		/// <summary>
		/// A successful AP change closes the AP store; a failed one opens the in-app store.
		/// </summary>
		private void _OpenApStore()
		{
			ApStorePopupController controller;
			if (WindowManager.TryOpenWindow<ApStorePopupController>("RunGame/UI/Popups/ApStorePopup", out controller))
			{
				controller.SetApStoreState(_curGameMode, true);
				controller.AddOnApChangeSucceed(()=> 
					{
						controller.CloseWindow();
					});
				controller.AddOnApChangeFailed(()=>
					{
						_OpenInAppStore();
					});
			}
		}

		private void _OpenInAppStore()
		{
			InAppStorePopupController controller;
			if (WindowManager.TryOpenWindow<InAppStorePopupController>("RunGame/UI/Popups/InAppStorePopup", out controller))
			{
				controller.SetLabelWithTextKey("_Title", "CashStore.EmptyTitle");
				controller.AddOnPurchaseSucceed(()=>
					{
						controller.CloseWindow();
					});
			}
		}

		/// <summary>
		/// Showing replays each button's tweens from the start, so the entry animation runs every
		/// time.
		/// </summary>
		private void _ChangeButtonVisible (bool visible)
		{
			string[] allButtonNames = {
				"_ShowAds",
				"_CloseButton",
				"_RetryButton",
				"_LeaderboardButton"
			};

			if (visible == false) 
			{
				foreach (var name in allButtonNames) {
					ChangeWidgetEnable (name, false);
				}
			} else {
				foreach (var name in allButtonNames) {
					ChangeWidgetEnable (name, true);
					_PlayWidgetTweeners (name);
				}
			}
		}

		private void _PlayWidgetTweeners(string widgetName)
		{
			UIView targetView;
			if (TryFindFirstUIView<UIView>(widgetName, out targetView))
			{
				var allTweeners = targetView.GetComponentsInChildren<MRTweener>();
				foreach(var tw in allTweeners)
				{
					tw.ResetToBeginning();
					tw.PlayForward();
				}
			}
		}

		/// <summary>
		/// The body is empty, so CloseWindow calls leave this popup open; the close button loads
		/// the lobby scene instead.
		/// </summary>
		public override void CloseWindow ()
		{
			
		}
	}
}
