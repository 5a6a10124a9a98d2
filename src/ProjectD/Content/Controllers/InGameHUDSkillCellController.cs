/*
 * Shows whether one action skill can be used: a cover sprite is turned on whenever the bound skill
 * model is not usable. The cover is re-synced on enable, when a skill model is set, and on
 * action-point-charged or skill-enable-changed events for the bound character. Those events only
 * have an effect after SetCharacterModel.
 */
using UnityEngine;
using Telreto.ProjectD.Framework.Models;

namespace Telreto.ProjectD.Content.Controllers
{
	public class InGameHUDSkillCellController : Framework.Controllers.WindowController
	{
		bool _isInited = false;

		UISprite _disableCover = null;

		CharacterModel _charModel = null;
		ActionSkillModel _skillModel = null;

		protected override void _OnAwake()
		{
		}

		protected override void _OnDestroy()
		{
		}

		/// <summary>
		/// Events are subscribed only while the cell is enabled, so a hidden cell gets no updates
		/// and is re-synced here when it reappears.
		/// </summary>
		protected override void _OnEnable ()
		{
			WindowEventManager.RegisterEvent<Content.Events.CharacterActionPointChargedWindowEvent> (_OnActionPointCharged);
			WindowEventManager.RegisterEvent<Content.Events.CharActionSkillEnableChangedWindowEvent>(_OnCharActionSkillEnableChanged);

			// Enable and start both guard on _isInited, so the views are looked up once, by
			// whichever runs first.
			if (_isInited == false)
				_BindViews ();

			_OnSyncSkillCell ();
		}

		protected override void _OnDisable() 
		{
			WindowEventManager.UnregisterEvent<Content.Events.CharacterActionPointChargedWindowEvent> (_OnActionPointCharged);
			WindowEventManager.UnregisterEvent<Content.Events.CharActionSkillEnableChangedWindowEvent>(_OnCharActionSkillEnableChanged);
		}

		protected override void _OnStartSucceeded()
		{
			if (_isInited == false)
				_BindViews ();
		}

		void _BindViews()
		{
			// If no cover is found, _disableCover stays null and syncing does nothing.
			if (this.TryFindFirstUIView ("_DisableCover", out _disableCover) == false) {
			}

			_isInited = true;
		}
			
		void _OnActionPointCharged(Content.Events.CharacterActionPointChargedWindowEvent ev)
		{
			if (_charModel == null)
				return;

			// Compares the model reference, while the other handler compares object IDs.
			if (ev.CharacterModel == _charModel) {
				_OnSyncSkillCell ();
			}
		}

		void _OnCharActionSkillEnableChanged(Content.Events.CharActionSkillEnableChangedWindowEvent ev)
		{
			if (_charModel == null)
				return;

			if (_charModel.IsObjectID (ev.CharObjID)) {
				_OnSyncSkillCell ();
			}
		}

		public void SetCharacterModel(CharacterModel charModel)
		{
			_charModel = charModel;
		}

        public void SetActionSkillModel(ActionSkillModel skillModel)
        {
            _skillModel = skillModel;
			_OnSyncSkillCell ();
        }

		void _OnSyncSkillCell()
		{
			// Does nothing until both a skill model and the cover exist.
			if (_skillModel == null)
				return;

			if (_disableCover == null)
				return;

			_disableCover.enabled = !_skillModel.IsUsable;
		}
	}

}
