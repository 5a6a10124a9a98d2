/*
 * Holds one character's out-of-game state, mapped from data: level, exp, rank, star, memory
 * target, gear slots, action skills, stats and battle point. It turns that state into UI text,
 * sprites, progress values and visibility flags. Static data comes from the character table. A
 * model built from a bare ID binds its CharacterProto at construction, while a mapped or
 * enemy-info model needs TryPrepare, which also prepares each gear slot and skill and picks a text
 * record. Upgrade checks combine gear slot states with the user's count of the character's memory
 * item, and _TrySyncUIView maps an attribute name to what a bound view shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Telreto.ObjectMapper;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Tables;
using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Types;
using Telreto.UI;

namespace Telreto.ProjectD.Framework.Models
{
    [Mappable()]
    public class OutGameCharModel : Document
    {
        /// <summary>
        /// Stat block mapped from the "stat" object; every field is Optional, and the int fields
        /// are exposed as floats so any stat can be read through one float-returning lookup.
        /// </summary>
        [Mappable()]
        public class OutGameCharStat
        {
            [MappingField("hp", MappingFieldOption.Optional)]
            private int _maxHealthPoint;
            [MappingField("attack", MappingFieldOption.Optional)]
            private int _attackPoint;
            [MappingField("defence", MappingFieldOption.Optional)]
            private int _defencePoint;
            [MappingField("hp_regen", MappingFieldOption.Optional)]
            protected int _hpRegen;
            [MappingField("critical_prob", MappingFieldOption.Optional)]
            private float _criticalProb;
            [MappingField("critical_scale_add", MappingFieldOption.Optional)]
            private float _criticalScaleAdd;
            [MappingField("dodge_prob", MappingFieldOption.Optional)]
            private float _dodgeProb;
            [MappingField("mind_point", MappingFieldOption.Optional)]
            private int _mindPoint;

            public OutGameCharStat()
            {
            }

            /// <summary>
            /// Looks a stat up by its property name, case-sensitively; an unknown name returns 0,
            /// the same as a stat whose value is zero. TryGetDiffstats emits these same names, so
            /// its output can be fed back here.
            /// </summary>
            public float GetStatValue(string statName)
            {
                switch (statName)
                {
                    case "MaxHealthPoint" :
                        return this.MaxHealthPoint;
                    case "AttackPoint" :
                        return this.AttackPoint;
                    case "DefencePoint" :
                        return this.DefencePoint;
                    case "HPRegen" :
                        return this.HPRegen;
                    case "CriticalProb" :
                        return this.CriticalProb;
                    case "CriticalScaleAdd" :
                        return this.CriticalScaleAdd;
                    case "DodgeProb" :
                        return this.DodgeProb;
                    case "MindPoint" :
                        return this.MindPoint;
                }
                return 0.0f;
            }
            public float MaxHealthPoint
            {
                get
                {
                    return this._maxHealthPoint;
                }
            }
            public float AttackPoint
            {
                get
                {
                    return this._attackPoint;
                }
            }
            public float DefencePoint
            {
                get
                {
                    return this._defencePoint;
                }
            }
            public float HPRegen
            {
                get
                {
                    return this._hpRegen;
                }
            }
            public float CriticalProb
            {
                get
                {
                    return this._criticalProb;
                }
            }
            public float CriticalScaleAdd
            {
                get
                {
                    return this._criticalScaleAdd;
                }
            }
            public float DodgeProb
            {
                get
                {
                    return this._dodgeProb;
                }
            }
            public float MindPoint
            {
                get
                {
                    return this._mindPoint;
                }
            }
            /// <summary>
            /// Compares all eight stats exactly, with no tolerance for floats, and lists the names
            /// that differ in a fixed order from MaxHealthPoint to MindPoint. For example, attack
            /// 10 against 12 with every other stat equal yields ["AttackPoint"] and true; equal
            /// blocks yield an empty list and false. otherStat must not be null.
            /// </summary>
            public bool TryGetDiffstats(OutGameCharModel.OutGameCharStat otherStat, out List<string> outDiffStatNames)
            {
                outDiffStatNames = new List<string>();
                if (this.MaxHealthPoint != otherStat.MaxHealthPoint)
                {
                    outDiffStatNames.Add("MaxHealthPoint");
                }
                if (this.AttackPoint != otherStat.AttackPoint)
                {
                    outDiffStatNames.Add("AttackPoint");
                }
                if (this.DefencePoint != otherStat.DefencePoint)
                {
                    outDiffStatNames.Add("DefencePoint");
                }
                if (this.HPRegen != otherStat.HPRegen)
                {
                    outDiffStatNames.Add("HPRegen");
                }
                if (this.CriticalProb != otherStat.CriticalProb)
                {
                    outDiffStatNames.Add("CriticalProb");
                }
                if (this.CriticalScaleAdd != otherStat.CriticalScaleAdd)
                {
                    outDiffStatNames.Add("CriticalScaleAdd");
                }
                if (this.DodgeProb != otherStat.DodgeProb)
                {
                    outDiffStatNames.Add("DodgeProb");
                }
                if (this.MindPoint != otherStat.MindPoint)
                {
                    outDiffStatNames.Add("MindPoint");
                }
                return outDiffStatNames.Count != 0;
            }

            /// <summary>
            /// Overwrites all eight stats at once; the parameter order differs from the field
            /// order, so callers must pass attack, crit chance, crit damage add, mind, defence,
            /// dodge, regen and max HP in that order.
            /// </summary>
            public void SetCharStat(int att, float cri, float criDam, int mind, int def, float dodge, int hpRegen, int maxHP)
            {
                this._attackPoint = att;
                this._criticalProb = cri;
                this._criticalScaleAdd = criDam;
                this._mindPoint = mind;
                this._defencePoint = def;
                this._dodgeProb = dodge;
                this._hpRegen = hpRegen;
                this._maxHealthPoint = maxHP;
            }
        }

        /// <summary>
        /// Highest rank; MaxRank and IsMaxRank use the same value 9 written out.
        /// </summary>
        private const int MAX_RANK_LEVEL = 9;
        /// <summary>
        /// Not a mapped field: a constructor or BindCharID sets it, and _TryBindCharacterProto uses
        /// it as the character table key.
        /// </summary>
        private string _charID = string.Empty;

        [MappingField("lv", MappingFieldOption.Required)]
        private int _curLevel;

        [MappingField("exp", MappingFieldOption.Required)]
        private float _curExpPoint;

        [MappingField("max_exp", MappingFieldOption.Required)]
        private float _maxExpPoint;

        [MappingField("rank", MappingFieldOption.Required)]
        private int _curRank;

        [MappingField("star", MappingFieldOption.Required)]
        private int _curStar;

        /// <summary>
        /// Memory items needed for the next star; -1 marks a character already at its top star (see
        /// IsMaxStar).
        /// </summary>
        [MappingField("max_memory", MappingFieldOption.Required)]
        private float _maxMemory;

        /// <summary>
        /// Gear slots keyed by an int from the mapped data; the upgrade checks walk only the
        /// values.
        /// </summary>
        [MappingField("gears", MappingFieldOption.Required)]
        private Dictionary<int, GearSlotModel> _gearSlotModelsDict = new Dictionary<int, GearSlotModel>();

        /// <summary>
        /// Skills keyed by action skill ID; TryPrepare passes each key to its model so the model
        /// can find its table records.
        /// </summary>
        [MappingField("action_skills", MappingFieldOption.Required)]
        private Dictionary<string, OutGameSkillModel> _skillIdModelDict = new Dictionary<string, OutGameSkillModel>();

        [MappingField("stat", MappingFieldOption.Required)]
        private OutGameCharModel.OutGameCharStat _stats;

        [MappingField("battle_point", MappingFieldOption.Required)]
        private int _battlePoint;
        /// <summary>
        /// Both protos stay null until _TryBindCharacterProto succeeds, so members that read them
        /// without a null check need a bound character.
        /// </summary>
        private CharacterProto _charProto;
        private CharExteriorProto _exteriorProto;

        public OutGameCharModel()
        {
        }

        /// <summary>
        /// Fills only ID, level, rank and star from the battle info and does not bind the proto, so
        /// proto-backed members return their empty defaults until TryPrepare runs.
        /// </summary>
        public OutGameCharModel(BattleProto.EnemyInfo info)
        {
            this._charID = info.CharID;
            this._curLevel = info.Level;
            this._curRank = info.Rank;
            this._curStar = info.Star;
        }

        /// <summary>
        /// Binds the character proto immediately; the bind result is not checked, so an unknown ID
        /// leaves the protos unset.
        /// </summary>
        public OutGameCharModel(string charID, int rank = 0, int star = 0, int level = 0)
        {
            this._charID = charID;
            this._curRank = rank;
            this._curStar = star;
            this._curLevel = level;
            this._TryBindCharacterProto();
        }

        /// <summary>
        /// Returns 0 when no stat block has been mapped or set; otherwise it delegates to the
        /// block's name lookup.
        /// </summary>
        public float GetCharacterStatValue(string statName)
        {
            if (this._stats == null)
            {
                return 0.0f;
            }
            return this._stats.GetStatValue(statName);
        }

        public int BattlePoint
        {
            get
            {
                return this._battlePoint;
            }
        }

        public string CharID
        {
            get
            {
                return this._charID;
            }
        }

        public float CurExpPoint
        {
            get
            {
                return this._curExpPoint;
            }
        }

        public int CurLevel
        {
            get
            {
                return this._curLevel;
            }
            set
            {
                this       ._curLevel = value;
            }
        }

        public int CurRank
        {
            get
            {
                return this._curRank;
            }
        }

        public int MaxRank
        {
            get
            {
                return 9;
            }
        }

        /// <summary>
        /// Ranks at or above 9 count as maxed, so a mapped rank past the top still reads as max.
        /// </summary>
        public bool IsMaxRank
        {
            get
            {
                return this._curRank >= 9;
            }
        }

        public int CurStar
        {
            get
            {
                return this._curStar;
            }
        }

        public CharacterReachType Reach
        {
            get
            {
                return this._charProto.Reach;
            }
        }

        public CharacterRoleType Role
        {
            get
            {
                return this._charProto.Role;
            }
        }

        /// <summary>
        /// Reads the icon path through the character proto's exterior record rather than the cached
        /// _exteriorProto; an unbound character gets an empty path.
        /// </summary>
        public string IconFileName
        {
            get
            {
                if (this._charProto != null)
                {
                    return this._charProto.ExteriorProto.IconFilePath;
                }
                return string.Empty;
            }
        }

        public Dictionary<int, GearSlotModel> GearSlotModelDict
        {
            get
            {
                return this._gearSlotModelsDict;
            }
        }

        /// <summary>
        /// The top-star marker is a memory target of -1, which a float holds exactly, so the
        /// equality test matches it.
        /// </summary>
        public bool IsMaxStar
        {
            get
            {
                return this._maxMemory == -1.0f;
            }
        }

        /// <summary>
        /// Star-up is possible when the user owns at least _maxMemory of this character's memory
        /// item; for example, 30 owned against a target of 30 gives true. The max-star test comes
        /// first, so the -1 marker never counts.
        /// </summary>
        public bool EnableStarUp
        {
            get
            {
                if (this.IsMaxStar)
                {
                    return false;
                }
                int num;
                ModelManager.Instance.UserModel.TryGetItemCount(this.MemoryID, out num);
                return (float) num >= this._maxMemory;
            }
        }

        /// <summary>
        /// True as soon as one slot that is not yet upgraded reports it can be upgraded; an empty
        /// slot dictionary gives false. The flags are only as current as the last RefreshSlotState
        /// call, which CheckOnIndicator makes.
        /// </summary>
        public bool EnableGearUp
        {
            get
            {
                var dictionary = this._gearSlotModelsDict;
                for (int i = 0; i < dictionary.Count; i++)
                {
                    var current = dictionary.ElementAt(i);
                    GearSlotModel model = current.Value;
                    if (!model.IsUpgraded)
                    {
                        if (model.IsUpgradeAble)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Rank-up needs a rank below 9 and every gear slot upgraded; with no gear slots at all the
        /// loop never runs and the result is true.
        /// </summary>
        public bool EnableRankUp
        {
            get
            {
                if (this.IsMaxRank)
                {
                    return false;
                }
                var dictionary = this._gearSlotModelsDict;
                for (int i = 0; i < dictionary.Count; i++)
                {
                    var current = dictionary.ElementAt(i);
                    GearSlotModel model = current.Value;
                    if (!model.IsUpgraded)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Item ID of this character's memory item, used with the user's item counts; empty when
        /// unbound.
        /// </summary>
        public string MemoryID
        {
            get
            {
                if (this._charProto != null)
                {
                    return this._charProto.MemoryID;
                }
                return string.Empty;
            }
        }

        public int BaseStar
        {
            get
            {
                if (this._charProto != null)
                {
                    return this._charProto.BaseStar;
                }
                return 0;
            }
        }

        public int TeamSortOder
        {
            get
            {
                return this._charProto.TeamSortOrder;
            }
        }

        public string WaitingAnimantionName
        {
            get
            {
                if (this._exteriorProto != null)
                {
                    return this._exteriorProto.WaitingAnimationName;
                }
                return null;
            }
        }

        public string GetAnimationName(string aniSubName)
        {
            if (this._exteriorProto != null)
            {
                return this._exteriorProto.GetSpineAnimationName(aniSubName);
            }
            return null;
        }

        /// <summary>
        /// Fraction of the current level's exp bar, for example 250 of 1000 gives 0.25; the value
        /// is not clamped.
        /// </summary>
        public float ExpRate
        {
            get
            {
                return this._curExpPoint / this._maxExpPoint;
            }
        }

        public int ExpPercent
        {
            get
            {
                // Convert.ToInt32 rounds half to even, so 0.125 gives 12 and 0.135 gives 14. A zero
                // max exp gives 0.
                return this._maxExpPoint == 0 ? 0 : System.Convert.ToInt32(this.ExpRate * 100.0f);
            }
        }

        public string SoundDie
        {
            get
            {
                return this._exteriorProto.SoundDie;
            }
        }

        /// <summary>
        /// Builds a new list from the dictionary values on each call, so changes to the list do not
        /// reach the model.
        /// </summary>
        public List<OutGameSkillModel> SkillModels
        {
            get
            {
                return this._skillIdModelDict.Values.ToList<OutGameSkillModel>();
            }
        }

        /// <summary>
        /// Names of the waiting and winning animations, in that order; needs a bound exterior
        /// proto.
        /// </summary>
        public List<string> MakeCharInfoAniNames()
        {
            return new List<string>() {
                this._exteriorProto.WaitingAnimationName,
                this._exteriorProto.WinningAnimationName
            };
        }

        /// <summary>
        /// Joining needs a nonzero requirement for the character's base star and at least that many
        /// memory items; for example, 25 owned against 20 required gives true, while a requirement
        /// of 0 never allows joining.
        /// </summary>
        public bool CheckDoJoinable()
        {
            int itemCount = 0;
            ModelManager.Instance.UserModel.TryGetItemCount(this.MemoryID, out itemCount);
            int joinRequireCount = 0;
            TableManager.Instance.MemoryRequireTable.TryGetJoinRequire(this.BaseStar, out joinRequireCount);
            return itemCount >= joinRequireCount && joinRequireCount != 0;
        }

        /// <summary>
        /// Compares the user's memory item count with the star-up target; for example, 12 owned
        /// against a target of 10 gives true.
        /// </summary>
        public bool CheckDoStarUp()
        {
            int itemCount = 0;
            ModelManager.Instance.UserModel.TryGetItemCount(this.MemoryID, out itemCount);
            return (float) itemCount >= this._maxMemory;
        }

        /// <summary>
        /// Refreshes every gear slot against this character first, because EnableGearUp and
        /// EnableRankUp read the slots' IsUpgraded and IsUpgradeAble flags. It then returns true if
        /// gear-up, rank-up or star-up is possible, checking them in that order and stopping at the
        /// first.
        /// </summary>
        public bool CheckOnIndicator()
        {
            var dictionary = this._gearSlotModelsDict;
            for (int i = 0; i < dictionary.Count; i++)
            {
                var current = dictionary.ElementAt(i);
                GearSlotModel model = current.Value;
                model.RefreshSlotState(this);
            }
            if (this.EnableGearUp)
            {
                return true;
            }
            if (this.EnableRankUp)
            {
                return true;
            }
            if (this.EnableStarUp)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stores the given block by reference, replacing any mapped stats.
        /// </summary>
        public void SetCharStat(OutGameCharModel.OutGameCharStat charStats)
        {
            this._stats = charStats;
        }

        /// <summary>
        /// Only changes the ID; the protos stay as they were until TryPrepare rebinds them.
        /// </summary>
        public void BindCharID(string charID)
        {
            this._charID = charID;
        }

        /// <summary>
        /// Name and description record that TryPrepare sets from the character texts or, failing
        /// that, the monster texts; it is null until then, and the name and description views fall
        /// back when it is null.
        /// </summary>
        public CharTextProto CharTextProto
        {
            get;
            private set;
        }

        /// <summary>
        /// Binds the character proto and prepares every gear slot, ignoring their results. It then
        /// prepares every skill, stopping with false at the first one that fails, which leaves
        /// later skills unprepared. Finally it looks up the text record by the proto's CharacterID,
        /// first in the character texts and then in the monster texts, and returns false if neither
        /// has it. The proto must bind, since CharacterID is read from it without a check.
        /// </summary>
        public bool TryPrepare()
        {
            this._TryBindCharacterProto();
            var dictionary = this._gearSlotModelsDict;
            for (int i = 0; i < dictionary.Count; i++)
            {
                var current = dictionary.ElementAt(i);
                GearSlotModel model = current.Value;
                model.TryPrepare(this);
            }
            var skillDictionary = this._skillIdModelDict;
            for (int i = 0; i < skillDictionary.Count; i++)
            {
                var current = skillDictionary.ElementAt(i);
                string skillID = current.Key;
                OutGameSkillModel model = current.Value;
                if (!model.TryPrepare(skillID))
                {
                    return false;
                }
            }
            CharTextProto textProto;
            TextTable textTable = TableManager.Instance.TextTable;
            if (textTable.TryGetCharText(this._charProto.CharacterID, out textProto))
            {
                this.CharTextProto = textProto;
            }
            else
            {
                if (textTable.TryGetMonsterText(this._charProto.CharacterID, out textProto))
                {
                    this.CharTextProto = textProto;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Looks the ID up in the character table and caches its exterior record; on false,
        /// _exteriorProto is left unchanged.
        /// </summary>
        private bool _TryBindCharacterProto()
        {
            CharacterTable charTable = TableManager.Instance.CharacterTable;
            if (!charTable.TryGetCharacterProto(this._charID, out this     ._charProto))
            {
                return false;
            }
            this._exteriorProto = this._charProto.ExteriorProto;
            return true;
        }

        /// <summary>
        /// Maps one attribute name to what the bound view shows and returns whether it was applied;
        /// names not listed here go to the base Document.
        /// </summary>
        protected override bool _TrySyncUIView(string attrName, UIView view)
        {
            switch (attrName)
            {
                case "ExpCurMax":
                    return base._TrySetLabel(view, StringHelper.GetText("Format.CurMax", new object[] {
                        this._curExpPoint,
                        this._maxExpPoint
                    }));
                case "BattlePoint":
                    return base._TrySetLabel(view, string.Format("{0}", this.BattlePoint));
                // Starts the tween from the number the label shows now, so the value counts from
                // the old battle point to the new one, for example "1200" to 1500 over the
                // configured duration. Non-numeric text starts from 0, and a view without a
                // UILabel gets the value set directly.
                case "BattlePointWithTween":
                    UILabel label;
                    if (base._TryGetUIWidget<UILabel>(view, out label))
                    {
                        string text = label.text;
                        int from = 0;
                        if (!int.TryParse(text, out from))
                        {
                            from = 0;
                        }
                        return base._TrySetTweenLabel(view, from, this.BattlePoint, StaticSingleton<AppConfig>.Instance.BattlePointTweenDuration, "{0}");
                    }
                    else
                    {
                        return base._TrySetLabel(view, string.Format("{0}", this.BattlePoint));
                    }
                case "StarString":
                    return base._TrySetLabel(view, string.Format("{0}", this._curStar));
                case "Level":
                    return base._TrySetLabel(view, this._curLevel.ToString());
                case "LevelFormat":
                    return base._TrySetLabel(view, StringHelper.GetText("Format.Level", new object[] {
                        this._curLevel
                    }));
                case "LevelString":
                    return base._TrySetLabel(view, StringHelper.GetText("Format.LevelString", new object[] {
                        this._curLevel
                    }));
                case "Elemental":
                    string element = this._charProto.ElementalType.ToString();
                    return base._TrySetLabel(view, string.Format(element));
                case "Icon":
                    return base._TrySet2DSprite(view, this.IconFileName);
                // Rank 0 shows nothing; other ranks show the rank's color prefix, a space and the
                // plus-formatted rank. RankTextColors must have an entry for each rank index used.
                case "RankString":
                    if (this._curRank == 0)
                    {
                        return base._TrySetLabel(view, string.Empty);
                    }
                    string rankColor = StaticSingleton<AppConfig>.Instance.RankTextColors[this._curRank];
                    if (this._curRank == 0)
                    {
                        return base._TrySetLabel(view, rankColor + string.Empty);
                    }
                    return base._TrySetLabel(view, rankColor + " " + StringHelper.GetText("Format.Plus", new object[] {
                        this._curRank
                    }));
                // Color and alias name for the current rank, with the text key built from the
                // number; for example, rank 3 reads "Rank.AliasName_3".
                case "RankAliasName" :
                    string color = StaticSingleton<AppConfig>.Instance.RankTextColors[this._curRank];
                    string alias = StringHelper.GetText("Rank.AliasName_" + this._curRank);
                    return base._TrySetLabel(view, color + alias);
                case "Name":
                    if (this.CharTextProto != null)
                    {
                        return base._TrySetLabel(view, this.CharTextProto.Name);
                    }
                    return base._TrySetLabel(view, string.Format(this._charProto.CharacterID));
                // Builds the color, then the name (or CharacterID when there is no text record),
                // then the plus-formatted rank, leaving the plus part out at rank 0.
                case "NameAndRank":
                    string text2 = StaticSingleton<AppConfig>.Instance.RankTextColors[this._curRank];
                    string text3 = text2;
                    if (this.CharTextProto != null)
                    {
                        text3 += this.CharTextProto.Name;
                    }
                    else
                    {
                        text3 += this._charProto.CharacterID;
                    }
                    if (this._curRank != 0)
                    {
                        text3 += StringHelper.GetText("Format.Plus", new object[] {
                            this._curRank
                        });
                    }
                    return base._TrySetLabel(view, text3);
                // With a text record the label reads the formatted level, a space and the name;
                // without one it shows only the CharacterID.
                case "NameAndLevel":
                    string level = StringHelper.GetText("Format.Level", new object[] {
                        this._curLevel
                    });
                    if (this.CharTextProto != null)
                    {
                        return base._TrySetLabel(view, string.Format("{0} {1}", level, this.CharTextProto.Name));
                    }
                    return this._TrySetLabel(view, this._charProto.CharacterID);
                case "Desc":
                    if (this.CharTextProto != null)
                    {
                        return base._TrySetLabel(view, this.CharTextProto.Description);
                    }
                    return this._TrySetLabel(view, "CHAR_DESC_TEXT_IS_NOT_EXIST");
                // Sizes the sprite to the star count times the atlas sprite's width; for example,
                // 4 stars of a 30-pixel sprite give 120 pixels.
                case "Star":
                    UISprite starSprite;
                    if (!base._TryGetUIWidget<UISprite>(view, out starSprite))
                    {
                        return false;
                    }
                    int sw = starSprite.GetAtlasSprite().width;
                    starSprite.width = this._curStar * sw;
                    return true;
                // At max star the bar is full; otherwise it shows owned over required, for example
                // 15 of 30 gives 0.5.
                case "StarUpProgress":
                    UIProgressBar starUpProgress;
                    if (!this._TryGetUIContainer<UIProgressBar>(view, out starUpProgress))
                    {
                        return false;
                    }
                    int memoryHaveCnt;
                    ModelManager.Instance.UserModel.TryGetItemCount(this.MemoryID, out memoryHaveCnt);
                    if (this.IsMaxStar)
                    {
                        starUpProgress.value = 1.0f;
                    }
                    else
                    {
                        starUpProgress.value = (float) memoryHaveCnt / this._maxMemory;
                    }
                    return true;
                case "CurStarUpRequire":
                    int memoryHaveCnt1;
                    ModelManager.Instance.UserModel.TryGetItemCount(this.MemoryID, out memoryHaveCnt1);
            if (IsMaxStar)
                    {
                return this._TrySetLabel(view, StringHelper.GetText("StatusName.MaxLevel"));
            }
                    return this._TrySetLabel(view, StringHelper.GetText("Format.CurMax", new object[] {
                        memoryHaveCnt1,
                        this._maxMemory
                    }));
                // The label shows owned memory items against the join requirement for the base
                // star.
                case "JoinCurMax":
                    int memoryHaveCnt2 = 0;
                    ModelManager.Instance.UserModel.TryGetItemCount(this.MemoryID, out memoryHaveCnt2);
                    int joinRequireCount = 0;
                    TableManager.Instance.MemoryRequireTable.TryGetJoinRequire(this.BaseStar, out joinRequireCount);
                    return this._TrySetLabel(view, StringHelper.GetText("Format.CurMax", new object[] {
                        memoryHaveCnt2,
                        joinRequireCount
                    }));
                // A zero requirement shows an empty bar instead of dividing by zero; otherwise it
                // shows owned over required, for example 10 of 40 gives 0.25.
                case "JoinProgress":
                    UIProgressBar joinProgress;
                    if (!this._TryGetUIContainer<UIProgressBar>(view, out joinProgress))
                    {
                        return false;
                    }
                    int memoryHaveCnt3 = 0;
                    ModelManager.Instance.UserModel.TryGetItemCount(this.MemoryID, out memoryHaveCnt3);
                    int joinRequireCount2 = 0;
                    TableManager.Instance.MemoryRequireTable.TryGetJoinRequire(this.BaseStar, out joinRequireCount2);
                    if (joinRequireCount2 == 0)
                    {
                        joinProgress.value = 0.0f;
                    }
                    else
                    {
                        joinProgress.value = (float) memoryHaveCnt3 / (float) joinRequireCount2;
                    }
                    return true;
                // Both names show or hide the whole view object according to CheckDoJoinable.
                case "Joinable":
                case "JoinButton":
                    view.gameObject.SetActive(this.CheckDoJoinable());
                    return true;
                // CheckOnIndicator also refreshes the gear slot states as a side effect.
                case "Indicator":
                    view.gameObject.SetActive(this.CheckOnIndicator());
                    return true;
                case "StarIndicator":
                    view.gameObject.SetActive(this.EnableStarUp);
                    return true;
                case "RankIndicator":
                    view.gameObject.SetActive(this.EnableRankUp);
                    return true;
                case "IconOutline":
                    UISprite outline;
                    if (!base._TryGetUIWidget<UISprite>(view, out outline))
                    {
                        return false;
                    }
                    // Tints the outline with the color the config gives for the current rank.
                    Color outlineColor = StaticSingleton<AppConfig>.Instance.RankColor(this._curRank);
                    outline.color = outlineColor;
                    return true;
                // The config picks the outline and background images from the current rank.
                case "Outline":
            string name = StaticSingleton<AppConfig>.Instance.GetCharOutlinePath(this.CurRank);
            return this       ._TrySet2DSprite(view, name);
                case "OutlineBg":
            string bName = StaticSingleton<AppConfig>.Instance.GetCharBackGround(this.CurRank);
            return this. _TrySet2DSprite(view, bName);
                // Hands the star count to the base grid helper.
                case "StarGrid":
                    return this._TrySetGridCell(view, this.CurStar);
                // Loads the Spine skeleton from the exterior's path; a missing SkeletonAnimation
                // component or a failed load returns false before anything on the view changes.
                case "Body":
                    string bodyPath = this._exteriorProto.SpineFilePath;
                    SkeletonAnimation skeletonAnimation = view.GetComponent<SkeletonAnimation>();
                    if (skeletonAnimation == null)
                    {
                        return false;
                    }
                    SkeletonDataAsset bodyAsset;
                    if (!BehaviourSingleton<ResourceManager>.Instance.TryLoadSpineAsset(bodyPath, out bodyAsset))
                    {
                        return false;
                    }
                    // The asset must be assigned before Reset, which rebuilds the skeleton and its
                    // animation state from it. The looping waiting animation is set on track 0
                    // after Reset so that it lands on the new state.
                    skeletonAnimation.timeScale = StaticSingleton<AppConfig>.Instance.DefaultSpineTimeScale;
                    skeletonAnimation.skeletonDataAsset = bodyAsset;
                    skeletonAnimation.Reset();
                    skeletonAnimation.state.SetAnimation(0, this._exteriorProto.WaitingAnimationName, true);
                    view.transform.localScale = this._exteriorProto.BodyScale;
                    return true;
                // The main and extension values get the same rate, and the attribute reports true
                // even if no gauge is found.
                case "ExpGauge":
                    MRDoubleProgressBar expGauge;
                    if (this._TryGetUIContainer<MRDoubleProgressBar>(view, out expGauge))
                    {
                        expGauge.value = this.ExpRate;
                        expGauge.ExtensionValue = this.ExpRate;
                    }
                    return true;
                case "ExpPercent":
                    UILabel expPercentLabel;
                    if (base._TryGetUIWidget<UILabel>(view, out expPercentLabel))
                    {
                        expPercentLabel.text = StringHelper.GetText("Format.Percent", new object[] {
                            this.ExpPercent,
                        });
                    }
                    return true;
                case "ExpProgress":
                    UIProgressBar expProgress;
                    if (!this._TryGetUIContainer<UIProgressBar>(view, out expProgress))
                    {
                        return false;
                    }
                    expProgress.value = this.ExpRate;
                    return true;
                // Builds a text key from the capitalized role enum name, prefixed with
                // "CharacterRole.".
                case "Role":
                    string convertRoleType = StringHelper.CapitalizeWord(this.Role.ToString());
                    return base._TrySetLabel(view, StringHelper.GetText("CharacterRole." + convertRoleType));
                // These names are claimed here without changing the view, so the base class never
                // handles them.
                case "RemainHP":
                case "SpGauge1":
                case "SpGauge2":
                    return true;
            }
            return base._TrySyncUIView(attrName, view);
        }

        /// <summary>
        /// Reads this character's entry in the user's parallel expedition and fills only available
        /// and remainHPRate; the skill charge rates stay 0. The HP rate divides remaining HP by the
        /// MaxHealthPoint stat, for example 450 of 600 gives 0.75, and available means remaining HP
        /// above 0. With no entry it returns false, leaving all outputs at their defaults.
        /// </summary>
        public bool TryGetParallelExpeditionStat(out float remainHPRate, out float skillCharge1Rate, out float skillCharge2Rate, out bool available)
        {
            ParallelExpeditionModel parallelExpedition = ModelManager.Instance.UserModel.ParallelExpeditionModel;
            available = false;
            remainHPRate = 0.0f;
            skillCharge1Rate = 0.0f;
            skillCharge2Rate = 0.0f;
            ParallelExpeditionChar parallelChar;
            if (parallelExpedition.TryGetOwnCharacterInfo(this.CharID, out parallelChar))
            {
                available = parallelChar.RemainHp > 0.0f;
                remainHPRate = parallelChar.RemainHp / this.GetCharacterStatValue("MaxHealthPoint");
                return true;
            }
            return false;
        }
    }
}
