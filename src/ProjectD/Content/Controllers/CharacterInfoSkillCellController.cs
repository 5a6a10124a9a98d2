/*
 * Shows one skill row inside the character info window and handles its level-up and info buttons.
 * The popup adds the cell to its grid and calls SetCellDatas with the skill, the character and
 * itself; the views then refresh from the skill model. When the cell starts, it binds its buttons,
 * hides the added-stats widget and plays the level-up effect if the popup flagged it before. A
 * level-up is checked locally for max level, level limit, money and skill points before
 * character.skillup is sent, and on success the popup is asked to flag this skill's cell.
 */
using Telreto.ProjectD.Framework.Api;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Models;
using Telreto.UI;
using System.Collections.Generic;
using Telreto.ProjectD.Framework.Configs;
using UnityEngine;
using Telreto.ProjectD.Framework.Models;

namespace Telreto.ProjectD.Content.Controllers
{
    public class CharacterInfoSkillCellController : WindowController
    {
        /// <summary>
        /// Every tweener on the _AddStats widget; all of them are replayed together for the
        /// level-up effect.
        /// </summary>
        private MRTweener[] _addStatsTweeners    = null;
        private NcAttachPrefab _skillUpEffectLoader	= null;
        /// <summary>
        /// Set by the popup through SetSkillUpEffecting and read only in _OnStartSucceeded.
        /// </summary>
        private bool _isSkillUpEffecting			= false;
        
        private OutGameCharModel _charModel         = null;
		private OutGameSkillModel   _skillModel     = null;
        private CharacterInfoPopupController _charInfoPopupCtrl     = null;
        #region life cycle
		protected override void _OnStartSucceeded()
		{
            _BindViews();
			BindButtonClickEvent("_SkillLevelUpButton", _OnClickedSkillLevelUp);
			// Pressing shows the description overlay, and release or dragging out hides it, so the
			// overlay stays only while the button is held.
			BindButtonPressEvent("_SkillInfoButton", this, "_OnSkillOverayView", true);
			BindButtonClickEvent("_SkillInfoButton", this, "_OnSkillOverayView", false);
			BindButtonPressOutEvent("_SkillInfoButton", this, "_OnSkillOverayView", false);
			if(_isSkillUpEffecting == true)
			{
				_OnSkillLevelUpEffecting();
			}
		}
        private void _BindViews()
        {
            // Searches inactive children too and uses the first effect loader found.
            var comps					= GetComponentsInChildren(typeof(NcAttachPrefab), true);
			if(comps.Length > 0)
            {
                _skillUpEffectLoader	= comps[0] as NcAttachPrefab;
            }
            UIWidget widget;
			if(TryFindFirstUIView<UIWidget>("_AddStats", out widget) == true)
			{
				_addStatsTweeners = widget.GetComponents<MRTweener>();
			}
			HideWidget("_AddStats");
        }
        public void SetSkillUpEffecting()
        {
            _isSkillUpEffecting = true;
        }
        #endregion
        #region actions
		private void _OnClickedSkillLevelUp()
		{
			// Order of checks: max level stops silently, a level limit shows the required
			// character level, missing money stops silently, and missing skill points shows the
			// skill point message.
			if(_skillModel.IsMaxLevel == true)
			{
				return;
			}
			if( _skillModel.IsLimitedLevel == true)
			{
				var tb = BehaviourSingleton<TableManager>.Instance.SkillLevelUpTable;
				int neededLv = -1;
				// Looks up the character level needed for the next skill level; with no table row
				// nothing is shown.
				if(tb.TryGetNextLevelForSkillUp(_skillModel.SlotNum, _skillModel.Level + 1, out neededLv) == false)
				{
					return;
				}

				if(_charInfoPopupCtrl != null)
				{
					string msg = StringHelper.GetText("CharacterInfo.SkillUpRequireCharLvUp", neededLv);
					_charInfoPopupCtrl.ShowDisableOverlayView(msg);
				}
				return;
			}
			var possessionModel = BehaviourSingleton<ModelManager>.Instance.UserModel.PossessionModel;
			if(possessionModel.IsEnoughPossession(
				"Money",
				_skillModel.Price
			) == false)
			{
				return;
			}
			if(possessionModel.IsEnoughPossession(
				"SP",
				1
			) == false)
			{
				_ShowSkillPointStorePopup();
				return;
			}

			var parameters  = new Dictionary<string, object>();
            parameters.Add("character_id", _charModel.CharID);
			parameters.Add("skill_id", _skillModel.ActionSkillID);
			// Each request raises the skill by one level.
			parameters.Add("count", 1);
			BehaviourSingleton<ApiManager>.Instance.CallApi(
				"character.skillup",
				parameters,
				(data) =>
				{
					// On success the popup flags this skill's cell for the effect; errors are
					// ignored.
					_charInfoPopupCtrl.OnEffectingSkillLevelUp(_skillModel.ActionSkillID);
				},
				(code, msg, param) =>
				{
				}
			);
		}
        private void _OnSkillLevelUpEffecting()
        {
            _skillUpEffectLoader.CreateAttachInstance();
            ShowWidget("_AddStats");
            foreach(var tweener in _addStatsTweeners)
            {
                tweener.ResetToBeginning();
                tweener.PlayForward();
            }
        }
		private void _OnSkillOverayView(bool show)
		{
			if(_charInfoPopupCtrl == null)
			{
				return;
			}
			if(show == false)
			{
				_charInfoPopupCtrl.HideSkillDescOverlayView();
				return;
			}
			_charInfoPopupCtrl.ShowSkillDescOverlayView(_skillModel);
		}
        #endregion
        #region bind datas
		public void SetCellDatas(OutGameSkillModel skillModel, OutGameCharModel charModel, CharacterInfoPopupController charInfoPopupCtrl)
		{
			_charModel          = charModel;
			_skillModel         = skillModel;
			_charInfoPopupCtrl  = charInfoPopupCtrl;
			RefreshViews();
		}
		/// <summary>
		/// The level-up button appears only for an enabled skill below max level, and a level limit
		/// disables it without hiding it; a locked skill shows its unlock condition and is drawn at
		/// half alpha.
		/// </summary>
		public void RefreshViews()
		{
			ChangeWidgetEnable("_SkillLevelUpButton",	_skillModel.Enabled == true && _skillModel.IsMaxLevel == false);
			UIButton skillLvUp;
			if(TryFindFirstUIView<UIButton>("_SkillLevelUpButton", out skillLvUp))
			{
				_ChangeButtonEnable(skillLvUp, _skillModel.IsLimitedLevel == false, true);
			}
			ChangeWidgetEnable("_SkillModel", "Price",		_skillModel.Enabled == true);
			ChangeWidgetEnable("PriceIcon",		_skillModel.Enabled == true);
			
			ChangeWidgetEnable("_SkillModel", "UnlockCondition",	_skillModel.Enabled == false);
			var widget			= gameObject.GetComponent<UIWidget>();
			if(widget != null)
			{
				widget.alpha	= _skillModel.Enabled == true ? 1f : 0.5f;
			}
		}
		#endregion
		private void _ShowSkillPointStorePopup()
		{
			if(_charInfoPopupCtrl != null)
			{
				// Reached when the player has less than one skill point.
				string msg = StringHelper.GetText("CharacterInfo.RequiredSkillPoint");
				_charInfoPopupCtrl.ShowDisableOverlayView(msg);
			}
		}
    }
}
