using System;
using System.Collections.Generic;

namespace Lansatia.Base
{
    public sealed partial class Blob
    {
        /// <summary>
        /// A master blob is the source of its data: Read refuses to update it.
        /// </summary>
        internal bool Master;

        /// <summary>
        /// Set while the blob sits in an allocator pool.
        /// </summary>
        internal bool ObjectPooled;

        /// <summary>
        /// The entry that holds this blob, null for a root blob. Entries of this blob take it as
        /// their Parent, so a change marks the chain of holding entries up to the root.
        /// </summary>
        internal BlobEntry ParentBlobEntry;

        /// <summary>
        /// Keys and string values with an abbreviation are written as its negated number in the
        /// binary form. The table is fixed, so a stream stays readable in any other process;
        /// index 0 is unused (0 means "write the text").
        /// </summary>
        private static readonly string[] AbbrevReverse = { null };

        private static readonly Dictionary<string, int> Abbrev = CreateAbbrev();

        private static Dictionary<string, int> CreateAbbrev()
        {
            var result = new Dictionary<string, int>(StringComparer.Ordinal);
            for (int i = 1; i < AbbrevReverse.Length; i++)
                result.Add(AbbrevReverse[i], i);
            return result;
        }

        /// <summary>
        /// Called for a key or string value that has no abbreviation. The table does not grow at
        /// run time (a number handed out here would mean nothing to a reader in another process),
        /// so the text is written in full.
        /// </summary>
        private static void NewKey(string key)
        {
        }

        private static readonly Comparison<KeyValuePair<string, BlobEntry>> EntriesSorter = EntriesSorterImpl;

        /// <summary>
        /// The strings of the list under key; an empty array when the key is missing.
        /// </summary>
        public string[] GetStringList(string key)
        {
            BlobEntry value;
            if (TryGetBlobEntry(key, out value) == false)
                return new string[0];
            List<BlobEntry> list = value.List();
            var result = new string[list.Count];
            for (int i = 0; i < list.Count; i++)
                result[i] = list[i].GetString();
            return result;
        }

        /// <summary>
        /// Deep compare: the same valid keys, each with the same kind and value. Deleted entries
        /// count as missing.
        /// </summary>
        public bool BlobEquals(Blob other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            int count = 0;
            foreach (KeyValuePair<string, BlobEntry> kv in _entries)
            {
                if (kv.Value.IsValid() == false)
                    continue;
                count++;
                BlobEntry otherEntry;
                if (other.TryGetBlobEntry(kv.Key, out otherEntry) == false)
                    return false;
                if (kv.Value.EntryEquals(otherEntry) == false)
                    return false;
            }

            foreach (KeyValuePair<string, BlobEntry> kv in other._entries)
                if (kv.Value.IsValid())
                    count--;
            return count == 0;
        }
    }
}
