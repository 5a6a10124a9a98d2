/*
 * Models one quest mapped from a document and renders it into UI views. BindQuestProto attaches
 * the table definition that QuestID, LoadPopup, SortNum and the icon read, so the lookup must
 * succeed before those are used. TryPrepare flattens the top-level money, cash and exp amounts and
 * the "rewards" dictionary into one Rewards list. _TrySyncUIView then switches on an attribute
 * name to fill labels, a progress bar and button visibility, and passes any other name to the base
 * class.
 */
using System;
using System.Collections.Generic;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ObjectMapper;
using UnityEngine;

namespace Telreto.ProjectD.Framework.Models
{
    [Mappable]
    public class QuestModel : Document
    {
        [MappingField("kind", MappingFieldOption.Required)]
        private string _kind;
        public string Kind
        {
            get { return _kind; }
        }

        [MappingField("type", MappingFieldOption.Required)]
        private string _type;
        public string Type
        {
            get { return _type; }
        }

        /// <summary>
        /// Both type values are used only as arguments when formatting the quest type text.
        /// </summary>
        [MappingField("type_value1", MappingFieldOption.Optional)]
        private int _typeValue1;

        [MappingField("type_value2", MappingFieldOption.Optional)]
        private int _typeValue2;

        [MappingField("progress", MappingFieldOption.Required)]
        private int _progress;

        [MappingField("max_progress", MappingFieldOption.Required)]
        private int _maxProgress;

        public bool IsCompleted
        {
            get
            {
                // A quest with no positive target is never complete: 5 of 5 is complete, 3 of 5 is
                // not, and 0 of 0 is not.
                if (_maxProgress <= 0)
                {
                    return false;
                }

                return (_progress >= _maxProgress);
            }
        }


        [MappingField("reward_money", MappingFieldOption.Optional)]
        private int _rewardMoney;

        [MappingField("reward_cash", MappingFieldOption.Optional)]
        private int _rewardCash;

        [MappingField("reward_adven_exp", MappingFieldOption.Optional)]
        private int _rewardAdvenExp;

        /// <summary>
        /// Raw mapped reward entries keyed by item ID; TryPrepare copies them into _rewards, which
        /// is what Rewards and RewardCount expose.
        /// </summary>
        [MappingField("rewards", MappingFieldOption.Optional)]
        private Dictionary<string, Reward> _rowRewards = new Dictionary<string, Reward>();

        /// <summary>
        /// Stays empty until TryPrepare runs, so RewardCount is 0 before then.
        /// </summary>
        private List<Reward> _rewards = new List<Reward>();
        public int RewardCount
        {
            get { return _rewards.Count; } 
        }

        public List<Reward> Rewards
        {
            get { return _rewards; }
        }

        [Mappable]
        public class Reward
        {
            [MappingField("count", MappingFieldOption.Required)]
            public int Count;

            [MappingField("type", MappingFieldOption.Required)]
            public string Type = string.Empty;

            public string ID = string.Empty;

            /// <summary>
            /// Groups the type strings for display: money and cash are possessions, adven_exp is
            /// experience, and every other type is an item.
            /// </summary>
            public string RewardType
            {
                get
                {
                    if (Type == "money" || Type == "cash")
                    {
                        return "Possession";
                    }
                    else if (Type == "adven_exp")
                    {
                        return "Exp";
                    }
                    else
                    {
                        return "Item";
                    }
                }
            }

            public bool IsUseSprite2D
            {
                // Only item rewards use a 2D sprite; the three currency-like types return false.
                get
                {
                    if (Type == "money" || Type == "cash" || Type == "adven_exp")
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }

            public bool IsExpReward
            {
                get
                {
                    if (Type == "adven_exp")
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            public string IconFileName
            {
                get
                {
                    // Money and cash use fixed icon names. Every other type, including adven_exp,
                    // returns ID, which for dictionary rewards is the item key set in TryPrepare.
                    if (Type == "money")
                    {
                        return "common_goods_silvercoin";
                    }
                    else if (Type == "cash")
                    {
                        return "common_goods_gem";
                    }
                    else
                    {
                        return ID;
                    }
                }
            }
        }

        private QuestProto _proto;
        public string QuestID
        {
            get { return _proto.QuestID; }
        }

        public string LoadPopup
        {
            get { return _proto.LoadPopup; }
        }

        public int SortNum
        {
            get { return _proto.SortNum; }
        }

        public void BindQuestProto(string questID)
        {
            TableManager tableManager = TableManager.Instance;
            QuestTable questTable = tableManager.QuestTable;
            // Looks up the definition by quest ID; the properties above and the Icon and TypeText
            // views read _proto, so they depend on this lookup having found an entry.
            if (!questTable.TryGetQuestProto(questID, out _proto))
            {
                return;
            }
        }

        /// <summary>
        /// Adds the top-level amounts first, in the order money, cash, exp, and each one only when
        /// it is positive; zero or negative amounts add nothing. It appends without clearing
        /// _rewards, so each call adds the entries again.
        /// </summary>
        public void TryPrepare()
        {
            // 최상위에 있는 재화 타입 보상
            if (_rewardMoney > 0)
            {
                var reward = new Reward();
                reward.Type = "money";
                reward.Count = _rewardMoney;
                _rewards.Add(reward);
            }

            if (_rewardCash > 0)
            {
                var reward = new Reward();
                reward.Type = "cash";
                reward.Count = _rewardCash;
                _rewards.Add(reward);
            }

            if (_rewardAdvenExp > 0)
            {
                var reward = new Reward();
                reward.Type = "adven_exp";
                reward.Count = _rewardAdvenExp;
                _rewards.Add(reward);
            }

            // rewards 항목에서 추가되는 보상
            if (_rowRewards.Count > 0)
            {
                foreach (var rowReward in _rowRewards)
                {
                    var reward1 = rowReward.Value;

                    // Builds a new Reward instead of reusing the mapped one, and takes the
                    // dictionary key as its ID, because ID is not a mapped field.
                    var reward = new Reward();
                    reward.ID = rowReward.Key;
                    reward.Type = reward1.Type;
                    reward.Count = reward1.Count;

                    _rewards.Add(reward);
                }
            }
        }

        protected override bool _TrySyncUIView(string attrName, UIView view)
        {
            switch (attrName)
            {
                case "Icon":
                    return _TrySet2DSprite(view, _proto.IconFilePath);

                case "TypeText":
                    TextTable textTable = TableManager.Instance.TextTable;

                    string text;
                    // Falls back to the quest ID as the label when the text table has no type text
                    // for these values.
                    if (!textTable.TryQuestTypeText(Type, _typeValue1, _typeValue2, _maxProgress, out text))
                    {
                        return _TrySetLabel(view, $"{_proto.QuestID}");
                    }
                    
                    return _TrySetLabel(view, text);

                case "Progress":
                    UIProgressBar progressUI;
                    // Returns false when the view holds no UIProgressBar, leaving the view
                    // untouched.
                    if (!_TryGetUIContainer(view, out progressUI))
                    {
                        return false;
                    }
                    
                    // A zero or negative maximum shows an empty bar instead of dividing by zero;
                    // otherwise 3 of 4 gives 0.75.
                    if (_maxProgress <= 0)
                    {
                        progressUI.value = 0;
                    }
                    else
                    {
                        progressUI.value = (float)_progress / _maxProgress;
                    }
                    return true;
                
                case "ProgressText":
                    // Shows the raw counts, for example "3 / 4", without clamping progress to the
                    // maximum.
                    string progressText = $"{_progress} / {_maxProgress}";
                    return _TrySetLabel(view, progressText);

                case "MoveBtn":
                    // The move button shows only for daily quests still in progress; completed
                    // daily quests and every other kind hide it.
                    if (Kind == "daily")
                    {
                        if (IsCompleted)
                        {
                            view.gameObject.SetActive(false);
                        }
                        else
                        {
                            view.gameObject.SetActive(true);
                        }
                    }
                    else
                    {
                        view.gameObject.SetActive(false);
                    }
                    return true;

                case "CompleteBtn":
                    // The complete button and the complete mark both follow IsCompleted.
                    if (IsCompleted)
                    {
                        view.gameObject.SetActive(true);
                    }
                    else
                    {
                        view.gameObject.SetActive(false);
                    }
                    return true;
                
                case "CompleteMark":
                    view.gameObject.SetActive(IsCompleted);
                    return true;
                
                case "RewardTitle":
                    string rewardTitle = string.Empty;
                    // Each known kind looks up its title text and falls back to showing the key
                    // itself; any other kind leaves the title empty.
                    if (Kind == "daily")
                    {
                        if (!TableManager.Instance.TextTable.TryGetText("QuestRewardPopup.DailyTitle", out rewardTitle))
                        {
                            rewardTitle = "QuestRewardPopup.DailyTitle";
                        }
                        
                    }
                    else if (Kind == "continue")
                    {
                        if (!TableManager.Instance.TextTable.TryGetText("QuestRewardPopup.ContinueTitle", out rewardTitle))
                        {
                            rewardTitle = "QuestRewardPopup.ContinueTitle";
                        }
                    }
                    else if (Kind == "special")
                    {
                        if (!TableManager.Instance.TextTable.TryGetText("QuestRewardPopup.SpecialTitle", out rewardTitle))
                        {
                            rewardTitle = "QuestRewardPopup.SpecialTitle";
                        }
                    }
                    return _TrySetLabel(view, rewardTitle);
            }
            return base._TrySyncUIView(attrName, view);
        }
    }
}
