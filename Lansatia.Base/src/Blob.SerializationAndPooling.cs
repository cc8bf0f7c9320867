/*
 * Converts blobs to and from JSON, gives names to binary tag bytes, and returns blobs and their
 * entries to an allocator. ReadJsonBlobEntry reads JSON recursively and fills one entry from the
 * current token. It passes objects to the nested blob's ReadJsonBlob and builds list entries for
 * arrays. All output goes through SaveToJson: ToString calls it for compact JSON in the map's
 * order, and SaveJsonStream calls it for indented JSON with sorted keys. Deallocate empties a root
 * blob before handing it to the allocator, and InternalizeStrings rebuilds each entry map with
 * interned keys, passing one pooled spare list down the tree.
 */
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
        /// <summary>
        /// Fills entry from the token the reader is on now, so callers must move the reader onto
        /// the value first. Scalar tokens are read without advancing, while arrays are consumed
        /// here up to their EndArray.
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
                case JsonToken.StartObject:
                    entry.Blob(allocator).ReadJsonBlob(jr, allocator);
                    break;
                case JsonToken.StartArray:
                    List<BlobEntry> entryList = entry.List();

                    // Each pass reads one token. Comments and nulls are skipped, so [1, null, 2]
                    // gives a two-element list, and EndArray ends the loop.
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
                        // Each element gets a fresh entry that copies the list entry's Master flag
                        // and points back to it as Parent before recursion fills it, so arrays and
                        // objects can nest at any depth.
                        BlobEntry node = allocator.NewBlobEntry(-1);
                        node.Master = entry.Master;
                        node.Parent = entry;
                        entryList.Add(node);
                        ReadJsonBlobEntry(jr, node, allocator);
                    }
                    break;

                // A null outside an array, or any other token such as EndObject, ends up here and
                // aborts the read.
                default:
                    throw new Exception("Unsupported json token type: " + jr.TokenType);
            }
        }

        private static class BlobTagsHelper
        {
            /// <summary>
            /// Tags above BlobEmpty are printed as an offset instead of a name: a tag byte of 133
            /// gives "BlobStart3". Any other value without a case, such as 0, throws.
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
        /// Values of 129 and above mark the start of a blob, and values 1 to 13 tag single entries.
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

        /// <summary>
        /// Produces single-line JSON in invariant culture, with keys in the entry map's enumeration
        /// order and not sorted.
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
        /// Produces indented JSON with two-space indentation, sorted keys and a trailing newline.
        /// The StreamWriter is created with leaveOpen set, so disposing the JSON writer flushes the
        /// output but leaves the caller's stream open.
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

        /// <summary>
        /// Ordinal comparison keeps the sorted key order the same whatever the current culture.
        /// </summary>
        private static int EntriesSorterImpl(KeyValuePair<string, BlobEntry> x, KeyValuePair<string, BlobEntry> y)
        {
            return string.Compare(x.Key, y.Key, StringComparison.Ordinal);
        }

        /// <summary>
        /// Writes one JSON object. Entries whose IsValid returns false are left out entirely, key
        /// included, and nested entries receive the same prettify flag.
        /// </summary>
        public void SaveToJson(JsonTextWriter ts, bool prettify)
        {
            ts.WriteStartObject();


            // Sorting works on a copy of the pairs, so the entry map itself is never reordered.
            if (prettify)
            {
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
        /// Borrows a pooled allocator. The finally releases it and sets the caller's reference to
        /// null, even when deallocation throws.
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
        /// Only a root blob may be released: a blob still held by a parent entry throws before
        /// anything is changed. Each entry is deallocated into the allocator first, then the map
        /// and cache are emptied so the pooled blob keeps no references when it is reused.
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
            blob._entriesCacheLength = -1; // Invalidate cache!
            for (int i = 0; i < blob._entriesCache.Length; i++)
                blob._entriesCache[i] = null;

            allocator.ReleaseBlob(ref blob);
        }

        /// <summary>
        /// Runs Read with Master set to false and puts the earlier Master value back afterwards.
        /// </summary>
        public void ReadConstructionStream(MemoryStream stream, BlobAllocator allocator)
        {
            bool wasMaster = Master;
            Master = false;
            Read(stream, allocator);
            Master = wasMaster;
        }

        /// <summary>
        /// An empty blob returns before a spare list is borrowed from the pool.
        /// </summary>
        public void InternalizeStrings()
        {
            if (_entries.Count == 0)
                return;

            List<KeyValuePair<string, BlobEntry>> spare = BlobAllocator.AcquireInternalizerSpare();
            InternalizeStrings(spare);
            BlobAllocator.ReleaseInternalizerSpare(ref spare);
        }

        /// <summary>
        /// spare must be empty on entry. It serves as scratch space and is cleared again before
        /// recursing, so each level can reuse the same list.
        /// </summary>
        public void InternalizeStrings(List<KeyValuePair<string, BlobEntry>> spare)
        {
            if (_entries.Count == 0)
                return;

            foreach (var entry in _entries)
            {
                spare.Add(entry);
            }
            // Keys cannot be replaced in place, so the map is emptied and refilled from the copy.
            // Re-adding each key through string.Intern makes equal keys share one string instance.
            _entries.Clear();

            foreach (var entry in spare)
            {
                _entries.Add(string.Intern(entry.Key), entry.Value);
            }
            spare.Clear();

            // Passes the now empty spare down to each entry so the same interning reaches nested
            // values.
            foreach (var entry in _entries)
            {
                entry.Value.InternalizeStrings(spare);
            }
        }
    }
}
