/*
 * A List that also keeps a cursor, which Next and Previous move one step at a time, wrapping
 * between the ends and flagging each wrap in FullCircle.
 */
using System.Collections.Generic;

namespace VelroLor.Framework.DataStructures
{
    public class CircularList<T> : List<T>
    {
        public T Current => this[_currentIndex];

        private int _currentIndex;
        public bool FullCircle { get; private set; }

        public CircularList()
        {
        }

        public CircularList(IEnumerable<T> collection) : base(collection)
        {
        }

        public CircularList(int capacity) : base(capacity)
        {
        }

        public T Next()
        {
            // The cursor starts at 0, so the first Next returns item 1; with three items the calls
            // return 1, 2, 0, and only the call returning 0 sets FullCircle.
            if (++_currentIndex == Count)
            {
                _currentIndex = 0;
                FullCircle = true;
                return Current;
            }
            FullCircle = false;
            return Current;
        }

        public T Previous()
        {
            if (--_currentIndex == -1)
            {
                _currentIndex = Count - 1;
                FullCircle = true;
                return Current;
            }
            FullCircle = false;
            return Current;
        }

        public void Reset()
        {
            _currentIndex = 0;
        }
    }
}
