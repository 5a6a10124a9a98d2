/*
 * Shows a character's rank-up result. Given the pre-rank-up model, it looks up the current model
 * by CharID in the user model. It shows both thumbnails, one row per changed stat, and the battle
 * point with its gain. It also reveals "_Unlocked" for the first skill that became enabled.
 * OpenDummyResult fills the same widgets from two locally built models, without the skill check.
 */
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using System;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Telreto.ProjectD.Content.Controllers
{
    public class CharRankUpResultPopupController : WindowController
    {
        /// <summary>
        /// Set at the start of SetBeforeCharModel and cleared at the end of a run that finds the
        /// current model.
        /// </summary>
        private OutGameCharModel _cachedBeforeModel = null;

        public CharRankUpResultPopupController()
            : base() { }

        protected override void _OnStartSucceeded()
        {
            _BindButtons();
        }

        /// <summary>
        /// Only forwards to the base close.
        /// </summary>
        public override void CloseWindow()
        {
            base.CloseWindow();
        }

        private void _BindButtons()
        {
            BindButtonClickEvent("_Ok", _OnClickedOkButton);
        }

        public void SetBeforeCharModel(OutGameCharModel beforeModel)
        {
            // Stat rows are cleared before the lookup; thumbnails are cleared only once the lookup
            // succeeds.
            ClearGridCell("_Changeds");
            _cachedBeforeModel = beforeModel;

            OutGameCharModel afterModel;
            // The current user model serves as the "after" state. If the character is not found,
            // the method returns and the thumbnails from the previous call stay.
            if (!BehaviourSingleton<ModelManager>.Instance.UserModel.TryGetCharModel(_cachedBeforeModel.CharID, out afterModel))
            {
                return;
            }

            ClearGridCell("_CharThumbs");
            // The before cell is added first and the after cell second.
            AddGridCell<WindowController>("_CharThumbs", "_CharModel", _cachedBeforeModel);
            AddGridCell<WindowController>("_CharThumbs", "_CharModel", afterModel);
            RefreshGrid("_CharThumbs");

            _SetChangedStats(_cachedBeforeModel, afterModel);
            _SetCharBattlePoint(beforeModel, afterModel);

            List<OutGameSkillModel> beforeSkillModels = beforeModel.SkillModels;
            List<OutGameSkillModel> afterSkillModels = afterModel.SkillModels;
            // Hidden by default; shown only when a skill went from disabled to enabled.
            HideWidget("_Unlocked");
            foreach (OutGameSkillModel eachSkill in afterSkillModels)
            {
                // Every after skill must have a before skill with the same ActionSkillID, because
                // the Find result is used without a null check.
                OutGameSkillModel beforeSkillModel = beforeSkillModels.Find(m => m.ActionSkillID == eachSkill.ActionSkillID);
                if (!beforeSkillModel.Enabled && eachSkill.Enabled)
                {
                    ShowWidget("_Unlocked");
                    BindDocument("_SkillModel", eachSkill);
                    // Only the first unlocked skill, in afterSkillModels order, is bound.
                    break;
                }
            }

            _cachedBeforeModel = null;
        }

        /// <summary>
        /// If "_CurBattlePoint" is missing, the method returns and the change label is left unset
        /// as well.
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
            // Adds the "+" whatever the sign. Example: 1200 to 1350 shows "(+150)".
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

            // Only the keys are used here; row order follows the dictionary's enumeration order.
            Dictionary<string, bool> statNameDict = StaticSingleton<AppConfig>.Instance.StatNameZeroViewDict;
            foreach (KeyValuePair<string, bool> statName in statNameDict)
            {
                beforeValue = before.GetCharacterStatValue(statName.Key);
                afterValue = after.GetCharacterStatValue(statName.Key);
                // Exact float comparison, so only stats that differ at all get a row.
                if (beforeValue != afterValue)
                {
                    _SetLabelText(statName.Key, beforeValue, afterValue);
                }
            }
        }

        private void _SetLabelText(string statName, float before, float after)
        {
            // Each changed stat adds a cell and refreshes the grid. If any of the four labels is
            // missing, the row keeps its default text.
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

            // Display names come from text keys of the form "StatName." plus the stat key.
            nameLabel.text = StringHelper.GetText("StatName." + statName);

            string beforeLabel;
            string afterLabel;
            string changedLabel;

            List<string> percentName = StaticSingleton<AppConfig>.Instance.PercentValueStatNames;
            // Stats listed as percent values are stored as fractions and scaled by 100. For
            // example, 0.25 to 0.5 shows "25%", "50%" and "(+25%)".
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
        /// Builds the before and after models here and sets a stat block only on the after model,
        /// so the rows show whatever that block changes.
        /// </summary>
        public void OpenDummyResult()
        {
            ClearGridCell("_Changeds");
            ClearGridCell("_CharThumbs");

            OutGameCharModel before = new OutGameCharModel("hero_001_kael", 0, 0, 1);
            OutGameCharModel after = new OutGameCharModel("hero_001_kael", 1, 0, 1);

            OutGameCharModel.OutGameCharStat after_stat = new OutGameCharModel.OutGameCharStat();
            after_stat.SetCharStat(5, 0, 0, 0, 3, 0, 0, 20);

            after.SetCharStat(after_stat);

            AddGridCell<WindowController>("_CharThumbs", "_CharModel", before);
            AddGridCell<WindowController>("_CharThumbs", "_CharModel", after);
            RefreshGrid("_CharThumbs");

            _SetChangedStats(before, after);
            _SetCharBattlePoint(before, after);
        }
    }
}
