/*
 * A list addressed by absolute indexes that can be cleared forward: Clear moves the base index
 * past the items held without shrinking the backing list, so storage is reused while indexes keep
 * growing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ParserNet
{
    public class OffsetList<T>
    {
        protected int _baseIndex;
        protected int _count;
        protected List<T> _list;

        public OffsetList()
        {
            _list = new List<T>();
        }

        public void Clear()
        {
            _baseIndex += _count;
            _count = 0;
        }

        public void Reset()
        {
            _count = 0;
            _baseIndex = 0;
        }

        public int BaseIndex
        {
            get
            {
                return _baseIndex;
            }
            set
            {
                _baseIndex = value;
            }
        }

        public T Last()
        {
            return Last(0);
        }
        
        public T Last(int lastIndex)
        {
            // lastIndex counts back from the end: Last(0) is the item at Count - 1, Last(1) the
            // one before it.
            return this[Count - lastIndex - 1];
        }

        public T this[int index]
        {
            get
            {
                // Checks no bounds against _count, only the backing list's own range.
                return _list[index - _baseIndex];
            }
            set
            {
                // Writing past the end grows the count to cover the index, and on an empty list
                // the first written index becomes the new base; with base 5 and 1 item, writing
                // index 8 gives count 4 and stores at slot 3.
                int absIndex = index - _baseIndex;
                if (absIndex >= _count)
                {
                    if (_count == 0)
                    {
                        _baseIndex = index;
                        _count++;
                    }
                    else
                    {
                        _count += absIndex - _count + 1;
                    }
                    // The backing list only grows, so slots skipped over after a Clear can still
                    // hold earlier values.
                    while (_count > _list.Count)
                    {
                        _list.Add(default(T));
                    }
                }
                _list[index - _baseIndex] = value;
            }
        }

        public int Count
        {
            get
            {
                // The absolute index past the last item held, so Last reads the last item.
                return _baseIndex + _count;
            }
        }
    }
}
