/*
 * Shows the assaults for one battle type in a full-size popup. BindBattleType stores the type and
 * pulls the matching AssaultModel dictionary from the user model. _SyncExpeditions then adds one
 * AssaultTypeCellController per model to the "_Assaults" grid. While the window is enabled, a
 * change to either assault session key clears the grid and rebuilds it for the stored type. For a
 * restore, MakeWindowMeta records RUINS as the battle type, and BindWindowMeta replays that
 * through BindBattleType.
 */
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Framework.Api;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Interfaces;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Types;
using System.Collections.Generic;

namespace Telreto.ProjectD.Content.Controllers
{
	public class AssaultPopupController : WindowController, IRestorableWindow
	{
		private UILabel						_titleLabel;
		private BattleType					_curBattleType;
		/// <summary>
		/// Filled by GetAssaultDict for _curBattleType; the order of its Values decides the cell
		/// order and which open assault is preselected.
		/// </summary>
		private Dictionary<AssaultType, AssaultModel>	_expeditionTypeModelDict;

		public WindowMetaModel MakeWindowMeta()
		{
			AssaultWindowMetaModel	model = new AssaultWindowMetaModel();

			model.Type			= GetType();
			model.ApiName		= string.Empty;
			model.ApiRequest	= null;
			// The restore meta always carries RUINS rather than _curBattleType, so a restored
			// popup reopens on the ruins list.
			model.BattleType	= BattleType.RUINS;

			return model;
		}

		public void BindWindowMeta(WindowMetaModel meta)
		{
			// If you have arguments to bind, add your properties into this condition bracket.
			if (meta is AssaultWindowMetaModel)
			{
				AssaultWindowMetaModel	model = meta as AssaultWindowMetaModel;

				BindBattleType(model.BattleType);
			}
		}

		public void BindApiResult(object result)
		{
			// drop
		}

		protected override WindowType WindowType { get { return WindowType.FULLSIZE; } }

		public override void CloseWindow()
		{
			// Removes the cells added by _SyncExpeditions before the base close runs.
			ClearGridCell("_Assaults");
			base.CloseWindow();
		}

		// modify assault infos when assault models updated.
		void _OnChangedAssault(Dictionary<string, object> prevData, Dictionary<string, object> curData)
		{
			// _SyncExpeditions only appends cells, so without this clear each session change would
			// add a second set of rows below the first.
			ClearGridCell("_Assaults");
			BindBattleType(_curBattleType);
		}

		protected override void _OnEnable()
		{
			// Any change to either assault key triggers a full rebuild of the list.
			ApiManager.RegisterToSession(SessionType.OutGame, _OnChangedAssault, "ruins_assaults", "colony_assaults");
		}

		protected override void _OnDisable()
		{
			ApiManager.UnregisterFromSession(_OnChangedAssault);
		}

		protected override void _OnStartSucceeded()
		{
			_BindViewContrtoller();
		}

		private void _BindViewContrtoller()
		{
			if (!this.TryFindFirstUIView("_AssaultTitle", out _titleLabel))
			{
				return;
			}
		}
		
		public void BindBattleType(BattleType battleType)
		{
			_curBattleType = battleType;

			UserModel	user	= BehaviourSingleton<ModelManager>.Instance.UserModel;
			user.GetAssaultDict(_curBattleType, out _expeditionTypeModelDict);
			_SyncExpeditions();
		}

		private void _SyncExpeditions()
		{
			if (_titleLabel == null)
			{
				_BindViewContrtoller();
			}

			_titleLabel.text	= StringHelper.GetText("AssaultPopup." + _curBattleType.ToString());

			// Only the first model with IsOpenDay true gets its toggle on. With models closed,
			// open, open, only the second cell starts selected, and with none open no toggle
			// starts on.
			bool	isFirstAble	= true;

			foreach (AssaultModel model in _expeditionTypeModelDict.Values)
			{
				AssaultTypeCellController	cellCtrl				= AddGridCell<AssaultTypeCellController>("_Assaults");
				cellCtrl.BindWindowManager(WindowManager);

				if (model.IsOpenDay && isFirstAble)
				{
					isFirstAble = false;
					cellCtrl.BindExpeditionModel(model, true);
				}
				else
				{
					cellCtrl.BindExpeditionModel(model, false);
				}
			}

			RefreshGrid("_Assaults");
		}
	}
}
