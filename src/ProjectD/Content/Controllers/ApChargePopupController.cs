/*
 * Shows the AP charge popup: the possession model and a countdown until AP is full. While the
 * popup is enabled it listens for session possession changes; each change rebinds the model and
 * restarts the countdown. The countdown starts from PossessionModel.ApFullTimer, where null means
 * AP is already full. A coroutine then decreases a copy of that value once per second until it
 * runs out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Api;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Content.Managers;



namespace Telreto.ProjectD.Content.Controllers
{
	public class ApChargePopupController : WindowController
	{
		//
		// Private fields
		//
        private double? _fullTimer = 0.0;
        /// <summary>
        /// Stays null until _OnStartSucceeded looks it up; the timer code checks for that.
        /// </summary>
        private UILabel _fullChargeTimerLabel;
		
		
		//
		// Unity routines
		//
		protected override void _OnEnable()
		{
			ApiManager.RegisterToSession( 1, OnChangePossession, "possession" );
			// On the first enable the label may not be found yet, so the coroutine ends at once;
			// _OnStartSucceeded then calls _BindTimer again.
			_BindTimer();
		}
		
		protected override void _OnDisable()
		{
			StopAllCoroutines();
			ApiManager.UnregisterFromSession( OnChangePossession );
		}
		
		
		protected override void _OnStartSucceeded()
		{
			TryFindFirstUIView<UILabel>("_ApFullChargeTime", out _fullChargeTimerLabel);
			
			_BindTimer();
			_BindButtons();
			_BindModel();
		}
		
		
		//
		// Pivate methods
		//
		private void _BindModel()
		{
	        PossessionModel possessionModel				= BehaviourSingleton<Telreto.ProjectD.Content.Managers.ModelManager>.Instance.UserModel.PossessionModel;
			
	        //View 에 넣어주기
	        BindDocument( "_PossessionModel", possessionModel );
		}

		private void _BindButtons()
		{
			BindButtonClickEvent( "_CloseButton", CloseWindow);
			BindButtonClickEvent( "_ApChargeButton", _OnClickedChargeButton );
		}

		private void _BindTimer()
		{
	        _fullTimer				= BehaviourSingleton<Telreto.ProjectD.Content.Managers.ModelManager>.Instance.UserModel.PossessionModel.ApFullTimer;
			
			//시간이 있다면
			if( _fullTimer != null )
			{
				// Stopping first keeps a single countdown running, since every countdown would
				// decrease the same _fullTimer field.
				StopAllCoroutines();
				StartCoroutine( ChargeTimerRoutine() );
			}
			else
			{
				// A null timer is treated as already full, so no countdown starts.
				if( _fullChargeTimerLabel != null)
					_fullChargeTimerLabel.text			= StringHelper.GetText("ApCharge.Fullcharged");
			}
		}
		
		private IEnumerator ChargeTimerRoutine()
		{
			if( _fullChargeTimerLabel == null )
				yield break;

			// Each pass subtracts one second before showing it. For example, 3725.0 first shows
			// 01:02:04 (3724 s = 1 h, 124 % 60 ... 2 min, 4 s). Once the value is 1.0 or less, the
			// loop ends and the full-charge text is shown.
			while( _fullTimer > 1.0 )
			{
				//시간 차감
				_fullTimer				= _fullTimer - 1.0;
				//시간 계산
				int hour				= (int)( _fullTimer / 3600.0 );
				int minute				= (int)((_fullTimer % 3600.0)/60.0);
				int second				= (int)( _fullTimer % 60.0);
				//시간 String 으로 만들어 주기
				_fullChargeTimerLabel.text			= string.Format("{0:00}:{1:00}:{2:00}", hour, minute, second );
				
				//대기
				yield return new WaitForSeconds(1.0f);
			}
			
			if( _fullChargeTimerLabel != null)
				_fullChargeTimerLabel.text			= StringHelper.GetText("ApCharge.Fullcharged");
		}
		
       	private void OnChangePossession( System.Collections.Generic.Dictionary<string, object> prev, System.Collections.Generic.Dictionary<string, object> changed )
		{
			// Both steps read the latest possession model; prev and changed are not used.
			_BindModel();
			_BindTimer();
		}
		
		public override void CloseWindow()
		{
			base.CloseWindow();
			WindowManager.RefreshStackWindowDepth();
		}
		
		private void _OnClickedChargeButton()
		{
			
		}
	}
}
