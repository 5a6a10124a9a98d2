/*
 * Holds the player's account-level data, mapped from server fields such as "lv", "exp" and
 * "vip_lv", and pushes it into UI views by attribute name. Content gating compares the mapped
 * level against unlock levels from the embargo table. The UI sync switch formats level,
 * experience, nickname and ID into labels, gauges and sprites. Any attribute name it does not
 * handle goes to the base Document.
 */
using System;
using System.Collections.Generic;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Content;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Content.Managers;
using Telreto.UI;

namespace Telreto.ProjectD.Content.Models
{
    [Mappable]
    public class AdventurerModel : Document
    {
        /// <summary>
        /// Optional, so it may stay null; the ID view then shows an unregistered-account message
        /// instead.
        /// </summary>
        [MappingField("id", MappingFieldOption.Optional)]
        private string _id = null;

        [MappingField("leader_id", MappingFieldOption.Required)]
        private string _leaderID = string.Empty;

        [MappingField("exp", MappingFieldOption.Required)]
        private int _exp = 0;

        [MappingField("max_exp", MappingFieldOption.Required)]
        private int _maxExp = 0;

        [MappingField("name", MappingFieldOption.Required)]
        private string _name = string.Empty;

        [MappingField("hero_max_lv", MappingFieldOption.Required)]
        private int _heroMaxLevel = 0;

        [MappingField("lv", MappingFieldOption.Required)]
        public int _level = 0;

        [MappingField("max_lv", MappingFieldOption.Required)]
        private int _maxLevel = 0;

        [MappingField("vip_lv", MappingFieldOption.Required)]
        private int _vipLevel = 0;     // VIP level

        [MappingField("vip_exp", MappingFieldOption.Required)]
        private int _vipExp = 0;

        [MappingField("hard_open", MappingFieldOption.Optional)]
        private bool _hardModeUnlocked = false;

        /// <summary>
        /// Starts at 11 before mapping and, being optional, may keep that value.
        /// </summary>
        [MappingField("hard_open_lv", MappingFieldOption.Optional)]
        private int _hardModeOpenLv = 11;

        [MappingField("unlock_contents", MappingFieldOption.Optional)]
        private string[] _unlockContents = null;

        private static Dictionary<string, int> atm;

        /// <summary>
        /// Returns 0 when the embargo table is not loaded or has no entry for the content type.
        /// That leaves the content open at any level.
        /// </summary>
        public int GetContentUnlockLevel(ContentsType contentsType)
        {
            EmbargoTable embargoTable = TableManager.Instance.EmbargoTable;
            if (embargoTable == null)
            {
                return 0;
            }

            int unlockLevel;
            if (embargoTable.TryGetContentsUnlockLevel(contentsType, out unlockLevel) == false)
            {
                return 0;
            }

            return unlockLevel;
        }

        /// <summary>
        /// The level must reach the unlock level: with an unlock level of 10, level 9 is refused
        /// and level 10 is allowed.
        /// </summary>
        public bool CanEnterContents(ContentsType contentsType)
        {
            int unlockLevel = GetContentUnlockLevel(contentsType);
            return _level >= unlockLevel;
        }

        public string[] UnlockContents 
        {
            get { return _unlockContents; }
        }

        /// <summary>
        /// Replaces the nickname and leader ID with values from local user settings, then refreshes
        /// every bound view so they show the new values at once.
        /// </summary>
        public void DummyRefreshLeaderIDAndNickName()
        {
            _name = UserConfig.GetString(UserSetting.DUMMY_NICKNAME);
            _leaderID = UserConfig.GetString(UserSetting.DUMMY_LEADER_ID);
            
            SyncAllUIViews();
        }

        // 외부 프로퍼티 ========================================================

        public int Level
        {
            get { return _level; }
        }

        public string LeaderID
        {
            get { return _leaderID; }
        }

        public int VipLevel
        {
            get { return _vipLevel; }
        }

        public int HeroMaxLevel
        {
            get { return _heroMaxLevel; }
        }

        public int Exp
        {
            get { return _exp; }
        }

        public bool HardModeUnlocked
        {
            get { return _hardModeUnlocked; }
        }

        public int HardModeOpenLevel
        { 
            get { return _hardModeOpenLv; }
        }

        public int MaxExp
        {
            get { return _maxExp; }
        }

        public float ExpRate
        {
            get { return (float)_exp / (float)_maxExp; }
        }

        /// <summary>
        /// Returns 0 when _maxExp is 0. Otherwise the rate times 100 is rounded by Convert.ToInt32,
        /// which rounds halves to even. So exp 30 of 120 gives 25, while exp 1 of 8 gives 12.5 and
        /// shows 12.
        /// </summary>
        public int ExpPercent
        {
            get { return _maxExp == 0 ? 0 : Convert.ToInt32(this.ExpRate * 100f); }
        }

        /// <summary>
        /// Fails when no leader is set or the character table has no proto for the leader ID;
        /// otherwise the path comes from that proto's exterior.
        /// </summary>
        private bool _TryGetLeaderIconPath(out string outIconPath)
        {
            if (_leaderID == string.Empty)
            {
                outIconPath = string.Empty;
                return false;
            }

            var characterTable = TableManager.Instance.CharacterTable;
            CharacterProto characterProto;

            if (!characterTable.TryGetCharacterProto(_leaderID, out characterProto))
            {
                outIconPath = string.Empty;
                return false;
            }

            outIconPath = characterProto.ExteriorProto.IconFilePath;
            return true;
        }

        /// <summary>
        /// Each case writes one attribute into the given view and returns whether that worked.
        /// </summary>
        protected override bool _TrySyncUIView(string attrName, UIView view)
        {
            switch (attrName)
            {
                case "Level":
                    return _TrySetLabel(view, _level.ToString());
                case "VIPLevel":
                    return _TrySetLabel(view, _vipLevel.ToString());
                // Reports success even when no icon path is found, leaving the view unchanged.
                case "LeaderIcon":
                    string iconPath;
                    if (_TryGetLeaderIconPath(out iconPath))
                    {
                        _TrySet2DSprite(view, iconPath);
                    }
                    return true;
                case "AdvntLevel":
                    return _TrySetLabel(view, StringHelper.GetText("InGameClear.AdvntLevel", this._level));
                // The gauge's main value and its extension value both get the same rate.
                case "ExpGauge":
                    MRDoubleProgressBar expProgressBar;
                    if (_TryGetUIContainer(view, out expProgressBar) == false) { return false; }

                    expProgressBar.value = this.ExpRate;
                    expProgressBar.ExtensionValue = this.ExpRate;
                    return true;
                case "ExpPercent":
                    UILabel expPercent;
                    if (_TryGetUIWidget(view, out expPercent) == false) { return false; }

                    expPercent.text = StringHelper.GetText("Format.Percent", this.ExpPercent);
                    return true;
                // Shows current and max experience side by side through the Format.CurMax text.
                case "ExpProgress":
                    UILabel expProgress;
                    if (_TryGetUIWidget(view, out expProgress) == false) { return false; }

                    expProgress.text = StringHelper.GetText("Format.CurMax", this._exp, this._maxExp);
                    return true;
                case "Nickname":
                    return _TrySetLabel(view, _name);
                case "ID":
                    {
                        if (string.IsNullOrEmpty(_id))
                        {
                            return _TrySetLabel(view, StringHelper.GetText("Error.UnregistedAccount"));
                        }
                        return _TrySetLabel(view, _id);
                    }
                // Always shows the same fixed text, whatever the mapped data holds.
                case "GuildName":
                    string Result = "무소속";
                    return _TrySetLabel(view, Result);

                default:
                    return base._TrySyncUIView(attrName, view);
            }
        }

        public override string ToString()
        {
            return string.Format("AdventurerName: {0} Level:{1} ({2})", _name, _heroMaxLevel, base.ToString());
        }
    }
}
