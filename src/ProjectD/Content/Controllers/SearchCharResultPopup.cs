/*
 * Popup showing a character obtained from a search. SetRewardChar binds the character model from
 * the character table, lifts its sorting order above the containing panel and plays every child
 * tweener forward. Closing rewinds those tweeners before the window closes, so the next showing
 * starts from the beginning.
 */
using UnityEngine;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Api;
using Telreto.ProjectD.Framework.Protos;
using Telreto.UI;

namespace Telreto.ProjectD.Content.Controllers
{
    public class SearchCharResultPopup : WindowController
    {
        protected override void _OnAwake()
        {
            BindButtonClickEvent("_CloseButton", _OnClickedCloseButton);
        }

        /// <summary>
        /// Returns an empty opening sound name.
        /// </summary>
        protected override string OpenningSoundName
        {
            get { return string.Empty; }
        }

        public void SetRewardChar(string charID)
        {
            OutGameCharModel charModel;

            var charTable = TableManager.Instance.CharacterTable;
            if (charTable.TryGetUnColleagueCharModel(charID, out charModel))
            {
                BindDocument("_Char", charModel);
            }

            // The sorting order is set one above the parent panel's, so a panel at 10 gives 11 and
            // the content under the setter sorts above the panel.
            var sortingSetter = gameObject.GetComponentInChildren<SortingLayerSetter>();
            var panel = gameObject.GetComponentInParent<UIPanel>();
            sortingSetter.SortingOrder = panel.sortingOrder + 1;

            var tweenerList = transform.GetComponentsInChildren<MRTweener>();
            foreach (var tweener in tweenerList)
            {
                tweener.PlayForward();
            }
        }

        private void _OnClickedCloseButton()
        {
            var tweenerList = transform.GetComponentsInChildren<MRTweener>();
            foreach (var tweener in tweenerList)
            {
                tweener.ResetToBeginning();
            }

            CloseWindow();
        }
    }
}
