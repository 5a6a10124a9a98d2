/*
 * Holds one runner's combat state for a run: three gauges (attack, lane change, skill) that refill
 * over time, invincibility time, a barrier count, damage values and a shuffled pool of lucky
 * draws. Values come from a RunnerProto at construction and can be replaced later through the
 * Set*Stat methods. Each frame the caller passes elapsed time to UpdateTime, which advances every
 * gauge and pushes it to bound UI views by attribute name. Actions call the Try* methods, which
 * check readiness and spend charge. Views are drawn only for the runner flagged as first, so the
 * flag passed to UpdateTime decides whose gauges appear.
 */
using UnityEngine;
using Telreto.ProjectD.Content.Protos;

namespace Telreto.ProjectD.Content.Models
{
    public class RunnerModel : Document
    {
        /// <summary>
        /// Size of the lucky pool; a probability becomes a count of lucky entries out of this many,
        /// so its precision is 1/10000.
        /// </summary>
        const int MAX_LUCKY_BOX = 10000;

        bool _isFirstRunner;
        /// <summary>
        /// Counted down in UpdateTime; the runner is invincible while this stays above zero.
        /// </summary>
        float _curInvincibleRemainTime;
        /// <summary>
        /// Attack gauge: _curAttackCoolTime is the charge left and is full at _maxAttackCoolTime.
        /// Each attack spends _coolPerAttack, and draining the charge to zero sets
        /// _isOverheatAttack until the gauge refills completely.
        /// </summary>
        float _maxAttackCoolTime;
        float _curAttackCoolTime;
        bool _isOverheatAttack;
        float _coolPerAttack;

        /// <summary>
        /// _attackCoolDelay is the wait after an attack before normal refill starts;
        /// _minAttackDelay is the shortest gap allowed between two attacks.
        /// </summary>
        float _attackCoolDelay;
        float _minAttackDelay;

        /// <summary>
        /// Lane-change gauge, kept by the same rules as the attack gauge.
        /// </summary>
        float _maxLineCoolTime;
        float _curLineCoolTime;
        bool _isOverheatLine;
        float _coolPerLine;

        float _lineCoolDelay;
        float _minLineDelay;

        /// <summary>
        /// The skill gauge counts up from zero, and the skill is ready once it reaches the maximum.
        /// </summary>
        float _maxSkillCoolTime;
        float _curSkillCoolTime;

        float _minSkillDelay;

        float _attackDamage;
        float _skillDamage;
        float _lineDamage;

        float _knockbackRatio;

        /// <summary>
        /// The barrier counts as active while this stays above zero; DecreaseBarrierCount spends
        /// one.
        /// </summary>
        int _barrierCount = 1;

        float _expMultiplier = 1;

        float _luckyProb;

        /// <summary>
        /// Draw pool for TryDrawLucky, consumed from the front and rebuilt when it runs empty.
        /// </summary>
        System.Collections.Generic.List<bool> _luckyBox = new System.Collections.Generic.List<bool>(MAX_LUCKY_BOX);

        /// <summary>
        /// Both gauges start empty and not overheated, so no attack or lane change is possible
        /// until an update adds charge. The cost per use is the gauge maximum divided by the
        /// overheat count: a maximum of 3 with a count of 5 gives 0.6 per use, so five uses in a
        /// row drain the gauge.
        /// </summary>
        public RunnerModel(RunnerProto runnerProto)
        {
            _barrierCount = runnerProto.BarrierCount;
            _expMultiplier = runnerProto.ExpMultiplier;
            _maxAttackCoolTime = runnerProto.AttackOverheatCool.GetCurValue();
            _curAttackCoolTime = 0;
            _minAttackDelay = 0;
            _coolPerAttack = _maxAttackCoolTime;
            _coolPerAttack /= runnerProto.AttackOverheatCount.GetCurValue();

            _maxLineCoolTime = runnerProto.LineOverheatCool.GetCurValue();
            _curLineCoolTime = 0;
            _minLineDelay = 0;
            _coolPerLine = _maxLineCoolTime;
            _coolPerLine /= runnerProto.LineOverheatCount.GetCurValue();

            _skillDamage = runnerProto.SkillDamage.GetCurValue();
            _maxSkillCoolTime = runnerProto.SkillCool.GetCurValue();
            _curSkillCoolTime = 0;
            _minSkillDelay = 0;

            _attackDamage = runnerProto.AttackDamage;
            _lineDamage = runnerProto.LineChangeDamage;

            _knockbackRatio = runnerProto.KnockbackRatio;

            SetLuckStat(runnerProto.LuckProb.GetCurValue());
        }

        /// <summary>
        /// Needs charge above zero rather than a full use's cost, so the last use can take the
        /// charge to zero or below and start overheat.
        /// </summary>
        public bool CanAttack
        {
            get
            {
                if (_isOverheatAttack)
                    return false;

                if (_minAttackDelay > 0)
                    return false;

                return _curAttackCoolTime > 0;
            }
        }

        /// <summary>
        /// Same checks as CanAttack, applied to the lane gauge.
        /// </summary>
        public bool CanLine
        {
            get
            {
                if (_isOverheatLine)
                    return false;

                if (_minLineDelay > 0)
                    return false;

                return _curLineCoolTime > 0;
            }
        }

        public bool IsOverheatAttack
        {
            get
            {
                return _isOverheatAttack;
            }
        }

        public bool IsOverheatLine
        {
            get
            {
                return _isOverheatLine;
            }
        }

        /// <summary>
        /// Same readiness test that TryActivateSkill applies.
        /// </summary>
        public bool CanUseSkill
        {
            get
            {
                if (_minSkillDelay > 0)
                    return false;

                if (_curSkillCoolTime < _maxSkillCoolTime)
                    return false;

                return true;
            }
        }

        public bool IsInvincible
        {
            get
            {
                return _curInvincibleRemainTime > 0;
            }
        }

        public float AttackDamage
        {
            get
            {
                return _attackDamage;
            }
        }

        public float SkillDamage
        {
            get
            {
                return _skillDamage;
            }
        }

        public float LineDamage
        {
            get
            {
                return _lineDamage;
            }
        }
        
        public float KnockbackRatio
        {
            get
            {
                return _knockbackRatio;
            }
        }
        
        public bool IsBarrierActive
        {
            get
            {
                return _barrierCount > 0;
            }
        }

        public float ExpMultiplier
        {
            get
            {
                return _expMultiplier;
            }
        }

        /// <summary>
        /// The count has no lower bound here; IsBarrierActive reads false at zero or below.
        /// </summary>
        public void DecreaseBarrierCount()
        {
            _barrierCount--;
        }

        /// <summary>
        /// Skill charge grows at real-time rate, and only while it is below the maximum; the
        /// lockout counts down at the same rate.
        /// </summary>
        void _UpdateSkillCool(float deltaTime)
        {
            if (_minSkillDelay > 0)
            {
                _minSkillDelay -= deltaTime;
            }
            if (_curSkillCoolTime < _maxSkillCoolTime)
            {
                _curSkillCoolTime += deltaTime;
            }
            TrySyncAttrUIViews("SkillCool");
            TrySyncAttrUIViews("SkillCoolBg");
        }

        /// <summary>
        /// The branches are exclusive and checked in order: overheat refills at 1x and clears the
        /// flag once full; otherwise a pending post-use delay counts down with no refill; otherwise
        /// the charge refills at 3x. With a maximum of 3, recovery from overheat takes 3 seconds,
        /// while a gauge left at 1.5 is full again after 0.5 s of delay plus 0.5 s of refill.
        /// </summary>
        void _UpdateAttackCool(float deltaTime)
        {
            if (_minAttackDelay > 0)
            {
                _minAttackDelay -= deltaTime;
            }
            if (_isOverheatAttack)
            {
                if (_curAttackCoolTime + deltaTime >= _maxAttackCoolTime)
                {
                    _curAttackCoolTime = _maxAttackCoolTime;
                    _isOverheatAttack = false;
                    _attackCoolDelay = 0.0f;
                }
                else
                {
                    _curAttackCoolTime += deltaTime;
                }
            }                
            else if (_attackCoolDelay > 0)
            {
                _attackCoolDelay -= deltaTime;
            }
            else if (_curAttackCoolTime < _maxAttackCoolTime)
            {
                _curAttackCoolTime += deltaTime * 3.0f;
                _curAttackCoolTime = Mathf.Min(_maxAttackCoolTime, _curAttackCoolTime);                
            }

            // Clamps the charge after SetAttackStat lowers the maximum; SetAttackStat calls this
            // with zero elapsed time to get that clamp.
            if (_curAttackCoolTime >= _maxAttackCoolTime)
            {
                _curAttackCoolTime = _maxAttackCoolTime;
            }

            // The three attack views are refreshed on every tick, whether or not anything changed.
            TrySyncAttrUIViews("AttackCool");
            TrySyncAttrUIViews("AttackCoolGauge");
            TrySyncAttrUIViews("AttackCoolBg");
        }

        /// <summary>
        /// Lane counterpart of _UpdateAttackCool, with the same 1x overheat refill, post-use delay
        /// and 3x normal refill.
        /// </summary>
        void _UpdateLineCool(float deltaTime)
        {
            if (_minLineDelay > 0)
            {
                _minLineDelay -= deltaTime;
            }
            if (_isOverheatLine)
            {
                if (_curLineCoolTime + deltaTime >= _maxLineCoolTime)
                {
                    _curLineCoolTime = _maxLineCoolTime;
                    _isOverheatLine = false;
                    _lineCoolDelay = 0.0f;
                }
                else
                {
                    _curLineCoolTime += deltaTime;
                }
            }
            else if (_lineCoolDelay > 0)
            {
                _lineCoolDelay -= deltaTime;
            }
            else if (_curLineCoolTime < _maxLineCoolTime)
            {
                _curLineCoolTime += deltaTime * 3.0f;
                _curLineCoolTime = Mathf.Min(_maxLineCoolTime, _curLineCoolTime);
            }

            if (_curLineCoolTime >= _maxLineCoolTime)
            {
                _curLineCoolTime = _maxLineCoolTime;
            }

            TrySyncAttrUIViews("MovingCool");
            TrySyncAttrUIViews("MovingCoolBg");
        }

        /// <summary>
        /// The first-runner flag is set before the gauges update so that the UI syncs they trigger
        /// already see it; the FirstRunner view is refreshed only when the flag changes.
        /// </summary>
        public void UpdateTime(float deltaTime, bool isFirst)
        {
            if (_isFirstRunner != isFirst)
            {
                _isFirstRunner = isFirst;
                TrySyncAttrUIViews("FirstRunner");
            }
            _UpdateSkillCool(deltaTime);
            _UpdateAttackCool(deltaTime);
            _UpdateLineCool(deltaTime);
            // The countdown can end slightly below zero; IsInvincible only tests for a value above
            // zero.
            if (_curInvincibleRemainTime > 0)
            {
                _curInvincibleRemainTime -= deltaTime;
            }
        }
        
        /// <summary>
        /// Spends one use and starts the 0.2 s minimum gap and the 0.5 s refill delay. If the
        /// charge ends at zero or below, it is clamped to zero and overheat begins with no delay,
        /// so the 1x overheat refill starts on the next tick. With cost 1, a charge of 1.2 leaves
        /// 0.2 and a delay, while a charge of 0.8 overheats.
        /// </summary>
        public bool TryDecreaseAttackCool()
        {
            if (!CanAttack)
                return false;

            _curAttackCoolTime -= _coolPerAttack;
            _minAttackDelay = 0.2f;
            if (_curAttackCoolTime <= 0)
            {
                _isOverheatAttack = true;
                _curAttackCoolTime = 0f;
                _attackCoolDelay = 0f;
            }
            else
            {
                _attackCoolDelay = 0.5f;
            }

            return true;
        }

        /// <summary>
        /// Only starts the 0.5 s lockout and leaves the charge full; TryResetSkillCool is what
        /// empties it.
        /// </summary>
        public bool TryActivateSkill()
        {
            if (_minSkillDelay > 0)
                return false;

            if (_curSkillCoolTime < _maxSkillCoolTime)
                return false;

            _minSkillDelay = 0.5f;

            return true;
        }

        /// <summary>
        /// Ignores the lockout and succeeds only with a full gauge; it then clears the lockout and
        /// restarts charging from zero.
        /// </summary>
        public bool TryResetSkillCool()
        {
            if (_curSkillCoolTime < _maxSkillCoolTime)
                return false;

            _minSkillDelay = 0f;
            _curSkillCoolTime = 0f;

            return true;
        }

        /// <summary>
        /// Lane counterpart of TryDecreaseAttackCool, with the same gap, delay and overheat rule.
        /// </summary>
        public bool TryDecreaseLineCool()
        {
            if (!CanLine)
                return false;

            _curLineCoolTime -= _coolPerLine;
            _minLineDelay = 0.2f;
            if (_curLineCoolTime <= 0)
            {
                _curLineCoolTime = 0f;
                _isOverheatLine = true;
                _lineCoolDelay = 0f;
            }
            else
            {
                _lineCoolDelay = 0.5f;
            }

            return true;
        }

        /// <summary>
        /// Replaces any remaining invincibility instead of adding to it.
        /// </summary>
        public void SetInvincibleDurantion(float duation)
        {
            _curInvincibleRemainTime = duation;
        }

        /// <summary>
        /// The maximum is floored at 0.2. The per-use cost is coolTime divided by overheatCount, so
        /// 2 over 4 gives 0.5, and a count of zero makes one use cost coolTime. The zero-delta
        /// update then clamps the current charge and refreshes the views.
        /// </summary>
        public void SetAttackStat(float coolTime, float overheatCount)
        {
            _maxAttackCoolTime = Mathf.Max(0.2f, coolTime);

            if (overheatCount == 0)
            {
                _coolPerAttack = coolTime;
            }
            else
            {
                _coolPerAttack = coolTime / overheatCount;
            }

            _UpdateAttackCool(0);
        }

        /// <summary>
        /// Lane counterpart of SetAttackStat.
        /// </summary>
        public void SetLineStat(float coolTime, float overheatCount)
        {
            _maxLineCoolTime = Mathf.Max(0.2f, coolTime);

            if (overheatCount == 0)
            {
                _coolPerLine = coolTime;
            }
            else
            {
                _coolPerLine = coolTime / overheatCount;
            }

            _UpdateLineCool(0);
        }

        /// <summary>
        /// A negative coolTime becomes zero; the zero-delta update refreshes the skill views.
        /// </summary>
        public void SetSkillStat(float coolTime, float damage)
        {
            _maxSkillCoolTime = Mathf.Max(0.0f, coolTime);
            _skillDamage = damage;
            _UpdateSkillCool(0);
        }

        /// <summary>
        /// Rebuilds the pool with round(luckyProb × 10000) true entries and false for the rest,
        /// then shuffles it. For 0.25 that gives 2500 lucky entries, so exactly 2500 of each 10000
        /// draws succeed. A value of 1 or more makes every entry lucky, and zero or below makes
        /// none.
        /// </summary>
        public void SetLuckStat(float luckyProb)
        {
            _luckyProb = luckyProb;
            _luckyBox.Clear();

            int numLuckyBox = Mathf.RoundToInt(luckyProb * (float)MAX_LUCKY_BOX);

            for (int i = 0; i < MAX_LUCKY_BOX; i++)
            {
                _luckyBox.Add(i < numLuckyBox);
            }

            RandomHelper.Shuffle(ref _luckyBox);
        }

        /// <summary>
        /// Draws without replacement from the front of the pool and rebuilds it once it is empty. A
        /// probability of zero or below returns false without touching the pool.
        /// </summary>
        public bool TryDrawLucky()
        {
            if (_luckyProb <= 0)
            {
                return false;
            }

            if (_luckyBox.Count == 0)
            {
                SetLuckStat(_luckyProb);
            }

            bool isLucky = _luckyBox[0];
            _luckyBox.RemoveAt(0);

            return isLucky;
        }

        /// <summary>
        /// Shows the missing part of the lane gauge as 1 − charge/maximum, so a charge of 1.5 out
        /// of 3 draws half a circle. The circle is hidden for a runner that is not first and when
        /// the gauge is full. Its colour is red during overheat, yellow during the post-use delay
        /// and white while refilling.
        /// </summary>
        public void SyncLineCoolProgressCircle(ProgressCircle progressCircle, bool isFirst)
        {
            if (progressCircle == null)
            {
                return;
            }

            if (!isFirst)
            {
                progressCircle.gameObject.SetActive(false);
                progressCircle.SetProgress(0, Color.white);
                return;
            }

            if (_curLineCoolTime >= _maxLineCoolTime)
            {
                progressCircle.gameObject.SetActive(false);
                progressCircle.SetProgress(1.0f, Color.white);
                return;
            }

            progressCircle.gameObject.SetActive(true);
            if (_isOverheatLine)
            {
                progressCircle.SetProgress(1.0f - (_curLineCoolTime / _maxLineCoolTime), Color.red);
                return;
            }
            if(_lineCoolDelay > 0)
            {
                progressCircle.SetProgress(1.0f - (_curLineCoolTime / _maxLineCoolTime), Color.yellow);
                return;
            }
            progressCircle.SetProgress(1.0f - (_curLineCoolTime / _maxLineCoolTime), Color.white);
        }

        /// <summary>
        /// For a runner that is not first, the gauge cases return true without touching the view,
        /// so the attribute still counts as handled. They return false when the view lacks the
        /// expected widget, and unknown names go to the base class.
        /// </summary>
        protected override bool _TrySyncUIView(string attrName, UIView view)
        {
            switch (attrName)
            {
                case "AttackCoolGauge":
                    {
                        if (_isFirstRunner == false)
                        {
                            return true;
                        }

                        UIProgressBar uiProgretssBar;
                        if (!_TryGetUIContainer(view, out uiProgretssBar))
                        {
                            return false;
                        }

                        if (_isOverheatAttack)
                        {
                            uiProgretssBar.foregroundWidget.color = Color.red;
                        }
                        else if (_attackCoolDelay > 0)
                        {
                            uiProgretssBar.foregroundWidget.color = Color.yellow;
                        }
                        else
                        {
                            uiProgretssBar.foregroundWidget.color = Color.white;
                        }

                        // The bar value is the missing fraction, so a full gauge gives 0 and the
                        // bar is hidden.
                        uiProgretssBar.value = 1.0f - (_curAttackCoolTime / _maxAttackCoolTime);
                        if (uiProgretssBar.value <= 0)
                        {
                            uiProgretssBar.gameObject.SetActive(false);
                        } else
                        {
                            uiProgretssBar.gameObject.SetActive(true);
                        }
                        return true;
                    }
                case "AttackCool":
                    {
                        if(_isFirstRunner == false)
                        {
                            return true;
                        }

                        UISprite uiSprite;
                        if (!_TryGetUIWidget(view, out uiSprite))
                        {
                            return false;
                        }

                        if (_isOverheatAttack)
                        {
                            uiSprite.color = Color.red;                            
                        }
                        else if (_attackCoolDelay > 0)
                        {
                            uiSprite.color = Color.yellow;
                        }
                        else
                        {
                            uiSprite.color = Color.white;
                        }

                        // The fill uses the same missing fraction as the gauge bar.
                        uiSprite.fillAmount = 1.0f - (_curAttackCoolTime / _maxAttackCoolTime);
                        return true;
                    }
                case "AttackCoolBg":
                    {
                        if (_isFirstRunner == false)
                        {
                            return true;
                        }

                        UISprite uiSprite;
                        if (!_TryGetUIWidget(view, out uiSprite))
                        {
                            return false;
                        }

                        if (_isOverheatAttack)
                        {
                            uiSprite.color = Color.red;
                            return true;
                        }

                        if(_attackCoolDelay > 0)
                        {
                            uiSprite.color = Color.yellow;
                            return true;
                        }

                        uiSprite.color = Color.white;
                        return true;
                    }
                case "SkillCool":
                    {
                        if (_isFirstRunner == false)
                        {
                            return true;
                        }

                        UISprite uiSprite;
                        if (!_TryGetUIWidget(view, out uiSprite))
                        {
                            return false;
                        }

                        // The skill fill shrinks from 1 to 0 as the gauge charges.
                        uiSprite.fillAmount = 1.0f - (_curSkillCoolTime / _maxSkillCoolTime);

                        if (CanUseSkill)
                        {
                            uiSprite.color = Color.white;
                        }
                        else
                        {
                            uiSprite.color = Color.red;
                        }

                        return true;
                    }
                case "SkillCoolBg":
                    {
                        if (_isFirstRunner == false)
                        {
                            return true;
                        }

                        UISprite uiSprite;
                        if (!_TryGetUIWidget(view, out uiSprite))
                        {
                            return false;
                        }

                        if (CanUseSkill)
                        {
                            uiSprite.color = Color.white;
                        }
                        else
                        {
                            uiSprite.color = Color.red;
                        }

                        return true;
                    }
                case "MovingCool":
                    {
                        if (_isFirstRunner == false)
                        {
                            return true;
                        }

                        UISprite uiSprite;
                        if (!_TryGetUIWidget(view, out uiSprite))
                        {
                            return false;
                        }

                        uiSprite.fillAmount = 1.0f - (_curLineCoolTime / _maxLineCoolTime);

                        if (_isOverheatLine)
                        {
                            uiSprite.color = Color.red;
                            return true;
                        }
                        if(_lineCoolDelay > 0)
                        {
                            uiSprite.color = Color.yellow;
                            return true;
                        }
                        uiSprite.color = Color.white;
                        return true;
                    }
                case "MovingCoolBg":
                    {
                        if (_isFirstRunner == false)
                        {
                            return true;
                        }

                        UISprite uiSprite;
                        if (!_TryGetUIWidget(view, out uiSprite))
                        {
                            return false;
                        }

                        if (_isOverheatLine)
                        {
                            uiSprite.color = Color.red;
                            return true;
                        }
                        if(_lineCoolDelay > 0)
                        {
                            uiSprite.color = Color.yellow;
                            return true;
                        }
                        uiSprite.color = Color.white;
                        return true;
                    }
                case "FirstRunner":
                    {
                        // Runs for every runner, unlike the cases above, so the view is shown only
                        // while this runner is first.
                        view.gameObject.SetActive(_isFirstRunner);
                        return true;
                    }
                default:
                    break;
            }
            return base._TrySyncUIView(attrName, view);
        }
    }
}
