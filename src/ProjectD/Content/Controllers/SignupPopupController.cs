/*
 * Wires a popup window's buttons once the base controller reports a successful start. Three
 * sign-up buttons go to their own click handlers, and the close button goes to the inherited
 * CloseWindow. Event registration runs on awake and unregistration runs on destroy, so the two are
 * paired over the controller's lifetime.
 */
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Types;
using UnityEngine;

namespace Telreto.ProjectD.Content.Controllers
{
	public class SignupPopupController : WindowController
	{
		public SignupPopupController()
		{
		}

		protected override void _OnAwake()
		{
			this._RegisterEvents();
		}

		protected override void _OnDestroy()
		{
			this._UnregisterEvents();
		}

		protected override void _OnStartSucceeded()
		{
			this._TryBindButtonsEvent();
		}
		
		private void _RegisterEvents()
		{
		}

		private void _UnregisterEvents()
		{
		}

		/// <summary>
		/// Buttons are found by child name, so each name must match a button in this window; the
		/// method always returns true.
		/// </summary>
		private bool _TryBindButtonsEvent()
		{
			base.BindButtonClickEvent("_SignupFB", new EventDelegate.Callback(this._OnClickedSignupWithFacebook));
			base.BindButtonClickEvent("_SignupTwitter", new EventDelegate.Callback(this._OnClickedSignupWithTwitter));
			base.BindButtonClickEvent("_SignupKakao", new EventDelegate.Callback(this._OnClickedSignupWithKakao));
			base.BindButtonClickEvent("_CloseButton", new EventDelegate.Callback(CloseWindow));
			return true;
		}
		
		private void _OnClickedSignupWithFacebook()
		{
		}
		
		private void _OnClickedSignupWithTwitter()
		{
		}
		
		private void _OnClickedSignupWithKakao()
		{
		}
	}
}
