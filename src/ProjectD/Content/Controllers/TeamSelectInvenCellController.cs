/*
 * Drives one character cell in a team-selection grid. The cell shows the bound character, a
 * team-membership mark, and, for parallel expeditions, an HP gauge, two SP gauges and an
 * unavailable mark. SetCharModel stores the model and the membership flag, and _BindView shows the
 * mark at start. SetTeamCheak and the release window event later switch the mark on or off.
 */
using Telreto.ProjectD.Content.Events;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Types;
using UnityEngine;

namespace Telreto.ProjectD.Content.Controllers
{
	public class TeamSelectInvenCellController : WindowController
	{
		/// <summary>
		/// Membership flag, set by SetCharModel and SetTeamCheak and cleared by a matching release
		/// event; _selectedMemberMark's visibility mirrors it.
		/// </summary>
		private bool _isTeamMember = false;
		private OutGameCharModel _charModel;

		private UISprite _selectedMemberMark;
		private UISprite _unavailableMemberMark;

		private UIProgressBar _remainHPprogress;
		private UIProgressBar _spGauge1Progress;
		private UIProgressBar _spGauge2Progress;

		public TeamSelectInvenCellController()
		{
		}

		protected override void _OnAwake()
		{
			_CachingViews();
			_RegisterEvents();
		}

		protected override void _OnDestroy()
		{
			_UnregisterEvents();
		}

		protected override void _OnStartSucceeded()
		{
			_BindView();
			SyncModelView();
		}

		private void _RegisterEvents()
		{
			WindowEventManager.RegisterEvent<TeamMemberReleaseWindowEvent>(_OnTeamReleaseCharEvent);
		}

		private void _UnregisterEvents()
		{
			WindowEventManager.UnregisterEvent<TeamMemberReleaseWindowEvent>(_OnTeamReleaseCharEvent);
		}

		private void _OnTeamReleaseCharEvent(TeamMemberReleaseWindowEvent releaseEvent)
		{
			// Matches by character ID, unlike IsEqual, which compares references. _charModel must
			// already be set, because its CharID is read whenever the release model is non-null.
			if(releaseEvent.ReleaseModel != null && releaseEvent.ReleaseModel.CharID.Equals(_charModel.CharID))
			{
				_isTeamMember = false;
				_selectedMemberMark.gameObject.SetActive(_isTeamMember);
			}
		}
		
		private void _OnCurTeamChangeEvent()
		{
			SyncModelView();
		}

		private void _BindView()
		{
			// SyncModelView, SetTeamCheak and the release handler all use _selectedMemberMark, so
			// this sprite must exist in the cell.
			if(!TryFindFirstUIView("_SelectedMember", out UISprite selectedMember)){
				return;
			}

			_selectedMemberMark = selectedMember;
			_selectedMemberMark.gameObject.SetActive(_isTeamMember);
		}

		public void SetCharModel(OutGameCharModel charModel, bool isPartyMember)
		{
			_charModel = charModel;
			_isTeamMember = isPartyMember;
			BindDocument("_CharModel", _charModel);
		}
		
		
		public void SetCharModel(OutGameCharModel charModel, bool isPartyMember, BattleType battleType)
		{
			_charModel = charModel;
			_isTeamMember = isPartyMember;
			BindDocument("_CharModel", _charModel);
			

			SetBattleTypeUI(battleType);
		}
		
		/// <summary>
		/// Reference comparison: a different model object for the same character does not count as
		/// equal.
		/// </summary>
		public bool IsEqual(OutGameCharModel charModel){
			return _charModel == charModel;
		}

		public bool IsTeamMember
		{
			get { return _isTeamMember; }
		}

		public void SetTeamCheak()
		{
			_isTeamMember = true;
			_selectedMemberMark.gameObject.SetActive(_isTeamMember);
		}

		public void SyncModelView()
		{
			_selectedMemberMark.gameObject.SetActive(_isTeamMember);
		}
		
		public void SetBattleTypeUI(BattleType battleType)
		{
			// The lookup runs first and switches every cached view on, so each branch only has to
			// hide what it does not use.
			_CachingViews();
			
			switch (battleType)
			{
				case BattleType.PARALLEL_EXPEDITION:
					float remainHpValue, spgauge1Value, spgauge2Value;
					bool canExpedition = true;
					// If the stat lookup fails, the method returns and leaves all views switched
					// on by _CachingViews.
					if(!_charModel.TryGetParallelExpeditionStat(out remainHpValue, out spgauge1Value, out spgauge2Value, out canExpedition)){
						return;
					}
					_remainHPprogress.value = remainHpValue;
					_spGauge1Progress.value = spgauge1Value;
					_spGauge2Progress.value = spgauge2Value;
					// A character that cannot go on the expedition shows the unavailable mark, and
					// its _Select widget is disabled.
					_unavailableMemberMark.gameObject.SetActive(!canExpedition);
					ChangeWidgetEnable("_Select", canExpedition);
					break;
				default:
					_unavailableMemberMark.gameObject.SetActive(false);
					_remainHPprogress.gameObject.SetActive(false);
					_spGauge1Progress.gameObject.SetActive(false);
					_spGauge2Progress.gameObject.SetActive(false);
					ChangeWidgetEnable("_Select", true);
					break;
			}
		}

		private void _CachingViews()
		{
			// Each view is looked up once and then cached. The gauges are progress-bar components
			// on views found under the _CharModel binding.
			if(_unavailableMemberMark == null){
				TryFindFirstUIView("_UnavailableMember", out _unavailableMemberMark);
			}

			if(_remainHPprogress == null && TryFindFirstUIView("_CharModel", "RemainHP", out UIView remainHpView)){
				_remainHPprogress = remainHpView.GetComponent<UIProgressBar>();
			}

			if(_spGauge1Progress == null && TryFindFirstUIView("_CharModel", "SpGauge1", out UIView spGauge1)){
				_spGauge1Progress = spGauge1.GetComponent<UIProgressBar>();
			}
			if(_spGauge2Progress == null && TryFindFirstUIView("_CharModel", "SpGauge2", out UIView spGauge2)){
				_spGauge2Progress = spGauge2.GetComponent<UIProgressBar>();
			}
			
			_unavailableMemberMark.gameObject.SetActive(true);
			_remainHPprogress.gameObject.SetActive(true);
			_spGauge1Progress.gameObject.SetActive(true);
			_spGauge2Progress.gameObject.SetActive(true);
		}
	}
}
