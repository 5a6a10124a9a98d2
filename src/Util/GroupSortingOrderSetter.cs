/*
 * Gives one sorting layer and consecutive sorting orders to the renderers of every
 * ItemSortingOrder on this object and its children, ranking the items by their own preset values.
 * This runs once at Start and again whenever a setter actually changes the layer name or first
 * order. LastSortingOrder then holds the next free order.
 */
using System;
using UnityEngine;

namespace Telreto.Util
{
    public class GroupSortingOrderSetter : MonoBehaviour
    {
        [SerializeField]
        private int _firstSortingOrder;
        [SerializeField]
        private string _sortingLayerName;
        [SerializeField]
        private int _lastSortingOrder;

        public int FirstSortingOrder { get { return _firstSortingOrder; } }
        public string SortingLayerName { get { return _sortingLayerName; } }
        public int LastSortingOrder { get { return _lastSortingOrder; } }

        void Start()
        {
            _ApplySortingData();
        }

        void Update()
        {
        }

        public void SetSortingLayerName(string sortingLayerName)
        {
            if (_sortingLayerName != sortingLayerName)
            {
                _sortingLayerName = sortingLayerName;
                _ApplySortingData();
            }
        }

        public void SetFirstSortingOrder(int firstSortingOrder)
        {
            if (_firstSortingOrder != firstSortingOrder)
            {
                _firstSortingOrder = firstSortingOrder;
                _ApplySortingData();
            }
        }

        public void SetSortingData(string sortingLayerName, int firstSortingOrder)
        {
            if (_sortingLayerName != sortingLayerName || firstSortingOrder != _firstSortingOrder)
            {
                _sortingLayerName = sortingLayerName;
                _firstSortingOrder = firstSortingOrder;
                _ApplySortingData();
            }
        }

        private void _ApplySortingData()
        {
            // By default this gathers only active components, including any on this object itself.
            ItemSortingOrder[] sortingItems = GetComponentsInChildren<ItemSortingOrder>();
            //排序
            Array.Sort(sortingItems, (item1, item2) =>
            {
                //从大到小
                return item2.SortingOrder.CompareTo(item1.SortingOrder);
            });

            //修改sortingOrder
            int sortingOrder = _firstSortingOrder;
            // The sort above is descending, so the highest preset gets _firstSortingOrder: with
            // presets 5, 2, 9 and a first order of 10, the items get 9→10, 5→11 and 2→12.
            foreach (ItemSortingOrder item in sortingItems)
            {
                // Every renderer on the item's own object shares one order.
                Renderer[] renderers = item.GetComponents<Renderer>();
                foreach (Renderer render in renderers)
                {
                    render.sortingLayerName = _sortingLayerName;
                    render.sortingOrder = sortingOrder;
                }
                sortingOrder++;
            }

            // This is one past the last assigned order (13 in the trace above), or the first order
            // when there are no items.
            _lastSortingOrder = sortingOrder;
        }
    }
}
