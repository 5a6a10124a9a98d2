/*
 * Holds a preset value that GroupSortingOrderSetter uses only to rank items.
 */
using UnityEngine;

namespace Telreto.Util
{
    public class ItemSortingOrder : MonoBehaviour
    {
        [SerializeField]
        private int _sortingOrder;

        public int SortingOrder { get { return _sortingOrder; } }
    }
}
