/*
 * Describes one store: products keyed by ID, a refresh price, a nullable disappear timer and a
 * list of refresh hours. TryPrepare records the StoreType and prepares every product, reporting
 * whether all of them succeeded. StoreType also forms the title's text key. The time attributes
 * show either the next refresh hour or the disappear timer, depending on whether that timer is
 * null.
 */
using System.Collections.Generic;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Managers;
using UnityEngine;
using Telreto.ProjectD.Functors;

namespace Telreto.ProjectD.Content.Models
{
    [Mappable]
    public class StoreModel : Document { 
        /// <summary>
        /// Keys are product IDs. The dictionary starts empty.
        /// </summary>
        [MappingField("products", MappingFieldOption.Optional)]
        private Dictionary<string, StoreItemModel> _products = new Dictionary<string, StoreItemModel>(); // ID, StoreItemModel

        [MappingField("renew_price_type", MappingFieldOption.Required)]
        private string _refreshPriceType; 

        [MappingField("renew_price", MappingFieldOption.Required)]
        private int _refreshPrice;

        [MappingField("disappear_timer", MappingFieldOption.Required)]
        private int? _disappearTimer;

        [MappingField("renew_timer", MappingFieldOption.Required)]
        private int? _refreshTimer;
        
        /// <summary>
        /// Each entry is parsed to an int and compared with the current local hour in
        /// _GetNextRefreshTime.
        /// </summary>
        [MappingField("renew_times", MappingFieldOption.Required)]
        private string[] _refreshTimes;
        
        public string RefreshPriceType { get { return this._refreshPriceType; } }

        public int RefeshPrice { get { return this._refreshPrice; } }

        public Dictionary<string, StoreItemModel> Products { get { return this._products; } }

        /// <summary>
        /// Set only by TryPrepare. Until then it holds the enum's default value.
        /// </summary>
        public StoreType StoreType { get; private set; }

        public string SellerIconFilePath { get { return StaticSingleton<AppConfig>.Instance.GetCharIconPath("face_npc_000_store_01"); } }

        /// <summary>
        /// Walks the entries in array order, not sorted order, and returns the first whose parsed
        /// value is strictly greater than the current hour. Unparsable entries are skipped. With
        /// {"0","6","12","18"}, hour 13 gives "18", hour 12 also gives "18", and hour 19 wraps to
        /// "0". The original string is returned, not the parsed number.
        /// </summary>
        private string _GetNextRefreshTime()
        {
            int curHour = System.DateTime.Now.Hour;
            int time = 0;
            foreach (string refreshTime in _refreshTimes)
            {
                if (StringHelper.TryGetIntParseText(refreshTime, out time))
                {
                    if (curHour < time)
                       return refreshTime; 
                }
            }
            
            // If no later hour is found, falls back to the first entry, or to an empty string when
            // there are no entries.
            if(_refreshTimes.Length > 0)
            {
                return _refreshTimes[0];
            }

            return string.Empty;
        }

        public bool TryPrepare(StoreType storeType)
        {
            this.StoreType = storeType;

            // Keeps going after a failure so every product still gets prepared. The result is
            // false if any product failed, and true when there are no products.
            bool successed = true;
            foreach(var item in _products)
            {
                if(!item.Value.TryPrepare())
                {
                    successed = false;
                }
            }
            return successed;
        }

        protected override bool _TrySyncUIView(string attrName, UIView view)
        {
            if (string.IsNullOrEmpty(attrName))
            {
                return true;
            }

            switch (attrName)
            {
                case "Title":
                    // The text key is "StoreTitle." followed by the StoreType enum name.
                    return _TrySetLabel(view, StringHelper.GetText("StoreTitle." + StoreType.ToString()));

                case "SellerIcon":
                    // OnEffect runs only if the view has a SpriteMasker. The seller sprite is set
                    // either way.
                    var spriteMask = view.GetComponent<SpriteMasker>();
                    if (spriteMask != null)
                        spriteMask.OnEffect();
                    return _TrySet2DSprite(view, this.SellerIconFilePath);

                case "TimeName":
                    // A null disappear timer means the store refreshes on schedule; otherwise the
                    // "StoreTime.Hidden" text is shown.
                    if (_disappearTimer == null)
                        return _TrySetLabel(view, StringHelper.GetText("StoreTime.Refresh"));
                    else
                        return _TrySetLabel(view, StringHelper.GetText("StoreTime.Hidden"));

                case "TimeValue":
                    if (_disappearTimer == null)
                        return _TrySetLabel(view, _GetNextRefreshTime());
                    else
                        return _TrySetLabel(view, _disappearTimer.ToString());

                default:
                    return base._TrySyncUIView(attrName, view);
            }
        }
    }
}
