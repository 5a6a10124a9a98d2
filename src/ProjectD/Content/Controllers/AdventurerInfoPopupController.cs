/*
 * Shows the current user's adventurer model in a popup and gives buttons for profile actions such
 * as changing the leader or nickname, using a coupon, opening settings and showing the sign-in
 * token. Subscriptions to session adventurer changes and to ConfigChanged events are made in
 * _OnAwake and removed in _OnDestroy. On start the buttons are wired and the model is bound to the
 * _AdvModel document. Each adventurer change rebinds the model. A leader or nickname setting
 * change asks the model to refresh those two values. Picking a character in the leader popup only
 * writes the leader setting, so the model learns of it through the config-change path.
 */
using UnityEngine;
using System.Collections.Generic;

using Telreto.ProjectD;
using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Api;

namespace Telreto.ProjectD.Content.Controllers
{
    public class AdventurerInfoPopupController : WindowController
    {
		//
		// Public
		//
		protected override void _OnAwake()
		{
			// Paired with _UnregisterEvents in _OnDestroy, so both subscriptions last exactly as
			// long as this window object.
			_RegisterEvents();
		}
		
		protected override void _OnDestroy()
		{
			_UnregisterEvents();
		}
		
		protected override void _OnStartSucceeded()
		{
	        _TryBindButtonsEvent();
			
	        var advModel = BehaviourSingleton<Telreto.ProjectD.Content.Managers.ModelManager>.Instance.UserModel.AdventurerModel;
	        BindDocument( "_AdvModel", advModel );
		}
		
		
		
		//
		// Private
		//
		#region [ Register events ]
		private void _RegisterEvents()
		{
			ApiManager.RegisterToSession( 1, _OnAdventurerChanged, "adventurer" );
			EventManager.RegisterEvent<Framework.Events.ConfigChanged>( _OnConfigChanged );
		}
		
		private void _UnregisterEvents()
		{
			ApiManager.UnregisterFromSession( _OnAdventurerChanged );
			EventManager.UnregisterEvent<Framework.Events.ConfigChanged>( _OnConfigChanged );
		}
		#endregion
		
		#region [ Button events ]
		private	bool _TryBindButtonsEvent()
		{
			BindButtonClickEvent("_ChangeLeader",			_OnClickedChangeLeader);
			BindButtonClickEvent("_ChangeNickname",			_OnClickedChangeNickname);
			BindButtonClickEvent("_UseCoupon",				_OnClickedUseCoupon);
			BindButtonClickEvent("_GameSetting",			_OnClickedGameSetting);
			BindButtonClickEvent("_Signin",					_OnClickedSignup);
			BindButtonClickEvent("_OpenOfficialSite",		_OnClickedOpenOfficialSite);
			BindButtonClickEvent("_CloseButton",			CloseWindow);
			BindButtonClickEvent("_LogOut",					_OnClickedLogOut );
			BindButtonClickEvent("_TokenCopy",				_OnClickedTokenCopy);
			return	true;
		}

		private void _OnClickedLogOut()
		{
			// Removes every entry stored through CryptoPlayerPrefs; the window itself stays open.
			CryptoPlayerPrefs.DeleteAll();
		}
		
		private void _OnClickedTokenCopy()
		{
			string clipStr = string.Empty;
			// The fetched token is written into the text-input popup's _Input label, so the user
			// can copy it from there.
			SignInTokenHelper.TryGetToken(out clipStr);
			
			Telreto.ProjectD.Framework.Controllers.WindowController popup;
			if( WindowManager.TryOpenWindow<Framework.Controllers.WindowController>("UI/Popups/TextInputPopup", out popup ))
			{
				UILabel label;
				if( popup.TryFindFirstUIView<UILabel>("_Input", out label ))
				{
					label.text = clipStr;
				}
				
				// Clearing before binding leaves the popup's close and OK buttons with only the
				// close action below, whatever was bound to them before.
				popup.ClearButtonClickEvent("_CloseButton" );
				popup.BindButtonClickEvent("_CloseButton", delegate() {
					popup.CloseWindow();
				});
				
				popup.ClearButtonClickEvent("_OkButton" );
				popup.BindButtonClickEvent("_OkButton", delegate() {
					popup.CloseWindow();
				});
			}
			
		}
		#endregion
		
		
		#region [ Close window ]
		public override void CloseWindow()
		{
			base.CloseWindow();
			// Runs after the base close, so the depths of the windows still stacked are recomputed
			// without this one.
			WindowManager.RefreshStackWindowDepth();
		}
		#endregion

		
		#region [ Api changing events ]
		private void _OnAdventurerChanged(Dictionary<string, object> prevData, Dictionary<string, object> changedData)
		{
	        var advModel = BehaviourSingleton<Telreto.ProjectD.Content.Managers.ModelManager>.Instance.UserModel.AdventurerModel;
	        // The whole adventurer model is rebound; prevData and changedData are not read.
	        BindDocument( "_AdvModel", advModel );
		}
		#endregion
		
		
		#region [ Config changed event ]
		private void _OnConfigChanged(Framework.Events.ConfigChanged ev)
		{
			// Only the leader and nickname settings matter here; every other config key is
			// ignored.
			if( ev.SettingKey == UserSetting.DUMMY_LEADER_ID || ev.SettingKey == UserSetting.DUMMY_NICKNAME )
			{
				var advModel = BehaviourSingleton<Telreto.ProjectD.Content.Managers.ModelManager>.Instance.UserModel.AdventurerModel;
				advModel.DummyRefreshLeaderIDAndNickName();
			}
		}
		#endregion


		#region [ Advanturer Info ]
		private void _OnClickedChangeLeader()
		{
			SelectOwnCharPopupController selectOwnCharPopup;
			if( WindowManager.TryOpenWindow("UI/Popups/SelectOwnCharPopup", out selectOwnCharPopup ))
			{
				var advModel = BehaviourSingleton<Telreto.ProjectD.Content.Managers.ModelManager>.Instance.UserModel.AdventurerModel;
				// The current LeaderID is passed along with this controller and the handler's name
				// as a string, so renaming _OnClickedEachCharCell also means changing that string.
				selectOwnCharPopup.BindCharCellSelected( this, "_OnClickedEachCharCell", advModel.LeaderID );
			}
		}


		private void _OnClickedEachCharCell(OutGameCharModel selectedCharModel)
		{
			// Writes the chosen CharID as the leader setting; the model picks it up in
			// _OnConfigChanged when a ConfigChanged event for that key arrives.
			Telreto.ProjectD.Framework.Configs.UserConfig.SetString( UserSetting.DUMMY_LEADER_ID, selectedCharModel.CharID );
		}


		private void _OnClickedChangeNickname()
		{
			ChangeNicknamePopupController changeNicknamePopup;
			WindowManager.TryOpenWindow("UI/Popups/ChangeNicknamePopup", out changeNicknamePopup);
		}

		private void _OnClickedUseCoupon()
		{
			UseCouponPopupController useCouponPopup;
			WindowManager.TryOpenWindow("UI/Popups/UseCouponPopup", out useCouponPopup);
		}
		
		private void _OnClickedGameSetting()
		{
			GameSettingPopupController gameSettingPopup;
			WindowManager.TryOpenWindow("UI/Popups/GameSettingPopup", out gameSettingPopup);
		}

		private void _OnClickedSignup()
		{
		}

		private void _OnClickedOpenOfficialSite()
		{
        	string officialWebUrl = "http://www.studio.example/";
			Application.OpenURL( officialWebUrl );
		}
		#endregion
    }
}
