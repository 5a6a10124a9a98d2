/*
 * Holds a player's currencies, action points (AP), skill points (SP) and money-exchange counters,
 * and draws them into UI views chosen by attribute name in _TrySyncUIView. The Money property
 * subtracts a pending local spend from the stored money without changing the stored value.
 * TemporarySpendMoney adds to that pending spend, ResetTemporarySpendMoney clears it, and each
 * then syncs the "MoneyWithTween" views again. Once CachingPrevPossession has stored an earlier
 * model, the "WithTween" attributes animate from that model's value to the current one. Without
 * it, they set the label directly. Attribute names not handled here go to the base Document
 * implementation.
 */
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Managers;
using System;

namespace Telreto.ProjectD.Content.Models
{
    /// <summary>
    /// The MappingField attributes below tie each private field to a key name. The class exposes
    /// only a subset of these fields as properties; the rest are used only for display in
    /// _TrySyncUIView.
    /// </summary>
    [Mappable]
    public class PossessionModel : Document
    {
        /// <summary>
        /// 보유 소비 재화.
        /// </summary>
        [MappingField("money", MappingFieldOption.Required)]
        private int _money = 0;

        // <summary>
        /// 보유 유료 재화.
        /// </summary>
        [MappingField("cash", MappingFieldOption.Required)]
        private int _cash = 0;

        // <summary>
        /// 보유 활동력.
        /// </summary>
        [MappingField("ap", MappingFieldOption.Required)]
        private int _curAp = 0;

        /// <summary>
        /// 최대 활동력.
        /// </summary>
        [MappingField("max_ap", MappingFieldOption.Required)]
        private int _maxAp = 0;

        /// <summary>
        /// 활동력 충전량.
        /// </summary>
        [MappingField("ap_charge_amount", MappingFieldOption.Required)]
        private int _apChargeAmount = 0;

        /// <summary>
        /// 활동력 가격
        /// </summary>
        [MappingField("ap_charge_need_cash", MappingFieldOption.Required)]
        private int _apChargePrice = 0;

        // <summary>
        /// 1회 활동력 충전시간.
        /// </summary>
        [MappingField("ap_charging_duration", MappingFieldOption.Required)]
        private double _apChargingDuration = 0.0;

        /// <summary>
        /// 활동력 충전 타이머
        /// </summary>
        [MappingField("ap_charging_timer", MappingFieldOption.Required)]
        private double? _apTimer  = 0.0;

        /// <summary>
        /// 활동력이 가득찰 때 까지 남은시간
        /// </summary>
        [MappingField("ap_full_timer", MappingFieldOption.Required)]
        private double? _apFullTimer = null;

        // <summary>
        /// 보유 활동력 충전권.
        /// </summary>
        [MappingField("ap_charge_count", MappingFieldOption.Required)]
        private int _curApChargeCount = 0;

        // <summary>
        /// 최대 활동력 충전권.
        /// </summary>
        [MappingField("max_ap_charge_count", MappingFieldOption.Required)]
        private int _maxApChargeCount = 0;

        /// <summary>
        /// 하루 최대 환전 횟수
        /// </summary>
        [MappingField("max_money_exchange_count", MappingFieldOption.Required)]
        private int _maxMoneyExchangeCount = 0;

        /// <summary>
        /// 현재 환전 횟수
        /// </summary>
        [MappingField("money_exchange_count", MappingFieldOption.Required)]
        private int _curMoneyExchangeCount = 0;
        
        /// <summary>
        /// Cash cost of one money exchange. It is only displayed, with thousands separators, under
        /// the "ExchangeCash" attribute.
        /// </summary>
        [MappingField("money_exchange_need_cash", MappingFieldOption.Required)]
        private int _moneyExchangePrice = 0;

        /// <summary>
        /// Money amount shown under "ExchangeMoney". Nothing in this class reads it except that
        /// display.
        /// </summary>
        [MappingField("money_exchange_min_amount", MappingFieldOption.Required)]
        private int _moneyExchangeMinReward = 0;

        // <summary>
        /// 보유 특기 포인트
        /// </summary>
        [MappingField("sp", MappingFieldOption.Required)]
        private int _skillPoint = 0;

        /// <summary>
        /// 보유 할 수 있는 최대 SP
        /// </summary>
        [MappingField("max_sp", MappingFieldOption.Required)]
        private int _maxSkillPoint = 0;
        
        /// <summary>
        /// 특기 포인트 충전 할 수 있는 횟수
        /// </summary>
        [MappingField("sp_charge_count", MappingFieldOption.Required)]
        private int _skillPointChargeCount = 0;
        
        /// <summary>
        /// SP 동기화를 위한 타이머
        /// </summary>
        [MappingField("sp_charging_timer", MappingFieldOption.Required)]
        private double? _lastSyncedSkillPointTimer;

        /// <summary>
        /// Earlier model that the tween attributes animate from. While this is null, every
        /// "WithTween" attribute sets its label directly with no animation.
        /// </summary>
        private PossessionModel _prevPossession = null;

        /// <summary>
        /// Pending spend that Money subtracts from _money. It builds up across TemporarySpendMoney
        /// calls until ResetTemporarySpendMoney sets it back to zero.
        /// </summary>
        private int _tempSpendMoney = 0;

        /// <summary>
        /// Stores the given reference, not a copy. Any later change to that object also changes
        /// where the tweens start.
        /// </summary>
        public void CachingPrevPossession(PossessionModel prevPossessionModel) { _prevPossession = prevPossessionModel; }

        public int Ap { get { return this._curAp; } }

        public int MaxAp { get { return this._maxAp; } }

        /// <summary>
        /// The result can go below zero. For example, with _money 100 and pending spends of 30 and
        /// 80, Money is -10. The "Money" attribute shows -10, while "MoneyWithTween" clamps the
        /// shown value to 0.
        /// </summary>
        public int Money { get { return this._money - this._tempSpendMoney; } }

        public int Cash { get { return this._cash; } }

        public double? ApFullTimer { get { return this._apFullTimer; } }

        public int SkillPoint { get { return this._skillPoint; } }

        public int MaxSkillPoint { get { return _maxSkillPoint; } }

        public int CurSpChargeCount { get { return this._skillPointChargeCount; } }

        public double? LastSyncedSkillPointTimer { get { return this._lastSyncedSkillPointTimer; } }

        public int CurMoneyExchangeCount { get { return _curMoneyExchangeCount; } }
        /// <summary>
        /// Remaining exchanges are max minus used: with a max of 5 and 2 used, the result is 3. The
        /// value is not clamped, so it goes negative if the used count is above the max.
        /// </summary>
        public int RestExchangeCount { get { return _maxMoneyExchangeCount - _curMoneyExchangeCount; } }

        /// <summary>
        /// Compares the named resource with requireCount and returns true when current &gt;=
        /// required. The names must match exactly, including case. "Money" uses the Money property,
        /// which already has the pending spend subtracted, not raw _money.
        /// </summary>
        public bool IsEnoughPossession(string possessionName, int requireCount)
        {
            int curPossessionCount = 0;

            switch (possessionName)
            {
                case "Money" : curPossessionCount = this.Money; break;
                case "Cash" : curPossessionCount = this._cash; break;
                case "AP" : curPossessionCount = this._curAp; break;
                case "SP" : curPossessionCount = this._skillPoint; break;
                // An unrecognised name returns false even when requireCount is zero or negative.
                default : return false;
            }

            return curPossessionCount >= requireCount;
        }

        /// <summary>
        /// 임시 소비
        /// </summary>
        public void TemporarySpendMoney(int spendMoney)
        {
            // The sign is not checked, so a negative spendMoney raises the shown Money instead of
            // lowering it.
            _tempSpendMoney += spendMoney;
            TrySyncAttrUIViews("MoneyWithTween");
        }

        public void ResetTemporarySpendMoney()
        {
            _tempSpendMoney = 0;
            TrySyncAttrUIViews("MoneyWithTween");
        }

        /// <summary>
        /// A null or empty attribute name counts as success and changes nothing.
        /// </summary>
        protected override bool _TrySyncUIView(string attrName, UIView view)
        {
            if (string.IsNullOrEmpty(attrName))
            {
                return true;
            }

            switch (attrName)
            {
                case "Money":                return _TrySetLabel(view, this.Money.ToString());
                case "MoneyWithTween":
                {
                    int curMoney = Money;
                    // Only the target value is clamped at zero. The tween's start value,
                    // _prevPossession.Money, is passed as it is.
                    curMoney = Math.Max(curMoney, 0);
                    if(_prevPossession == null)
                        return _TrySetLabel(view, curMoney.ToString());
                    else
                        return _TrySetTweenLabel(view, _prevPossession.Money, curMoney, StaticSingleton<AppConfig>.Instance.PossessionTweenDuartion, "{0}");
                }
                case "Cash":                return _TrySetLabel(view, this._cash.ToString());
                case "CashWithTween":
                {
                    if (_prevPossession == null)
                        return _TrySetLabel(view, _cash.ToString());
                    else
                        return _TrySetTweenLabel(view, _prevPossession.Cash, this.Cash, StaticSingleton<AppConfig>.Instance.PossessionTweenDuartion , "{0}");
                }
                case "ExchangeCash":       return _TrySetLabel(view, _moneyExchangePrice.ToString("#,0"));
                case "ExchangeMoney":      return _TrySetLabel(view, _moneyExchangeMinReward.ToString("#,0"));
                case "ApChargePrice":     return _TrySetLabel(view, _apChargePrice.ToString("#,0"));
                // Shows used/max with no formatting, for example "2/5".
                case "ExchangeCount":      return _TrySetLabel(view, $"{_curMoneyExchangeCount}/{_maxMoneyExchangeCount}");
                case "ApChargeCount":     return _TrySetLabel(view, $"{_curApChargeCount}/{_maxApChargeCount}");
                case "ActivePoint":
                {
                    // Below max, the label uses the "Possession.ApFormat" text. At or above max,
                    // it uses "Possession.ApFormatSurplus". Both texts get the current and max AP.
                    if (_curAp < _maxAp)
                        return _TrySetLabel(view, StringHelper.GetText("Possession.ApFormat", _curAp, _maxAp));
                    else
                        return _TrySetLabel(view, StringHelper.GetText("Possession.ApFormatSurplus", _curAp, _maxAp));
                }
                case "ActivePointWithTween":
                {
                    if (_prevPossession == null)
                    {
                        if (_curAp < _maxAp)
                            return _TrySetLabel(view, StringHelper.GetText("Possession.ApFormat", _curAp, _maxAp));
                        else
                            return _TrySetLabel(view, StringHelper.GetText("Possession.ApFormatSurplus", _curAp, _maxAp));
                    }
                    else
                    {
                        // In the tween path, "{0}" is passed as a literal argument so the
                        // placeholder survives into the format string. _TrySetTweenLabel can then
                        // fill in the animated number, while max AP is filled in now.
                        var finalFormat = StringHelper.GetText("Format.CurMax", "{0}", _maxAp);
                        // Same threshold as the direct path: AP at or above max picks the surplus
                        // text.
                        if (_curAp >= _maxAp) { finalFormat = StringHelper.GetText("Possession.ApFormatSurplus", "{0}", _maxAp); }
                        else { finalFormat = StringHelper.GetText("Possession.ApFormat", "{0}", _maxAp); }
                        // Animates from the cached model's AP to the current AP over AppConfig's
                        // PossessionTweenDuartion.
                        return _TrySetTweenLabel(view, _prevPossession.Ap, _curAp, StaticSingleton<AppConfig>.Instance.PossessionTweenDuartion, finalFormat);
                    }
                }

                case "SkillPoint":
                {
                    return _TrySetLabel(view, _skillPoint.ToString());
                }

                case "ApChargeAmount":
                {
                    string template = string.Empty;
                    // If the text table has no "ApCharge.ChargeAmount" entry, the template falls
                    // back to "{0}" so the label shows just the number.
                    if (!TableManager.Instance.TextTable.TryGetText("ApCharge.ChargeAmount", out template))
                        template = "{0}";
                    return _TrySetLabel(view, string.Format(template, _apChargeAmount));
                }

                default:
                    return base._TrySyncUIView(attrName, view);
            }
        }

        public override string ToString()
        {
            // Prints raw _money, not the Money property, so the pending spend is not subtracted
            // here.
            return string.Format("Money: {0}, Cach:{1}, AP:{2}/{3}, SP:{4} ({5})", _money, _cash, _curAp, _maxAp, _skillPoint, base.ToString());
        }
    }
}
