/*
 * Exit confirmation popup that pauses game time while open. Both buttons close through
 * CloseWindow, which resumes time before the base close.
 */
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Singletons;
using UnityEngine;

namespace Telreto.ProjectD.Content.Controllers
{
    public class ExitPopupController : WindowController 
    {
        protected override void _OnAwake()
        {
            BindButtonClickEvent("_ExitButton", _OnClickedExitButton);
            BindButtonClickEvent("_CancelButton", _OnClickedCancelButton);
        }

        protected override void _OnOpenWindow()
        {
            TimeManager.Pause();
        }

        public override void CloseWindow()
        {
            TimeManager.Resume();
            base.CloseWindow();
        }

        private void _OnClickedExitButton()
        {
            // Application.Quit does nothing in the Unity editor, so CloseWindow still runs and
            // time resumes.
            Application.Quit();
            this.CloseWindow();
        }

        private void _OnClickedCancelButton()
        {
            this.CloseWindow();
        }
    }
}
