/*
 * Stores many variable-length lists in one flat array and hands out lightweight views over them.
 * ListCollection.Load reads every list from a stream, appends all items to one buffer and records,
 * under each list's byte offset in the stream, where its items start and how many there are. The
 * indexer turns such an identifier into a ListCollectionItem, a read-only window of offset and
 * count over the shared buffer. Automa uses these identifiers as path ids and path-list ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.IO;

namespace ParserNet
{
    /// <summary>
    /// A window onto a buffer passed in by reference; it holds no items of its own apart from the
    /// one-item constructor's array.
    /// </summary>
    public class ListCollectionItem<T> : IEnumerable<T>
    {
        protected int _identifier;
        protected T[] _buffer;
        protected int _offset;
        protected int _count;

        /// <summary>
        /// Empty list with no buffer: Count is 0, so the indexer always throws and enumeration
        /// yields nothing.
        /// </summary>
        public ListCollectionItem()
        {
            _buffer = null;
            _count = 0;
            _offset = 0;
            _identifier = Automa.NULL_STATE_LIST_ID;
        }

        /// <summary>
        /// Wraps one item in its own buffer, as GetTransitionPathList does for a single path id.
        /// </summary>
        public ListCollectionItem(T item)
        {
            _buffer = new T[] { item };
            _count = 1;
            _offset = 0;
            _identifier = Automa.NULL_STATE_LIST_ID;
        }

        public ListCollectionItem(T[] buffer, int offset, int count, int identifier)
        {
            _buffer = buffer;
            _offset = offset;
            _count = count;
            _identifier = identifier;
        }

        public int Count
        {
            get { return _count; }
        }

        public int Identifier
        {
            get { return _identifier; }
        }

        public T this[int index]
        {
            get
            {
                CheckBounds(index);
                return _buffer[_offset + index];
            }
        }

        /// <summary>
        /// Bounds are checked against the window, not the buffer, so a view cannot reach
        /// neighbouring lists' items.
        /// </summary>
        protected void CheckBounds(int index)
        {
            if (index < 0 || index >= _count)
            {
                throw new ArgumentOutOfRangeException();
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < _count; i++)
            {
                yield return _buffer[i + _offset];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    public class ListCollection<T> : IEnumerable<ListCollectionItem<T>>
    {
        protected struct ListHeader
        {
            public int Offset;
            public int Count;
        }

        protected T[] _buffer;
        protected IDictionary<int, ListHeader> _headers;
        

        public ListCollection()
        {
            _buffer = null;
            _headers = new Dictionary<int, ListHeader>();
        }

        public void Load(BinaryReader reader, Func<BinaryReader, T> readItem)
        {
            _headers.Clear();
            List<T> list = new List<T>();
            // Section layout: list count, an int read into baseIndex, then each list as a length
            // int, an item count and that many items.
            int count = reader.ReadInt32();
            int baseIndex = reader.ReadInt32();
            long baseOffset = reader.BaseStream.Position;
            for (int n = 0; n < count; n++)
            {
                // The identifier is the list's byte offset measured from just after the section
                // header; with int items, a first list of 2 items takes 4 + 4 + 8 = 16 bytes, so
                // the second list's identifier is 16.
                int ident = (int)(reader.BaseStream.Position - baseOffset);
                int len = reader.ReadInt32();
                int itemCount = reader.ReadInt32();
                ListHeader header = new ListHeader();
                header.Count = itemCount;
                // Offset is where this list's first item will land in the flat buffer.
                header.Offset = list.Count;
                for (int i = 0; i < itemCount; i++)
                {
                    list.Add(readItem(reader));
                }
                _headers[ident] = header;
            }
            _buffer = list.ToArray();
        }

        public int Count
        {
            get { return _headers.Keys.Count; }
        }

        /// <summary>
        /// An identifier not recorded by Load throws KeyNotFoundException; each call builds a new
        /// view over the same buffer.
        /// </summary>
        public ListCollectionItem<T> this[int identifier]
        {
            get
            {
                ListHeader header = _headers[identifier];
                return new ListCollectionItem<T>(_buffer, header.Offset, header.Count, identifier);
            }
        }

        /// <summary>
        /// Yields lists in the dictionary's key order.
        /// </summary>
        public IEnumerator<ListCollectionItem<T>> GetEnumerator()
        {
            foreach (int ident in _headers.Keys)
            {
                yield return this[ident];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
