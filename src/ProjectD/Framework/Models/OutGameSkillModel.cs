/*
 * Holds one action skill slot of a character, mapped from data (price, enabled flag, levels, slot
 * number, type and raw stat values), and renders it for the UI. TryPrepare, called by the owning
 * character with the skill's dictionary key, binds the action skill proto and then its text
 * record. Until then, ID-, element- and text-based members fall back to empty values, Normal or
 * placeholder text. _TrySyncUIView maps attribute names to labels and sprites, and the stat text
 * fills a text template with the mapped stat values.
 */
using System;
using System.Collections.Generic;

using Telreto.ObjectMapper;
using Telreto.ProjectD.Content.Tables;
using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Types;

namespace Telreto.ProjectD.Framework.Models
{
    [Mappable()]
    public class OutGameSkillModel : Document
    {
        [MappingField("price", MappingFieldOption.Required)]
        private int _price;

        [MappingField("enabled", MappingFieldOption.Required)]
        private bool _enabled;

        [MappingField("lv", MappingFieldOption.Required)]
        private int _level;

        [MappingField("max_lv", MappingFieldOption.Required)]
        private int _maxLevel;

        [MappingField("limit_lv", MappingFieldOption.Required)]
        private int _limitLevel;

        /// <summary>
        /// -1 until mapped; used as the key for the rank that unlocks this slot.
        /// </summary>
        [MappingField("slot_num", MappingFieldOption.Required)]
        private int _slotNum = -1;

        [MappingField("type", MappingFieldOption.Required)]
        private ActionSkillType _actionSkillType = ActionSkillType.NONE;

        /// <summary>
        /// Raw stat values by name; a value may be a number or an array or list of numbers, which
        /// _GetStatText reduces to one float.
        /// </summary>
        [MappingField("stat", MappingFieldOption.Required)]
        private Dictionary<string, object> _skillStat = new Dictionary<string, object>();

        private ActionSkillProto _actionSkillProto;
        private SkillTextProto _skillTextProto;

        public OutGameSkillModel()
        {
        }

        public string ActionSkillID
        {
            get
            {
                if (this._actionSkillProto == null)
                {
                    return string.Empty;
                }
                return this._actionSkillProto.ActionSkillID;
            }
        }

        public int Price
        {
            get
            {
                return this._price;
            }
        }

        public bool Enabled
        {
            get
            {
                return this._enabled;
            }
        }

        public int Level
        {
            get
            {
                return this._level;
            }
        }

        /// <summary>
        /// Limit and max levels are separate caps; both tests use at-or-above, so a level past the
        /// cap still counts.
        /// </summary>
        public bool IsLimitedLevel
        {
            get
            {
                return this._level >= this._limitLevel;
            }
        }

        public bool IsMaxLevel
        {
            get
            {
                return this._level >= this._maxLevel;
            }
        }

        public int SlotNum
        {
            get
            {
                return this._slotNum;
            }
        }

        public ActionSkillType ActionSkillType
        {
            get
            {
                return this._actionSkillType;
            }
        }

        public ElementalType ElementalType
        {
            get
            {
                if (this._actionSkillProto == null)
                {
                    return ElementalType.Normal;
                }
                return this._actionSkillProto.ElementalType;
            }
        }

        /// <summary>
        /// Falls back to the action skill ID, which is itself empty before the proto is bound.
        /// </summary>
        public string SkillName
        {
            get
            {
                if (this._skillTextProto == null)
                {
                    return this.ActionSkillID;
                }
                return this._skillTextProto.SkillName;
            }
        }

        /// <summary>
        /// Fills the ability template from the text record with each stat value. Numbers convert
        /// directly, arrays and List&lt;object&gt; are summed over elements that parse as floats,
        /// and any other value counts as 0. For key dmg with value 0.25, "{%dmg%}" becomes "25" and
        /// "{dmg}" becomes "0.25"; an array [1, 2] gives 3. Without a text record the result is
        /// empty.
        /// </summary>
        private string _GetStatText()
        {
            if (this._skillTextProto == null)
            {
                return string.Empty;
            }
            string output = this._skillTextProto.Ability;
            foreach (var item in this._skillStat)
            {
                object value = item.Value;
                float convertValue = 0.0f;
                if (value is float || value is double || value is int || value is long)
                {
                    convertValue = Convert.ToSingle(value);
                }
                else if (value is Array || value is List<object>)
                {
                    // Both arrays and List<object> are enumerable, so either gets through this cast.
                    System.Collections.IEnumerable convertArray = value as System.Collections.IEnumerable;
                    foreach (object piece in convertArray)
                    {
                        float temp = 0;
                        if (float.TryParse(piece.ToString(), out temp))
                        {
                            convertValue += temp;
                        }
                    }
                }
                // The doubled braces in the format string are literal braces, so this builds
                // "{%key%}".
                string statKey_p = string.Format("{{%{0}%}}", item.Key);
                if (output.Contains(statKey_p))
                {
                    float statP = Convert.ToSingle(convertValue);
                    statP *= 100f;
                    output = output.Replace(statKey_p, statP.ToString());
                }
                string statKey = string.Format("{{{0}}}", item.Key);
                output = output.Replace(statKey, convertValue.ToString());
            }
            return output;
        }

        /// <summary>
        /// Compares this skill with its state before a rank-up. Different skill IDs return false
        /// with isUnlocked false; otherwise the result is true, with isUnlocked set only when the
        /// skill went from disabled to enabled.
        /// </summary>
        public bool TryCheckRankUpUnlock(OutGameSkillModel beforeModel, out bool isUnlocked)
        {
            isUnlocked = false;
            if (this.ActionSkillID != beforeModel.ActionSkillID)
            {
                return false;
            }
            if (!beforeModel.Enabled && this.Enabled)
            {
                isUnlocked = true;
            }
            return true;
        }

        /// <summary>
        /// Binds the proto from the action skill table, then the text record by the proto's ID. A
        /// missing text record returns false but leaves the proto bound, so icon and element still
        /// work.
        /// </summary>
        public bool TryPrepare(string actionSkillID)
        {
            if (!StaticSingleton<ActionSkillTable>.Instance.TryGetActionSkillProto(actionSkillID, out this._actionSkillProto))
            {
                return false;
            }
            SkillTextProto textProto;
            TextTable textTable = TableManager.Instance.TextTable;
            if (!textTable.TryGetSkillText(this.ActionSkillID, out textProto))
            {
                return false;
            }
            this._skillTextProto = textProto;
            return true;
        }

        protected override bool _TrySyncUIView(string attrName, UIView view)
        {
            switch (attrName)
            {
                case "Icon":
                    if (this._actionSkillProto == null)
                    {
                        return false;
                    }
                    string skillIconPath = StaticSingleton<AppConfig>.Instance.GetSkillIconPath(this._actionSkillProto.IconFileName);
                    return base._TrySet2DSprite(view, skillIconPath);
                case "Name":
                    return base._TrySetLabel(view, this.SkillName);
                case "Level":
                    return base._TrySetLabel(view, StringHelper.GetText("Format.Level", new object[] {
                        this.Level
                    }));
                case "NameAndLevel":
                    return base._TrySetLabel(view, string.Format("{0}, {1}", this.SkillName, StringHelper.GetText("Format.Level", new object[] {
                        this.Level
                    })));
                case "Price":
                    return base._TrySetLabel(view, this.Price.ToString());
                // Enabled skills show nothing. Locked ones show the rank that unlocks their slot,
                // looked up by SlotNum and shown as an alias name such as the text for
                // "Rank.AliasName_3"; a failed lookup returns false.
                case "UnlockCondition":
                    if (this.Enabled)
                    {
                        return base._TrySetLabel(view, string.Empty);
                    }
                    SkillUnlockTable unlockTable = TableManager.Instance.SkillUnlockTable;
                    int unlockLevel = -1;
                    if (!unlockTable.TryGetSkillUnlockRank(this.SlotNum, out unlockLevel))
                    {
                        return false;
                    }
                    string rankAliasName = StringHelper.GetText("Rank.AliasName_" + unlockLevel);
                    return base._TrySetLabel(view, StringHelper.GetText("CharacterInfo.SkillUnlock", new object[] {
                        rankAliasName
                    }));
                // Without a text record the label shows a placeholder with the action skill ID
                // filled in.
                case "Desc":
                    if (this._skillTextProto == null)
                    {
                        return base._TrySetLabel(view, "SKILL_DESC_NOT_EXIST\nACTION_ID:{0}", new object[] {
                            this.ActionSkillID
                        });
                    }
                    return base._TrySetLabel(view, this._skillTextProto.Description);
                case "Stat":
                    return base._TrySetLabel(view, this   ._GetStatText());
                case "Growth":
                    if (this._skillTextProto == null)
                    {
                        return base._TrySetLabel(view, "SKILL_ADD_STATS_NOT_EXIST\nACTION_ID:{0}", new object[] {
                            this.ActionSkillID
                        });
                    }
                    return base._TrySetLabel(view, this._skillTextProto.Growth);
                // Wraps the localized element name in the element's color prefix and "[-]", which
                // closes the color markup in the label.
                case "Element":
                    string elementColor = StaticSingleton<AppConfig>.Instance.GetElementColor(this.ElementalType);
                                        string elementString = string.Format("{0}{1}[-]", elementColor, StringHelper.GetText("SkillElemental." + this.ElementalType));
                    return base._TrySetLabel(view, elementString);
                default:
                    return base._TrySyncUIView(attrName, view);
            }
        }
    }
}
