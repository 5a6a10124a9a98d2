/*
 * Prices coin exchanges by how many exchanges have already been made, and the coins received also
 * vary by VIP level. MoneyExchangeTable maps an exchange count to an ExchangeData, and
 * ExchangeData maps a VIP level to a coin amount. When the exact key is absent, both fall back to
 * the entry keyed by their dictionary's count minus one. Example: with keys 0 to 4, a count of 9
 * uses key 4. If that fallback key is also absent, the indexer throws KeyNotFoundException.
 */
using Telreto.ObjectMapper;
using System.Collections.Generic;
using Telreto.ProjectD.Framework.Protos;

namespace Telreto.ProjectD.Framework.Tables
{
    [Mappable]
    public class ExchangeData
    {
        [MappingField("price_type", MappingFieldOption.Required)]
        private string _priceType = "cash";
        [MappingField("price_amount", MappingFieldOption.Required)]
        private int _priceAmount;
        [MappingField("rapid_count", MappingFieldOption.Required)]
        private int _rapidCount;
        [MappingField("exchange_coins", MappingFieldOption.Required)]
        private Dictionary<int, int> _exchangeVIPAmountDict = new Dictionary<int, int>();

        public ExchangeData()
        {

        }

        public string PriceType { get { return _priceType; } }
        public int PriceAmount { get { return _priceAmount; } }
        public int RapidCount { get { return _rapidCount; } }

        /// <summary>
        /// Example: with VIP keys 0 to 3, level 2 returns its own amount and level 7 returns the
        /// amount stored under key 3.
        /// </summary>
        public int GetExchangeAmount(int VIPLevel)
        {
            if (_exchangeVIPAmountDict.ContainsKey(VIPLevel))
            {
                return _exchangeVIPAmountDict[VIPLevel];
            }
            else
            {
                return _exchangeVIPAmountDict[_exchangeVIPAmountDict.Count - 1];
            }
        }
    }

    [Mappable]
    public class MoneyExchangeTable : BaseTable
    {
        [MappingField("money_exchange_table", MappingFieldOption.Required)]
        private Dictionary<int, ExchangeData> _exchangeCountDataDict = new Dictionary<int, ExchangeData>();

        public MoneyExchangeTable()
        {

        }

        private ExchangeData _GetExchangeData(int exchangeCount)
        {
            if (_exchangeCountDataDict.ContainsKey(exchangeCount))
            {
                return _exchangeCountDataDict[exchangeCount];
            }
            else
            {
                return _exchangeCountDataDict[_exchangeCountDataDict.Count - 1];
            }
        }

        /// <summary>
        /// Returns 0 when count is 0 or less, because the loop body never runs.
        /// </summary>
        public int GetExchangePrice(int curCount, int vipLevel, int count = 1)
        {
            int totalExchangePrice = 0;

            for (int i = 0; i < count; ++i)
            {
                totalExchangePrice += _GetExchangeData(curCount).PriceAmount;
            }

            return totalExchangePrice;
        }

        /// <summary>
        /// Returns 0 when count is 0 or less, because the loop body never runs.
        /// </summary>
        public int GetExchangeAmount(int curCount, int vipLevel, int count = 1)
        {
            int totalExchangeAmount = 0;

            for (int i = 0; i < count; ++i)
            {
                totalExchangeAmount += _GetExchangeData(curCount).GetExchangeAmount(vipLevel);
            }

            return totalExchangeAmount;
        }

        /// <summary>
        /// Uses the same count-based fallback as the price and amount lookups.
        /// </summary>
        public int GetRapidAbleCount(int curCount)
        {
            return _GetExchangeData(curCount).RapidCount;
        }
    }
}
