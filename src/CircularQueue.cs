/*
 * Fixed-size FIFO ring over an array with the same index layout as the deque: _head is the front
 * item, _tail the next free slot, and head == tail means empty, so at most capacity - 1 items fit.
 * Enqueue and Dequeue each advance one index with wrap and do not consult Count, IsFull or
 * IsEmpty; those read-only properties and TryPeekAt give callers the state before they call.
 */
using System;

namespace Telreto
{
    // 참조 : https://www.geeksforgeeks.org/deque-set-1-introduction-applications/
    public class CircularQueue<T>
    {
        private T[] _items;
        
        private int _head;
        private int _tail;
        private int _capacity;
        
        public CircularQueue(int capacity)
        {
            _head = 0;
            _tail = 0;
            _capacity = capacity;
            _items = new T[_capacity];
        }
        
        /// <summary>
        /// Resets the indexes only; stored values stay until overwritten.
        /// </summary>
        public void Clear()
        {
            _head = 0;
            _tail = 0;
        }

        public void Enqueue(T item)
        {
            // Writes at the tail, then wraps the tail to 0 once it reaches capacity.
            _items[_tail++] = item;
            _tail %= _capacity;
        }

        public T Dequeue()
        {
            // Returns the front slot and advances the head with the same wrap.
            var ret = _items[_head++];
            _head %= _capacity;
            return ret;
        }

        public T Peek()
        {
            return _items[_head];    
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
                // Negative indexes count back from the tail, -1 being the newest item. Capacity 4,
                // head 2, tail 1 (Count 3): -1 gives sum 4, slot 0; -3 gives slot 2, the front; -4
                // is below -Count and fails.
                var sum = _capacity + _tail + index;

                if (index < -Count)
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
            // Visits items front to back, splitting into two runs when they wrap past the array
            // end; returns default(T) when no item matches.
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
                    // Wrapped count: tail 1, head 2, capacity 4 gives 1 + 2 = 3.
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
                    return true;
                }
                
                return false;
            }
        }
        
        public bool IsEmpty { get { return (_head == _tail); } }
    }    
}
