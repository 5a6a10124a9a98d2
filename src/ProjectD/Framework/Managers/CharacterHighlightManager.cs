/*
 * Decides which characters are highlighted by keeping a stack of tagged highlight requests, of
 * which only the most recently added one is applied. Skill emphasis starts, skill selection and
 * active CharHighLight events push entries by tag. Ground clicks, cancels, emphasis ends and
 * inactive CharHighLight events drop them. After each change, every actor in CharacterManager is
 * re-evaluated: characters that match the top request get an ActorHighlightEvent, and all others
 * get an ActorUnhighlightEvent. While a target selection is active, emphasis starts push nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Content.Events;
using Telreto.ProjectD.Framework.Controllers;

namespace Telreto.ProjectD.Framework.Managers
{
	public class CharacterHighlightManager : WorldObjectManager
	{
		//================================================================
		// HighlightInfo
		//================================================================
		public class HighlightInfo
		{
			/// <summary>
			/// ObjectID of the character that makes the request; _IsHighlighTarget and
			/// _IsShowOutline compare it with each character.
			/// </summary>
			public string ObjectID { get; set; }
			public ActionSkillModel.ActionSkillTargetSearchInfo SearchInfo { get; set; }
			/// <summary>
			/// An outline is shown only when this is true and _IsShowOutline agrees.
			/// </summary>
			public bool ShowOutline { get; set; }
		}

		//================================================================
		// Variables
		//================================================================

		private		bool					_isTargetSelecting		= false;
		/* 하이라이트 혼동을 제거하기위해, 기존의 코드를 스택구조로 변경 */
		private		List<KeyValuePair<string, HighlightInfo>> _highlightStack = new List<KeyValuePair<string, HighlightInfo>>();




		//================================================================
		// WorldObjectManager
		//================================================================
		override protected void _RegisterEvents()
		{
			base._RegisterEvents();
			ObjectEventManager.RegisterEvent<ActionSkillEmphasisStartEvent>(_OnEmphasisStarted);
			ObjectEventManager.RegisterEvent<ActionSkillEmphasisEndEvent>(_OnEmphasisEnded);
			ObjectEventManager.RegisterEvent<ActionSkillSelectedObjectEvent>(_OnActionSkillSelected);
			ObjectEventManager.RegisterEvent<ActionSkillCancelObjectEvent>(_OnActionSkillCanceled);
			ObjectEventManager.RegisterEvent<GroundClickedObjectEvent>(_OnGroundClicked);
			ObjectEventManager.RegisterEvent<CharacterDiedObjectEvent>(_OnCharDied);
			ObjectEventManager.RegisterEvent<CharHighLightObjectEvent>(_OnCharHighLightObjectEvent);
		}

		override protected void _UnregisterEvents()
		{
			base._UnregisterEvents();
			ObjectEventManager.UnregisterEvent<ActionSkillEmphasisStartEvent>(_OnEmphasisStarted);
			ObjectEventManager.UnregisterEvent<ActionSkillEmphasisEndEvent>(_OnEmphasisEnded);
			ObjectEventManager.UnregisterEvent<ActionSkillSelectedObjectEvent>(_OnActionSkillSelected);
			ObjectEventManager.UnregisterEvent<ActionSkillCancelObjectEvent>(_OnActionSkillCanceled);
			ObjectEventManager.UnregisterEvent<GroundClickedObjectEvent>(_OnGroundClicked);
			ObjectEventManager.UnregisterEvent<CharacterDiedObjectEvent>(_OnCharDied);
			ObjectEventManager.UnregisterEvent<CharHighLightObjectEvent>(_OnCharHighLightObjectEvent);
		}

		//================================================================
		// Events
		//================================================================
		private void	_OnCharHighLightObjectEvent(CharHighLightObjectEvent ev)
        {
			if(ev.IsActive)
            {
				// Uses the event's own tag, so a later inactive event with the same tag removes
				// exactly this entry; the outline is off.
				_AddHightlightInfo(ev.Tag, ev.ObjectID, ev.SearchInfo, false);
			}
			else
            {
				_RemoveHighlightInfo(ev.Tag);
			}
		}

		private void _OnCharDied(CharacterDiedObjectEvent ev)
		{
			// Unhighlights the dead character's controller and stops at the first match. Dead
			// characters also fail _IsHighlighTarget on later updates.
			CharacterManager characterManager = WorldStageControllable.CharacterManager;
			foreach (ActorController info in characterManager.TotalActorControllers)
			{
				CharacterController character = info as CharacterController;
				if (character.CharacterModel.ObjectID == ev.CharacterModel.ObjectID)
				{
					_ProcessUnhighlight(character);
					return;
				}
			}
		}

		private void _OnEmphasisStarted(ActionSkillEmphasisStartEvent ev)
		{
			// Emphasis is ignored while a target is being selected, so it cannot cover the
			// selection entry.
			if (_isTargetSelecting == false)
			{
				// The tag joins the object and skill IDs; for example, "a" and 3 give "a.3", which
				// matches the tag that _OnEmphasisEnded removes.
				string tag = ev.ObjectID + "." + ev.ActionSkillID;
				_AddHightlightInfo(tag, ev.ObjectID, ev.SearchInfo, false);
			}
		}

		private void _OnEmphasisEnded(ActionSkillEmphasisEndEvent ev)
		{
			string tag = ev.ObjectID + "." + ev.ActionSkillID;
			_RemoveHighlightInfo(tag);
		}

		private void _OnActionSkillSelected(ActionSkillSelectedObjectEvent ev)
		{
			_isTargetSelecting = true;

			// Selection uses the fixed tag TargetSelect with the outline on; selecting again
			// replaces the previous selection entry.
			_AddHightlightInfo("TargetSelect", ev.ObjectID, ev.SearchInfo, true);
		}

		private void _OnGroundClicked(GroundClickedObjectEvent ev)
		{
			// A ground click ends target selection, so emphasis starts are pushed again after it.
			_isTargetSelecting = false;
			_RemoveHighlightInfo("TargetSelect");
		}


		private void _OnActionSkillCanceled(ActionSkillCancelObjectEvent ev)
		{
			_RemoveHighlightInfo("TargetSelect");
		}

		/// <summary>
		/// Checks in order. Dead characters are never targets, and the requesting character always
		/// is. With IsTargetOwnSelf, no other character is, and characters under an attack ban are
		/// not. Then human-team characters count unless IsIgnoreSameTeam is set, and others count
		/// unless IsIgnoreEnemy is set. The team test uses the character's own team, not a
		/// comparison with the requester's team.
		/// </summary>
		private bool _IsHighlighTarget(CharacterModel charModel, string objectId, ActionSkillModel.ActionSkillTargetSearchInfo searchInfo)
		{
			if (charModel.IsAlive == false)
			{
				return false;
			}

			if (objectId == charModel.ObjectID)
			{
				return true;
			}

			if (searchInfo.IsTargetOwnSelf == true)
			{
				return false;
			}

			if (charModel.IsUnderAttackedBan() == true)
			{
				return false;
			}

			if (charModel.TeamModel.IsHumanTeam == true)
			{
				if (searchInfo.IsIgnoreSameTeam == false)
				{
					return true;
				}
			}
			else
			{
				if (searchInfo.IsIgnoreEnemy == false)
				{
					return true;
				}
			}

			return false;
		}

		private bool _IsShowOutline(CharacterModel charModel, string objectId, ActionSkillModel.ActionSkillTargetSearchInfo searchInfo)
		{
			// The requesting character shows an outline only when IsIgnoreSelf is false; every
			// other target does.
			if (objectId == charModel.ObjectID)
			{
				return (searchInfo.IsIgnoreSelf == false);
			}

			return true;
		}

		private void _ProcessHighlight(CharacterController charCtrl, string objectId, ActionSkillModel.ActionSkillTargetSearchInfo searchInfo, bool showOutline)
		{
			if (_IsHighlighTarget(charCtrl.CharacterModel, objectId, searchInfo) == true)
			{
				// Targets are highlighted either way; the flag in ActorHighlightEvent says whether
				// to draw the outline.
				if (showOutline == true && _IsShowOutline(charCtrl.CharacterModel, objectId, searchInfo))
				{
					ObjectEventManager.RaiseEvent(new ActorHighlightEvent(charCtrl.CharacterModel.ObjectID, true));
				}
				else
				{
					ObjectEventManager.RaiseEvent(new ActorHighlightEvent(charCtrl.CharacterModel.ObjectID, false));
				}
			}
			else
			{
				// Non-targets are explicitly unhighlighted, so one pass over all actors sets every
				// character's state.
				_ProcessUnhighlight(charCtrl);
			}

		}

		private void _ProcessUnhighlight(CharacterController charCtrl)
		{
			ObjectEventManager.RaiseEvent(new ActorUnhighlightEvent(charCtrl.CharacterModel.ObjectID));
		}

		private void _ProcessAllUnhighlight()
		{
			// Raises an unhighlight for every actor in CharacterManager.
			CharacterManager characterManager = WorldStageControllable.CharacterManager;
			foreach (ActorController info in characterManager.TotalActorControllers)
			{
				_ProcessUnhighlight(info as CharacterController);
			}
		}

		private void _ProcessAllHighlight(string objectId, ActionSkillModel.ActionSkillTargetSearchInfo searchInfo, bool showOutline)
		{
			CharacterManager characterManager = WorldStageControllable.CharacterManager;
			foreach (ActorController info in characterManager.TotalActorControllers)
			{
				_ProcessHighlight(info as CharacterController, objectId, searchInfo, showOutline);
			}
		}
		private void _AddHightlightInfo(string tag, string objectId, ActionSkillModel.ActionSkillTargetSearchInfo searchInfo, bool showOutline)
		{
			// Any entry with the same tag is dropped first, so a tag appears at most once and
			// adding it again moves it to the top.
			_highlightStack.RemoveAll(x => x.Key == tag);
			var info = new HighlightInfo
			{
				ObjectID = objectId,
				SearchInfo = searchInfo,
				ShowOutline = showOutline
			};
			_highlightStack.Add(new KeyValuePair<string, HighlightInfo>(tag, info));
			// No full unhighlight is needed here, because _ProcessAllHighlight sets the state of
			// every actor.
			_UpdateHighlight();
		}

		private void _RemoveHighlightInfo(string tag)
		{
			_highlightStack.RemoveAll(x => x.Key == tag);
			// Everything is unhighlighted before the new top entry is applied; with an empty
			// stack, all characters stay unhighlighted.
			_ProcessAllUnhighlight();
			_UpdateHighlight();
		}

		private void _UpdateHighlight()
		{
			if (_highlightStack.Count > 0)
			{
				// Only the last-added entry is applied. For example, with TargetSelect pushed
				// after an emphasis tag, removing TargetSelect brings the emphasis entry back.
				HighlightInfo current = _highlightStack[_highlightStack.Count - 1].Value;
				_ProcessAllHighlight(current.ObjectID, current.SearchInfo, current.ShowOutline);
			}
		}
	}
}
