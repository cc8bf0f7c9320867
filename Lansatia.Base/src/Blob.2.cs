using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Threading;
using Newtonsoft.Json;

namespace Lansatia.Base
{
    public sealed partial class Blob
    {
#region // Members

        /// <summary>
        /// Fills one entry from the token the reader already sits on, so the caller must have
        /// advanced to a value token first. Scalars return at once, while objects and arrays
        /// consume tokens up to their matching end token.
        /// </summary>
        private static void ReadJsonBlobEntry(JsonTextReader jr, BlobEntry entry, BlobAllocator allocator)
        {
            JsonToken tokenType = jr.TokenType;
            switch (tokenType)
            {
                case JsonToken.Integer:
                    entry.SetLong((long) jr.Value);
                    return;
                case JsonToken.Float:
                    entry.SetDouble((double) jr.Value);
                    return;
                case JsonToken.Boolean:
                    entry.SetBool((bool) jr.Value);
                    return;
                case JsonToken.String:
                    entry.SetString((string) jr.Value);
                    return;
                // The nested blob reads its own members up to the matching EndObject, so this call
                // only hands over the reader.
                case JsonToken.StartObject:
                    entry.Blob(allocator).ReadJsonBlob(jr, allocator);
                    break;
                case JsonToken.StartArray:
                    List<BlobEntry> entryList = entry.List();

                    // Reads array elements until EndArray. Comments and JSON nulls are skipped, so
                    // an array such as [1, null, 2] becomes a two-item list.
                    while (true)
                    {
                        jr.Read();
                        if (jr.TokenType == JsonToken.Comment)
                        {
                            continue;
                        }
                        if (jr.TokenType == JsonToken.EndArray)
                        {
                            break;
                        }
                        if (jr.TokenType == JsonToken.Null)
                        {
                            continue;
                        }
                        // List items carry no key, which -1 marks here. Each item takes the Master
                        // flag of its owning entry so that change tracking stays consistent inside
                        // lists.
                        BlobEntry node = allocator.NewBlobEntry(-1);
                        node.Master = entry.Master;
                        node.Parent = entry;
                        entryList.Add(node);
                        ReadJsonBlobEntry(jr, node, allocator);
                    }
                    break;

                // Null outside an array, and any other token, is rejected rather than turned into
                // an empty entry.
                default:
                    throw new Exception("Unsupported json token type: " + jr.TokenType);
            }
        }

        private static class BlobTagsHelper
        {
            /// <summary>
            /// Tags above BlobEmpty are not separate enum members: the distance above BlobEmpty is
            /// appended to the name. For example, a byte of 133 gives "BlobStart3".
            /// </summary>
            public static string ToString(BlobTags tag)
            {
                byte tagByte = (byte) tag;

                if (tagByte > (byte) BlobTags.BlobEmpty)
                {
                    return "BlobStart" + (tagByte - (byte) BlobTags.BlobEmpty);
                }

                switch (tag)
                {
                    case BlobTags.BlobStartV1:
                        return "BlobStartV1";
                    case BlobTags.BlobEmpty:
                        return "BlobEmpty";
                    case BlobTags.BlobDeleted:
                        return "BlobDeleted";
                    case BlobTags.BlobFalse:
                        return "BlobFalse";
                    case BlobTags.BlobTrue:
                        return "BlobTrue";
                    case BlobTags.BlobInt:
                        return "BlobInt";
                    case BlobTags.BlobFloat:
                        return "BlobFloat";
                    case BlobTags.BlobFloat4:
                        return "BlobFloat4";
                    case BlobTags.BlobString:
                        return "BlobString";
                    case BlobTags.BlobList:
                        return "BlobList";
                    case BlobTags.BlobIntRaw8:
                        return "BlobIntRaw";
                    case BlobTags.BlobIntZero:
                        return "BlobIntZero";
                    case BlobTags.BlobFloatZero:
                        return "BlobFloatZero";
                    case BlobTags.BlobFloatOne:
                        return "BlobFloatOne";
                    case BlobTags.BlobStringEmpty:
                        return "BlobStringEmpty";
                    default:
                        throw new ArgumentOutOfRangeException("BlobTags: " + tag);
                }
            }
        }

        /// <summary>
        /// Values from 129 upward mark the start of a blob and values 1 to 13 mark entry payloads.
        /// The numbers are part of the stored format, so existing values must not change.
        /// </summary>
        private enum BlobTags : byte
        {
            BlobStartV1 = 128 + 1,

            BlobEmpty = 128 + 2, // Start of empty blob

            BlobDeleted = 1,

            BlobFalse = 2,
            BlobTrue = 3,

            BlobInt = 4,
            BlobFloat = 5,
            BlobString = 6,
            BlobList = 7,
            BlobIntRaw8 = 8,
            BlobIntZero = 9,
            BlobFloatZero = 10,
            BlobStringEmpty = 11,
            BlobFloatOne = 12,
            BlobFloat4 = 13
        }

#endregion

        /// <summary>
        /// Compact, unsorted JSON meant for display. Keys keep the dictionary's enumeration order,
        /// and the invariant culture keeps number output the same on every machine.
        /// </summary>
        public override string ToString()
        {
            using (var sw = new StringWriter(CultureInfo.InvariantCulture))
            {
                using (var jw = new JsonTextWriter(sw))
                { 
                    jw.Culture = CultureInfo.InvariantCulture;
                    jw.Formatting = Formatting.None;
                    jw.Indentation = 0;
                    jw.IndentChar = ' ';
                    SaveToJson(jw, false);
                    jw.Flush();
                }
                return sw.ToString();
            }
        }

        /// <summary>
        /// The StreamWriter is opened with leaveOpen true, so disposing the writer flushes it but
        /// leaves the caller's stream open. The output ends with a newline.
        /// </summary>
        public void SaveJsonStream(Stream stream)
        {
            using (var jw = new JsonTextWriter(new StreamWriter(stream, EncodingUtf8NoBom.Utf8NoBom, 1024, true)))
            {
                jw.Culture = CultureInfo.InvariantCulture;
                jw.Formatting = Formatting.Indented;
                jw.Indentation = 2;
                jw.IndentChar = ' ';
                SaveToJson(jw, true);
                jw.WriteRaw("\n");
                jw.Flush();
            }
        }

        private static int EntriesSorterImpl(KeyValuePair<string, BlobEntry> x, KeyValuePair<string, BlobEntry> y)
        {
            return string.Compare(x.Key, y.Key, StringComparison.Ordinal);
        }

        /// <summary>
        /// When prettify is set, keys are sorted with an ordinal comparison so the same data always
        /// produces the same text. Entries that fail IsValid are left out in both modes.
        /// </summary>
        public void SaveToJson(JsonTextWriter ts, bool prettify)
        {
            ts.WriteStartObject();


            if (prettify)
            {
                // The entries are copied into an array and sorted there, which leaves _entries
                // unchanged.
                KeyValuePair<string, BlobEntry>[] sorter = new KeyValuePair<string, BlobEntry>[_entries.Count];
                int i = 0;
                foreach (var entry in _entries)
                {
                    sorter[i++] = entry;
                }

                Array.Sort(sorter, EntriesSorter);
                foreach (var entry in sorter)
                {
                    if (entry.Value.IsValid())
                    {
                        ts.WritePropertyName(entry.Key, true);
                        entry.Value.SaveToJson(ts, prettify);
                    }
                }
            }
            else
            {
                foreach (var entry in _entries)
                {
                    if (entry.Value.IsValid())
                    {
                        ts.WritePropertyName(entry.Key, true);
                        entry.Value.SaveToJson(ts, prettify);
                    }
                }
            }
            ts.WriteEndObject();
        }

        /// <summary>
        /// Borrows an allocator from the shared pool for the duration of the call. Blob is set to
        /// null even if deallocation throws, so the caller cannot keep using the pooled object.
        /// </summary>
        public static void Deallocate(ref Blob blob)
        {
            BlobAllocator allocator = BlobAllocator.AcquireAllocator();
            try
            {
                Deallocate(ref blob, allocator);
            }
            finally
            {
                BlobAllocator.ReleaseAllocator(ref allocator);
                blob = null;
            }
        }

        /// <summary>
        /// Only a root blob may be released this way. A child blob goes back to the pool through
        /// its owning entry, otherwise it would stay referenced from that entry while being reused.
        /// </summary>
        public static void Deallocate(ref Blob blob, BlobAllocator allocator)
        {
            if (blob == null)
                throw new ArgumentNullException("blob");
            if (blob.ParentBlobEntry != null)
                throw new Exception("Can not Deallocate a Blob that is a child of another Blob");

            foreach (var entry in blob._entries)
            {
                entry.Value.Deallocate(allocator);
            }
            blob._entries.Clear();
            // -1 marks the cache as invalid. The slots are also cleared so the pooled blob holds
            // no references to released entries.
            blob._entriesCacheLength = -1; // Invalidate cache!
            for (int i = 0; i < blob._entriesCache.Length; i++)
                blob._entriesCache[i] = null;

            allocator.ReleaseBlob(ref blob);
        }

        /// <summary>
        /// Master is turned off while reading and restored afterwards, including when the previous
        /// value was false. If Read throws, Master stays false.
        /// </summary>
        public void ReadConstructionStream(MemoryStream stream, BlobAllocator allocator)
        {
            bool wasMaster = Master;
            Master = false;
            Read(stream, allocator);
            Master = wasMaster;
        }

        public void InternalizeStrings()
        {
            if (_entries.Count == 0)
                return;

            List<KeyValuePair<string, BlobEntry>> spare = BlobAllocator.AcquireInternalizerSpare();
            InternalizeStrings(spare);
            BlobAllocator.ReleaseInternalizerSpare(ref spare);
        }

        /// <summary>
        /// Re-adds every key as an interned string so that identical keys across many blobs share
        /// one string instance. The spare list is used as scratch space, because the dictionary
        /// cannot be changed while it is being enumerated. The list is cleared before the recursion
        /// so that child blobs can reuse it.
        /// </summary>
        public void InternalizeStrings(List<KeyValuePair<string, BlobEntry>> spare)
        {
            if (_entries.Count == 0)
                return;

            foreach (var entry in _entries)
            {
                spare.Add(entry);
            }
            _entries.Clear();

            foreach (var entry in spare)
            {
                _entries.Add(string.Intern(entry.Key), entry.Value);
            }
            spare.Clear();

            foreach (var entry in _entries)
            {
                entry.Value.InternalizeStrings(spare);
            }
        }
    }


    /// <summary>
    /// Each allocator keeps its own queues, which have no locks, so one allocator must be used by
    /// only one thread at a time. The static stacks are shared pools guarded by spin locks. Local
    /// queues refill from the shared stacks in batches of up to 100.
    /// </summary>
    public sealed class BlobAllocator
    {
        public static BlobAllocator AcquireAllocator()
        {
            bool lockTaken = false;

            AllocatorsLock.Enter(ref lockTaken);

            BlobAllocator allocator = null;

            if (Allocators.Count > 0)
            {
                allocator = Allocators.Pop();
            }

            AllocatorsLock.Exit();
            return allocator ?? (new BlobAllocator());
        }

        /// <summary>
        /// Anything above 100 items in each local queue goes back to the shared stacks, so an
        /// allocator returned to the pool keeps at most 100 of each kind. The caller's reference is
        /// set to null.
        /// </summary>
        public static void ReleaseAllocator(ref BlobAllocator allocator)
        {
            if (allocator._blobs.Count > 100)
            {
                bool lockTaken = false;
                BlobsLock.Enter(ref lockTaken);
                while (allocator._blobs.Count > 100)
                {
                    Blobs.Push(allocator._blobs.Dequeue());
                }
                BlobsLock.Exit();
            }
            if (allocator._entries.Count > 100)
            {
                bool lockTaken = false;
                EntriesLock.Enter(ref lockTaken);
                while (allocator._entries.Count > 100)
                {
                    Entries.Push(allocator._entries.Dequeue());
                }
                EntriesLock.Exit();
            }
            if (allocator._lists.Count > 100)
            {
                bool lockTaken = false;
                ListsLock.Enter(ref lockTaken);
                while (allocator._lists.Count > 100)
                {
                    Lists.Push(allocator._lists.Dequeue());
                }
                ListsLock.Exit();
            }

            bool lockTaken2 = false;
            AllocatorsLock.Enter(ref lockTaken2);
            Allocators.Push(allocator);
            AllocatorsLock.Exit();
            allocator = null;
        }

        public static List<KeyValuePair<string, BlobEntry>> AcquireInternalizerSpare()
        {
            bool lockTaken = false;

            SparesLock.Enter(ref lockTaken);
            List<KeyValuePair<string, BlobEntry>> spare = null;
            if (Spares.Count > 0)
            {
                spare = Spares.Pop();
            }
            SparesLock.Exit();
            return spare ?? (new List<KeyValuePair<string, BlobEntry>>());
        }

        public static void ReleaseInternalizerSpare(ref List<KeyValuePair<string, BlobEntry>> value)
        {
            bool lockTaken = false;
            SparesLock.Enter(ref lockTaken);
            Spares.Push(value);
            value = null;
            SparesLock.Exit();
        }

        /// <summary>
        /// Takes a blob from the shared stack first. The ObjectPooled check catches an object that
        /// was handed out twice. With an empty stack, the request falls through to a pooled
        /// allocator.
        /// </summary>
        public static Blob Blob(bool master)
        {
            Blob blob;
            bool lockTaken = false;
            BlobsLock.Enter(ref lockTaken);

            if (Blobs.Count > 0)
            {
                blob = Blobs.Pop();

                if (!blob.ObjectPooled)
                {
                    ThrowObjectReUse();
                }
                blob.ObjectPooled = false;
                blob.Master = master;
                BlobsLock.Exit();
                return blob;
            }
            BlobsLock.Exit();
            BlobAllocator allocator = AcquireAllocator();
            blob = allocator.NewBlob(master);
            ReleaseAllocator(ref allocator);
            return blob;
        }

        public static BlobEntry BlobEntry(int keyAbbreviation)
        {
            BlobEntry blobEntry;
            bool lockTaken = false;
            EntriesLock.Enter(ref lockTaken);
            if (Entries.Count > 0)
            {
                blobEntry = Entries.Pop();

                // An entry in the pool must be flagged as pooled and reset to Invalid, which
                // ReleaseBlobEntry guarantees. Anything else means it was released twice or
                // changed after release.
                if (!blobEntry.ObjectPooled || blobEntry.Kind != BlobEntryKind.Invalid)
                {
                    ThrowObjectReUse();
                }

                blobEntry.ObjectPooled = false;
                blobEntry.KeyAbbreviation = keyAbbreviation;
                EntriesLock.Exit();
                return blobEntry;
            }
            EntriesLock.Exit();
            BlobAllocator allocator = AcquireAllocator();
            blobEntry = allocator.NewBlobEntry(keyAbbreviation);
            ReleaseAllocator(ref allocator);
            return blobEntry;
        }

        public Blob NewBlob(bool master)
        {
            if (_blobs.Empty())
            {
                return new Blob(master);
            }
            Blob blob = _blobs.Dequeue();
            if (!blob.ObjectPooled)
            {
                ThrowObjectReUse();
            }
            blob.ObjectPooled = false;
            blob.Master = master;
            // Once the last local blob has been handed out, up to 100 blobs are pulled in from the
            // shared stack, so the lock is taken once per batch rather than once per request.
            if (_blobs.Empty())
            {
                bool lockTaken = false;
                BlobsLock.Enter(ref lockTaken);
                int max = Blobs.Count;
                if (max > 100)
                    max = 100;
                for (int i = 0; i < max; i++)
                    _blobs.Enqueue(Blobs.Pop());
                BlobsLock.Exit();
            }
            return blob;
        }

        /// <summary>
        /// A list taken from the queue was already cleared by ReleaseList. Count is used only as
        /// the capacity when a new list has to be created.
        /// </summary>
        internal List<BlobEntry> NewList(int count)
        {
            if (_lists.Empty())
            {
                return new List<BlobEntry>(count);
            }
            List<BlobEntry> list = _lists.Dequeue();

            if (_lists.Empty())
            {
                bool lockTaken = false;
                ListsLock.Enter(ref lockTaken);
                int max = Lists.Count;
                if (max > 100)
                    max = 100;
                for (int i = 0; i < max; i++)
                    _lists.Enqueue(Lists.Pop());
                ListsLock.Exit();
            }
            return list;
        }

        internal void ReleaseList(List<BlobEntry> list)
        {
            list.Clear();
            _lists.Enqueue(list);
        }

        public BlobEntry NewBlobEntry(int keyAbbreviation)
        {
            if (_entries.Empty())
            {
                return new BlobEntry(null, keyAbbreviation);
            }

            BlobEntry blobEntry = _entries.Dequeue();

            if (!blobEntry.ObjectPooled || blobEntry.Kind != BlobEntryKind.Invalid)
            {
                ThrowObjectReUse();
            }

            blobEntry.ObjectPooled = false;
            blobEntry.KeyAbbreviation = keyAbbreviation;
            if (_entries.Empty())
            {
                bool lockTaken = false;
                EntriesLock.Enter(ref lockTaken);
                int max = Entries.Count;
                if (max > 100)
                    max = 100;
                for (int i = 0; i < max; i++)
                    _entries.Enqueue(Entries.Pop());
                EntriesLock.Exit();
            }
            return blobEntry;
        }

        private static void ThrowObjectReUse() { throw new Exception("Detected object reuse issue."); }

        /// <summary>
        /// Releasing twice throws ObjectDisposedException. The parent link is cut so that a pooled
        /// blob does not keep its old tree alive.
        /// </summary>
        internal void ReleaseBlob(ref Blob blob)
        {
            if (blob.ObjectPooled) ThrowBlobDispose();
            blob.ObjectPooled = true;

            blob.ParentBlobEntry = null;

            _blobs.Enqueue(blob);
            blob = null;
        }

        /// <summary>
        /// Resets the entry to Invalid with no payload, which NewBlobEntry relies on when it takes
        /// the entry back out of the pool.
        /// </summary>
        internal void ReleaseBlobEntry(BlobEntry blobEntry)
        {
            if (blobEntry.ObjectPooled) ThrowBlobDispose();

            blobEntry.ObjectPooled = true;

            blobEntry.Kind = BlobEntryKind.Invalid;
            blobEntry.O = null;
            blobEntry.Changed = false;
            blobEntry.Parent = null;

            _entries.Enqueue(blobEntry);
        }

        private static void ThrowBlobDispose() { throw new ObjectDisposedException("Blob"); }


        /// <summary>
        /// Clears only the shared stacks and leaves objects held by allocators currently in use
        /// alone. The aggressive flag has no effect here.
        /// </summary>
        public static void Cleanup(bool aggressive)
        {
            bool lockTaken = false;
            AllocatorsLock.Enter(ref lockTaken);
            Allocators.Clear();
            AllocatorsLock.Exit();
            lockTaken = false;
            BlobsLock.Enter(ref lockTaken);
            Blobs.Clear();
            BlobsLock.Exit();
            lockTaken = false;
            EntriesLock.Enter(ref lockTaken);
            Entries.Clear();
            EntriesLock.Exit();
            lockTaken = false;
            ListsLock.Enter(ref lockTaken);
            Lists.Clear();
            ListsLock.Exit();
            lockTaken = false;
            SparesLock.Enter(ref lockTaken);
            Spares.Clear();
            SparesLock.Exit();
        }


        public static BlobEntry ListEntry()
        {
            return BlobEntry(-1);
        }

        private readonly Queue<Blob> _blobs = new Queue<Blob>();
        private readonly Queue<BlobEntry> _entries = new Queue<BlobEntry>();
        private readonly Queue<List<BlobEntry>> _lists = new Queue<List<BlobEntry>>();

        public BlobAllocator()
        {
        }

        private static SpinLock AllocatorsLock = new SpinLock(false);
        private static readonly Stack<BlobAllocator> Allocators = new Stack<BlobAllocator>();
        private static SpinLock BlobsLock = new SpinLock(false);
        private static readonly Stack<Blob> Blobs = new Stack<Blob>();
        private static SpinLock EntriesLock = new SpinLock(false);
        private static readonly Stack<BlobEntry> Entries = new Stack<BlobEntry>();
        private static SpinLock ListsLock = new SpinLock(false);
        private static readonly Stack<List<BlobEntry>> Lists = new Stack<List<BlobEntry>>();
        private static SpinLock SparesLock = new SpinLock(false);
        private static readonly Stack<List<KeyValuePair<string, BlobEntry>>> Spares = new Stack<List<KeyValuePair<string, BlobEntry>>>();
    }
}
