/*
 * Lists the user's souvenir items with their summed price and sells all of them in one batch.
 * _BindSouvenirModels rebuilds the "_Souvenirs" grid from TryFindSouvenirItem and writes the sum
 * of every item's TotalPrice to "_TotalPrice"; it runs on start and on each enable. The sell
 * button reads the item list again, sends one item.sell entry per item, and closes the window when
 * the batch succeeds; on failure the window stays open.
 */
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Framework.Api;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using System;
using System.Collections.Generic;

namespace Telreto.ProjectD.Content.Controllers
{
	public class AutoSellPopupController : WindowController
	{
		protected override void _OnAwake()
		{
			// drop
		}

		protected override void _OnStartSucceeded()
		{
			_BindButtons();
			_BindSouvenirModels();
		}

		protected override void _OnEnable()
		{
			_BindSouvenirModels();
		}

		protected override void _OnDisable()
		{
			// drop
		}

		private void _OnClickedSellButton()
		{
			UserModel	user	= BehaviourSingleton<ModelManager>.Instance.UserModel;
			EtcItemModel[]		soldItems;

			// The list is read again at click time instead of taken from the bound cells, so the
			// request uses the counts the user model holds now.
			user.TryFindSouvenirItem(out soldItems);

			List<object>		itemList	= new List<object>();

			foreach (EtcItemModel etcItemModel in soldItems)
			{
				// Each entry holds item_id and item_count, so two souvenirs produce a list of two
				// dictionaries sent in a single batch call.
				Dictionary<string, object>	dict	= new Dictionary<string, object>();
				dict.Add("item_id", etcItemModel.ItemID);
				dict.Add("item_count", etcItemModel.Count);
				itemList.Add(dict);
			}

			BehaviourSingleton<ApiManager>.Instance.BatchCallApi("item.sell", itemList, 
				(Dictionary<string, object> data) =>
				{
					_OnClickedCancelButton();
					return;
				},
				(int code, string msg, Dictionary<string, object> param) =>
				{
					return;
				}
			);
		}

		private void _OnClickedCancelButton()
		{
			CloseWindow();
		}

		private void _BindButtons()
		{
			BindButtonClickEvent("_SellButton", _OnClickedSellButton);
			BindButtonClickEvent("_CancelButton", _OnClickedCancelButton);
		}

		private void _BindSouvenirModels()
		{
			// Clearing first keeps repeated enables from stacking duplicate souvenir cells.
			ClearGridCell("_Souvenirs");

			UserModel	user	= BehaviourSingleton<ModelManager>.Instance.UserModel;
			EtcItemModel[]		models;

			user.TryFindSouvenirItem(out models);

			int totalPrice = 0;

			foreach (EtcItemModel model in models)
			{
				AddGridCell<WindowController>("_Souvenirs", "_ItemModel", model);
				totalPrice	+= model.TotalPrice;
			}

			RefreshGrid("_Souvenirs");

			UILabel		totalPriceLabel;

			if (!this.TryFindFirstUIView("_TotalPrice", out totalPriceLabel))
			{
				return;
			}

			// N0 adds group separators and drops decimals; for example, 12345 shows as 12,345
			// under a culture that uses commas.
			totalPriceLabel.text = string.Format("{0:N0}", totalPrice);
		}
	}
}
