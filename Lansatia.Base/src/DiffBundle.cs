using System.Collections.Generic;

namespace Lansatia.Base
{
    /// <summary>
    ///     What SigBundle.Diff finds between two versions: the files to fetch (Summon), to
    ///     replace (Alter) and to remove (Vanish).
    /// </summary>
    public sealed class DiffBundle
    {
        public enum Fate
        {
            Summon,
            Alter,
            Vanish
        }

        public readonly List<Entry> Changes;

        public readonly string FromVersion;

        public readonly string ToVersion;


        public DiffBundle(string fromVersion, string toVersion, List<Entry> changes)
        {
            FromVersion = fromVersion;
            ToVersion = toVersion;
            Changes = changes;
        }


        public sealed class Entry
        {
            /// <summary>
            ///     The file's data from the compressed bundle; null for Vanish or when no data
            ///     stream was given.
            /// </summary>
            public readonly byte[] Data;

            public readonly Fate Fate;

            /// <summary>
            ///     The newer signature; null for Vanish.
            /// </summary>
            public readonly byte[] Hash;

            public readonly string RelativePath;


            public Entry(SigBundle.Entry entry, Fate fate, byte[] data)
            {
                RelativePath = entry.RelativePath;
                Hash = entry.Hash;
                Fate = fate;
                Data = data;
            }


            public Entry(string relativePath, Fate fate, byte[] data)
            {
                RelativePath = relativePath;
                Fate = fate;
                Data = data;
            }
        }
    }
}
