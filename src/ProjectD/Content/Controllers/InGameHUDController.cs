/*
 * Drives the in-game HUD for the human party. It fills up to four slots with a member cell and a
 * grid of skill buttons, tracks which member has focus, and shows only that member's skill grid.
 * Focus moves with the number keys, with select events, and automatically when action points
 * charge, a skill is played, points are reset or a member dies. Members that charge while the
 * focused one is still charged and alive wait in a queue. BindInGameDataModel must run before
 * those handlers fire, because they read the cached party and focus index. Event handlers are
 * registered on enable and removed on disable.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Content.Events;
using Telreto.UI;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Content.Types;

namespace Telreto.ProjectD.Content.Controllers
{
	public class InGameHUDController : WindowController
	{
		/// <summary>
		/// Slot UI names are 1-based, so this gives "_Slot1Group" through "_Slot4Group" and the
		/// matching skill grids.
		/// </summary>
		private const int CHAR_SLOT_MAX_NUM = 4;

		protected override WindowType WindowType { get { return WindowType.INGAME_HUD; } }

		private CharacterManager _charManager;
		private InGameDataModel _cachedIngameDataModel;
		/// <summary>
		/// Object ID of the character whose skill button was last clicked. It is cleared when an
		/// ally skill starts, a skill is cancelled or a skill area is selected.
		/// </summary>
		private string _clickedSkillObjectID = string.Empty;

		private List<CharacterModel> _cachedPartyMember = new List<CharacterModel>();

		/// <summary>
		/// Index into _cachedPartyMember, which also matches slot index minus one; it stays -1
		/// until the first focus is set.
		/// </summary>
		private int _focusedCharIndex = -1;

		private List<InGameHUDMemberCellController> _memberHUDCellControllers = new List<InGameHUDMemberCellController>();

		/// <summary>
		/// First-in, first-out list of human members whose action points charged while the focused
		/// member was charged and alive; _OnPlayAction hands focus to its head.
		/// </summary>
		private List<CharacterModel> _actionPointChargedQueue = new List<CharacterModel>();

		public void BindCharacterManager(CharacterManager charManager)
		{
			_charManager = charManager;
		}

		/// <summary>
		/// Takes the 1-based slot number, so 2 gives "_Slot2ModelSkills".
		/// </summary>
		private string _GetSkillGridUIName(int index)
		{
			return string.Format("_Slot{0}ModelSkills", index);
		}

		/// <summary>
		/// Only tweeners on this object itself are touched. They are the hide tweens that
		/// _PlayHideTween enables and plays when the team is defeated.
		/// </summary>
		protected override void _OnAwake()
		{
			MRTweener[] tweeners = this.gameObject.GetComponents<MRTweener>();
			foreach (MRTweener tweener in tweeners)
			{
				tweener.ResetToBeginning();
				tweener.enabled = false;
			}
		}

		/// <summary>
		/// Re-syncs each cached member's "ActionPointNotCharged" views when the HUD comes back; on
		/// first enable the list is still empty.
		/// </summary>
		protected override void _OnEnable()
		{
			_RegisterEvents();
			foreach (CharacterModel member in _cachedPartyMember) {
				member.TrySyncAttrUIViews ("ActionPointNotCharged");
			}
		}

		protected override void _OnDisable()
		{
			_UnregisterEvents();
		}

		protected override void _OnStartSucceeded()
		{
			_BindButtons();
			_LoadOtherPopups();
		}

		/// <summary>
		/// GetKey is true on every frame a key is held, but the focus call runs only once, because
		/// afterwards the index equals _focusedCharIndex. With two members, pressing "3" gives
		/// index 2, which is not below the count, so it is ignored.
		/// </summary>
		private void Update()
		{
			int charIndex = -1;
			if(Input.GetKey("1")){
				charIndex =0;
			}else if(Input.GetKey("2")){
				charIndex =1;
			}else if(Input.GetKey("3")){
				charIndex =2;
			}else if(Input.GetKey("4")){
				charIndex =3;
			}
			
			if(charIndex != -1 && charIndex != _focusedCharIndex && charIndex < _cachedPartyMember.Count) {
				//캐릭터가 죽은 상태가 아닌 경우 다음 캐릭터 선택
				CharacterModel charModel = _cachedPartyMember [charIndex];
				string objectID = charModel.ObjectID;
				if (charModel.IsAlive) {
					_SetFocusMemberChar (objectID);
				}
			}
		}

		/// <summary>
		/// Each registration here must have a matching removal in _UnregisterEvents with the same
		/// handler, or the handler stays subscribed after the HUD is disabled.
		/// </summary>
		private void _RegisterEvents()
		{
			WindowEventManager.RegisterEvent<TeamDefeatedWindowEvent>(this._OnTeamDefeated);
			WindowEventManager.RegisterEvent<InGameLoadFadeOutWindowEvent>(this._OnLoadingFadeOutEvent);
			WindowEventManager.RegisterEvent<InGameLoadCompleteWindowEvent>(this._OnLoadingEndEvent);
			WindowEventManager.RegisterEvent<InGameCharacterSelectWindowEvent>(this._OnCharacterSelected);
			WindowEventManager.RegisterEvent<CharacterActionPointChargedWindowEvent>(this._OnActionPointCharged);
			ObjectEventManager.RegisterEvent<CharacterDiedObjectEvent>(this._OnCharacterDied);
			ObjectEventManager.RegisterEvent<ActionSkillPlayedObjectEvent>(this._OnPlayAction);
			WindowEventManager.RegisterEvent<ActionSkillResetWindowEvent>(this._OnActionPointReset);
			ObjectEventManager.RegisterEvent<ActionSkillAreaSelectObjectEvent>(this._OnActionSkillAreaSelected);
			ObjectEventManager.RegisterEvent<ActionSkillStartObjectEvent>(this._OnSkillStarted);
			ObjectEventManager.RegisterEvent<ActionSkillCancelObjectEvent>(this._OnActionSkillCancel);
		}

		private void _UnregisterEvents()
		{
			WindowEventManager.UnregisterEvent<TeamDefeatedWindowEvent>(this._OnTeamDefeated);
			WindowEventManager.UnregisterEvent<InGameLoadFadeOutWindowEvent>(this._OnLoadingFadeOutEvent);
			WindowEventManager.UnregisterEvent<InGameLoadCompleteWindowEvent>(this._OnLoadingEndEvent);
			WindowEventManager.UnregisterEvent<InGameCharacterSelectWindowEvent>(this._OnCharacterSelected);
			WindowEventManager.UnregisterEvent<CharacterActionPointChargedWindowEvent>(this._OnActionPointCharged);
			ObjectEventManager.UnregisterEvent<ActionSkillPlayedObjectEvent>(this._OnPlayAction);
			ObjectEventManager.UnregisterEvent<CharacterDiedObjectEvent>(this._OnCharacterDied);
			WindowEventManager.UnregisterEvent<ActionSkillResetWindowEvent>(this._OnActionPointReset);
			ObjectEventManager.UnregisterEvent<ActionSkillAreaSelectObjectEvent>(this._OnActionSkillAreaSelected);
			ObjectEventManager.UnregisterEvent<ActionSkillStartObjectEvent>(this._OnSkillStarted);
			ObjectEventManager.UnregisterEvent<ActionSkillCancelObjectEvent>(this._OnActionSkillCancel);
		}

		/// <summary>
		/// The party must be cached before focus is set, because _SetFocusMemberChar looks up the
		/// focused object ID in _cachedPartyMember.
		/// </summary>
		public void BindInGameDataModel(InGameDataModel ingameDataModel) {
			_cachedIngameDataModel = ingameDataModel;

			TeamModel team = ingameDataModel.TeamModels.Find(m => m.IsHumanTeam);
			_SetPartyMemberChar(_cachedIngameDataModel.PartyMemberChars);
			_SetFocusMemberChar(team.FocusedCharObjID);
		}

		/// <summary>
		/// Slots follow the dictionary's value order. With three members, slots 1 to 3 get cells
		/// and skill grids, and slot 4's group and grid are hidden. A slot whose group view is not
		/// found gets no cell controller.
		/// </summary>
		private void _SetPartyMemberChar(Dictionary<string, CharacterModel> partyMembers) {
			_cachedPartyMember.Clear();
			_cachedPartyMember.AddRange(partyMembers.Values);

			for (int slotIndex = 0; slotIndex < CHAR_SLOT_MAX_NUM; ++slotIndex) {
				string skillGridUIName = this._GetSkillGridUIName(slotIndex + 1);
				string characterSlotUI = string.Format("_Slot{0}Group", slotIndex + 1);
				if (slotIndex < _cachedPartyMember.Count) {
					UIView charSlot;
					if (!this.TryFindFirstUIView(characterSlotUI, out charSlot)) {
						continue;
					}

					CharacterModel charModel = _cachedPartyMember [slotIndex];
					// Adds a new cell component to the slot object on every call.
					InGameHUDMemberCellController memberCellController = charSlot.gameObject.AddComponent<InGameHUDMemberCellController>();
					memberCellController.BindCharacterModel(charModel);
					_memberHUDCellControllers.Add(memberCellController);

					ShowWidgetContainer(skillGridUIName);
					ClearGridCell(skillGridUIName);
					foreach (ActionSkillModel actionSkillModelNode in charModel.ActionSkillModels) {
						InGameHUDSkillCellController skillCell =
							this.AddGridCell<InGameHUDSkillCellController>(skillGridUIName, "_SkillModel", actionSkillModelNode);
						skillCell.SetCharacterModel(charModel);
						skillCell.SetActionSkillModel(actionSkillModelNode);
						// Unbinding before binding leaves "_CharModel" pointing only at this
						// member, and clearing the click event before binding leaves one handler
						// on the button.
						skillCell.UnbindDocument("_CharModel");
						skillCell.BindDocument("_CharModel", charModel);
						skillCell.ClearButtonClickEvent("_UseSkill");
						// The handler is named as a string and receives this member and skill as
						// its arguments.
						skillCell.BindButtonClickEvent("_UseSkill", this, "_OnClickedUseActionSkill", charModel, actionSkillModelNode);
					}

					// Every filled grid is shown at this point; _SetFocusMemberChar later hides
					// all but the focused one.
					RefreshGrid(skillGridUIName);
				} else {
					HideWidget(characterSlotUI);
					HideWidgetContainer(skillGridUIName);
				}
			}
		}

		/// <summary>
		/// Sets the index, tells the member's team model to change its focused actor, then shows
		/// only the focused member's skill grid.
		/// </summary>
		private void _SetFocusMemberChar(string objectID) {
			_focusedCharIndex = _cachedPartyMember.FindIndex(m => m.ObjectID == objectID);
			CharacterModel charModel = _cachedPartyMember [_focusedCharIndex];
			charModel.TeamModel.TryChangeFocusedActorModel(charModel);
			_RefreshFocusedSkill();
		}

		private void _RefreshFocusedSkill() {
			for (int i=0;i<CHAR_SLOT_MAX_NUM;++i) {
				string skillGridUIName = this._GetSkillGridUIName (i + 1);
				if (i == _focusedCharIndex) {
					ShowWidgetContainer (skillGridUIName);
				} else {
					HideWidgetContainer (skillGridUIName);
				}
			}
		}

		private void _BindButtons()
		{
			BindButtonClickEvent("_PauseInGame", this._Pause);
		}

		private void _LoadOtherPopups()
		{
			WindowManager.TryLoadWindow("UI/Popups/InGamePausePopup", out InGamePausePopupController pausePopup);
		}
        
		private void _Pause()
		{
			WindowManager.TryOpenWindow("UI/Popups/InGamePausePopup", out InGamePausePopupController pausePopup);
		}

		/// <summary>
		/// Hides the HUD when the human team is defeated, or when the defeated team reports all of
		/// its allies defeated.
		/// </summary>
		private void _OnTeamDefeated(TeamDefeatedWindowEvent teamDefeatedEvent)
		{
			if (teamDefeatedEvent.TeamModel.IsHumanTeam) {
				_PlayHideTween ();
			} else if (teamDefeatedEvent.TeamModel.IsAllyTeamAllDefeated()) {
				_PlayHideTween ();
			}
		}

		/// <summary>
		/// Enabling first is needed because _OnAwake disabled these tweeners.
		/// </summary>
		private void _PlayHideTween() {
			MRTweener[] tweeners = this.gameObject.GetComponents<MRTweener> ();
			foreach (MRTweener tweener in tweeners) {
				tweener.enabled = true;
				tweener.ResetToBeginning ();
				tweener.PlayForward ();
			}
		}

		private void _OnLoadingFadeOutEvent(InGameLoadFadeOutWindowEvent ev)
		{
			HideWidget("_PauseInGame");
		}

		private void _OnCharacterSelected(InGameCharacterSelectWindowEvent ev)
		{
			_SetFocusMemberChar (ev.ObjectID);
		}

		/// <summary>
		/// The clicked ID is recorded before the guards, so it is set even when the click is
		/// rejected. An instant skill first cancels the member's other selected skills and then
		/// starts at once. Other skills raise a selection aimed at the tile in front of the member.
		/// Both usable paths raise the skill-use tutorial event.
		/// </summary>
		private void _OnClickedUseActionSkill(CharacterModel charModel, ActionSkillModel actionSkill)
		{
			_clickedSkillObjectID = charModel.ObjectID;
			if (charModel.IsActionSkillDisable) {
				return;
			}

			if (!charModel.IsActionPointCharged) {
				return;
			}

			ActionSkillModel skillModel = actionSkill;
			if (skillModel.IsUsable) {
				if (skillModel.IsInstantSkill) {
					foreach (ActionSkillModel aliveSkillModel in charModel.ActionSkillModels) {
						if (aliveSkillModel.IsSelected) {
							ObjectEventManager.RaiseEvent(new ActionSkillCancelObjectEvent(charModel.ObjectID, aliveSkillModel.ActionSkillID));
						}
					}

					skillModel.StartAutoActionSkill(_charManager, charModel);
				} else {
					ObjectEventManager.RaiseEvent(new ActionSkillSelectedObjectEvent(charModel.ObjectID, skillModel.ActionSkillID, charModel.CurrentPosition + charModel.FrontDirection, skillModel.SearchInfo));
				}

				ObjectEventManager.RaiseEvent (new InGameTutorialObjectEvent (InGameTutorialType.SKILL_USE_TUTORIAL));
			}
		}

		/// <summary>
		/// Only ally casters clear the clicked ID; a skill started by another caster leaves it as
		/// it is.
		/// </summary>
		private void _OnSkillStarted(ActionSkillStartObjectEvent ev) {
			if (ev.IsAllyCaster) {
				_clickedSkillObjectID = string.Empty;
			}
		}

		/// <summary>
		/// Ignores non-human members, members already queued, an empty party and the focused member
		/// itself. If the focused member is still charged and alive, the new one is queued so focus
		/// is not taken; otherwise focus moves to it at once.
		/// </summary>
		private void _OnActionPointCharged(CharacterActionPointChargedWindowEvent ev)
		{
			if (!ev.CharacterModel.TeamModel.IsHumanTeam) return;

			if (_actionPointChargedQueue.Contains(ev.CharacterModel)) return;
			if (_cachedPartyMember.Count == 0) return;
			if (_cachedPartyMember [_focusedCharIndex].ObjectID == ev.CharacterModel.ObjectID) {
				return;
			}

			CharacterModel focusedCharModel = _cachedPartyMember [_focusedCharIndex];

			if (focusedCharModel.IsActionPointCharged && focusedCharModel.IsAlive) {
				_actionPointChargedQueue.Add (ev.CharacterModel);
			} else {
				_SetFocusMemberChar (ev.CharacterModel.ObjectID);
			}
		}

		/// <summary>
		/// If the focused member died, focus moves to the first alive member in party order,
		/// because the loop breaks on the first match. If none is alive, focus stays where it was.
		/// </summary>
		private void _OnCharacterDied (CharacterDiedObjectEvent ev)
		{
			if (!ev.CharacterModel.TeamModel.IsHumanTeam)
				return;
			if (_actionPointChargedQueue.Contains (ev.CharacterModel)) {
				_actionPointChargedQueue.Remove (ev.CharacterModel);
			}
			//focused char dead -> next focused char
			CharacterModel focusedCharModel = _cachedPartyMember [_focusedCharIndex];
			if (focusedCharModel.ObjectID.Equals(ev.CharacterModel.ObjectID)) {
				CharacterModel candidateCharModel = null;
				foreach (CharacterModel charModel in _cachedPartyMember) {
					if (charModel.IsAlive) {
						if (null == candidateCharModel || candidateCharModel.CurActionPoint < charModel.CurActionPoint) {
							candidateCharModel = charModel;
							break;
						}
					}
				}
				if (null != candidateCharModel)
					_SetFocusMemberChar (candidateCharModel.ObjectID);
			}
		}

		/// <summary>
		/// Drops queued members who are no longer charged. If the reset member had focus, focus
		/// moves to the first alive, charged member in party order; if there is none, focus does
		/// not change.
		/// </summary>
		private void _OnActionPointReset(ActionSkillResetWindowEvent ev)
		{
			CharacterModel resetCharModel = _cachedPartyMember.Find (m => m.IsObjectID(ev.TargetObjID));
			if (null == resetCharModel)
				return; //not human char

			_actionPointChargedQueue.RemoveAll(x => !x.IsActionPointCharged);

			if (_focusedCharIndex >= 0 && _focusedCharIndex < _cachedPartyMember.Count) {
				CharacterModel focusedCharModel = _cachedPartyMember [_focusedCharIndex];
				if (focusedCharModel.IsObjectID (ev.TargetObjID)) {
					CharacterModel candidateCharModel = null;
					foreach (CharacterModel charModel in _cachedPartyMember) {
						if (!charModel.IsAlive) {
							continue;
						}
						if (!charModel.IsActionPointCharged) {
							continue;
						}
						if (null == candidateCharModel) {
							candidateCharModel = charModel;
							break;
						}
					}

					if (null != candidateCharModel)
						_SetFocusMemberChar (candidateCharModel.ObjectID);
				}
			}
		}

		/// <summary>
		/// For example, with queue [B, C], a skill played by A gives focus to B and leaves [C].
		/// With an empty queue, focus goes to the first member that is charged and not playing a
		/// skill.
		/// </summary>
		private void _OnPlayAction(ActionSkillPlayedObjectEvent ev)
		{
			if (!ev.IsHumanTeam) return;
			CharacterModel charModel = _cachedPartyMember.Find(m => m.IsObjectID(ev.ObjectID));
			if (null == charModel) return;

			_actionPointChargedQueue.RemoveAll (x => x.ObjectID == ev.ObjectID);
			if (_actionPointChargedQueue.Count == 0) {
				foreach (CharacterModel member in _cachedPartyMember) {
					if (member.IsActionPointCharged && !member.IsActionSkillPlaying) {
						_SetFocusMemberChar (member.ObjectID);
						break;
					}
				}
			}else{
				CharacterModel nextCharModel = _actionPointChargedQueue [0];
				_actionPointChargedQueue.RemoveAt (0);
				_SetFocusMemberChar (nextCharModel.ObjectID);
			}
		}

		/// <summary>
		/// Shows the pause button again, which _OnLoadingFadeOutEvent hid during the loading
		/// fade-out.
		/// </summary>
		private void _OnLoadingEndEvent(InGameLoadCompleteWindowEvent ev)
		{
			ShowWidget("_PauseInGame");
		}

		private void _OnActionSkillCancel(ActionSkillCancelObjectEvent ev) {
			_clickedSkillObjectID = string.Empty;
		}

		private void _OnActionSkillAreaSelected(ActionSkillAreaSelectObjectEvent ev) {
			_clickedSkillObjectID = string.Empty;
		}
	}
}
