/*
 * Shows one skill point pip. Three overlay sprites (charged, required, charging) are hidden at
 * start and then switched by the setters. SetCellImage picks the charged sprite name and the
 * border colour for a team slot.
 */
using Telreto.ProjectD.Framework.Configs;

namespace Telreto.ProjectD.Content.Controllers
{
    public class InGameHUDSkillPointCellController : Framework.Controllers.WindowController
    {
		UISprite _curCharged = null;
        UISprite _required = null;
		UISprite _charging = null;

        protected override void _OnAwake()
        {
		}

        protected override void _OnDestroy()
        {
		}

		protected override void _OnStartSucceeded() 
		{
			_BindViews ();
		}

		/// <summary>
		/// The sprites are hidden in order, and a missing view stops the chain, which leaves the
		/// later fields null.
		/// </summary>
		void _BindViews()
		{
			if (this.TryFindFirstUIView ("_Charged", out _curCharged) == false)
				return;

			_curCharged.enabled = false;

			if (this.TryFindFirstUIView ("_Require", out _required) == false)
				return;

			_required.enabled = false;

			if (this.TryFindFirstUIView ("_Charging", out _charging) == false)
				return;

			_charging.enabled = false;
		}

		/// <summary>
		/// Looks the sprites up directly rather than through the fields that _BindViews sets.
		/// </summary>
		public void SetCellImage(int slotNumber)
		{
			UISprite chargedSprite;

			if (this.TryFindFirstUIView ("_Charged", out chargedSprite)) {
				chargedSprite.spriteName = AppConfig.Instance.InGameSpSpriteName (slotNumber);
			}

			UISprite cellBorderSprite;

			if (this.TryFindFirstUIView ("CellBack", out cellBorderSprite)) {
				cellBorderSprite.color = AppConfig.Instance.InGameHUDTeamIndexColor (slotNumber);
			}
		}

		/// <summary>
		/// These setters use the fields set in _BindViews, so the matching sprite must have been
		/// found there first.
		/// </summary>
		public void SetCurCharged(bool isCharged)
		{
			_curCharged.enabled = isCharged;
		}

        public void SetRequire(bool isRequire)
        {
            _required.enabled = isRequire;
        }

		public void SetCharing(bool isCharging)
		{
			_charging.enabled = isCharging;
		}
    }
}
