/*
 * A hash map from ulong keys to long values, built on two parallel arrays: bucket heads, and
 * entries holding key, value, next link and a live flag. Lookup, insert, remove and resize all
 * fold the key with (key ^ (key >> 31)) & 0x7fffffff and take it modulo the bucket count, so they
 * must keep that formula identical. Freed slots are chained into a free list and reused before the
 * entry array grows. Every mutation bumps a version that the struct enumerator checks, which is
 * why predicate removal advances past all matches before removing any.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime;
using System.Runtime.CompilerServices;

namespace Lansatia.Base {
    public class BinBlobKeyMap : IEnumerable<KeyValuePair<ulong, long>>
    {
        /// <summary>
        /// Head entry index of each chain, or -1 for an empty bucket; always the same length as
        /// _entries after Initialize or Resize.
        /// </summary>
        private int[] _buckets;
        private Entry[] _entries;

        /// <summary>
        /// Number of entry slots ever used, freed ones included; slots at or beyond it are
        /// untouched and are never scanned.
        /// </summary>
        private int _count;

        /// <summary>
        /// Bumped by every insert, overwrite, remove and non-empty clear, so any of them
        /// invalidates live enumerators.
        /// </summary>
        private int _version;
        /// <summary>
        /// Head of the freed-slot chain, linked through Entry.Next, or -1 when there are none.
        /// </summary>
        private int _freeList;
        private int _freeCount;

        /// <summary>
        /// Lower bound on sizes chosen by Initialize and Resize; setting it affects only later
        /// sizing, not the current arrays.
        /// </summary>
        private int _sizeHint;

        public int Count { get { return _count - _freeCount; } }

        public int SizeHint
        {
            set { _sizeHint = value; }
        }

        #region ItemNotFound Handler

        private void ItemNotFound()
        {
            throw new KeyNotFoundException();
        }

        #endregion

        #region Keyed accessors

        /// <summary>
        /// Getting a missing key throws KeyNotFoundException; setting adds a new entry or
        /// overwrites an existing one through Insert with add false.
        /// </summary>
        public long this[ulong key]
        {
            [MethodImpl( MethodImplOptions.AggressiveInlining )]
            [TargetedPatchingOptOut("")]
            get
            {
                int i = FindEntry(key);
                if (i >= 0) return _entries[i].Value;
                ItemNotFound();
                // Never reached because ItemNotFound always throws, but the language still
                // requires a return path.
                return default(long);
            }
            [MethodImpl( MethodImplOptions.AggressiveInlining )]
            [TargetedPatchingOptOut("")]
            set
            {
                Insert( key, value, false );
            }
        }

        #endregion Keyed accessors

        /// <summary>
        /// A capacity of 0 leaves both arrays null; they are created on the first Insert or
        /// EnsureCapacity.
        /// </summary>
        public BinBlobKeyMap(int capacity)
        {
            if (capacity < 0) throw new ArgumentOutOfRangeException();
            if (capacity > 0) Initialize(capacity);
        }

        /// <summary>
        /// With no arrays yet this initializes at the requested capacity, raised to _sizeHint;
        /// otherwise it steps the current size through NextSizingPrime until it reaches capacity
        /// and resizes only if the size changed, so it never shrinks.
        /// </summary>
        public void EnsureCapacity(int capacity)
        {
            if (_buckets == null)
            {
                Initialize(capacity);
                return;
            }
            int newSize = _entries.Length;
            while (newSize < capacity) newSize = PrimeHelper.NextSizingPrime(newSize);
            if (newSize != _entries.Length)
                Resize(newSize);
        }

        #region Inner methods

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        [TargetedPatchingOptOut("")]
        public void Add(ulong key, long value)
        {
            Insert( key, value, true );
        }

        /// <summary>
        /// Keeps the array lengths; resets every chain head but clears only the first _count slots,
        /// since later slots were never written.
        /// </summary>
        public void Clear()
        {
            if (_count <= 0) return;
            for (int i = 0; i < _buckets.Length; i++) _buckets[i] = -1;
            Array.Clear(_entries, 0, _count);
            _freeList = -1;
            _count = 0;
            _freeCount = 0;
            _version++;
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        [TargetedPatchingOptOut("")]
        public bool ContainsKey(ulong key)
        {
            return FindEntry(key) >= 0;
        }

        /// <summary>
        /// Returns the entry index or -1; null buckets mean nothing was ever stored. Example: key
        /// 2^32+5 shifted right by 31 is 2, the XOR gives 2^32+7, and the mask leaves 7, which is
        /// then taken modulo the bucket count.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        [TargetedPatchingOptOut("")]
        private int FindEntry(ulong key)
        {
            if (_buckets != null) {
                int i = (int)((key ^ (key >> 31)) & 0x7fffffff);
                for (int j = _buckets[i % _buckets.Length]; j >= 0; j = _entries[j].Next)
                {
                    if (_entries[j].Key == key) return j;
                }
            }
            return -1;
        }

        /// <summary>
        /// Called only while _buckets is null, so _count is still 0 and both arrays get the same
        /// prime size of at least capacity and _sizeHint.
        /// </summary>
        private void Initialize(int capacity)
        {
            if (capacity < _sizeHint) capacity = _sizeHint;
            int size = PrimeHelper.GetSizingPrime(capacity);
            _buckets = new int[size];
            for (int i = 0; i < _buckets.Length; i++) _buckets[i] = -1;
            _entries = new Entry[size];
            _freeList = -1;
        }

        #endregion

        #region Insert

        private void ThrowItemExists()
        {
            throw new ArgumentException();
        }

        /// <summary>
        /// Returns true when a new entry is created and false when an existing key's value is
        /// overwritten; with add true an existing key throws ArgumentException instead.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        [TargetedPatchingOptOut("")]
        public bool Insert(ulong key, long value, bool add)
        {
            if (_buckets == null) Initialize(0);
            int hashCode = (int)((key ^ (key >> 31)) & 0x7fffffff);
            int targetBucket = hashCode % _buckets.Length;

            int collisionCount = 0;
            for (int i = _buckets[targetBucket]; i >= 0; i = _entries[i].Next)
            {
                if (_entries[i].Key == key)
                {
                    if (add) ThrowItemExists();
                    _entries[i].Value = value;
                    _version++;
                    return false;
                }
                collisionCount++;
            }
            int index;
            // A freed slot is reused before the array grows; popping it moves the free-list head
            // to that slot's Next.
            if (_freeCount > 0)
            {
                index = _freeList;
                _freeList = _entries[index].Next;
                _freeCount--;
            }
            else
            {
                // Growth happens only when no slot is free and every slot is used; the target
                // bucket is recomputed because the modulus changed.
                if (_count == _entries.Length)
                {
                    Resize();
                    targetBucket = hashCode % _buckets.Length;
                }
                index = _count;
                _count++;
            }
            // The new entry is pushed on the front of its chain, so lookup order within a bucket
            // is newest first.
            Entry tmp;
            tmp.Next = _buckets[targetBucket];
            tmp.Key = key;
            tmp.Value = value;
            tmp.Live = true;
            _entries[index] = tmp;
            _buckets[targetBucket] = index;
            _version++;
            // A chain that already held more than 100 other keys triggers a rehash to about 1.25
            // times the size; with 1000 slots this asks GetSizingPrime for 1251.
            if (collisionCount > 100) Resize(PrimeHelper.GetSizingPrime(_entries.Length+_entries.Length/4+1));
            return true;
        }

        #endregion

        #region Resize

        /// <summary>
        /// Used only when every slot is full, so the new size comes from NextSizingPrime of the
        /// current count.
        /// </summary>
        private void Resize()
        {
            Resize(PrimeHelper.NextSizingPrime(_count));
        }

        /// <summary>
        /// Copies the first _count slots to the same indices, so indices and free-list links in
        /// dead slots stay valid; only live entries get new chain links. newSize must be at least
        /// _count, or Array.Copy throws.
        /// </summary>
        private void Resize(int newSize)
        {
            if (newSize < _sizeHint) newSize = _sizeHint;
            if (_buckets != null && _entries.Length == newSize) return;
            int[] newBuckets = new int[newSize];
            for (int index = 0; index < newBuckets.Length; ++index)
                newBuckets[index] = -1;
            Entry[] tmpEntries = new Entry[newSize];
            Array.Copy(_entries, 0, tmpEntries, 0, _count);
            for (int index = 0; index < _count; ++index)
            {
                if (tmpEntries[index].Live)
                {
                    var key = tmpEntries[index].Key;
                    int hashCode = (int)((key ^ (key >> 31)) & 0x7fffffff);
                    int targetBucket = hashCode % newSize;
                    tmpEntries[index].Next = newBuckets[targetBucket];
                    newBuckets[targetBucket] = index;
                }
            }
            _buckets = newBuckets;
            _entries = tmpEntries;
        }

        #endregion

        #region Remove

        /// <summary>
        /// Unlinks the entry by patching its predecessor or the bucket head, then overwrites the
        /// slot with a dead entry pushed onto the free list; _count is unchanged, so enumeration
        /// skips the slot by its Live flag.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        [TargetedPatchingOptOut("")]
        public bool Remove(ulong key)
        {
            if (_buckets != null)
            {
                var hash = (int)((key ^ (key >> 31)) & 0x7fffffff);
                int bucket = hash % _buckets.Length;
                int previous = -1;
                int index;
                for (index = _buckets[bucket]; index >= 0; index = _entries[index].Next)
                {
                    if (_entries[index].Key == key)
                    {
                        if (previous < 0)
                            _buckets[bucket] = _entries[index].Next;
                        else
                            _entries[previous].Next = _entries[index].Next;
                        Entry entry;
                        entry.Next = _freeList;
                        entry.Key = 0ul;
                        entry.Value = 0;
                        entry.Live = false;
                        _entries[index] = entry;
                        _freeList = index;
                        ++_freeCount;
                        ++_version;
                        return true;
                    }
                    previous = index;
                }
            }
            return false;
        }

        #endregion

        #region Get

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        [TargetedPatchingOptOut("")]
        public bool TryGetValue(ulong key, out long value)
        {
            int index = FindEntry(key);
            if (index >= 0)
            {
                value = _entries[index].Value;
                return true;
            }
            value = default(long);
            return false;
        }

        /// <summary>
        /// A missing key and a stored 0 both give 0 here; use TryGetValue to tell them apart.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        [TargetedPatchingOptOut("")]
        internal long GetValueOrDefault(ulong key)
        {
            int index = FindEntry(key);
            if (index >= 0) return _entries[index].Value;
            return default(long);
        }

        #endregion

        #region NoGC Enumerator

        /// <summary>
        /// Next is the chain link for live entries and the free-list link for dead ones; Live lets
        /// Resize and enumeration skip freed slots.
        /// </summary>
        private struct Entry
        {
            public ulong Key;
            public long Value;
            public int Next;
            public bool Live;
        }


        /// <summary>
        /// Walks slots in index order, not insertion order, once freed slots have been reused; it
        /// captures the map's version when created.
        /// </summary>
        [Serializable]
        public struct Enumerator : IEnumerator<KeyValuePair<ulong, long>>
        {
            private readonly BinBlobKeyMap _parent;
            private readonly int _version;
            private int _index;
            private KeyValuePair<ulong, long> _current;

            internal const int DictEntry = 1;
            internal const int KeyValuePair = 2;

            /// <summary>
            /// Restarts the scan but keeps the version captured at creation, so a map changed since
            /// then still makes MoveNext throw.
            /// </summary>
            public void Reset()
            {
                _index = 0;
                _current = new KeyValuePair<ulong, long>();
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            public KeyValuePair<ulong, long> Current
            {
                [MethodImpl( MethodImplOptions.AggressiveInlining )]
                [TargetedPatchingOptOut("")]
                get { return _current; }
            }

            internal
            Enumerator(BinBlobKeyMap parent)
            {
                _parent = parent;
                _version = parent._version;
                _index = 0;
                _current = new KeyValuePair<ulong, long>();
            }

            [MethodImpl( MethodImplOptions.AggressiveInlining )]
            [TargetedPatchingOptOut("")]
            public bool MoveNext()
            {
                // Fails as soon as the map has been changed since this enumerator was created,
                // even if the change did not touch visited slots.
                if (_version != _parent._version) throw new InvalidOperationException();

                // Use unsigned comparison since we set index to dictionary.count+1 when the enumeration ends.
                // dictionary.count+1 could be negative if dictionary.count is Int32.MaxValue
                while ((uint)_index < (uint)_parent._count)
                {
                    if (_parent._entries[_index].Live)
                    {
                        _current = new KeyValuePair<ulong, long>(_parent._entries[_index].Key, _parent._entries[_index].Value);
                        _index++;
                        return true;
                    }
                    _index++;
                }

                _index = _parent._count + 1;
                _current = new KeyValuePair<ulong, long>();
                return false;
            }

            public void Dispose()
            {
            }
        }

        /// <summary>
        /// Returning the struct lets foreach over this class avoid boxing; the interface overloads
        /// below box it.
        /// </summary>
        public Enumerator GetEnumerator()
        {
            return new Enumerator(this);
        }

        #endregion

        IEnumerator<KeyValuePair<ulong, long>> IEnumerable<KeyValuePair<ulong, long>>.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Removes every entry the condition accepts; the enumerator is first moved onto a live
        /// entry because the recursive step reads Current straight away.
        /// </summary>
        public void RemoveAllRecursive(Func<KeyValuePair<ulong, long>, bool> condition)
        {
            if (Count == 0) return;
            var enumerator = GetEnumerator();
            if (!enumerator.MoveNext()) return;
            RecursiveRemoveAll(condition, ref enumerator, 0);
        }

        /// <summary>
        /// Each level scans to the next match, remembers its key, advances, and recurses before
        /// removing, so every Remove runs after the enumerator is exhausted and never trips the
        /// version check. Example: matches in slots 2 and 5 give depth 0 at slot 2 and depth 1 at
        /// slot 5; MoveNext then fails, 5 is removed, and unwinding removes 2.
        /// </summary>
        private void RecursiveRemoveAll(
            Func<KeyValuePair<ulong, long>, bool> condition,
            ref Enumerator enumerator, int depth)
        {
            if (depth > 100)
            {
                // This really is ridiculous.
                // Test sessions have shown that you can trigger
                // this by entering one entry that should be removed
                // halfway through the enumerations. This is ridiculously
                // expensive, but this part of the code is triggered 
                // deep in the asset/update managers. If you end up here
                // you need to do something about your set/dictionary usage.

                var removeEntries = new Lyst<ulong>();
                // The current entry is tested before advancing because the caller already moved
                // the enumerator onto an unchecked entry.
                do
                {
                    if (condition(enumerator.Current))
                        removeEntries.Add(enumerator.Current.Key);
                }
                while (enumerator.MoveNext());
                foreach (var entry in removeEntries) Remove(entry);
                return;
            }
            while (true)
            {
                if (!condition(enumerator.Current)) {
                    if (!enumerator.MoveNext()) break;
                    continue;
                }
                var e = enumerator.Current.Key;
                // One stack level is used per matching entry, which is what the depth limit above
                // bounds.
                if (enumerator.MoveNext()) RecursiveRemoveAll(condition, ref enumerator, depth+1);
                Remove(e);
                break;
            }
        }
    }
}
