/*
 * Shows one battle reward as an item document taken from the item table's cached models. An
 * unknown ID leaves both the cell and _rewardItemID unchanged. The press and drag handlers do
 * nothing.
 */
using ItemModel			= Telreto.ProjectD.Framework.Models.ItemModel;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Tables;
using UnityEngine;

namespace Telreto.ProjectD.Content.Controllers
{
	public class BattleInfoRewardCellController : WindowController
	{
		private string _rewardItemID;

		public void SetRewardItemID(string rewardItemID)
		{
			ItemModel	itemModel	= null;
			ItemTable	itemTable	= BehaviourSingleton<TableManager>.Instance.ItemTable;

			if (!itemTable.TryGetCachedItemModel(rewardItemID, out itemModel))
			{
				return;
			}

			_rewardItemID = rewardItemID;
			BindDocument("_ItemModel", itemModel);
		}

		void OnPress(bool isDown)
		{
			//뷰 눌릴 때
		}

		void OnDragStart()
		{
			// 뷰 드래그 할 때
		}
	}
}
