/*
 * Shows a popup that stays off the window stack and, once Start succeeds, binds its attendance,
 * notice and chat buttons to their click handlers in this class.
 */
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Framework.Api;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Types;
using UnityEngine;

namespace Telreto.ProjectD.Content.Controllers
{
    public class OutGameInfoPopupController : WindowController
    {
        public override bool IsStackWindow() => false;

        protected override void _OnStartSucceeded()
        {
            BindButtonClickEvent("_Attendance", _OnClickedAttendance);
            BindButtonClickEvent("_Notice", _OnClickedNotice);
            BindButtonClickEvent("_Chat", _OnClickedChat);
        }

        private void _OnClickedAttendance()
        {

        }

        private void _OnClickedNotice()
        {
        }

        private void _OnClickedChat()
        {
        }
    }
}
