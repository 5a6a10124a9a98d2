/*
 * One search entry in a list. BindSearchID stores the ID, and Refresh binds the matching model
 * from the user's SearchIDModelDict and starts a one-second countdown of its free cooldown. When
 * the countdown ends, the model is read again, and if free uses remain the cell swaps the timer
 * and price widgets for the free title.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Content.Controllers;


using Telreto.ProjectD.Framework;

using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Protos;

using Telreto.ProjectD.Framework.Api;
using Telreto.ProjectD.Framework.Types;

using Telreto.ProjectD.Content.Models;

namespace Telreto.ProjectD.Content.Controllers
{
    public class SearchCellController : WindowController
    {
        public string SearchID { get { return _searchID; } }

        /// <summary>
        /// Seconds left, counted down locally; null when no model was found.
        /// </summary>
        private double? _searchFreeCoolTime;
        private string _searchID = string.Empty;

        public void BindSearchID(string searchID)
        {
            _searchID = searchID;
            Refresh();
        }

        public void Refresh()
        {
            // Stops any running countdown first so a cell never runs two timers; an empty ID or a
            // missing entry leaves none running.
            StopAllCoroutines();

            if (string.IsNullOrEmpty(_searchID))
                return;

            _searchFreeCoolTime = null;

            var userModel = ModelManager.Instance.UserModel;
            var searchDict = userModel.SearchIDModelDict;
            if (searchDict.ContainsKey(_searchID))
            {
                BindDocument("_Search", searchDict[_searchID]);

                // 무료 타이머 업데이트
                _searchFreeCoolTime = searchDict[_searchID].FreeCoolTime;
                StartCoroutine(_SearchTimer());
            }
        }

        /// <summary>
        /// Each pass subtracts one second, waits, then writes the label. Example: a cooldown of 3
        /// shows 2, 1 and 0 over three seconds before the loop ends. A null or zero cooldown skips
        /// the loop and goes straight to the free check.
        /// </summary>
        private IEnumerator _SearchTimer()
        {
            while (_searchFreeCoolTime != null && _searchFreeCoolTime > 0)
            {
                _searchFreeCoolTime -= 1d;
                yield return new WaitForSeconds(1f);

                UILabel timeLabel;
                if (this.TryFindFirstUIView("_Search", "FreeTimer", out timeLabel) == true)
                {
                    timeLabel.text = StringHelper.GetSecondsToRemainTime(_searchFreeCoolTime.Value);
                }
            }

            var userModel = ModelManager.Instance.UserModel;
            var searchDict = userModel.SearchIDModelDict;
            // Checks the model afresh, since FreeCount may have changed during the countdown; with
            // no free uses left, the widgets are left as bound.
            if (searchDict.ContainsKey(_searchID) && searchDict[_searchID].FreeCount > 0)
            {
                ShowWidget("_Search", "FreeTitle");
                HideWidget("_Search", "FreeTimer");

                HideWidget("_Search", "PriceIcon");
                HideWidget("_Search", "Price");
                HideWidget("_Search", "Count");
            }
        }
    }
}
