/*
 * Shows a full-size popup that lists the user's quests of one kind (daily, continue or special) as
 * table rows, with completed quests first and then by SortNum. It listens for session quest
 * changes only while enabled and resyncs on each change and each tab click. Re-enabling also
 * resyncs, but only after Start has bound the widgets, which _isBindCompleted records. Each sync
 * also refreshes the per-tab "New" sprites from all quests and shows a tab's empty-state group
 * when that kind has no quests.
 */
using System.Collections.Generic;
using System.Linq;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Framework.Api;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Types;
using UnityEngine;

namespace Telreto.ProjectD.Content.Controllers
{
    public class OutGameQuestPopupController : WindowController
    {
        protected override WindowType WindowType => WindowType.FULLSIZE;

        /// <summary>
        /// The current tab's kind, starting at daily. The parameterless _SyncQuests reuses it, so
        /// quest-change events and re-enables redraw the tab that is already showing.
        /// </summary>
        string _curQuestKind = "daily";

        UIWidget _dailyCompletedGroup;
        UIWidget _continueCompletedGroup;
        UIWidget _specialCompletedGroup;

        UISprite _dailyQuestNewSprite;
        UISprite _continueQuestNewSprite;
        UISprite _specialQuestNewSprite;

        /// <summary>
        /// Set at the end of Start. _OnEnable checks it because Unity runs OnEnable before Start on
        /// first activation, when the widget fields are still null.
        /// </summary>
        bool _isBindCompleted;

        protected override void _OnStartSucceeded()
        {
            _BindButtons();
            _BindWidgets();
            _SyncQuests();

            _isBindCompleted = true;
        }

        protected override void _OnEnable()
        {
            ApiManager.RegisterToSession(1, _OnChangeQuest, "quests");
            if (_isBindCompleted)
            {
                _SyncQuests();
            }
        }

        protected override void _OnDisable()
        {
            ApiManager.UnregisterFromSession(_OnChangeQuest);
        }

        void _OnChangeQuest(Dictionary<string, object> previous, Dictionary<string, object> changed)
        {
            _SyncQuests();
        }

        void _OnClickedDaliyQuestTab()
        {
            _SyncQuests("daily");
        }

        void _OnClickedContinueQuestTab()
        {
            _SyncQuests("continue");
        }

        void _OnClickedSpecialQuestTab()
        {
            _SyncQuests("special");
        }

        void _BindButtons()
        {
            BindButtonClickEvent("_DailyQuestTab", _OnClickedDaliyQuestTab);
            BindButtonClickEvent("_ContinueQuestTab", _OnClickedContinueQuestTab);
            // BindButtonClickEvent returns the bound button, which is deactivated right away, so
            // the special tab can't be clicked. Its sprite and completed group are still looked up
            // and synced.
            UIButton specialButton = BindButtonClickEvent("_SpecialQuestTab", _OnClickedSpecialQuestTab);
            specialButton.gameObject.SetActive(false);
        }
        void _BindWidgets()
        {
            // Lookups stop at the first missing view and leave the remaining fields unset.
            if (!TryFindFirstUIView("DailyCompleted", out _dailyCompletedGroup))
            {
                return;
            }
            if (!TryFindFirstUIView("ContinueCompleted", out _continueCompletedGroup))
            {
                return;
            }
            if (!TryFindFirstUIView("SpecialCompleted", out _specialCompletedGroup))
            {
                return;
            }
            if (!TryFindFirstUIView("_DailyQuest", "New", out _dailyQuestNewSprite))
            {
                return;
            }
            if (!TryFindFirstUIView("_ContinueQuest", "New", out _continueQuestNewSprite))
            {
                return;
            }
            if (!TryFindFirstUIView("_SpecialQuest", "New", out _specialQuestNewSprite))
            {
                return;
            }
        }

        void _SyncQuests(string questKind)
        {
            _curQuestKind = questKind;

            // Existing rows are cleared first so rows from earlier syncs don't pile up.
            ClearTableCell("_Quest");

            UserModel model = BehaviourSingleton<ModelManager>.Instance.UserModel;
            Dictionary<string, QuestModel> QuestDict = model.QuestIDModelDict;
            List<QuestModel> questList = QuestDict.Values.ToList().FindAll(x => x.Kind == questKind);

            // When completion matches, quests sort by ascending SortNum. Otherwise the reversed
            // bool comparison puts completed quests (true) first. For example, A(done, 5), B(open,
            // 1) and C(done, 2) sort to C, A, B. List.Sort is unstable, so quests with equal
            // SortNum have no fixed order.
            questList.Sort((x, y) => {
                if (x.IsCompleted == y.IsCompleted)
                {
                    return x.SortNum.CompareTo(y.SortNum);
                }
                else
                {
                    return y.IsCompleted.CompareTo(x.IsCompleted);                    
                }
            });

            foreach (var quest in questList)
            {
                OutGameQuestCellController controller = AddTableCell<OutGameQuestCellController>("_Quest");

                controller.BindModel(quest);
                // Each row gets this popup's WindowManager, which its move button uses to open
                // windows.
                controller.BindWindowManager(WindowManager);
            }
            
            RefreshTable("_Quest");

            // New sprites are computed from every quest, not only the current tab, so other tabs
            // still show pending completions.
            _SyncNewSprite(QuestDict);
            _SyncCompletedGroup(questKind, questList.Count);
        }

        public void _SyncQuests()
        {
            _SyncQuests(_curQuestKind);
        }

        void _SyncCompletedGroup(string questKind, int questCount)
        {
            // All three groups are hidden first, and then at most the current kind's group is
            // shown. questCount counts every quest of that kind whether completed or not, so the
            // empty-state group appears only when the kind has no quests at all.
            _dailyCompletedGroup.gameObject.SetActive(false);
            _continueCompletedGroup.gameObject.SetActive(false);
            _specialCompletedGroup.gameObject.SetActive(false);
            if (questCount < 1)
            {
                if (questKind == "daily")
                {
                    _dailyCompletedGroup.gameObject.SetActive(true);
                }
                else if (questKind == "continue")
                {
                    _continueCompletedGroup.gameObject.SetActive(true);
                }
                else if (questKind == "special")
                {
                    _specialCompletedGroup.gameObject.SetActive(true);
                }
            }
        }

        void _SyncNewSprite(Dictionary<string, QuestModel> questDict)
        {
            // A tab's New sprite shows when its kind has at least one completed quest. Each kind
            // is filtered in its own pass over all quests.
            _dailyQuestNewSprite.gameObject.SetActive(false);
            _continueQuestNewSprite.gameObject.SetActive(false);
            _specialQuestNewSprite.gameObject.SetActive(false);

            List<QuestModel> questAllList = questDict.Values.ToList();
            List<QuestModel> dailyCompletedList = questAllList.FindAll(x => (x.Kind == "daily") && x.IsCompleted);
            if (dailyCompletedList.Count > 0)
            {
                _dailyQuestNewSprite.gameObject.SetActive(true);
            }
            List<QuestModel> continueCompletedList = questAllList.FindAll(x => (x.Kind == "continue") && x.IsCompleted);
            if (continueCompletedList.Count > 0)
            {
                _continueQuestNewSprite.gameObject.SetActive(true);
            }
            List<QuestModel> specialCompletedList = questAllList.FindAll(x => (x.Kind == "special") && x.IsCompleted);
            if (specialCompletedList.Count > 0)
            {
                _specialQuestNewSprite.gameObject.SetActive(true);
            }
        }
    }
}
