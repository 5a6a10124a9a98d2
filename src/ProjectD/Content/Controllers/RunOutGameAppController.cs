/*
 * Boots the lobby scene. On awake it creates the sound, game-service, analytics, table,
 * statistics, ad and purchase singletons and prepares the sign-in text glyphs. The scene coroutine
 * then waits for sign-in before building the lobby. Building the lobby loads possessions and AP,
 * opens the lobby window bound to the account model, requests store product data, and grants any
 * dormancy or on-time rewards. Analytics sessions follow the application's pause state.
 */
using Telreto.ProjectD.Content.Configs;
using Telreto.ProjectD.Content.Infos;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Protos;
using Telreto.ProjectD.Content.Singletons;
using Telreto.ProjectD.Content.Supervisor;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Content.Tables;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Framework.Controllers;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Telreto.ProjectD.Content.Controllers
{
	public class RunOutGameAppController : AppController
	{
		[SerializeField]
		private Font _usedFont;

		private RunOutGameController _runOutGameController;

		public RunOutGameAppController()
		{
		}

		protected override void _OnAwake ()
		{
			// Resets the time scale to 1, so timed behaviour in this scene runs at normal speed
			// whatever an earlier scene left.
			Time.timeScale = 1;

			BehaviourSingleton<SoundPlayer>.CreateInstance();
			BehaviourSingleton<SoundPlayer>.Instance.PlayBGM("lobby", true);

			StaticSingleton<GameServiceSupervisor>.CreateInstance();
			StaticSingleton<GameServiceSupervisor>.Instance.TryPrepare();

			BehaviourSingleton<GoogleAnalyticsSupervisor>.CreateInstance();

			// Tables are loaded here because the text lookups below read RunGameTextTable.
			StaticSingleton<RunGameTableManager>.CreateInstance ();
			StaticSingleton<RunGameTableManager>.Instance.LoadTables ();

			StaticSingleton<InGameStatistics> .CreateInstance ();
			StaticSingleton<InGameStatistics>.Instance.Initialize ();

			BehaviourSingleton<AdSupervisor>.CreateInstance();

			InAppPurchaseSupervisor.CreateInstance();
				
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
			Application.targetFrameRate = 30;

			// Joins the sign-in texts that are found, skipping missing keys, and asks the font to
			// put their characters into its texture at size 24 before they are first displayed.
			var textTable = StaticSingleton<RunGameTableManager>.Instance.RunGameTextTable;
			var cachedText = string.Empty;
			var tempStr = string.Empty;
			if (textTable.TryGetText("Signin.SigninStart", out tempStr))
			{
				cachedText = string.Format ("{0}{1}", cachedText, tempStr);
			}
			if (textTable.TryGetText("Signin.LoadProtoFromCloud", out tempStr))
			{
				cachedText = string.Format ("{0}{1}", cachedText, tempStr);
			}
			if (textTable.TryGetText("Signin.LoadAchievements", out tempStr))
			{
				cachedText = string.Format ("{0}{1}", cachedText, tempStr);
			}

			if (_usedFont != null)
			{
				_usedFont.RequestCharactersInTexture(cachedText, 24);
			}
		}

		protected override IEnumerator _MakeScene (Action<StartState> onResult)
		{
			// Waits for sign-in before building the lobby, and reports SUCCEEDED once it gets
			// there.
			BehaviourSingleton<GoogleAnalyticsSupervisor>.Instance.StartSession();

			yield return StartCoroutine (_AsyncAuthenticate ());
			
			_MakeOutGame ();
			onResult (StartState.SUCCEEDED);
		}

		private void _MakeOutGame()
		{
			// Possessions load before AP and runner models, and all of these exist before the
			// lobby window binds the account model.
			BehaviourSingleton<RunnerOutGameInfo> .CreateInstance();
			BehaviourSingleton<RunnerOutGameInfo>.Instance.LoadUserPossession ();
			// Read before LoadWaitingChargedAP writes the current time over it.
			bool hasAccessTime = CryptoPlayerPrefs.HasKey("latest_access_time");
			long latestAccessTime = CryptoPlayerPrefs.GetLong("latest_access_time", 0);
			BehaviourSingleton<RunnerOutGameInfo>.Instance.LoadWaitingChargedAP ();
			BehaviourSingleton<RunnerOutGameInfo>.Instance.MakeOutGameRunnerModels ();
			if (StaticSingleton<GameServiceSupervisor>.Instance.Authenticated)
			{
			}

			if (UIRootWindowManager.TryOpenWindow<RunOutGameController>("RunGame/UI/Popups/RunOutGame", out _runOutGameController)) 
			{
				var accountModel = BehaviourSingleton<RunnerOutGameInfo> .Instance.AccountModel;
				_runOutGameController.BindDocument ("_AccountModel", accountModel);
			}

			var iapSupervisor = InAppPurchaseSupervisor.Instance;
			// Requests store data for the two crystal products; both callbacks are empty, so the
			// outcome is not acted on here.
			var productIds = new string[] {"frr_crystal_01", "frr_crystal_02"};
			iapSupervisor.RequestProductData (productIds, 
				delegate() {
				}, delegate() {
				});

			_CheckSigninRewards(hasAccessTime, latestAccessTime);
		}

		protected override bool _TryMakeScene ()
		{
			return true;
		}
			
		/// <summary>
		/// Unity calls this on pause and resume; the analytics session stops while paused and
		/// restarts on return.
		/// </summary>
		private void OnApplicationPause(bool paused)
		{
			if (paused)
				BehaviourSingleton<GoogleAnalyticsSupervisor>.Instance.StopSession();
			else
				BehaviourSingleton<GoogleAnalyticsSupervisor>.Instance.StartSession();
		}

		/// <summary>
		/// Returns at once when already authenticated; otherwise it opens the sign-in popup and
		/// yields each frame until the popup reports success.
		/// </summary>
		private IEnumerator _AsyncAuthenticate()
		{
			var googleInst = StaticSingleton<GameServiceSupervisor>.Instance;

			if (googleInst.Authenticated) 
			{
				yield break;
			}

			SigninPopupController signinPopupCtrl;
			if (!UIRootWindowManager.TryOpenWindow<SigninPopupController>(
					"RunGame/UI/Popups/SigninPopup", out signinPopupCtrl)) 
			{
				yield return null;
			}

			var isSigninSuccess = false;
			signinPopupCtrl.TryPrepare(delegate(bool isSuccess) 
				{
					if (isSuccess)
					{
						isSigninSuccess = true;
					}
				}
			);

			while (!isSigninSuccess) 
			{
				yield return null;
			}
		}

		/// <summary>
		/// Gives nothing when no access time was saved. Grants 10 crystals when the last visit's
		/// date is exactly three days before today: last seen on the 1st and today the 4th gives 3.
		/// Then runs the three on-time checks.
		/// </summary>
		private void _CheckSigninRewards(bool hasAccessTime, long rawTime)
		{
			if (!hasAccessTime)
				return;

			var dormancyTime = DateTime.FromBinary(rawTime);
			var diffDay = (DateTime.Today - dormancyTime.Date).Days;

			if (diffDay == 3)
			{
				var savedStr = "dormancy_reward_receive_date";
				var needReward = true;
				// The dormancy reward is withheld if it was last received less than 24 hours ago.
				if (CryptoPlayerPrefs.HasKey(savedStr))
				{
					var receiveTime = DateTime.FromBinary(CryptoPlayerPrefs.GetLong(savedStr));
					if (DateTime.Now.Subtract(receiveTime).TotalDays < (1))
					{
						needReward = false;
					}
				}

				if (needReward)
				{
					_ShowRewardWindow(
						StringHelper.GetText("DormancyReward.Title"),
						"Crystal", 10);
					BehaviourSingleton<RunnerOutGameInfo>.Instance.AddCash(10, false);

					CryptoPlayerPrefs.SetLong(savedStr, DateTime.Now.ToBinary());
				}
			}

			// On-time rewards: 5 AP at 9:00, 5 crystals at 12:00 and 5 AP at 18:00.
			_CheckOnTimeReward (9, "ActionPoint", 5);
			_CheckOnTimeReward (12, "Crystal", 5);
			_CheckOnTimeReward (18, "ActionPoint", 5);
		}

		/// <summary>
		/// Pays once when the time is strictly inside the hour after baseHour today. With baseHour
		/// 9, 9:30 gives 30 minutes and pays, while exactly 9:00 or 10:00 does not. A receipt under
		/// 24 hours old, stored per hour under a key such as ontime_9_receive_date, blocks the
		/// reward.
		/// </summary>
		private void _CheckOnTimeReward(int baseHour, string currencyName, int rewardAmount)
		{
			var userInfo = BehaviourSingleton<RunnerOutGameInfo>.Instance;

			var savedKey = string.Format("ontime_{0}_receive_date", baseHour);
			if (CryptoPlayerPrefs.HasKey(savedKey))
			{
				var receiveTime = DateTime.FromBinary(CryptoPlayerPrefs.GetLong(savedKey));
				if (DateTime.Now.Subtract(receiveTime).TotalDays < (1))
				{
					return;
				}
			}

			var todayDate = DateTime.Today.AddHours(baseHour);
			var diffMinutes = DateTime.Now.Subtract(todayDate).TotalMinutes;

			if (0 < diffMinutes && diffMinutes < 60)
			{
				_ShowRewardWindow (StringHelper.GetText("OnTimeReward.Title"),
					currencyName, rewardAmount);
				// ActionPoint goes to normal AP, Crystal to cash and Money to game money; any
				// other name still shows the window and stores the receipt.
				if (currencyName.Equals("ActionPoint"))
				{
					userInfo.AddNormalAP(rewardAmount, true);
				}
				else if (currencyName.Equals("Crystal"))
				{
					userInfo.AddCash(rewardAmount, false);
				}
				else if (currencyName.Equals("Money"))
				{
					userInfo.AddGameMoney(rewardAmount);
				}

				CryptoPlayerPrefs.SetLong(savedKey, DateTime.Now.ToBinary());
			}	
		}

		/// <summary>
		/// Opens the simple reward popup with the title, a body text built from the amount, and an
		/// icon chosen by currency name; an unknown name leaves the icon name empty.
		/// </summary>
		private void _ShowRewardWindow(string title, string currencyName, int rewardAmount)
		{
			WindowController controller;
			if (UIRootWindowManager.TryOpenWindow<WindowController>("RunGame/UI/Popups/SimpleRewardPopup", out controller))
			{
				controller.SetLabel("_Title", title);
				controller.SetLabel("_Message", StringHelper.GetText("OnTimeReward.Body", rewardAmount));

				var iconName = string.Empty;
				if (currencyName.Equals("ActionPoint"))
				{
					iconName = "icon_wing";
				}
				else if (currencyName.Equals("Crystal"))
				{
					iconName = "icon_crystal_and";
				}
				else if (currencyName.Equals("Money"))
				{
					iconName = "icon_money";
				}

				UISprite iconSprite;
				if (controller.TryFindFirstUIView<UISprite>("_RewardIcon", out iconSprite))
				{
					iconSprite.ResetAnchors();
					iconSprite.spriteName = iconName;
				}

				controller.BindButtonClickEvent("_CloseButton", controller.CloseWindow);
			}
		}
	}
}
