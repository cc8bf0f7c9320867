using System;
using System.Collections.Generic;
using System.Threading;

namespace Lansatia.Base
{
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
