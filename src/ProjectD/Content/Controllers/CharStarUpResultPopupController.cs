/*
 * Shows a character's star-up result. Given the pre-star-up model, it fetches the current model by
 * CharID from the user model. It shows both thumbnails, one row per changed stat and the battle
 * point gain. OpenDummyResult fills the same widgets from two locally built models. Closing resets
 * the "_ChangedView" scroll position before the base close, so the next opening starts at the top.
 */
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Models;
using System;
using System.Collections.Generic;
using UnityEngine;

using Debug = UnityEngine.Debug;

namespace Telreto.ProjectD.Content.Controllers
{
    public class CharStarUpResultPopupController : WindowController
    {
        /// <summary>
        /// Holds the before model only while SetBeforeCharModel runs; it is cleared at the end when
        /// the lookup succeeds.
        /// </summary>
        private OutGameCharModel _cachedBeforeModel = null;

        public CharStarUpResultPopupController()
            : base() { }

        protected override void _OnStartSucceeded()
        {
            _BindButtons();
        }

        public override void CloseWindow()
        {
            // Resets the scroll before the window closes.
            RefreshScrollPosition("_ChangedView");
            base.CloseWindow();
        }

        private void _BindButtons()
        {
            BindButtonClickEvent("_Ok", _OnClickedOkButton);
        }

        public void SetBeforeCharModel(OutGameCharModel beforeModel)
        {
            // Both grids are cleared before the lookup, so a failed lookup leaves the popup empty
            // rather than showing the last result.
            ClearGridCell("_Changeds");
            ClearGridCell("_CharThumbs");

            _cachedBeforeModel = beforeModel;

            OutGameCharModel afterModel;
            // The current user model is taken as the state after the star-up.
            if (!BehaviourSingleton<ModelManager>.Instance.UserModel.TryGetCharModel(_cachedBeforeModel.CharID, out afterModel))
            {
                return;
            }

            AddGridCell<WindowController>("_CharThumbs", "_CharModel", _cachedBeforeModel);
            AddGridCell<WindowController>("_CharThumbs", "_CharModel", afterModel);
            RefreshGrid("_CharThumbs");

            _SetChangedStats(_cachedBeforeModel, afterModel);
            // Passes beforeModel, which is the same object as _cachedBeforeModel at this point.
            _SetCharBattlePoint(beforeModel, afterModel);

            _cachedBeforeModel = null;
        }

        /// <summary>
        /// Writes the current battle point and the gain; if "_CurBattlePoint" is missing, neither
        /// label is set.
        /// </summary>
        private void _SetCharBattlePoint(OutGameCharModel before, OutGameCharModel after)
        {
            UILabel battlePointLabel;
            if (!TryFindFirstUIView<UILabel>("_CurBattlePoint", out battlePointLabel))
            {
                return;
            }
            battlePointLabel.text = after.BattlePoint.ToString();

            UILabel changedBattlePointLabel;
            if (!TryFindFirstUIView<UILabel>("_ChangedBattlePoint", out changedBattlePointLabel))
            {
                return;
            }
            // Always prefixed with "+". Example: 900 to 1000 shows "(+100)".
            changedBattlePointLabel.text = string.Format("(+{0})", after.BattlePoint - before.BattlePoint);
        }

        private void _OnClickedOkButton()
        {
            CloseWindow();
        }

        private void _SetChangedStats(OutGameCharModel before, OutGameCharModel after)
        {
            float beforeValue;
            float afterValue;

            // Iterates the stat keys of StatNameZeroViewDict; the bool values are not read here.
            Dictionary<string, bool> statNameDict = StaticSingleton<AppConfig>.Instance.StatNameZeroViewDict;
            foreach (KeyValuePair<string, bool> statName in statNameDict)
            {
                beforeValue = before.GetCharacterStatValue(statName.Key);
                afterValue = after.GetCharacterStatValue(statName.Key);
                // Exact float comparison; a stat gets a row only if its value differs.
                if (beforeValue != afterValue)
                {
                    _SetLabelText(statName.Key, beforeValue, afterValue);
                }
            }
        }

        private void _SetLabelText(string statName, float before, float after)
        {
            // One grid cell per changed stat. The grid is refreshed each time, and a missing label
            // leaves the row with its default text.
            var changedList = AddGridCell<WindowController>("_Changeds");
            RefreshGrid("_Changeds");
            UILabel nameLabel;
            if (!changedList.TryFindFirstUIView<UILabel>("_Changed", "Name", out nameLabel))
            {
                return;
            }
            UILabel beforeStat;
            if (!changedList.TryFindFirstUIView<UILabel>("_Changed", "Before", out beforeStat))
            {
                return;
            }
            UILabel afterStat;
            if (!changedList.TryFindFirstUIView<UILabel>("_Changed", "After", out afterStat))
            {
                return;
            }
            UILabel changedStat;
            if (!changedList.TryFindFirstUIView<UILabel>("_Changed", "Changed", out changedStat))
            {
                return;
            }

            nameLabel.text = StringHelper.GetText("StatName." + statName);

            string beforeLabel;
            string afterLabel;
            string changedLabel;

            List<string> percentName = StaticSingleton<AppConfig>.Instance.PercentValueStatNames;
            // Percent stats are fractions scaled by 100. For example, 0 to 0.5 shows "0%", "50%"
            // and "(+50%)".
            if (percentName.Contains(statName))
            {
                beforeLabel = string.Format("{0}%", before * 100);
                afterLabel = string.Format("{0}%", after * 100);
                changedLabel = string.Format("{0}%", (after - before) * 100);
            }
            else
            {
                beforeLabel = before.ToString();
                afterLabel = after.ToString();
                changedLabel = (after - before).ToString();
            }

            beforeStat.text = beforeLabel;
            afterStat.text = afterLabel;
            changedStat.text = string.Format("(+{0})", changedLabel);
        }

        /// <summary>
        /// Uses two locally built models in place of the user model, with a stat block set only on
        /// the after model.
        /// </summary>
        public void OpenDummyResult()
        {
            ClearGridCell("_Changeds");
            ClearGridCell("_CharThumbs");

            OutGameCharModel before = new OutGameCharModel("hero_001_kael", 0, 0, 1);
            OutGameCharModel after = new OutGameCharModel("hero_001_kael", 0, 1, 1);

            OutGameCharModel.OutGameCharStat after_stat = new OutGameCharModel.OutGameCharStat();
            after_stat.SetCharStat(5, 0.1f, 0, 0, 0, 0, 0, 20);

            after.SetCharStat(after_stat);

            AddGridCell<WindowController>("_CharThumbs", "_CharModel", before);
            AddGridCell<WindowController>("_CharThumbs", "_CharModel", after);
            RefreshGrid("_CharThumbs");

            _SetChangedStats(before, after);
            _SetCharBattlePoint(before, after);
        }
    }
}
