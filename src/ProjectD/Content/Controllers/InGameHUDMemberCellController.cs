/*
 * Drives one team member's cell in the in-game HUD. BindCharacterModel stores the character, tints
 * the icon, the backgrounds and a new set of skill point cells with the colour for the character's
 * slot, binds the model to the views and hooks up the slot button. Handlers stay registered from
 * awake to destroy. When an event concerns this character they either redo the focus and alive
 * display or relight the skill point cells. A click raises a character-select event only when the
 * character is alive and charged and no team member has a skill selected.
 */
using UnityEngine;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Configs;

namespace Telreto.ProjectD.Content.Controllers
{
	public class InGameHUDMemberCellController : Framework.Controllers.WindowController
	{
		bool _isSelected = false;
		CharacterModel _charModel = null;
		/// <summary>
		/// Filled by _BindViews with one cell per CharMaxSkillPoint, in grid order, so index i is
		/// skill point i for the handlers that light them.
		/// </summary>
		System.Collections.Generic.List<InGameHUDSkillPointCellController> _skillPointCells = new System.Collections.Generic.List<InGameHUDSkillPointCellController> ();

		/// <summary>
		/// Registering at awake and removing at destroy keeps the cell listening while it is
		/// disabled. The handlers do nothing until a character is bound.
		/// </summary>
		protected override void _OnAwake()
		{
			_RegisterEvents ();
		}

		protected override void _OnDestroy()
		{
			_UnregisterEvents ();
		}

		protected override void _OnStartSucceeded()
		{
		}

		public void BindCharacterModel(CharacterModel charModel)
		{
			// The model must be stored first, because _BindViews reads its slot and _RefreshUI
			// returns early while it is null.
			_charModel = charModel;
			_BindViews();
			BindDocument("_CharModel", charModel);
			_RefreshUI();

			BindButtonClickEvent("_CharSlotButton", _OnClickedCharacterCell);
		}

		void _RefreshUI ()
		{
			if (_charModel == null) return;

			// The cell counts as focused when the team's focused object ID matches this character.
			bool isFocusedChar = _charModel.IsObjectID(_charModel.TeamModel.FocusedCharObjID);

			// A dead character never shows as focused, even if the team still points at it.
			if (_charModel.IsAlive == false)
				isFocusedChar = false;

			// Only a focused living character enlarges its skill point group. If
			// InGameSelectedCharSpMagnifying were 1.2, the group would scale to (1.2, 1.2, 1.2);
			// otherwise it goes back to (1, 1, 1).
			float spMagnifying = (isFocusedChar && _charModel.IsAlive) ? AppConfig.Instance.InGameSelectedCharSpMagnifying : 1.0f;

			UIWidgetContainer charSpWidget;

			if (this.TryFindFirstUIView("_CharSkillPointGroup", out charSpWidget)) {
				charSpWidget.transform.localScale = spMagnifying * Vector3.one;
			}

			// The selected background shows only for the focused living character, so a death or a
			// focus change clears it.
			if (_charModel.IsAlive) {
				ChangeWidgetEnable("_SelectedCharBg", isFocusedChar);
			}
			else {
				ChangeWidgetEnable("_SelectedCharBg", false);
			}

			// Re-syncs the wheel icon attributes from the model so the icon follows the new alive
			// or focus state.
			_charModel.TrySyncAttrUIViews("WheelIcon");
			_charModel.TrySyncAttrUIViews("WheelIconBG");
			_charModel.TrySyncAttrUIViews("WheelChargedIconBG");
		}

		void _BindViews()
		{
			// One slot colour is shared by the icon backgrounds, the selected background, the
			// additive icon tint and, through SetCellImage, the border of each skill point cell.
			Color teamColor = AppConfig.Instance.InGameHUDTeamIndexColor(_charModel.InGameSlot);

			UISprite sprite;

			if (this.TryFindFirstUIView("_CharModel", "WheelIconBG", out sprite)) {
				sprite.color = teamColor;
			}

			if (this.TryFindFirstUIView("_CharModel", "WheelChargedIconBG", out sprite)) {
				sprite.color = teamColor;
			}

			if (this.TryFindFirstUIView("_SelectedCharBg", out sprite)) {
				sprite.color = teamColor;
			}

			Telreto.UI.MR2DSprite char2DSprite;

			if (this.TryFindFirstUIView("_CharModel", "WheelIcon", out char2DSprite)) {

				Color spriteColor = teamColor;
				// The alpha is 0.2, so the team colour only lightly overlays the character icon
				// through the additive tint.
				spriteColor.a = 0.2f;

				char2DSprite.AdditiveColor = spriteColor;
			}

			int maxSP = AppConfig.Instance.CharMaxSkillPoint;

			// Adds one grid cell per configured maximum skill point, each given the slot's sprite
			// and colour.
			for (int i = 0; i < maxSP; ++i) {

				InGameHUDSkillPointCellController skillPointCell = this.AddGridCell<InGameHUDSkillPointCellController>("_CharSkillPointCell");

				skillPointCell.SetCellImage(_charModel.InGameSlot);

				_skillPointCells.Add(skillPointCell);
			}

			UIView wheelIconWidget;

			if (this.TryFindFirstUIView("_CharModel", "WheelIcon", out wheelIconWidget)) {

				Telreto.UI.MRTweener tweener = MRTweenerHelper.FindTweener(wheelIconWidget);

				if (tweener != null) {
					// The icon's tweener is disabled here while its position tween is adjusted.
					tweener.enabled = false;

					Telreto.UI.MRTweenPosition tweenPos = tweener.GetAttrByType(Telreto.UI.MRTweenType.Position) as Telreto.UI.MRTweenPosition;

					if (tweenPos != null) {
						Vector3 posFromValue = tweenPos.from;
						Vector3 posToValue = tweenPos.to;
						// Both ends are shifted by the same offset, so the move keeps its length
						// and only rises. With from y 0, to y 10 and an offset of 5, it runs from
						// 5 to 15.
						posFromValue.y += AppConfig.Instance.InGameFocusedCharYOffset;
						posToValue.y += AppConfig.Instance.InGameFocusedCharYOffset;
						tweenPos.from = posFromValue;
						tweenPos.to = posToValue;
					}
				}
			}

			// Refreshed once after all cells are added, so the grid lays them out together.
			RefreshGrid("_CharSkillPointCell");
		}

		void _OnClickedCharacterCell()
		{
			// Dead or uncharged characters ignore clicks.
			if (_charModel.IsAlive == false)
				return;

			if (_charModel.IsActionPointCharged == false)
				return;

			// 만약 다른 캐릭터의 스킬이 선택된 상태면 셀렉팅 하지 않는다

			System.Collections.Generic.IList<ActorModel> teamActorList = _charModel.TeamModel.GetMemberActorList ();

			// Non-character actors are skipped. A selected skill on any character, this one
			// included, blocks the selection.
			foreach (ActorModel eachActor in teamActorList) {

				CharacterModel eachChar = eachActor as CharacterModel;

				if (eachChar == null)
					continue;

				foreach (ActionSkillModel skillModel in eachChar.ActionSkillModels) {

					if (skillModel.IsSelected) {
						return;
					}
				}
			}

			// Selection is only requested by object ID; this cell changes its look later, when the
			// focus-changed event arrives.
			WindowEventManager.RaiseEvent (new Framework.Events.InGameCharacterSelectWindowEvent (_charModel.ObjectID));
		}

		void _RegisterEvents()
		{
			WindowEventManager.RegisterEvent<Framework.Events.ActionSkillOnPlayingWindowEvent>(_OnActionSkillPlayingEvent);
			WindowEventManager.RegisterEvent<Framework.Events.CharacterDiedWindowEvent>(_OnCharacterDied);
			WindowEventManager.RegisterEvent<Framework.Events.FocusCharacterChangedWindowEvent>(_OnCharacterFocused);
			WindowEventManager.RegisterEvent<Content.Events.CharActionSkillEnableChangedWindowEvent>(_OnActionSkillEnableChanged);
		}

		void _UnregisterEvents()
		{
			WindowEventManager.UnregisterEvent<Framework.Events.ActionSkillOnPlayingWindowEvent>(_OnActionSkillPlayingEvent);
			WindowEventManager.UnregisterEvent<Framework.Events.CharacterDiedWindowEvent>(_OnCharacterDied);
			WindowEventManager.UnregisterEvent<Framework.Events.FocusCharacterChangedWindowEvent>(_OnCharacterFocused);
			WindowEventManager.UnregisterEvent<Content.Events.CharActionSkillEnableChangedWindowEvent>(_OnActionSkillEnableChanged);
		}

		void _OnActionSkillPlayingEvent(Framework.Events.ActionSkillOnPlayingWindowEvent ev)
		{
			if (_charModel == null)
				return;

			if (_charModel.IsObjectID(ev.ObjectID) == false)
				return;

			// Lights the first CurSkillPoint cells. The loop below then sets every cell to on for
			// i < CurSkillPoint and off otherwise. With a maximum of 5 and 3 points, cells 0–2 are
			// on and 3–4 are off. CurSkillPoint must not exceed the number of cells.
			for (int i = 0; i < _charModel.CurSkillPoint; ++i) {
				_skillPointCells[i].SetCurCharged(true);
			}

			int maxSP = AppConfig.Instance.CharMaxSkillPoint;

			for (int i = 0; i < maxSP; ++i) {
				_skillPointCells[i].SetCurCharged(i < _charModel.CurSkillPoint);
			}
		}

		void _OnCharacterDied(Framework.Events.CharacterDiedWindowEvent ev)
		{
			if (_charModel == null)
				return;

			if (_charModel.IsObjectID(ev.CharacterModel.ObjectID) == false)
				return;

			_RefreshUI ();
		}

		/// <summary>
		/// Any focus change refreshes the cell, because focus moving to another character must also
		/// clear this cell's highlight and scale.
		/// </summary>
		void _OnCharacterFocused(Framework.Events.FocusCharacterChangedWindowEvent ev)
		{
			if (_charModel == null)
				return;

			_RefreshUI ();
		}

		void _OnActionSkillEnableChanged(Content.Events.CharActionSkillEnableChangedWindowEvent ev)
		{
			if (_charModel == null)
				return;

			if (_charModel.IsObjectID(ev.CharObjID) == false)
				return;

			// Same relighting as for a playing skill: cells below CurSkillPoint are on and the
			// rest are off.
			for (int i = 0; i < _charModel.CurSkillPoint; ++i) {
				_skillPointCells[i].SetCurCharged(true);
			}

			int maxSP = AppConfig.Instance.CharMaxSkillPoint;

			for (int i = 0; i < maxSP; ++i) {
				_skillPointCells[i].SetCurCharged(i < _charModel.CurSkillPoint);
			}
		}
	}
}
