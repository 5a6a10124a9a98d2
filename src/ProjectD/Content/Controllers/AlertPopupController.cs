/*
 * Runs a general alert dialog in one of two layouts: Yes and No buttons, or a single OK button.
 * Each enable calls Reset, which restores the Yes/No layout, rebinds all three buttons to close
 * the popup and restores the default button labels. A SetAlertWithYesOrNoButton or
 * SetAlertWithOkButton call then sets the title and message, chooses which buttons are visible
 * and, when given, binds extra callbacks. SetAlertPopupDepth sets the depth of the panel on this
 * object.
 */
using UnityEngine;
using Telreto.ProjectD;
using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Content.Managers;



namespace Telreto.ProjectD.Content.Controllers
{
    public class AlertPopupController : WindowController
    {
		UIPanel		_cachedPanel;
		
		
		//
		// Public
		//
		protected override void _OnAwake()
		{
		}
		
		protected override void _OnEnable()
		{
			// Runs on every enable, so a reused popup starts from the default Yes/No state before
			// a SetAlert method configures it.
			Reset();
			
		}
		
		public void Reset()
		{
			HideWidget( "_OkButton" );
			ShowWidget( "_YesButton" );
			ShowWidget( "_NoButton" );
			
			// Each button is cleared first, so callbacks bound during an earlier showing do not
			// fire again.
			ClearButtonClickEvent("_YesButton");
			BindButtonClickEvent("_YesButton", _DeactivateAlertPopup);
			
			ClearButtonClickEvent("_NoButton");
			BindButtonClickEvent("_NoButton", _DeactivateAlertPopup);
			
			ClearButtonClickEvent("_OkButton");
			BindButtonClickEvent("_OkButton", _DeactivateAlertPopup);
			
			SetLabelWithTextKey("_YesButtonLabel",	"AlertPopup.Yes");
			SetLabelWithTextKey("_NoButtonLabel",	"AlertPopup.No");
			SetLabelWithTextKey("_OkButtonLabel",	"AlertPopup.Ok");
		}
		
		public void SetAlertPopupDepth( int depth )
		{
			// The UIPanel is fetched from this object on first use and cached. If there is none,
			// the call does nothing and the lookup is tried again next time.
			if( _cachedPanel == null )
			{
				_cachedPanel	= GetComponent<UIPanel>();
				if( _cachedPanel == null )
					return;
			}
			
			_cachedPanel.depth	= depth;
		}

        public void SetAlertWithYesOrNoButton(string title, string message)
        {
			// Null button texts and callbacks give the default Yes/No labels and leave the button
			// bindings unchanged.
			SetAlertWithYesOrNoButton( title, message, null, null, null, null );
        }
		
		public void SetAlertWithYesOrNoButton(string title, string message, EventDelegate.Callback yesCallBack, EventDelegate.Callback noCallBack)
		{
			SetAlertWithYesOrNoButton( title, message, null, null, yesCallBack, noCallBack );
		}
	
        public void SetAlertWithYesOrNoButton(string title, string message, string yesButton, string noButton, EventDelegate.Callback yesCallBack, EventDelegate.Callback noCallBack)
        {
			HideWidget( "_OkButton" );
			ShowWidget( "_YesButton" );
			ShowWidget( "_NoButton" );

            SetLabel("_Title", title);
            SetLabel("_Message", message);

			if( string.IsNullOrEmpty(yesButton) )
				SetLabelWithTextKey("_YesButtonLabel",	"AlertPopup.Yes");
			else
				SetLabel("_YesButtonLabel",	yesButton);
				
			if( string.IsNullOrEmpty(noButton) )
				SetLabelWithTextKey("_NoButtonLabel",	"AlertPopup.No");
			else
				SetLabel("_NoButtonLabel",	noButton);
			

			// A null callback leaves the button's current binding in place; after Reset, that
			// binding is the close action.
			if( yesCallBack != null )
				BindButtonClickEvent("_YesButton", yesCallBack);
			
			if( noCallBack != null )
				BindButtonClickEvent("_NoButton", noCallBack);
        }
		
		public void SetAlertWithOkButton(string title, string message)
		{
			SetAlertWithOkButton( title, message, string.Empty, null );
		}
		
		public void SetAlertWithOkButton(string title, string message, EventDelegate.Callback okCallBack)
		{
			SetAlertWithOkButton( title, message, string.Empty, okCallBack );
		}

        public void SetAlertWithOkButton(string title, string message, string okButton, EventDelegate.Callback okCallBack)
        {
			ShowWidget( "_OkButton" );
			HideWidget( "_YesButton" );			
			HideWidget( "_NoButton" );

            SetLabel("_Title", title);
            SetLabel("_Message", message);
			
			// An empty or null okButton labels the button from the AlertPopup.Yes text key.
			if( string.IsNullOrEmpty(okButton) )
				SetLabelWithTextKey("_OkButtonLabel",	"AlertPopup.Yes");
			else
				SetLabel("_OkButtonLabel",	okButton);

			if( okCallBack != null )
				BindButtonClickEvent("_OkButton", okCallBack);
        }
		
		public void SetAlertNotEnoughMoney()
		{
		}
		
		public void SetAlertNotEnoughAp()
		{		
		}
		
		public void SetAlertNotEnoughCash()
		{
		}
		
		private void _DeactivateAlertPopup()
		{
			CloseWindow();
		}
    }
}
