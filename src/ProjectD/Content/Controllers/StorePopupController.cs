/*
 * Shows one store's products in a full-size popup and keeps them current. SetStoreInfo records the
 * store type and rebuilds the product grid from the user model. It runs again when the session
 * reports a change under the "store" key and after a successful store.renew call from the refresh
 * button. The session subscription is held only while the window is enabled. Clicking a product
 * opens an item info view.
 */
using System.Collections.Generic;
using Telreto.ProjectD.Content.Events;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Types;
using UnityEngine;
using Telreto.ProjectD.Framework.Api;

namespace Telreto.ProjectD.Content.Controllers
{
	public class StorePopupController : WindowController
	{
		/// <summary>
		/// Store shown by this popup, set only by SetStoreInfo. The refresh button and the
		/// data-change callback reuse it, so they act on the enum's default value until
		/// SetStoreInfo has run.
		/// </summary>
		private StoreType _storeType;

		public StorePopupController()
		{
		}

		protected override WindowType WindowType => WindowType.FULLSIZE;

		protected override void _OnStartSucceeded()
		{
			_BindButtons();
		}

		protected override void _OnEnable()
		{
			ApiManager.RegisterToSession(SessionType.OutGame, _OnChangeStoreData, new string[]{"store"});
		}

		protected override void _OnDisable()
		{
			ApiManager.UnregisterFromSession(_OnChangeStoreData);
		}

		private void _BindButtons()
		{
			base.BindButtonClickEvent("_RefreshButton", _OnClickedRefreshButton);
			base.BindButtonClickEvent("_SellerButton", _OnClickedSellerButton);
		}
		
		private void _OnChangeStoreData(Dictionary<string, object> previous, Dictionary<string, object> changed)
		{
			SetStoreInfo(_storeType);
		}

		private void _OnClickedProductButton(StoreItemModel itemModel)
		{
			if(WindowManager.TryOpenWindow("UI/Popups/ItemInfoView", out ItemInfoViewController itemInfoView)){
				itemInfoView.SetItemModel(itemModel);
			}
		}

		/// <summary>
		/// Skips the server call when the user model holds no store of the current type.
		/// </summary>
		private void _OnClickedRefreshButton()
		{
			UserModel userModel = BehaviourSingleton<ModelManager>.Instance.UserModel;
			if(!userModel.TryGetStoreModel(_storeType, out StoreModel storeModel)){
				return;
			}
			_RefreshStoreItem();
		}
		
		private void _RefreshStoreItem()
		{
			Dictionary<string, object> requestParams = new Dictionary<string, object>();
			requestParams.Add("store_type", _storeType.ToString());
			// On success the grid is rebuilt from the updated model. On failure the code, message
			// and parameters go to the shared error helper along with this window's manager.
			BehaviourSingleton<ApiManager>.Instance.CallApi("store.renew", requestParams,
			(Dictionary<string, object> data) =>
			{
				SetStoreInfo(_storeType);
			}, 
			(int code, string msg, Dictionary<string, object> param) =>
			{
				ApiErrorHelper.TryProcessError(WindowManager, code, msg, param);
			});
		}
		
		private void _OnClickedSellerButton()
		{
			_OpenAutoSellPopup();
		}

		private void _OpenAutoSellPopup()
		{
			UserModel userModel = BehaviourSingleton<ModelManager>.Instance.UserModel;
			if(userModel.TryFindSouvenirItem(out EtcItemModel[] souvenirs)){
				WindowManager.TryOpenWindow("UI/Popups/AutoSellPopup", out AutoSellPopupController autoSellPopup);
			}
		}

		public void SetStoreInfo(StoreType storeType)
		{
			_storeType = storeType;
			// The grid is cleared before the lookup, so an unknown store type leaves the grid
			// empty.
			ClearGridCell("_Products");

			UserModel userModel = BehaviourSingleton<ModelManager>.Instance.UserModel;
			if(!userModel.TryGetStoreModel(storeType, out StoreModel storeModel)){
				return;
			}
			BindDocument("_StoreModel", storeModel);
			_BindProduct(storeModel);
			
			_OpenAutoSellPopup();
		}

		private void _BindProduct(StoreModel storeModel)
		{
			Dictionary<string, StoreItemModel> products = storeModel.Products;
			foreach(KeyValuePair<string, StoreItemModel> pair in products){
				WindowController controller = AddGridCell<WindowController>("_Products", "_ItemModel", pair.Value);
				// Each cell's product button calls _OnClickedProductButton by name, passing that
				// cell's own product model.
				controller.BindButtonClickEvent("_ProductButton", this, "_OnClickedProductButton", new object[]{pair.Value});
			}
			
			// HACK : force update
			RefreshGrid("_Products");
		}
		
	}
}
