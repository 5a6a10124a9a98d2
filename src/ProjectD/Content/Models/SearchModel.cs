/*
 * Holds a search's price, count and free-search cooldown, and binds them to UI views by attribute
 * name. CanFreeSearch splits the views into two groups. Price, Count, Recount, Desc and PriceIcon
 * are hidden while a free search is available. FreeTitle is shown only then. FreeCount and
 * FreeTimer follow their own rules based on the remaining free count and the cooldown.
 */
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Managers;

namespace Telreto.ProjectD.Content.Models
{
    [Mappable]
    public class SearchModel : Document
    {
        /// <summary>
        /// Only "money" and "cash" map to a price icon sprite. Any other value gives an empty
        /// sprite name.
        /// </summary>
        [MappingField("price_type", MappingFieldOption.Required)]
        private string _priceType = "money";

        [MappingField("count", MappingFieldOption.Required)]
        private int _count = 0;

        [MappingField("price", MappingFieldOption.Required)]
        private int _price = 0;

        /// <summary>
        /// Free-search cooldown in seconds. Null blocks free search entirely, and a positive value
        /// means the cooldown is still running.
        /// </summary>
        [MappingField("free_cool_time", MappingFieldOption.Required)]
        private double? _freeCoolTime = 0.0;

        /// <summary>
        /// Remaining free searches. Zero blocks free search and hides the FreeCount and FreeTimer
        /// views.
        /// </summary>
        [MappingField("free_count", MappingFieldOption.Required)]
        private int _remainFreeCoolCount = 0;

        public SearchModel() { }

        public double? FreeCoolTime { get { return this._freeCoolTime; } }

        public int FreeCount { get { return this._remainFreeCoolCount; } }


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
                case "Price":
                    {
                        // Paid-search views are shown only when CanFreeSearch is false.
                        view.gameObject.SetActive(!CanFreeSearch());
                        return _TrySetLabel(view, _price.ToString("#,0"));
                    }
                
                case "Count":
                    {
                        view.gameObject.SetActive(!CanFreeSearch());
                        return _TrySetLabel(view, StringHelper.GetText("Search.Count", _count));
                    }

                case "Recount":
                    {
                        view.gameObject.SetActive(!CanFreeSearch());
                        return _TrySetLabel(view, StringHelper.GetText("Search.Recount", _count));
                    }

                case "Desc":
                    {
                        view.gameObject.SetActive(!CanFreeSearch());
                        // The description label is always cleared to an empty string; only its
                        // visibility changes.
                        return _TrySetLabel(view, string.Empty);
                    }

                case "PriceIcon":
                    {
                        view.gameObject.SetActive(!CanFreeSearch());

                        // If the view is not a UISprite, no sprite is set, but the case still
                        // reports success.
                        var iconImage = view as UISprite;
                        if (iconImage != null)
                            iconImage.spriteName = _GetPriceTypeSpriteName();
                        return true;
                    }

                case "FreeTitle":
                    {
                        view.gameObject.SetActive(CanFreeSearch());
                        return _TrySetLabel(view, StringHelper.GetText("Search.FreeTitle"));
                    }
                
                case "FreeCount":
                    {
                        // Shown only for a positive count. Zero or a negative count hides the view
                        // and returns true.
                        if (_remainFreeCoolCount > 0)
                        {
                            view.gameObject.SetActive(true);
                            return _TrySetLabel(view, StringHelper.GetText("Search.FreeCount", _remainFreeCoolCount));
                        }
                        else
                        {
                            view.gameObject.SetActive(false);
                            return true;
                        }
                    }

                case "FreeTimer":
                    {
                        // The timer is shown only when the free count is nonzero and the cooldown
                        // is positive. With count 2 and cooldown 90, it shows
                        // GetSecondsToRemainTime(90). With count 2 and cooldown 0, it is hidden.
                        if (_remainFreeCoolCount != 0)
                        {
                            if (_freeCoolTime != null && _freeCoolTime.Value > 0)
                            {
                                view.gameObject.SetActive(true);
                                var strTime = StringHelper.GetSecondsToRemainTime(_freeCoolTime.Value);
                                return _TrySetLabel(view, strTime);
                            }
                        }

                        view.gameObject.SetActive(false);
                        return true;
                    }

                default:
                    return base._TrySyncUIView(attrName, view);
            }
        }

        /// <summary>
        /// Returns true only when the cooldown is non-null and not above zero, and the free count
        /// is nonzero. Examples: (0.0, 3) gives true; (null, 3) gives false; (12.5, 3) gives false;
        /// (0.0, 0) gives false.
        /// </summary>
        public bool CanFreeSearch()
        {
            if (_freeCoolTime == null)
                return false;

            if (_freeCoolTime != null && _freeCoolTime.Value > 0)
                return false;

            if (_remainFreeCoolCount == 0)
                return false;
            
            return true;
        }

        private string _GetPriceTypeSpriteName()
        {
            if (_priceType == "money")
                return "common_goods_silvercoin";
            else if (_priceType == "cash")
                return "common_goods_gem";
            else
                return string.Empty;
        }

        /// <summary>
        /// Adds only the base Document text; none of the search fields are printed.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Search: ({0})", base.ToString());
        }
    }
}
