/*
 * Fixed-size double-ended queue over an array ring: _head indexes the first item and _tail the
 * slot after the last, both wrapping modulo _capacity. Pushes and pops at either end move one
 * index and refuse rather than grow, so the try-methods report full or empty through their bool
 * result. One slot always stays unused so that head == tail can mean empty; a deque built with
 * capacity 5 holds at most 4 items. Count, IsFull and the peek methods derive everything from the
 * two indexes.
 */
using System;

namespace Telreto
{
    // 참조 : https://www.geeksforgeeks.org/deque-set-1-introduction-applications/
    public class CircularDeque<T>
    {
        /// <summary>
        /// Backing ring; slots outside the head-to-tail range keep stale values, since Clear and
        /// the pops only move indexes.
        /// </summary>
        private T[] _items;
        
        private int _head;
        private int _tail;
        private int _capacity;
        
        public CircularDeque(int capacity)
        {
            _head = 0;
            _tail = 0;
            _capacity = capacity;
            _items = new T[_capacity];
        }
        
        /// <summary>
        /// Resets only the indexes; old values remain in the array until later pushes overwrite
        /// them.
        /// </summary>
        public void Clear()
        {
            _head = 0;
            _tail = 0;
        }
        
        public bool TryPushBack(T item)
        {
            // Refuses when advancing the tail would land on the head, which is the full state;
            // capacity 5, head 0, tail 4 gives idx 0 and returns false.
            var idx = (_tail + 1) % _capacity;
            
            if (idx == _head)
                return false;
            
            _items[_tail] = item;
            _tail = idx;
            
            return true;
        }

        public bool TryPopBack(out T outItem)
        {
            // Slot of the last item: adding _capacity keeps the operand non-negative, so tail 0
            // with capacity 5 gives 4.
            var idx = (_capacity + _tail - 1) % _capacity;
            
            if (_tail == _head)
            {
                outItem = default(T);
                return false;
            }

            outItem = _items[idx];
            _tail = idx;
            
            return true;
        }

        public bool TryPushFront(T item)
        {
            // Head moves back one with wrap, e.g. head 0 with capacity 5 becomes 4; meeting the
            // tail here means the ring is full.
            var idx = (_capacity + _head - 1) % _capacity;
            
            if (idx == _tail)
                return false;
            
            _items[idx] = item;
            _head = idx;
            
            return true;
        }

        public bool TryPopFront(out T outItem)
        {
            if (_head == _tail)
            {
                outItem = default(T);
                return false;
            }
            
            // Post-increment reads the current head slot before it advances; the modulo wraps head
            // 5 back to 0 for capacity 5.
            outItem = _items[_head++];
            _head %= _capacity;
            
            return true;
        }

        public T Peek()
        {
            return _items[_head];    
        }

        public T PeekAt(int index)
        {
            // The index is wrapped but not checked against Count.
            return _items[(_head + index) % _capacity];
        }

        public bool TryPeekFront(out T outItem)
        {
            return TryPeekAt(0, out outItem);
        }
        
        public bool TryPeekBack(out T outItem)
        {
            // TryPeekAt resolves -1 as the last item.
            return TryPeekAt(-1, out outItem);
        }
        
        public bool TryPeekAt(int index, out T outItem)
        {
            // 양수로 주어졌을 경우
            if (index >= 0)
            {
                if (index >= Count)
                {
                    outItem = default(T);
                    return false;
                }
                
                var idx = (_head + index) % _capacity;
                
                outItem = _items[idx];
                return true;
            }
            else
            {
                // Negative indexes count back from the tail, -1 being the last item; they are
                // checked against Count.
                var sum = _capacity + _tail + index;

                // sum < 0 happens only when index is below -(capacity + tail), which the Count
                // test also rejects. Capacity 5, head 3, tail 1, Count 3: index -1 gives sum 5,
                // slot 0; index -3 gives slot 3, the front; index -4 fails.
                if (sum < 0 || -index > Count)
                {
                    outItem = default(T);
                    return false;
                }

                var idx = sum % _capacity;
                outItem = _items[idx];
                return true;
            }
        }

        public T Find(Predicate<T> match)
        {
            // Scans in queue order: one run when the items are contiguous, otherwise head to the
            // array end and then 0 to tail. The first match wins; default(T) comes back when none
            // matches, which a caller can't tell from a matching default item.
            if (_head <= _tail)
            {
                for (int i = _head; i != _tail; ++i)
                {
                    var each = _items[i];
                    if (match(each))
                    {
                        return _items[i];
                    }
                }
            }
            else
            {
                for (int i = _head; i != _capacity; ++i)
                {
                    var each = _items[i];
                    if (match(each))
                    {
                        return _items[i];
                    }
                }
                
                for (int i = 0; i != _tail; ++i)
                {
                    var each = _items[i];
                    if (match(each))
                    {
                        return _items[i];
                    }
                }
            }

            return default(T);
        }

        public T Front { get { return _items[_head]; } }
        public T Back { get { return _items[(_capacity + _tail - 1) % _capacity]; } }
        
        public int Capacity { get { return _capacity; } }
        
        public int Count
        {
            get
            {
                if (_tail == _head)
                {
                    return 0;
                }
                else if (_tail > _head)
                {
                    return _tail - _head;
                }
                else
                {
                    // Wrapped case: items run from head to the array end plus 0 up to tail;
                    // capacity 5, head 3, tail 1 gives 1 + 2 = 3.
                    return _tail + (_capacity - _head);
                }
            }
        }
        
        public bool IsFull
        {
            get
            {
                // 꼬리가 머리보다 순환 한바퀴 적으면 full
                if (_tail + 1 == _head)
                    return true;
                else if (_head == 0 && (_tail == (_capacity - 1)))
                {
                    // Wrapped form of the same rule: tail on the last slot with head at 0 also
                    // leaves exactly one free slot.
                    return true;
                }
                
                return false;
            }
        }
        
        /// <summary>
        /// Equal indexes mean empty, never full, because the push checks keep one slot free.
        /// </summary>
        public bool IsEmpty { get { return (_head == _tail); } }
    }    
}
