/*
 * Holds a per-path map of byte signatures for one version of a repository, reads it from and
 * writes it to streams, and compares two such maps to produce the change list a client needs. Read
 * and Write share one layout: magic, version string, count, then path, length and bytes for each
 * entry. Extract instead builds entries from a stream in compressed-bundle layout, keeping each
 * entry's compressed bytes as its signature and taking the version from the caller. Diff and
 * Equals work only on the in-memory Entries map, which Add fills keyed by relative path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Lansatia.Base
{
    /// <summary>
    ///     A SigBundle is a file-signature format. It allows finding
    ///     the difference between two repositories, which is very important
    ///     when deciding what the client has to download.
    /// </summary>
    public sealed class SigBundle
    {
        /// <summary>
        /// Must be the first VLQ of a stream for Read to accept it, and Write emits it first.
        /// </summary>
        private const long Magic = 4026777325L;

        /// <summary>
        /// Keyed by Entry.RelativePath; the field is readonly, but callers can still change the
        /// dictionary itself.
        /// </summary>
        public readonly Dictionary<string, Entry> Entries = new Dictionary<string, Entry>();

        public readonly string Version;


        public SigBundle(string version)
        {
            Version = version;
        }


        public int Count
        {
            get { return Entries.Count; }
        }


        public void Add(Entry entry)
        {
            // Dictionary.Add throws ArgumentException on a repeated path, so a stream that lists
            // the same path twice makes Read or Extract fail.
            Entries.Add(entry.RelativePath, entry);
        }


        /// <summary>
        ///     Takes a <see cref="CompressBundle" />, but doesn't warn about a
        ///     mismatched version for backwards compatability purposes.
        /// </summary>
        public static SigBundle Extract(string version, Stream source)
        {
            var sigBundle = new SigBundle(version);

            var magic = source.ReadVlq();
            // Checked with CompressBundle.CheckMagic rather than against this class's Magic,
            // because this stream is read in the compressed-bundle layout.
            CompressBundle.CheckMagic(magic);

            var count = source.ReadVlq();

            for (var i = 0; i < count; i++)
            {
                var relativePath = source.ReadString();
                var sizeC = source.ReadVlq();
                CheckLength(sizeC, source);
                var compressed = new byte[sizeC];
                source.ReadFull(compressed, 0, compressed.Length);
                var sizeD = source.ReadVlq();
                // Skips the next sizeD bytes without reading them, so only the compressed bytes
                // are kept; this needs a seekable stream.
                source.Seek(sizeD, SeekOrigin.Current);

                var sigEntry = new Entry(relativePath, compressed);
                sigBundle.Add(sigEntry);
            }

            return sigBundle;
        }


        public static SigBundle Read(Stream source)
        {
            var magic = source.ReadVlq();
            if (magic != Magic)
            {
                throw new Exception("While reading FileSigBundle, got wrong magic: " + magic.ToString(CultureInfo.InvariantCulture));
            }
            var version = source.ReadString();
            var bundle = new SigBundle(version);

            var count = source.ReadVlq();
            for (var i = 0; i < count; i++)
            {
                var path = source.ReadString();

                var hashLength = source.ReadVlq();
                // Checked before the allocation, so a corrupt negative or oversized length throws
                // a clear exception instead of failing in the array allocation or in ReadFull.
                CheckLength(hashLength, source);
                var hash = new byte[hashLength];
                source.ReadFull(hash, 0, hash.Length);

                bundle.Add(new Entry(path, hash));
            }

            return bundle;
        }


        private static void CheckLength(long length, Stream source)
        {
            // On a non-seekable stream only negative values are rejected, since the remaining
            // length is unknown; with 10 bytes left, a length of 10 passes and 11 throws.
            if (length < 0 || (source.CanSeek && length > source.Length - source.Position))
            {
                throw new Exception("While reading SigBundle, got invalid length: " + length.ToString(CultureInfo.InvariantCulture));
            }
        }


        public void Write(Stream target)
        {
            target.WriteVlq(Magic);
            target.WriteString(Version);
            target.WriteVlq(Count);

            var sortedKeys = Entries.Keys.ToArray();
            // The ordinal sort makes the same entries produce the same bytes whatever the
            // dictionary order or culture.
            Array.Sort(sortedKeys, string.CompareOrdinal);

            foreach (var key in sortedKeys)
            {
                var entry = Entries[key];
                target.WriteString(entry.RelativePath);
                target.WriteVlq(entry.Hash.Length);
                target.Write(entry.Hash, 0, entry.Hash.Length);
            }
        }


        public DiffBundle Diff(SigBundle other, Stream newData)
        {
            var changes = new List<DiffBundle.Entry>();

            // Returns null when no stream was given, which lets Equals diff without any data;
            // otherwise it returns the entry's compressed data and throws if the path is missing.
            Func<Entry, byte[]> compGetter = delegate(Entry entry)
            {
                if (newData == null)
                {
                    return null;
                }
                var path = entry.RelativePath;
                // Rewinds before every lookup, so each search starts at the beginning of the
                // stream and not where the previous lookup left it.
                newData.Seek(0, SeekOrigin.Begin);
                var comp = CompressBundle.RetrieveEntry(path, newData);
                if (comp == null)
                {
                    throw new Exception("When diffing " + Version + " with " + other.Version +
                                        ", couldn't find " + path);
                }
                return comp.Data;
            };

            // Example: ours {a:h1, b:h2} and other {b:h3, c:h4} yield Alter for b and Summon for a
            // here, then Vanish for c below; a path present in both with equal bytes adds nothing.
            foreach (var entry in Entries.Values)
            {
                Entry otherFile;
                if (other.Entries.TryGetValue(entry.RelativePath, out otherFile))
                {
                    // In both, but diff.
                    if (!otherFile.Equals(entry))
                    {
                        changes.Add(new DiffBundle.Entry(entry, DiffBundle.Fate.Alter, compGetter(entry)));
                    }
                }
                else
                {
                    // In ours, not in other. To be summoned.
                    changes.Add(new DiffBundle.Entry(entry, DiffBundle.Fate.Summon, compGetter(entry)));
                }
            }

            // In other, not in ours. To be vanished.
            changes.AddRange(
                from hash in other.Entries.Keys
                where !Entries.ContainsKey(hash)
                select new DiffBundle.Entry(hash, DiffBundle.Fate.Vanish, null));

            // The DiffBundle runs from other's version to this one's, so this bundle is treated as
            // the newer side.
            return new DiffBundle(other.Version, Version, changes);
        }


        public bool Equals(SigBundle other)
        {
            // With no data stream, compGetter reads nothing; the bundles are equal only when no
            // path was added, removed or changed in either direction.
            return Diff(other, null).Changes.Count == 0;
        }


        public sealed class Entry
        {
            public readonly byte[] Hash;
            public readonly string RelativePath;


            public Entry(string path, byte[] hash)
            {
                RelativePath = path;
                Hash = hash;
            }


            public bool Equals(Entry other)
            {
                // Compares hashes byte by byte, since arrays would otherwise compare by reference.
                return RelativePath.Equals(other.RelativePath) && Hash.SequenceEqual(other.Hash);
            }
        }
    }
}
