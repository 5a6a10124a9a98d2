/*
 * Fills in the popup shown after a gear upgrade: the OK button closes the window,
 * SetCharBattlePoint writes the character's battle point and its gain, and SetGearSlotModel fills
 * two grids from a GearSlotModel. The thumbnail grid gets one cell bound to the next gear model.
 * The stat grid gets one row per configured stat whose value differs between the current and next
 * stat sets. Percent stats are shown multiplied by 100 with a "%" suffix. OpenDummyResult runs the
 * same two grid steps on a slot model built from fixed stats instead of a caller's model.
 */
using UnityEngine;
using System.Collections.Generic;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Content.Managers;

namespace Telreto.ProjectD.Content.Controllers
{
	public class GearUpgradeResultPopupController : WindowController
	{
        protected override void _OnStartSucceeded()
        {
            _BindButtons();
        }

        private void _BindButtons()
        {
            BindButtonClickEvent("_Ok", _OnClickedOkButton);
        }

        private void _OnClickedOkButton()
        {
            CloseWindow();
        }

        /// <summary>
        /// battlePoint is the earlier value, and the gain is the model's current value minus it.
        /// For example, a current value of 1200 and a passed 1150 give "1200" and "(+50)". If the
        /// character or the first label is missing, nothing is written.
        /// </summary>
        public void SetCharBattlePoint(string charID, int battlePoint)
        {
            OutGameCharModel charModel;
            if (!BehaviourSingleton<ModelManager>.Instance.UserModel.TryGetCharModel(charID, out charModel))
                return;

            UILabel curBattlePoint;
            if (!TryFindFirstUIView("_CurBattlePoint", out curBattlePoint))
                return;

            curBattlePoint.text = charModel.BattlePoint.ToString();

            UILabel battlePointChange;
            // The current value is already shown at this point, so a missing change label leaves
            // only the gain blank.
            if (!TryFindFirstUIView("_ChangedBattlePoint", out battlePointChange))
                return;

            battlePointChange.text = string.Format("(+{0})", charModel.BattlePoint - battlePoint);
        }

        /// <summary>
        /// The thumbnail shows the next gear, and the stat rows compare the slot's current stat
        /// with its next stat.
        /// </summary>
        public void SetGearSlotModel(GearSlotModel slotModel)
        {
            _SetGearThumb(slotModel);
            _SetChangedStats(slotModel.CurGearStat, slotModel.NextGearStat);
        }

        private void _SetGearThumb(GearSlotModel slotModel)
	    {
            // The grid is cleared after being added, so each call starts from an empty grid and
            // leaves exactly one thumbnail cell.
            AddGrid("_GearThumbs");
            ClearGridCell("_GearThumbs");

            WindowController thumbView = AddGridCell<WindowController>("_GearThumbs");
            thumbView.BindDocument("_GearModel", slotModel.NextGearModel);

            RefreshGrid("_GearThumbs");
        }

        private void _SetChangedStats(OutGameCharModel.OutGameCharStat before, OutGameCharModel.OutGameCharStat after)
        {
            AddGrid("_StatChangeds");
            ClearGridCell("_StatChangeds");

            // Only the dictionary keys are read here, and they set which stats are compared and in
            // what order. The bool values are ignored.
            Dictionary<string, bool> statDict = StaticSingleton<AppConfig>.Instance.StatNameZeroViewDict;
            foreach(var kvp in statDict)
            {
                var beforeStat = before.GetStatValue(kvp.Key);
                var afterStat = after.GetStatValue(kvp.Key);
                // Values are compared exactly, so a stat whose value is equal in both sets gets no
                // row.
                if (beforeStat != afterStat)
                {
                    _AddStatGridCell(kvp.Key, beforeStat, afterStat);
                }
            }
        } 

        private void _AddStatGridCell(string statName, float before, float after)
        {
            // All four labels are looked up before any text is set, so a cell missing any one of
            // them is added but left entirely unset.
            WindowController cell = AddGridCell<WindowController>("_StatChangeds");
            RefreshGrid("_StatChangeds");

            UILabel name;
            if (!cell.TryFindFirstUIView("_Name", out name))
                return;

            UILabel statBefore;
            if (!cell.TryFindFirstUIView("_Before", out statBefore))
                return;

            UILabel statAfter;
            if (!cell.TryFindFirstUIView("_After", out statAfter))
                return;

            UILabel changed;
            if (!cell.TryFindFirstUIView("_Changed", out changed))
                return;

            name.text = StringHelper.GetText("StatName." + statName);

            string statBeforeStr, statAfterStr, statChangedStr;
            List<string> percentStat = StaticSingleton<AppConfig>.Instance.PercentValueStatNames;
            // Percent stats are stored as fractions. For example, before 0.25 and after 0.5 show
            // "25%", "50%" and "(+25%)".
            if (percentStat.Contains(statName))
            {
                statBeforeStr = string.Format("{0}%", before * 100.0f);
                statAfterStr = string.Format("{0}%", after * 100.0f);
                statChangedStr = string.Format("{0}%", (after - before) * 100.0f);
            }
            else
            {
                statBeforeStr = before.ToString();
                statAfterStr = after.ToString();
                statChangedStr = (after - before).ToString();
            }

            statBefore.text = statBeforeStr;
            statAfter.text = statAfterStr;
            changed.text = string.Format("(+{0})", statChangedStr);
        }

        public void OpenDummyResult()
        {
            GearSlotModel gearSlot = new GearSlotModel();

            OutGameCharModel.OutGameCharStat beforeStat = new OutGameCharModel.OutGameCharStat();
            OutGameCharModel.OutGameCharStat afterStat = new OutGameCharModel.OutGameCharStat();
            // Only the after-stat gets values, so every stat set to a non-zero value here produces
            // a row.
            afterStat.SetCharStat(5, 0.1f, 0f, 0, 0, 0f, 0, 20);

            gearSlot.TryMakeDummyModel("gear_001_00", beforeStat, "gear_001_01", afterStat);
            
            _SetGearThumb(gearSlot);
            _SetChangedStats(beforeStat, afterStat);
        }
	}
}
