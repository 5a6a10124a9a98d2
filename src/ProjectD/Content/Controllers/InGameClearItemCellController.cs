/*
 * Controls one reward-item cell on the clear screen. It binds the cell's box sprite when the cell
 * starts, or on first use if either public method runs earlier. ChangeBoxIcon swaps the box to a
 * fixed sprite, and StartPresentation hides the box object.
 */
using Telreto.ProjectD.Framework.Controllers;
using UnityEngine;

namespace Telreto.ProjectD.Content.Controllers
{
    public class InGameClearItemCellController : WindowController
    {
        UISprite _Box;

        override protected void _OnStartSucceeded()
        {
            BindViewController();
        }

        public void BindViewController()
        {

            TryFindFirstUIView<UISprite>("_ItemModel", "Box", out _Box);
        }

        public void ChangeBoxIcon()
        {
            if (_Box == null)
            {
                BindViewController();
            }
            // Unlike StartPresentation, this does not recheck _Box after binding.
            _Box.spriteName = "rewardbox_smallicon_grade_s";
        }

        public void StartPresentation()
        {
            if (_Box == null)
            {
                BindViewController();
            }

            if (_Box != null)
                _Box.gameObject.SetActive(false);

        }
    }
}
