/*
 * Decides the upgrade state of a gear slot for a character. The mapped gear ids and stats for the
 * current and next rank are bound into two GearModel objects. RefreshSlotState then picks one
 * GearSlotState from the character's level and rank and the user's item counts. TryPrepare runs
 * the bind before the refresh, which matters because RefreshSlotState and UpgradePrice read
 * _curModel. _TrySyncUIView turns the state into shown or hidden UI parts and labels, and the
 * dummy methods fill the same fields from test values.
 */
using UnityEngine;
using System;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Content.Managers;

namespace Telreto.ProjectD.Framework.Models
{
    [Mappable]
    public class GearSlotModel : Document
    {
        /// <summary>
        /// Mapped from "gear_id" as a required field; the other three mapped fields are optional
        /// and keep these defaults when absent.
        /// </summary>
        [MappingField("gear_id", MappingFieldOption.Required)]
        private string _gearID = "gear_001";
        [MappingField("stat", MappingFieldOption.Optional)]
        private OutGameCharModel.OutGameCharStat _status = new OutGameCharModel.OutGameCharStat();
        [MappingField("next_gear_id", MappingFieldOption.Optional)]
        private string _nextRankGearID = "gear_next";
        [MappingField("next_stat", MappingFieldOption.Optional)]
        private OutGameCharModel.OutGameCharStat _nextStatus = new OutGameCharModel.OutGameCharStat();

        /// <summary>
        /// Built from _gearID and _status by _TryBindProto; null until a bind runs.
        /// </summary>
        private GearModel _curModel;
        private GearModel _nextModel;
        private string _charID = string.Empty;
        /// <summary>
        /// Set only by RefreshSlotState; until then it holds the enum's default value.
        /// </summary>
        private GearSlotState _curSlotState;

        public GearSlotModel() { }

        public GearModel CurGearModel { get { return _curModel; } }
        public OutGameCharModel.OutGameCharStat CurGearStat { get { return _status; } }
        public GearModel NextGearModel { get { return _nextModel; } }
        public OutGameCharModel.OutGameCharStat NextGearStat { get { return _nextStatus; } }

        public bool IsUpgraded { get { return _curSlotState == GearSlotState.Upgraded; } }
        public bool IsUpgradeAble { get { return _curSlotState == GearSlotState.UpgradeAble; } }
        /// <summary>
        /// Kept apart from the state, so both flags can be true even though GearSlotState shows
        /// only one of them.
        /// </summary>
        public bool IsLevelLimit { get; private set; }
        public bool IsInsufficiency { get; private set; }

        /// <summary>
        /// Needs a bound _curModel; before a successful TryPrepare this dereferences null.
        /// </summary>
        public int UpgradePrice { get { return _curModel.Price; } }

        public GearSlotState GearSlotState { get { return _curSlotState; } }

        public bool TryPrepare(OutGameCharModel charModel)
        {
            // A failed bind returns before the refresh, so the slot state and both flags keep
            // their earlier values.
            if (!this._TryBindProto()) return false;
            this.RefreshSlotState(charModel);

            return true;
        }

        public void RefreshSlotState(OutGameCharModel charModel)
        {
            // Counts are read from the shared user model at call time, so the result is current
            // only as of this call.
            if (!this._TryCheckIngredientsRequired())
            {
                IsInsufficiency = true;
            }else
            {
                IsInsufficiency = false;
            }

            // The level check uses the next gear's LevelLimit; a character below that level cannot
            // move to the next rank. A top-rank slot has no next gear and no level limit.
            if(_nextModel != null && charModel.CurLevel < _nextModel.LevelLimit)
            {
                IsLevelLimit = true;
            }else
            {
                IsLevelLimit = false;
            }

            // Checked first, so it wins over missing items and level limits: with gear rank 3 and
            // character rank 2 the slot is Upgraded whatever the counts, while rank 0 never counts
            // as upgraded. Otherwise a slot both short on items and under the level becomes
            // Insufficiency, since that check comes before LevelLimit.
            if(_curModel.Rank != 0 && _curModel.Rank > charModel.CurRank)
            {
                _curSlotState = GearSlotState.Upgraded;
            }else if(IsInsufficiency)
            {
                _curSlotState = GearSlotState.Insufficiency;
            }else if(IsLevelLimit)
            {
                _curSlotState = GearSlotState.LevelLimit;
            }else
            {
                _curSlotState = GearSlotState.UpgradeAble;
            }
        }

        #region Private Methods
        private bool _TryBindProto()
        {
            _curModel = new GearModel();
            // A failed current bind returns false at once and leaves the next model untouched.
            if (!_curModel.TryPrepare(_gearID, _status)) return false;

            // The next model is bound only when _nextRankGearID is non-empty; with an empty id (a
            // top-rank slot) _nextModel keeps its earlier value, null on a new slot.
            if (!string.IsNullOrEmpty(_nextRankGearID))
            {
                _nextModel = new GearModel();
                if (!_nextModel.TryPrepare(_nextRankGearID, _nextStatus)) return false;
            }

            return true;
        }

        /// <summary>
        /// Binds both models from the given ids and stats instead of the mapped ids, replacing
        /// _status and _nextStatus first; a failed prepare returns false with the stats already
        /// replaced, and the slot state is not recomputed here.
        /// </summary>
        public bool TryMakeDummyModel(string gearID, OutGameCharModel.OutGameCharStat stats1,string gearID2, OutGameCharModel.OutGameCharStat stats2)
        {
            _curModel = new GearModel();
            _status = stats1;
            
            if (!_curModel.TryPrepare(gearID, _status)) return false;

            if (_gearID != string.Empty)
            {
                _nextModel = new GearModel();
                _nextStatus = stats2;
                if (!_nextModel.TryPrepare(gearID2, _nextStatus)) return false;
            }

            return true;
        }

        private bool _TryCheckIngredientsRequired()
        {
            UserModel userModel = ModelManager.Instance.UserModel;
            // An empty Ingredients list returns true. Example: an ingredient needing 5 of an item
            // the user holds 3 of returns false there, without checking the rest.
            foreach (IngredientInfo info in _curModel.Ingredients)
            {
                int itemCount = 0;
                // The bool result is not checked; whatever count the call writes out is compared.
                userModel.TryGetItemCount(info.ItemID, out itemCount);
                if (itemCount < info.Count) return false;
            }
            return true;
        }
        #endregion


        #region Override Methods
        protected override bool _TrySyncUIView(string attrName, UIView view)
        {
            switch (attrName)
            {
                case "Cover":
                    // The cover is hidden only for UpgradeAble and Upgraded, and shown over the
                    // slot in the other states.
                    if(_curSlotState == GearSlotState.UpgradeAble || _curSlotState == GearSlotState.Upgraded)
                    {
                        view.gameObject.SetActive(false);
                    }else
                    {
                        view.gameObject.SetActive(true);
                    }
                    return true;
                case "Insufficiency":
                    if (_curSlotState == GearSlotState.Insufficiency || _curSlotState == GearSlotState.LevelLimit)
                    {
                        view.gameObject.SetActive(true);
                        // The key comes from the enum name, giving "GearSlot.Insufficiency" or
                        // "GearSlot.LevelLimit".
                        string labelID = string.Format("GearSlot.{0}", _curSlotState);
                        string text = StringHelper.GetText(labelID);
                        return _TrySetLabel(view, text);
                    }else
                    {
                        view.gameObject.SetActive(false);
                    }
                    return true;
                case "UpgradeLabel":
                    // Label and mark show only in the UpgradeAble state; any other state hides
                    // them and returns true.
                    if(_curSlotState != GearSlotState.UpgradeAble)
                    {
                        view.gameObject.SetActive(false);
                    }else
                    {
                        view.gameObject.SetActive(true);
                        string text = StringHelper.GetText("GearSlot.UpgradeAble");
                        return _TrySetLabel(view, text);
                    }
                    return true;
                case "UpgradeMark":
                    if (_curSlotState != GearSlotState.UpgradeAble)
                    {
                        view.gameObject.SetActive(false);
                    }else
                    {
                        view.gameObject.SetActive(true);
                    }
                    return true;
                default:
                    // Attribute names not handled here go to Document's own handling.
                    return base._TrySyncUIView(attrName, view);
            }

        }
        #endregion
        
        #region Dummy Functions

        /// <summary>
        /// Can only Use for Test.
        /// </summary>
        public void SetDummyData(string gearID, string nextGearID)
        {
            // Overwrites the mapped ids and rebinds with the current stats; bind failures return
            // silently, and the slot state is not refreshed.
            _gearID = gearID;
            _nextRankGearID = nextGearID;

            _curModel = new GearModel();
            if (!_curModel.TryPrepare(_gearID, _status)) return;

            if (_gearID != string.Empty)
            {
                _nextModel = new GearModel();
                if (!_nextModel.TryPrepare(_nextRankGearID, _nextStatus)) return;
            }
        }

        /// <summary>
        /// Can only Use for Test.
        /// </summary>
        public void SetDummyStats(OutGameCharModel.OutGameCharStat dummyStats, OutGameCharModel.OutGameCharStat dummy2Stats)
        {
            // Only stores the stats; they reach GearModel on the next bind through _TryBindProto
            // or SetDummyData.
            _status = dummyStats;
            _nextStatus = dummy2Stats;
        }
        #endregion
    }
}
