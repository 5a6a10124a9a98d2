/*
 * Normal-size popup that shows how much money an expedition reward granted, with its close button
 * bound on start.
 */
using UnityEngine;

using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Content.Controllers;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Framework.Api;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework;

namespace Telreto.ProjectD.Content.Controllers
{
    public class ParallelExpeditionRewardPopupController : WindowController
    {
        protected override WindowType WindowType { get { return WindowType.NORMAL; } }

        protected override void _OnStartSucceeded()
        {
            BindButtonClickEvent("_CloseButton", CloseWindow);
        }

        /// <summary>
        /// Shows RewardMoney from the given info and activates the popup; the cell calls it after a
        /// successful receive_money request.
        /// </summary>
        public void Represent(ParallelExpeditionInfo info)
        {
            var rewardMoney = info.RewardMoney;
            SetLabel("_ReceiveMoney", rewardMoney.ToString());

            gameObject.SetActive(true);
        }
    }
}
