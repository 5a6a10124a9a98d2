/*
 * Shows a popup with the details of one item: it binds the item model to the document, fills a
 * sub-description line, lists the battles where the item can be obtained, and builds a grid of
 * gears the item leads to. ShowItemDetails is the entry point, called directly or through
 * BindWindowMeta when a window is restored. It stores the model so that MakeWindowMeta can rebuild
 * the popup later. _OnStartSucceeded finds the widget references through _BindWidgets. After the
 * content is filled, a flag makes LateUpdate wait several frames and then reposition the table and
 * reset the scroll view, so layout happens after the new cells were added.
 */
using UnityEngine;
using System.Collections.Generic;

using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Interfaces;

namespace Telreto.ProjectD.Content.Controllers 
{
	public class ItemDetailViewPopupController : WindowController, IRestorableWindow
	{
		protected UIScrollView _scrollView;
		protected UITable _tableView;

		protected override WindowType WindowType
		{ get { return WindowType.NORMAL; } }

		/// <summary>
		/// Frames are counted only while a reposition is reserved. The counter must exceed 3, so
		/// the reposition runs on the fourth LateUpdate after ShowItemDetails. The flag and counter
		/// are then reset, so it runs once per reservation.
		/// </summary>
		void LateUpdate()
		{
			if (_reserveReposition)
			{
				_repositionCounter++;

				if (_repositionCounter > 3)
				{
					_reserveReposition = false;
					_repositionCounter = 0;

					_RepositionAllDescriptions ();
				}
			}
		}

		/// <summary>
		/// Only the current item model is captured. ApiName is empty and ApiRequest is null, so
		/// restoring the popup needs no API call and BindApiResult has nothing to do.
		/// </summary>
		public WindowMetaModel MakeWindowMeta()
		{
            ItemWindowMetaModel result = new ItemWindowMetaModel();
			result.Type = this.GetType();
			result.ApiName = string.Empty;
			result.ApiRequest = null;
			result.ItemModel = this._itemModel;
			return result;
		}

		/// <summary>
		/// A meta of any other type is ignored, and the popup stays unfilled.
		/// </summary>
		public void BindWindowMeta(WindowMetaModel meta)
		{
            if (meta is ItemWindowMetaModel)
			{
                ItemWindowMetaModel itemMeta = (ItemWindowMetaModel)(meta as ItemWindowMetaModel);
				this.ShowItemDetails(itemMeta.ItemModel);
			}
		}

		public void BindApiResult(object result) { }

		private Telreto.ProjectD.Framework.Models.ItemModel _itemModel = null;
		private bool _reserveReposition;
		private int _repositionCounter;

		protected override void _OnStartSucceeded()
		{
			this.gameObject.SetActive(true);

			this._BindWidgets();
		}

		/// <summary>
		/// The model is stored first so MakeWindowMeta reflects it, then the three sections are
		/// filled, then the reposition is reserved. Calling this again before the reposition fires
		/// does not reset the frame counter.
		/// </summary>
		public void ShowItemDetails(ItemModel itemModel)
		{
			_itemModel = itemModel;

			this.BindDocument("_ItemModel", itemModel);
 
			this._ShowDefaultSubDescription(itemModel);
			this._ShowGettableBattle(itemModel);
			this._ShowGearUpgrade(itemModel);
			_reserveReposition = true;
		}

		/// <summary>
		/// Every gear is scanned. For each gear that lists this item among its ingredients, the
		/// next gear in its chain is collected. For example, if gears A and B both use the item and
		/// only A has a successor A2, the grid shows just A2.
		/// </summary>
		private void _ShowGearUpgrade(ItemModel itemModel)
		{
			var gearTable = BehaviourSingleton<Framework.Managers.TableManager>.Instance.GearTable;
			var textTable = BehaviourSingleton<Framework.Managers.TableManager>.Instance.TextTable;

			var existGears = new List<Framework.Protos.GearProto>();
			var upgradeGears = new List<Framework.Protos.GearProto>();

			foreach (var item in gearTable.GearProtos)
			{
				var findList = item.Ingredients.FindAll(m => m.ItemID == itemModel.ItemID);
				if (findList.Count == 0)
					continue;

				Framework.Protos.GearProto nextGear = null;
				if (gearTable.TryFindNextGearProto(item.GearID, out nextGear))
				{
					upgradeGears.Add(nextGear);
				}

				existGears.Add(item);
			}

			// Cells are cleared before the section is hidden or rebuilt, so a previous item's
			// gears never remain.
			ClearGridCell("_GearUpgrade");

			// The section is hidden whenever no using gear has a next gear, even if some gears use
			// the item.
			if (upgradeGears.Count == 0)
			{
				HideWidget("_GearParentBg");
				HideWidget("_GearParent");
			}
			else
			{
				ShowWidget("_GearParentBg");
				ShowWidget("_GearParent");

				foreach (var item in upgradeGears)
				{
					var controller = AddGridCell<WindowController>("_GearUpgrade");
										
					string gearName = string.Empty;
					// When the text table has no name for the gear, the raw gear ID becomes the
					// label.
					if (textTable.TryGetGearName(item.GearID, out gearName) == false)
					{
						controller.SetLabel("_GearName", item.GearID);
					}
					else
					{
						controller.SetLabel("_GearName", gearName);
					}

					controller.Set2DSprite("_GearIcon", item.IconFilePath);
					controller.Set2DSprite("_GearIconBg", item.BgFilePath);
					controller.Set2DSprite("_GearCover", item.CoverFilePath);
				}

				RefreshGrid("_GearUpgrade");
			}
		}

		/// <summary>
		/// The label is blanked first, so item types without a description show empty text. Only an
		/// EtcItemModel gets text: the format's {0} receives Exp for GUIDE or Price for SOUVENIR.
		/// Any other etc type formats an empty string.
		/// </summary>
		private void _ShowDefaultSubDescription(ItemModel itemModel)
		{
			var labelDescription = string.Empty;
			UILabel subDescriptionLabel = null;
			if(this.TryFindFirstUIView<UILabel>("_ItemSubDescription", out subDescriptionLabel))
			{
				subDescriptionLabel.text = labelDescription;
			}

			if(itemModel.IsSameOrSubItemModel(typeof(Telreto.ProjectD.Content.Models.MemoryItemModel)))
			{
			}
			else if(itemModel.IsSameOrSubItemModel(typeof(Telreto.ProjectD.Content.Models.IngredientItemModel)))
			{
			}
			else if(itemModel.IsSameOrSubItemModel(typeof(Telreto.ProjectD.Content.Models.EtcItemModel)))
			{
				var description = string.Empty;
				var value = 0;
				var etcModel = itemModel as Telreto.ProjectD.Content.Models.EtcItemModel;
				if(etcModel.ItemType == ItemType.GUIDE)
				{
					description = StringHelper.GetText("DetailView.GuideDescription");
					value = etcModel.Exp;
				}
				else if(etcModel.ItemType == ItemType.SOUVENIR)
				{
					description = StringHelper.GetText("DetailView.SouvenirDescription");
					value = etcModel.Price;
				}
					
				if(this.TryFindFirstUIView<UILabel>("_ItemSubDescription", out subDescriptionLabel))
				{
					subDescriptionLabel.text = string.Format(description, value);
				}
			}
		}

		/// <summary>
		/// Battles are filtered by type. NORMAL and HARD battles count only when their world-map
		/// spot is a DUNGEON. RUINS and COLONY battles always count. Unknown IDs and other types
		/// are skipped.
		/// </summary>
		private void _ShowGettableBattle(ItemModel itemModel)
		{
			string gettableCellWidgetName = "_GettableLocation";
			string gettableLocationParentWidgetName = "_GettableLocationsParent";

			// Clearing happens before filtering, so the early returns below leave no stale cells.
			ClearTableCell(gettableCellWidgetName);

			var worldMapTable = BehaviourSingleton<Telreto.ProjectD.Framework.Managers.TableManager>.Instance.WorldMapTable;
			var battleTable = BehaviourSingleton<Telreto.ProjectD.Framework.Managers.TableManager>.Instance.BattleTable;
            Telreto.ProjectD.Framework.Protos.BattleProto battleProto;
            Telreto.ProjectD.Framework.Protos.WorldMapProto.SpotInfo spotInfo;

			List<string> filteredBattlePoints = new List<string>();
			foreach(string battleID in itemModel.GettableBattleIDs)
			{
				if(battleTable.TryGetProto(battleID, out battleProto) == false)
				{
					continue;
				}

				if(battleProto.BattleType == BattleType.NORMAL || battleProto.BattleType == BattleType.HARD)
				{
					if(worldMapTable.TryGetSpotInfo(battleProto.WorldMapIndex, battleProto.SpotIndex, out spotInfo) 
						&& spotInfo.SpotType == Framework.Types.SpotType.DUNGEON)
					{
						filteredBattlePoints.Add(battleProto.BattleID);
					}
				}
				else if(battleProto.BattleType == BattleType.RUINS || battleProto.BattleType == BattleType.COLONY)
				{
					filteredBattlePoints.Add(battleProto.BattleID);
				}
			}

			if(filteredBattlePoints.Count == 0)
			{
				HideWidget(gettableLocationParentWidgetName);
				HideWidget("_GettableLocationsBg");
				return;
			}
			else
			{
				ShowWidget(gettableLocationParentWidgetName);
				ShowWidget("_GettableLocationsBg");
			}

			// Even when battles match, the section is shown only for memory, ingredient or etc
			// item models. Any other model hides it.
			if(itemModel.IsSameOrSubItemModel(typeof(Telreto.ProjectD.Content.Models.MemoryItemModel)) == false
			   && itemModel.IsSameOrSubItemModel(typeof(Telreto.ProjectD.Content.Models.IngredientItemModel)) == false
				&& itemModel.IsSameOrSubItemModel(typeof(Telreto.ProjectD.Content.Models.EtcItemModel)) == false)
			{
				HideWidget(gettableLocationParentWidgetName);
				HideWidget("_GettableLocationsBg");
				return;
			}

			foreach(string battlePointID in filteredBattlePoints)
			{
				// Each cell receives its battle ID and this window's manager.
				GettableBattleCellController cellController = this.AddTableCell<GettableBattleCellController>(gettableCellWidgetName);
				cellController.BindGettableBattleID(battlePointID);
				cellController.BindWindowManager(this.WindowManager);
			}

			RefreshTable(gettableCellWidgetName);
		}

		private void _RepositionAllDescriptions()
		{
			if (this._tableView != null) {
				this._tableView.Reposition ();
			}
			// 스크롤뷰가 사라질 때, ItemTable이 스크롤뷰를 덮어버리는 문제 해결
			if (this._scrollView != null) {
				this._scrollView.ResetPosition ();
			}
		}

		/// <summary>
		/// The scroll view is the UIScrollView component on the found view. The table is assigned
		/// even when the lookup fails, leaving null, which _RepositionAllDescriptions tolerates.
		/// </summary>
		protected void _BindWidgets()
		{
			UIView scrollViewObj;
			if (TryFindFirstUIView("_DetailScrollView", out scrollViewObj)) {
				this._scrollView = scrollViewObj.GetComponent<UIScrollView>();
			}

			UITable itemTableObj;
			TryFindFirstUIView ("_DetailViewTable", out itemTableObj);
			this._tableView = itemTableObj;

			BindButtonClickEvent("_Close", CloseWindow);
		}
	}
}
