/*
 * Displays one party slot. SetCharModel either binds a character model to the Body widget or
 * clears and hides it, and the current model drives the release button and the join animation. The
 * release button raises TeamMemberReleaseWindowEvent, which the team select popup handles. HP and
 * SP gauges are found lazily and shown only for parallel expedition battles.
 */
namespace Telreto.ProjectD.Content.Controllers
{
	using Telreto.ProjectD.Content.Events;
	using Telreto.ProjectD.Content.Managers;
	using Telreto.ProjectD.Framework.Configs;
	using Telreto.ProjectD.Framework.Controllers;
	using Telreto.ProjectD.Framework.Types;
	using UnityEngine;
	using Random = UnityEngine.Random;
	using Telreto.ProjectD.Framework.Models;

	public partial class TeamSelectTeamCellController : WindowController
	{
		/// <summary>
		/// Null while the slot is empty; IsCharacterID then returns false and the release button
		/// does nothing.
		/// </summary>
		private OutGameCharModel _curCharModel;

		private UIProgressBar _remainHPprogress;
		private UIProgressBar _spGauge1Progress;
		private UIProgressBar _spGauge2Progress;

		private bool _isEmptyCell = false;

		public TeamSelectTeamCellController() : base()
		{
		}

		protected override void _OnStartSucceeded()
		{
			_BindButtonEvent();
		}

		private void _BindButtonEvent()
		{
			BindButtonClickEvent("_Relese", _OnClickedReleseButton);
		}

		public void SetCharModel(OutGameCharModel charModel, BattleType battleType = BattleType.NORMAL)
		{
			_curCharModel = charModel;

			if (charModel != null)
			{
				ShowWidget("_CharModel", "Body");
				BindDocument("_CharModel", _curCharModel);
				_SetBattleTypeUI(battleType);
			}
			else
			{
				_SetEmptyCell();
			}
		}

		public bool IsCharacterID(string charID)
		{
			if (_curCharModel == null)
				return false;

			return _curCharModel.CharID.Equals(charID);
		}

		/// <summary>
		/// Picks one of four motions with Random.Range, whose int form excludes the upper bound, so
		/// the index is 0 to 3. The motion plays once on track 0, and the looping waiting animation
		/// is queued after a delay equal to the motion's duration. If the skeleton lacks the
		/// motion, nothing plays. The ContextMenu entry lets it be run from the inspector.
		/// </summary>
		[ContextMenu("PLayPartyJoin")]
		public void PlayPartyJoinAnimation()
		{
			UIView bodyView;
			if (TryFindFirstUIView<UIView>("_CharModel", "Body", out bodyView) == false)
				return;

			var motions = new string[] {
				"attack_1",
				"attack_2",
				"attack_3",
				"skill_power_1",
			};

			var spineModelUI = bodyView.gameObject.GetComponent<SkeletonAnimation>();
			string motion = motions[Random.Range(0, motions.Length)];
			var animationName = _curCharModel.GetAnimationName(motion);
			var attackAnimation = spineModelUI.state.Data.skeletonData.FindAnimation(animationName);

			if (attackAnimation != null)
			{
				spineModelUI.state.SetAnimation(0, _curCharModel.GetAnimationName(motion), false);
				spineModelUI.state.AddAnimation(0, _curCharModel.WaitingAnimantionName, true, attackAnimation.Duration);
			}
		}

		public void _OnClickedReleseButton()
		{
			if (_curCharModel == null)
				return;

			WindowEventManager.RaiseEvent(new TeamMemberReleaseWindowEvent(_curCharModel));
		}

		/// <summary>
		/// For parallel expedition the HP and SP gauges show the character's stats; if the stats
		/// are unavailable the gauges keep their previous values. Other battle types hide them.
		/// </summary>
		private void _SetBattleTypeUI(BattleType battleType)
		{
			_CachingViews();

			switch (battleType)
			{
				case BattleType.PARALLEL_EXPEDITION:
					_remainHPprogress.gameObject.SetActive(true);
					_spGauge1Progress.gameObject.SetActive(true);
					_spGauge2Progress.gameObject.SetActive(true);

					float remainHpValue, spGauge1Value, spGauge2Value;
					bool canExpedition;
					if (!_curCharModel.TryGetParallelExpeditionStat(out remainHpValue, out spGauge1Value, out spGauge2Value, out canExpedition))
						return;

					_remainHPprogress.value = remainHpValue;
					_spGauge1Progress.value = spGauge1Value;
					_spGauge2Progress.value = spGauge2Value;
					break;
				default:
					_remainHPprogress.gameObject.SetActive(false);
					_spGauge1Progress.gameObject.SetActive(false);
					_spGauge2Progress.gameObject.SetActive(false);
					break;
			}
		}

		/// <summary>
		/// Looks up each gauge only while its field is null; a gauge that is not found stays null
		/// and is searched for again on the next call.
		/// </summary>
		private void _CachingViews()
		{
			UIView uiView;

			if (_remainHPprogress == null)
			{
				if (TryFindFirstUIView<UIView>("_CharModel", "RemainHP", out uiView))
				{
					_remainHPprogress = uiView.GetComponent<UIProgressBar>();
				}
			}

			if (_spGauge1Progress == null)
			{
				if (TryFindFirstUIView<UIView>("_CharModel", "SpGauge1", out uiView))
				{
					_spGauge1Progress = uiView.GetComponent<UIProgressBar>();
				}
			}

			if (_spGauge2Progress == null)
			{
				if (TryFindFirstUIView<UIView>("_CharModel", "SpGauge2", out uiView))
				{
					_spGauge2Progress = uiView.GetComponent<UIProgressBar>();
				}
			}
		}

		/// <summary>
		/// Clears the name label and the Body skeleton, then hides Body; the gauges are left as
		/// they are.
		/// </summary>
		private void _SetEmptyCell()
		{
			SetLabel("_CharModel", "NameAndLevel", string.Empty);

			UIView bodyView;
			if (TryFindFirstUIView<UIView>("_CharModel", "Body", out bodyView))
			{
				var spineAnimation = bodyView.GetComponent<SkeletonAnimation>();
				if (spineAnimation != null)
				{
					spineAnimation.skeletonDataAsset = null;
					spineAnimation.Reset();
				}
			}

			HideWidget("_CharModel", "Body");
		}

		/// <summary>
		/// Sets the Icon sprite, then the Outline sprite for outline index 0. It stops at the first
		/// widget or sprite that cannot be found or loaded, leaving the later ones unchanged.
		/// </summary>
		private void _SetEmpty2DSprite()
		{
			// Icon
			UI2DSprite spriteUI;
			if (TryFindFirstUIView<UI2DSprite>("_CharModel", "Icon", out spriteUI) == false)
				return;

			UnityEngine.Sprite loadSprite;

			var iconPath = "UI/Icons/Skills/skill_icon_cooltime";
			if (BehaviourSingleton<ResourceManager>.Instance.TryLoadSprite(iconPath, out loadSprite) == false)
				return;

			spriteUI.sprite2D = loadSprite;

			if (TryFindFirstUIView<UI2DSprite>("_CharModel", "Outline", out spriteUI) == false)
				return;

			if (BehaviourSingleton<ResourceManager>.Instance.TryLoadSprite(AppConfig.Instance.GetCharOutlinePath(0), out loadSprite) == false)
				return;

			spriteUI.sprite2D = loadSprite;
		}
	}
}
