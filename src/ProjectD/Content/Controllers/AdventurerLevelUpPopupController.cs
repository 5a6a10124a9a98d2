/*
 * Shows the adventurer level-up popup with the contents unlocked by the new level. The two section
 * labels are set once on start. Each enable rebinds the adventurer model and rebuilds the
 * _Contents grid from its UnlockContents, then shows either the unlocked list or the empty
 * message.
 */
using UnityEngine;
using Telreto.ProjectD;
using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Configs;

using Telreto.ProjectD.Content.Managers;


namespace Telreto.ProjectD.Content.Controllers
{
    public class AdventurerLevelUpPopupController : WindowController
    {
		//
		// View cell
		//
		private readonly int _maxCellCount	= 2;
		
		
		//
		// Public
		//
		protected override string OpenningSoundName
		{
			get { return "system_window_adventurer_levelup"; }
		}
		
		
	  	protected override void _OnStartSucceeded()
	  	{				
			BindButtonEvent();
			
			SetLabel( "_UnlockContents",	StringHelper.GetText("AdventurerLevelUpPopup.UnlockContents") );
			SetLabel( "_EmptyContents",		StringHelper.GetText("AdventurerLevelUpPopup.EmptyContents") );
		}
		
		protected override void _OnEnable()
		{			
			var advModel = BehaviourSingleton<Telreto.ProjectD.Content.Managers.ModelManager>.Instance.UserModel.AdventurerModel;
			string[] unlockContents	= advModel.UnlockContents;
				
			BindDocument( "_AdvModel", advModel );

			// Emptied on every enable, so cells from an earlier showing are not kept next to the
			// new ones.
			ClearGridCell("_Contents");
			
			// A null or zero-length list shows the empty message instead of the list.
			if( unlockContents != null && unlockContents.Length > 0 )
			{
				int viewCellCount	= 0;
				
				foreach( string unlockContent in unlockContents )
				{
					// Caps the list at _maxCellCount: with five unlock contents, only the first
					// two get a cell.
					if( viewCellCount >= _maxCellCount )
						break;
					
					var contentCell		= AddGridCell<WindowController>("_Contents");
					viewCellCount		= viewCellCount + 1;
					
					// Each content name is looked up as a text key under the OutGameMenu. prefix.
					contentCell.SetLabel( "_ContentsName",		StringHelper.GetText("OutGameMenu." + unlockContent) );
				}
				
				ShowWidget( "_UnlockContents" );
				HideWidget( "_EmptyContents" );
			}
			else
			{
				ShowWidget( "_EmptyContents" );
				HideWidget( "_UnlockContents" );
			}
			
			RefreshGrid("_Contents");
			
			_CallLoadAssault();
        }

		
		private void BindButtonEvent()
		{
			BindButtonClickEvent("_CloseButton",		CloseWindow);
		}


		private void _CallLoadAssault()
		{
		}
    }
}
