using System;
using System.Collections;
using System.Collections.Generic;

namespace Lansatia.Base
{
    /// <summary>
    /// A growable array list whose backing array (Internal) and count are open to the library, with
    /// a version that LystEnumerator checks.
    /// </summary>
    public sealed class Lyst<T> : IEnumerable<T>
    {
        internal T[] Internal = new T[4];
        internal int CountInternal;
        internal int _version;

        public int Count => CountInternal;

        public T this[int index]
        {
            get
            {
                if ((uint)index >= (uint)CountInternal)
                    throw new ArgumentOutOfRangeException(nameof(index));
                return Internal[index];
            }
            set
            {
                if ((uint)index >= (uint)CountInternal)
                    throw new ArgumentOutOfRangeException(nameof(index));
                Internal[index] = value;
                _version++;
            }
        }

        public void Add(T item)
        {
            Insert(CountInternal, item);
        }

        public void Insert(int index, T item)
        {
            if ((uint)index > (uint)CountInternal)
                throw new ArgumentOutOfRangeException(nameof(index));
            if (CountInternal == Internal.Length)
                Array.Resize(ref Internal, Internal.Length * 2);
            Array.Copy(Internal, index, Internal, index + 1, CountInternal - index);
            Internal[index] = item;
            CountInternal++;
            _version++;
        }

        public bool Remove(T item)
        {
            var index = Array.IndexOf(Internal, item, 0, CountInternal);
            if (index < 0)
                return false;
            RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            if ((uint)index >= (uint)CountInternal)
                throw new ArgumentOutOfRangeException(nameof(index));
            CountInternal--;
            Array.Copy(Internal, index + 1, Internal, index, CountInternal - index);
            Internal[CountInternal] = default(T);
            _version++;
        }

        public void Clear()
        {
            Array.Clear(Internal, 0, CountInternal);
            CountInternal = 0;
            _version++;
        }

        public LystEnumerator<T> GetEnumerator()
        {
            return new LystEnumerator<T>(this);
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
