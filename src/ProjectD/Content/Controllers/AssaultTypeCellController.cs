/*
 * Fills one assault row. BindExpeditionModel binds the model as the "_Assault" document, adds one
 * AssaultPhaseCellController per phase to "_AssaultPhases", refreshes that grid, and then wires
 * the row's toggle and button. The toggle starts on only when the popup passes isFirstAble, and a
 * click turns it on only while the model's IsOpenDay is true.
 */
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Types;

namespace Telreto.ProjectD.Content.Controllers
{
	public class AssaultTypeCellController : WindowController
	{
		private AssaultModel						_cachedModel;
		private UIToggle							_onSelect;

		public void BindExpeditionModel(AssaultModel expeditionModel, bool isFirstAble)
		{
			_cachedModel	= expeditionModel;
			BindDocument("_Assault", _cachedModel);

			foreach (AssaultModel.AssaultPhaseInfo phaseModel in _cachedModel.AssaultPhases)
			{
				AssaultPhaseCellController cellCtrl = AddGridCell<AssaultPhaseCellController>("_AssaultPhases");
				cellCtrl.BindExpeditionPhaseInfo(_cachedModel, phaseModel.Phase);
				cellCtrl.BindWindowManager(WindowManager);
			}

			RefreshGrid("_AssaultPhases");
			_BindViews(isFirstAble);
		}

		private void _BindViews(bool isFirstAble)
		{
			// If the toggle view is not found, the method returns before the select button is
			// bound or the toggle's starting state is set.
			if (!this.TryFindFirstUIView("_OnSelectToggle", out _onSelect))
			{
				return;
			}

			BindButtonClickEvent("_TypeSelect", _OnClickedTypeSelectButton);

			_onSelect.value = isFirstAble;
		}

		private void _OnClickedTypeSelectButton()
		{
			if (_cachedModel.IsOpenDay)
			{
				_onSelect.value = true;
			}
		}
	}
}
