/*
 * Maps per-VIP-level data from the vip_table section into a dictionary keyed by integer level.
 * Each entry is a read-only VipDatas built from mapped private fields. Callers either fetch the
 * whole entry, receiving null for an unknown level, or use the Try getters. Those set the out
 * value to 0 first, so a missing level yields false and 0.
 */
using UnityEngine;
using System.Collections.Generic;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Models;

namespace Telreto.ProjectD.Framework.Tables
{
    [Mappable]
    public class VipTable : BaseTable
    {
		#region FIELD_C
		[MappingField("vip_table", MappingFieldOption.Required)]
		Dictionary<int, VipDatas> _vipLevelDataDict = new Dictionary<int, VipDatas>();
		#endregion

        #region Mappable
        /// <summary>
        /// Fields are filled only by the mapper and exposed through getters with no setters.
        /// </summary>
        [Mappable]
        public class VipDatas
        {
			#region FIELD_C
			[MappingField("vip_grade", MappingFieldOption.Required)]
			int _vipGrade;

			/// <summary>
			/// Exposed as UpgradePrice.
			/// </summary>
			[MappingField("upgrade_price", MappingFieldOption.Required)]
			int _price;

			/// <summary>
			/// Exposed as SpChargeMaxCount.
			/// </summary>
			[MappingField("sp_charge_count", MappingFieldOption.Required)]
			int _spChargeCount;

			[MappingField("sp_charge_point", MappingFieldOption.Required)]
			int _spChargePoint;

			[MappingField("sp_charge_price", MappingFieldOption.Required)]
			int _spChargePrice;
            #endregion

            public int VIPGrade
            {
                get { return _vipGrade; }
            }
            public int UpgradePrice
            {
                get { return _price; }
			}

			public int SpChargeMaxCount
            {
                get { return _spChargeCount; }
            }

            public int SpChargePoint
            {
                get { return _spChargePoint; }
            }

            public int SpChargePrice
            {
                get { return _spChargePrice; }
            }
        }
        #endregion

        public VipTable() : base()
        {
        }

        /// <summary>
        /// Shared existence check, so every getter returns its default instead of throwing
        /// KeyNotFoundException on an unknown level.
        /// </summary>
        private bool _IsContainsKey(int key)
        {
            return _vipLevelDataDict.ContainsKey(key);
        }

        public VipDatas GetVipDatasLevel(int vipLevel)
        {
            if (_IsContainsKey(vipLevel) == false)
            {
                return null;
            }

            return _vipLevelDataDict[vipLevel];
        }
        
        public bool TryGetVipUpgradePrice(int vipLevel, out int outPrice)
        {
            // Set before the check so that a missing level still yields 0. Callers should test the
            // return value, since 0 could also be a real price.
            outPrice = 0;

            if (!_IsContainsKey(vipLevel))
            {
                return false;
            }

            outPrice = _vipLevelDataDict[vipLevel].UpgradePrice;
            return true;
        }

        public bool TryGetSPChargePointLevel(int vipLevel, out int outPoint)
        {
            outPoint = 0;

            if (!_IsContainsKey(vipLevel))
            {
                return false;
            }

            outPoint = _vipLevelDataDict[vipLevel].SpChargePoint;
            return true;
        }

        public bool TryGetSPChargePriceLevel(int vipLevel, out int outPrice)
        {
            outPrice = 0;

            if (!_IsContainsKey(vipLevel))
            {
                return false;
            }

            outPrice = _vipLevelDataDict[vipLevel].SpChargePrice;
            return true;
        }
    }
}
