/*
 * Tracks a runner's level, experience and per-stat growth during one run, and drives the level,
 * experience and stat gauge views from that state. AddExpDelta only raises a target (_nextExp).
 * UpdateTime then moves the shown experience (_curExp) toward that target frame by frame, and
 * spends a level requirement each time it crosses one. Each level gained takes the next entry from
 * a shuffled queue of stat increments. The reset methods rebuild that queue so that the increments
 * fill each stat up to its scale. Stat gauges are animated the same way: _prevStatExpDict trails
 * _curStatExpDict, and the gauges draw the trailing value.
 */
using System;
using System.Collections.Generic;
using fastJSON;
using UnityEngine;

using ReqExpList = System.Collections.Generic.List<float>;

using RunnerStatType = Telreto.ProjectD.Content.Types.RunnerStatType;
using PurchaseItemType = Telreto.ProjectD.Content.Types.PurchaseItemType;
using Interfaces = Telreto.ProjectD.Content.Interfaces;

namespace Telreto.ProjectD.Content.Models
{
    /// <summary>
    /// Experience moves through three fields. _nextExp is the target, _curExp is the animated
    /// value, and _deltaExp is the gap between them when the last amount was added, which sets the
    /// animation speed.
    /// </summary>
    public class RunGameExpModel : Document, Interfaces.IGameExpBinding
    {
        /// <summary>
        /// Smallest share of stat growth that one planned level-up gives, when enough growth
        /// remains to cover it.
        /// </summary>
        const float MIN_STAT_EXP = 0.1f;

        int _curLevel;
        float _curExp;
        float _nextExp;
        float _deltaExp;
        /// <summary>
        /// Enum values cached once. Every reset and every UpdateTime pass walks this array, so all
        /// of the dictionaries hold one key per stat type.
        /// </summary>
        Array _cachedEnumArr;

        /// <summary>
        /// Target stat values, kept in 0..1 by _AddStatExpDelta. _prevStatExpDict holds the value
        /// the gauges show while it catches up, and _statExpScaleDict holds each stat's ceiling, 1
        /// by default.
        /// </summary>
        Dictionary<RunnerStatType, float> _curStatExpDict = new Dictionary<RunnerStatType, float>();
        Dictionary<RunnerStatType, float> _prevStatExpDict = new Dictionary<RunnerStatType, float>();
        Dictionary<RunnerStatType, float> _statExpScaleDict = new Dictionary<RunnerStatType, float>();
        /// <summary>
        /// One entry per planned stat increment, dequeued in order as levels are gained. Increments
        /// of zero are never queued, so the queue can run out before the last level.
        /// </summary>
        Queue<KeyValuePair<RunnerStatType, float>> _statUpPlans = new Queue<KeyValuePair<RunnerStatType, float>>();

        /// <summary>
        /// Experience needed to finish the level at each index. The count (20) is also the level
        /// cap and the number of stat increments shared out by _PrepareStatUpPlan.
        /// </summary>
        ReqExpList _reqExpList = new ReqExpList()
        {
            3f, 4f, 5f, 6f, 7f, 8f, 9f, 10f, 11f, 12f,
            17f, 19f, 24f, 29f, 34f, 44f, 59f, 79f, 104f, 134f
        };

        public RunGameExpModel()
        {
            // The enum array must be filled before ResetExp, which adds every dictionary key,
            // including the scale entries that the other reset overloads rely on.
            _cachedEnumArr = Enum.GetValues(typeof(RunnerStatType));
            ResetExp((Dictionary<RunnerStatType, float>)null);
        }

        /// <summary>
        /// Requirement for the current level. Past the end of the list it repeats the last entry
        /// (134), and with no list it is 1, so the gauge never divides by zero.
        /// </summary>
        float _CurMaxExp
        {
            get
            {
                if (this._reqExpList == null) return 1f;
                if (this._reqExpList.Count == 0) return 1f;

                if (this._curLevel < this._reqExpList.Count) return this._reqExpList[this._curLevel];
                else return this._reqExpList[this._reqExpList.Count - 1];
            }
        }

        /// <summary>
        /// True once _curLevel has passed every entry, for example at level 20 with the 20-entry
        /// list. With no list it is never true.
        /// </summary>
        public bool IsMaxLevel
        {
            get
            {
                if (this._reqExpList == null) return false;
                if (this._curLevel < this._reqExpList.Count) return false;
                return true;
            }
        }

        /// <summary>
        /// Requirement for a given level, or 0 at max level or past the list. Summing it over
        /// levels that no longer exist therefore adds nothing.
        /// </summary>
        float _GetMaxExp(int level)
        {
            if (this.IsMaxLevel) return 0f;
            if (this._reqExpList == null) return 0f;
            if (this._reqExpList.Count == 0) return 0f;

            if (level >= this._reqExpList.Count) return 0f;
            return this._reqExpList[level];
        }

        /// <summary>
        /// Adds exactly the requirements of the next deltaLevel levels, counted from the current
        /// level. For example, at level 0 with deltaLevel 2 it adds 3 + 4 = 7. Like any other gain,
        /// the levels then appear through UpdateTime.
        /// </summary>
        public void _LevelUp(int deltaLevel)
        {
            float delta = 0f;
            for (int i = 0; i < deltaLevel; i++) delta += this._GetMaxExp(this._curLevel + i);
            bool tmp1;
            int tmp2;
            this.AddExpDelta(delta, out tmp1, out tmp2);
        }

        public float GetStatValue(RunnerStatType statType)
        {
            if (this._curStatExpDict.ContainsKey(statType)) return this._curStatExpDict[statType];
            return 0f;
        }

        /// <summary>
        /// Full restart for a run with purchased items. StartingStat gives that stat a head start
        /// of 0.5, and MaxStat raises its ceiling to 1.5. The plan then fills only the rest: with
        /// both items, 1.5 - 0.5 = 1.0 is shared over the levels.
        /// </summary>
        public void ResetExpItem(Dictionary<RunnerStatType, List<PurchaseItemType>> items)
        {
            this._curLevel = 0;
            this._curExp = 0f;
            this._nextExp = 0f;

            this._prevStatExpDict.Clear();
            this._curStatExpDict.Clear();
            this._statExpScaleDict.Clear();

            foreach (RunnerStatType e in this._cachedEnumArr)
            {
                this._prevStatExpDict.Add(e, 0f);
                this._curStatExpDict.Add(e, 0f);
                this._statExpScaleDict.Add(e, 1f);
            }

            if (items != null)
            {
                foreach(var pair in items)
                {
                    if (pair.Value.Contains(PurchaseItemType.StartingStat)) this._curStatExpDict[pair.Key] = 0.5f;
                    if (pair.Value.Contains(PurchaseItemType.MaxStat)) this._statExpScaleDict[pair.Key] = 1.5f;
                }
            }

            // The plan must be built after the starting values and scales are set, because it
            // distributes only scale minus current value.
            this._PrepareStatUpPlan();

            this.TrySyncAttrUIViews("LevelMax");
            this.TrySyncAttrUIViews("LevelNum");
            this.TrySyncAttrUIViews("ExpGauge");
            this.TrySyncAttrUIViews("ExpRatioText");
            this.TrySyncAttrUIViews("AttackStatGauge");
            this.TrySyncAttrUIViews("SkillStatGauge");
            this.TrySyncAttrUIViews("LineStatGauge");
            this.TrySyncAttrUIViews("LuckStatGauge");
        }

        /// <summary>
        /// Unlike ResetExpItem, this keeps _statExpScaleDict as it is, so earlier MaxStat ceilings
        /// still apply. The listed stats start at initValue, and the plan then covers only their
        /// remaining room.
        /// </summary>
        public void ResetExp(List<RunnerStatType> stats, float initValue)
        {
            this._curLevel = 0;
            this._curExp = 0f;
            this._nextExp = 0f;

            this._prevStatExpDict.Clear();
            this._curStatExpDict.Clear();

            foreach (RunnerStatType e in this._cachedEnumArr)
            {
                this._prevStatExpDict.Add(e, 0f);
                this._curStatExpDict.Add(e, 0f);
            }

            if(stats != null)
            {
                foreach (RunnerStatType e in stats)
                {
                    this._prevStatExpDict[e] = 0f;
                    this._curStatExpDict[e] = initValue;
                }
            }

            this._PrepareStatUpPlan();

            this.TrySyncAttrUIViews("LevelMax");
            this.TrySyncAttrUIViews("LevelNum");
            this.TrySyncAttrUIViews("ExpGauge");
            this.TrySyncAttrUIViews("ExpRatioText");
            this.TrySyncAttrUIViews("AttackStatGauge");
            this.TrySyncAttrUIViews("SkillStatGauge");
            this.TrySyncAttrUIViews("LineStatGauge");
            this.TrySyncAttrUIViews("LuckStatGauge");
        }

        /// <summary>
        /// Keeps any existing scale entries and only adds missing ones with a scale of 1. Stats
        /// absent from defaultStatExp, or all stats when it is null, start at 0.
        /// </summary>
        public void ResetExp(Dictionary<RunnerStatType, float> defaultStatExp)
        {
            this._curLevel = 0;
            this._curExp = 0f;
            this._nextExp = this._curExp;

            foreach (RunnerStatType e in this._cachedEnumArr)
            {
                if (!this._statExpScaleDict.ContainsKey(e)) this._statExpScaleDict.Add(e, 1f);
                // The trailing assignment runs whether or not the key was just added, so every
                // gauge restarts from 0.
                if (!this._prevStatExpDict.ContainsKey(e)) this._prevStatExpDict.Add(e, 0f); this._prevStatExpDict[e] = 0f;
                if (!this._curStatExpDict.ContainsKey(e)) this._curStatExpDict.Add(e, 0f);
                if (defaultStatExp == null) this._curStatExpDict[e] = 0f;
                else if (defaultStatExp.ContainsKey(e)) this._curStatExpDict[e] = defaultStatExp[e];
                else this._curStatExpDict[e] = 0f;
            }

            this._PrepareStatUpPlan();

            this.TrySyncAttrUIViews("LevelMax");
            this.TrySyncAttrUIViews("LevelNum");
            this.TrySyncAttrUIViews("ExpGauge");
            this.TrySyncAttrUIViews("ExpRatioText");
            this.TrySyncAttrUIViews("AttackStatGauge");
            this.TrySyncAttrUIViews("SkillStatGauge");
            this.TrySyncAttrUIViews("LineStatGauge");
            this.TrySyncAttrUIViews("LuckStatGauge");
        }

        /// <summary>
        /// Splits the level count into per-stat increment counts, with the remainder going to the
        /// first enum values. With 20 levels and 4 stats each stat gets 5 slots; with 3 stats the
        /// first two get 7 and the last gets 6. The pooled increments are shuffled and queued.
        /// </summary>
        void _PrepareStatUpPlan()
        {
            this._statUpPlans.Clear();

            List<KeyValuePair<RunnerStatType, float>> pairs = new List<KeyValuePair<RunnerStatType, float>>();

            int normalStatCount = this._cachedEnumArr.Length;
            int planCount = this._reqExpList.Count;
            int plan = planCount / normalStatCount;
            int rem = planCount % normalStatCount;

            foreach (RunnerStatType type in this._cachedEnumArr)
            {
                int cur = plan;
                if (rem > 0)
                {
                    cur++;
                    rem--;
                }

                float maxValue = this._statExpScaleDict[type];
                // Only the room left under the ceiling is planned, so the planned increments bring
                // a stat up to its scale, not past it.
                if (this._curStatExpDict.ContainsKey(type)) maxValue -= this._curStatExpDict[type];
                List<float> values = this._MakePlanValues(maxValue, cur);
                foreach(float value in values)
                {
                    // Empty slots are dropped, so a stat that is already full adds no entries and
                    // some levels give no stat.
                    if (value <= 0f) continue;
                    pairs.Add(new KeyValuePair<RunnerStatType, float>(type, value));
                }
            }

            RandomHelper.Shuffle(ref pairs);
            foreach(KeyValuePair<RunnerStatType, float> pair in pairs)
            {
                this._statUpPlans.Enqueue(pair);
            }
        }

        /// <summary>
        /// Gives each slot MIN_STAT_EXP in turn. If what remains drops below that minimum, it joins
        /// the current slot, and later slots get 0. For example, 0.25 over 5 slots gives 0.1, then
        /// 0.1 + 0.05, then three zeros.
        /// </summary>
        List<float> _MakePlanValues(float maxValue, int count)
        {
            List<float> result = new List<float>();

            float next = 0f;
            for(int i = 0; i < count; i++)
            {
                if (maxValue > MIN_STAT_EXP)
                {
                    next = MIN_STAT_EXP;
                    maxValue -= MIN_STAT_EXP;
                    if (maxValue < MIN_STAT_EXP)
                    {
                        next += maxValue;
                        maxValue = 0f;
                    }
                }
                else if (maxValue > 0f)
                {
                    next = maxValue;
                    maxValue = 0f;
                }
                else
                {
                    next = 0f;
                }
                
                result.Add(next);
            }

            // Any surplus is handed out round-robin in random amounts between 0 and what is left.
            // The last small piece goes whole, so the slots always add up to the original
            // maxValue.
            int now = 0;
            while(maxValue > 0f)
            {
                if (maxValue > MIN_STAT_EXP)
                {
                    Rangef range = new Rangef(0f, maxValue);
                    next = range.GetRandomValue();
                    result[now] += next;
                    maxValue -= next;
                }
                else if (maxValue > 0f)
                {
                    result[now] += maxValue;
                    maxValue = 0f;
                }

                now++;
                now %= result.Count;
            }

            return result;
        }

        // 현재 경험치를 추가합니다.
        public void AddExpDelta(float expDelta, out bool isLevelUp, out int predictLevel)
        {
            isLevelUp = false;
            predictLevel = this._curLevel;

            if (expDelta < 0f) return;
            if (this.IsMaxLevel) return;
            // Only the target moves here. The level itself changes later in UpdateTime, as the
            // animated value crosses each requirement.
            this._nextExp = Mathf.Max(this._nextExp + expDelta, 0);
            // Measured from the shown value, so a larger pending gap makes the animation faster.
            this._deltaExp = this._nextExp - this._curExp;
            if (this._CurMaxExp <= this._nextExp)
            {
                isLevelUp = true;

                // Predicts the level the target will reach by spending requirements from the
                // current level. For example, at level 0 with _nextExp 8: 8 ≥ 3 leaves 5, and 5 ≥
                // 4 leaves 1, so predictLevel is 2.
                float tmpNextExp = this._nextExp;
                while (predictLevel < this._reqExpList.Count && tmpNextExp >= this._reqExpList[predictLevel])
                {
                    tmpNextExp -= this._reqExpList[predictLevel];
                    predictLevel++;
                }
            }
        }

        /// <summary>
        /// The old value is copied into _prevStatExpDict first, so the gauge animates from it. The
        /// new value is clamped to 0..1.
        /// </summary>
        public void _AddStatExpDelta(RunnerStatType type, float delta)
        {
            if (!this._prevStatExpDict.ContainsKey(type)) return;
            if (!this._curStatExpDict.ContainsKey(type)) return;

            this._prevStatExpDict[type] = this._curStatExpDict[type];
            if (this._curStatExpDict[type] + delta < 0f) this._curStatExpDict[type] = 0f;
            else if(this._curStatExpDict[type] + delta > 1f) this._curStatExpDict[type] = 1f;
            else this._curStatExpDict[type] += delta;
        }

        public void UpdateTime(float deltaTime)
        {
            foreach (RunnerStatType type in this._cachedEnumArr)
            {
                // Gauges only catch up upward, at 1 stat unit per second of deltaTime, and snap to
                // the target on the last step.
                float targetDiff = this._curStatExpDict[type] - this._prevStatExpDict[type];
                if (targetDiff <= 0f) continue;

                float inertiaPos = deltaTime;
                if (targetDiff <= inertiaPos)
                    this._prevStatExpDict[type] = this._curStatExpDict[type];
                else
                    this._prevStatExpDict[type] += inertiaPos;

                this.TrySyncAttrUIViews("AttackStatGauge");
                this.TrySyncAttrUIViews("SkillStatGauge");
                this.TrySyncAttrUIViews("LineStatGauge");
                this.TrySyncAttrUIViews("LuckStatGauge");
            }

            if (this.IsMaxLevel) return;

            const float INERTIA_LOG_WEIGHT = 3f;
            // The speed is proportional to the gap recorded by AddExpDelta, so a gap of any size
            // closes in about a third of a second. Level crossings subtract the same amount from
            // _curExp and _nextExp, so the gap does not change.
            float posLV = deltaTime * this._deltaExp * INERTIA_LOG_WEIGHT;

            if (this._nextExp > this._curExp)
            {
                this._curExp = Mathf.Min(this._curExp + posLV, this._nextExp);
                // At most one level is crossed per call. Any extra levels from a large gain appear
                // on the following frames.
                if (this._curExp >= this._CurMaxExp)
                {
                    // The requirement is subtracted from both values before _curLevel goes up, so
                    // the overflow carries into the next level.
                    this._curExp -= this._CurMaxExp;
                    this._nextExp -= this._CurMaxExp;

                    this._curLevel += 1;

                    if (this._statUpPlans.Count > 0)
                    {
                        var plan = this._statUpPlans.Dequeue();
                        // The gauge starts its animation from the stat's old value, and the
                        // planned increment raises the target directly, without the 0..1 clamp.
                        this._prevStatExpDict[plan.Key] = this._curStatExpDict[plan.Key];
                        this._curStatExpDict[plan.Key] += plan.Value;
                    }

                    this.TrySyncAttrUIViews("LevelMax");
                    this.TrySyncAttrUIViews("LevelNum");
                }
                this.TrySyncAttrUIViews("ExpGauge");
                this.TrySyncAttrUIViews("ExpRatioText");
            }
            else if (this._curExp > this._nextExp)
            {
                this._curExp = this._nextExp;
                this.TrySyncAttrUIViews("ExpGauge");
                this.TrySyncAttrUIViews("ExpRatioText");
            }
        }
        
        /// <summary>
        /// Maps each attribute name passed to TrySyncAttrUIViews to a view update. Names not
        /// handled here go to the base class.
        /// </summary>
        protected override bool _TrySyncUIView(string attrName, UIView view)
        {
            switch (attrName)
            {
                case "ExpGauge":
                    if (this.IsMaxLevel) return _TrySetProgressBar(view, 1f);
                    else return _TrySetProgressBar(view, this._curExp / this._CurMaxExp);

                case "ExpRatioText":
                    {
                        if (this.IsMaxLevel) view.gameObject.SetActive(false);
                        else
                        {
                            // Progress in whole tenths. For example, 2.1 of 3 gives 0.7 × 10 = 7.
                            int text = (int)((this._curExp / this._CurMaxExp) * 10f);
                            _TrySetImageLabel(view, text);
                        }

                        return true;
                    }

                case "LevelNum":
                    if (this.IsMaxLevel) { view.gameObject.SetActive(false); return true; }
                    // The level is shown 1-based. An image label is tried first and a text label
                    // second, and it returns false only when neither kind fits the view.
                    if (!_TrySetImageLabel(view, this._curLevel + 1))
                    {
                        if (!_TrySetLabel(view, string.Format("{0}", this._curLevel + 1)))
                            return false;
                    }
                    return true;

                case "LevelMax":
                    view.gameObject.SetActive(this.IsMaxLevel);
                    return true;

                case "AttackStatName":
                    return _TrySetLabel(view, StringHelper.GetText("StatName.Attack"));

                case "SkillStatName":
                    return _TrySetLabel(view, StringHelper.GetText("StatName.Skill"));

                case "LineStatName":
                    return _TrySetLabel(view, StringHelper.GetText("StatName.Line"));

                case "LuckStatName":
                    return _TrySetLabel(view, StringHelper.GetText("StatName.Luck"));

                case "LuckStatGauge":
                    // Stat gauges draw the trailing value against the stat's ceiling, so a stat at
                    // 1.5 of 1.5 shows as full.
                    if (this._prevStatExpDict.ContainsKey(RunnerStatType.LUCK))
                        return _TrySetProgressBar(view, this._prevStatExpDict[RunnerStatType.LUCK] / this._statExpScaleDict[RunnerStatType.LUCK]);
                    return _TrySetProgressBar(view, 0f);

                case "SkillStatGauge":
                    if (this._prevStatExpDict.ContainsKey(RunnerStatType.SKILL))
                        return _TrySetProgressBar(view, this._prevStatExpDict[RunnerStatType.SKILL] / this._statExpScaleDict[RunnerStatType.SKILL]);
                    return _TrySetProgressBar(view, 0f);

                case "AttackStatGauge":
                    if (this._prevStatExpDict.ContainsKey(RunnerStatType.ATTACK))
                        return _TrySetProgressBar(view, this._prevStatExpDict[RunnerStatType.ATTACK] / this._statExpScaleDict[RunnerStatType.ATTACK]);
                    return _TrySetProgressBar(view, 0f);

                case "LineStatGauge":
                    if (this._prevStatExpDict.ContainsKey(RunnerStatType.LINE))
                        return _TrySetProgressBar(view, this._prevStatExpDict[RunnerStatType.LINE] / this._statExpScaleDict[RunnerStatType.LINE]);
                    return _TrySetProgressBar(view, 0f);
            }

            return base._TrySyncUIView(attrName, view);
        }
    }
}
