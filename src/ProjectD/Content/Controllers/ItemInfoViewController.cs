/*
 * Shows a store product's info window: it binds the store item model, writes a description chosen
 * by item type, and wires buttons to close, buy or open a detail view. SetItemModel, called
 * directly or through BindWindowMeta, caches the product ID, item type and item ID that the buy
 * and detail handlers read later. Buying calls the "store.buy" API with the product ID and closes
 * the window on success, passing errors to ApiErrorHelper. Descriptions go to the _ItemDesc label
 * found in _BindWidgets. For memory items, the text compares the owned count with what the target
 * character needs to join or rank up.
 */
using UnityEngine;
using System.Collections.Generic;

using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Interfaces;
using Telreto.ProjectD.Framework.Api;

namespace Telreto.ProjectD.Content.Controllers 
{
	public class ItemInfoViewController : WindowController
	{
		private Telreto.ProjectD.Content.Models.StoreItemModel _storeItemModel;

		private UIScrollView _itemDescView;
		private UILabel _itemDesc;

		private ItemType _itemType;
		private string _itemID;
		/// <summary>
		/// This stays empty until SetItemModel runs, so a purchase before that sends an empty
		/// product_id.
		/// </summary>
		private string _productID = string.Empty;

		public ItemInfoViewController() : base() { }
		
		public WindowMetaModel MakeWindowMeta()
		{
			var result = new Framework.Models.StoreItemWindowMetaModel();
			result.Type = GetType();
			result.ApiName = string.Empty;
			result.ApiRequest = null;
			result.StoreItemModel = _storeItemModel;
			return result;
		}
		
		public void BindWindowMeta(Telreto.ProjectD.Framework.Models.WindowMetaModel meta)
		{
			if(meta is Telreto.ProjectD.Framework.Models.StoreItemWindowMetaModel)
			{
				var sIMeta = (Telreto.ProjectD.Framework.Models.StoreItemWindowMetaModel)(meta as Telreto.ProjectD.Framework.Models.StoreItemWindowMetaModel);
				this.SetItemModel(sIMeta.StoreItemModel);
			}
		}
		
		public void BindApiResult(object result) { }
		
		protected override WindowType WindowType
		{ get { return WindowType.NORMAL; } }
		
		protected override void _OnStartSucceeded()
		{
			this._BindButtons();
			this._BindWidgets();
		}

		/// <summary>
		/// The window closes only on success. On failure it stays open, and the error code, message
		/// and parameters are handed to ApiErrorHelper with this window's manager.
		/// </summary>
		private void _OnClickedBuyButton()
		{
			Dictionary<string, object> param = new Dictionary<string, object>();
			param.Add("product_id", this._productID);
			
			BehaviourSingleton<ApiManager>.Instance.CallApi("store.buy", param, 
			                            (Dictionary<string, object> data) => {
				this._OnClickedCloseButton();
			},
			(int code, string msg, Dictionary<string, object> errorParam) => {
				ApiErrorHelper.TryProcessError(this.WindowManager, code, msg, errorParam);
			});
		}
		
		/// <summary>
		/// A fresh model of the matching subclass is built from the cached item ID. SOUVENIR and
		/// GUIDE share EtcItemModel. Any other item type does nothing.
		/// </summary>
		private void _OnClickedDetailViewButton()
		{
			switch(this._itemType)
			{
			case Framework.Types.ItemType.MEMORY:
				Telreto.ProjectD.Content.Models.MemoryItemModel memoryModel = new Telreto.ProjectD.Content.Models.MemoryItemModel();
				memoryModel.BindProtoByID(this._itemID);
				this._OnOpenItemDetailView(memoryModel);
				break;
			case Framework.Types.ItemType.INGREDIENT:
				Telreto.ProjectD.Content.Models.IngredientItemModel ingredientModel = new Telreto.ProjectD.Content.Models.IngredientItemModel();
				ingredientModel.BindProtoByID(this._itemID);
				this._OnOpenItemDetailView(ingredientModel);
				break;
			case Framework.Types.ItemType.SOUVENIR:
			case Framework.Types.ItemType.GUIDE:
				Telreto.ProjectD.Content.Models.EtcItemModel etcModel = new Telreto.ProjectD.Content.Models.EtcItemModel();
				etcModel.BindProtoByID(this._itemID);
				this._OnOpenItemDetailView(etcModel);
				break;
			}
		}

		private void _OnOpenItemDetailView(ItemModel sender)
		{
		}
		
		private void _OnClickedCloseButton()
		{
			this.CloseWindow();
		}

		private void _BindButtons()
		{
			BindButtonClickEvent("_CloseButton", _OnClickedCloseButton);
			BindButtonClickEvent("_ItemBuyButton", _OnClickedBuyButton);
			BindButtonClickEvent("_DetailViewButton", _OnClickedDetailViewButton);
		}
		
		/// <summary>
		/// If the _ItemDesc label is missing, the method returns before looking up the scroll view,
		/// leaving _itemDescView null. The scroll view is the UIScrollView component on the found
		/// view.
		/// </summary>
		private void _BindWidgets()
		{
			if(this.TryFindFirstUIView<UILabel>("_ItemDesc", out this._itemDesc) == false)
			{
				return;
			}

			UIView itemDescViewObj;
			if(this.TryFindFirstUIView<UIView>("_ItemDescView", out itemDescViewObj))
			{
				this._itemDescView = itemDescViewObj.GetComponent<UIScrollView>();
			}
			else
			{
				return;
			}
		}
		
		/// <summary>
		/// The fields are cached before the refresh so the button handlers act on the same item
		/// shown on screen. itemModel is read directly, so it must not be null.
		/// </summary>
		public void SetItemModel(Telreto.ProjectD.Content.Models.StoreItemModel itemModel)
		{
			this._storeItemModel = itemModel;
			this._productID = itemModel.ProductID;
			this._itemType = itemModel.ItemType;
			this._itemID = itemModel.ItemID;
			
			this.BindDocument("_ItemModel", itemModel);

			this._RefreshItemDescription(itemModel);
		}

		/// <summary>
		/// Widgets are bound lazily here because SetItemModel can run before _OnStartSucceeded. The
		/// scroll view is reset to its start before the new text is set. INGREDIENT and any
		/// unlisted type use the plain item description.
		/// </summary>
		private void _RefreshItemDescription(Telreto.ProjectD.Content.Models.StoreItemModel itemModel)
		{
			if(this._itemDescView == null)
			{
				this._BindWidgets();
			}
			this._itemDescView.ResetPosition();

			switch(itemModel.ItemType)
			{
			case ItemType.MEMORY:
				this._RefreshMemoryItemDesc(itemModel);
				break;
			case ItemType.SOUVENIR:
			case ItemType.GUIDE:
				this._RefreshEtcItemDesc(itemModel);
				break;
			case ItemType.INGREDIENT:
			default:
				this._RefreshIngredientItemDesc(itemModel);
				break;
			}
		}
		
		/// <summary>
		/// The method returns without touching the label when the character proto is missing, or
		/// when an unowned character has no join requirement, so earlier text remains. The
		/// character name falls back to the ID.
		/// </summary>
		private void _RefreshMemoryItemDesc(Telreto.ProjectD.Content.Models.StoreItemModel itemModel)
		{
			//추억보관함에 추억을 구입할 수 있는지에 대한 문구를 출력해 줍니다.
			
			var memoryRequireTable = BehaviourSingleton<Telreto.ProjectD.Framework.Managers.TableManager>.Instance.MemoryRequireTable;
			var characterTable = BehaviourSingleton<Telreto.ProjectD.Framework.Managers.TableManager>.Instance.CharacterTable;
			var textTable = BehaviourSingleton<Telreto.ProjectD.Framework.Managers.TableManager>.Instance.TextTable;
			var userModel = BehaviourSingleton<Telreto.ProjectD.Content.Managers.ModelManager>.Instance.UserModel;
			
			string charID = itemModel.TargetCharID;
			string viewLabel = string.Empty;

			OutGameCharModel charModel;
			CharacterProto charProto;
			if(characterTable.TryGetCharacterProto(charID, out charProto) == false)
			{
				return;
			}
			
			CharTextProto charTextProto = null;
			textTable.TryGetCharText(charID, out charTextProto);
			string charName = charTextProto != null ? charTextProto.Name : charID;
			
			if(userModel.TryGetCharModel(charID, out charModel))
			{
				int requireMemoryCount = 0;
				int requireMemoryRewardCount = 0;
				// The requirement is looked up by the current star, and gap is required minus
				// owned. For example, needing 10 with 4 owned gives gap 6, which shows
				// RequireRankup with 6, the name and CurStar+1.
				if(memoryRequireTable.TryGetStarUpRequire(charModel.CurStar, out requireMemoryCount, out requireMemoryRewardCount))
				{
					int totalMemoryCount = 0;
					userModel.TryGetItemCount(itemModel.ItemID, out totalMemoryCount);
					
					int gap = requireMemoryCount - totalMemoryCount;
					
					if(gap > 0) //필요 갯수 - 보유 갯수
					{
						//필요갯수부족
						viewLabel = StringHelper.GetText("Inventory.RequireRankup", gap, charName, charModel.CurStar+1);
					}
					else
					{
						//충분함
						viewLabel = StringHelper.GetText("Inventory.SufficientRankup", charModel.CurStar+1);
					}
				}
				else //현재 star에서의 추억요구량이 없으면 만렙 - "max상태 입니다."
				{
					viewLabel = StringHelper.GetText("Inventory.MaxRank");
				}
			}
			else //staging에 캐릭터가 없으면
			{
				int requireMemoryCount = 0;
				// An unowned character's join requirement is keyed by its base star rather than a
				// current star.
				if(memoryRequireTable.TryGetJoinRequire(charProto.BaseStar, out requireMemoryCount) == false)
				{
					return;
				}
				
				int totalMemoryCount = 0;
				userModel.TryGetItemCount(itemModel.ItemID, out totalMemoryCount);
				int gap = requireMemoryCount - totalMemoryCount;
				
				if(gap > 0) //필요 갯수 - 보유 갯수
				{
					//필요갯수부족
					viewLabel = StringHelper.GetText("Inventory.RequireJoin", gap, charName);
				}
				else
				{
					//충분함
					viewLabel = StringHelper.GetText("Inventory.SufficientJoin");
				}
			}
			this._itemDesc.text = viewLabel;
		}
		
		/// <summary>
		/// The format's {0} receives a highlighted value string: SellPrice for SOUVENIR or Exp for
		/// GUIDE. Other types return and leave the label unchanged.
		/// </summary>
		private void _RefreshEtcItemDesc(Telreto.ProjectD.Content.Models.StoreItemModel itemModel)
		{
			string format = string.Empty;
			string optionValue = string.Empty;
			switch(itemModel.ItemType)
			{
			case Framework.Types.ItemType.SOUVENIR:
				format = StringHelper.GetText("DetailView.SouvenirDescription");
				optionValue = StringHelper.GetText("Inventory.HighlightedValue", itemModel.SellPrice);
				break;
			case Framework.Types.ItemType.GUIDE:
				format = StringHelper.GetText("DetailView.GuideDescription");
				optionValue = StringHelper.GetText("Inventory.HighlightedValue", itemModel.Exp);
				break;
			default:
				return;
			}
			
			this._itemDesc.text = string.Format(format, optionValue);
		}
		
		/// <summary>
		/// When the text table has no description for the item, its raw item ID is shown instead.
		/// </summary>
		private void _RefreshIngredientItemDesc(Telreto.ProjectD.Content.Models.StoreItemModel itemModel)
		{
			string itemDescription = string.Empty;
			if(BehaviourSingleton<Framework.Managers.TableManager>.Instance.TextTable.TryGetItemDescription(itemModel.ItemID, out itemDescription))
			{
				this._itemDesc.text = itemDescription;
			}
			else
			{
				this._itemDesc.text = itemModel.ItemID;
			}
		}
	}
}
