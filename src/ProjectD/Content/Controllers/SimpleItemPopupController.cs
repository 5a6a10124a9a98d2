/*
 * Shows a normal-size popup with a title, a message and an item icon, and closes it when the OK
 * button is clicked. Callers fill it through SetPopupContents or the three setters. Each setter
 * does nothing when its label or item is not found, so the popup still opens with partial content.
 */
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Types;

namespace Telreto.ProjectD.Content.Controllers
{
	public class SimpleItemPopupController : WindowController
	{
		public SimpleItemPopupController()
		{

		}

		protected override WindowType WindowType => WindowType.NORMAL;

		protected override void _OnStartSucceeded()
		{
			gameObject.SetActive(true);

			base.BindButtonClickEvent("_OK", _OnClickedClosePopup);
		}

		public void SetPopupTitle(string title)
		{
			if(!TryFindFirstUIView("_Title", out UILabel titleLabel)){
				return;
			}

			titleLabel.text = title;
		}

		public void SetPopupMessage(string message)
		{
			if(!TryFindFirstUIView("_Message", out UILabel titleMessage)){
				return;
			}

			titleMessage.text = message;
		}

		/// <summary>
		/// Looks the item up in the table manager's cached item table; an unknown ID leaves any
		/// earlier _ItemModel binding unchanged.
		/// </summary>
		public void SetPopupItemIcon(string itemID)
		{
			ItemModel itemModel = null;
			if(BehaviourSingleton<TableManager>.Instance.ItemTable.TryGetCachedItemModel(itemID, out itemModel)){
				BindDocument("_ItemModel", itemModel);
			}
		}
		
		public void SetPopupContents(string title, string message, string itemID)
		{
			SetPopupTitle(title);
			SetPopupMessage(message);
			SetPopupItemIcon(itemID);
		}
		
		protected void _OnClickedClosePopup()
		{
			CloseWindow();
		}
	}
}
