/*
 * Keeps a keyed tree of typed values (bool, integer, float, string, nested blob and list) and
 * moves it between memory, a compact tagged binary stream and JSON. Setters go through Bind, which
 * creates a missing entry, records the key's abbreviation and marks the entry changed. Getters
 * look keys up directly and either throw or fall back to a default. Write emits either every entry
 * or only changed ones plus all lists, and Read applies such a stream onto existing entries, which
 * master blobs refuse. ResetUpdated clears change flags, MergeFrom and AssignFrom copy between
 * blobs, and the JSON readers fill a blob from text using a pooled allocator released in finally
 * blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace Lansatia.Base
{
    public sealed partial class Blob
    {
        /// <summary>
        /// Owns every entry by key. Blob.Delete and AssignFrom leave the key in place and call
        /// Delete on the entry instead of removing it.
        /// </summary>
        private readonly Dictionary<string, BlobEntry> _entries = new Dictionary<string, BlobEntry>(32);
        /// <summary>
        /// Snapshot of entry values used by HasChanges. It is filled only when the blob holds fewer
        /// than 32 entries: 31 entries fit, but with 32 or more it stays unused.
        /// </summary>
        private readonly BlobEntry[] _entriesCache = new BlobEntry[32];
        /// <summary>
        /// -1 means the snapshot is stale or unusable. Every path here that adds to _entries resets
        /// it to -1, so the next HasChanges call rebuilds the snapshot.
        /// </summary>
        private int _entriesCacheLength = -1;

        /// <summary>
        /// Master blobs refuse Read. The flag is copied onto each entry created here and onto
        /// clones.
        /// </summary>
        internal Blob(bool master)
        {
            Master = master;
        }

        // This shouldn't be made public for write access will then have to be managed.
        public Dictionary<string, BlobEntry> KeyValueIteratable
        {
            // Hands out the live dictionary itself. Adding or removing through it doesn't reset
            // _entriesCacheLength, so callers must treat it as read-only.
            get { return _entries; }
        }

        /// <summary>
        /// Returns the entry for key and creates it on first use. No kind is set here; the setter
        /// called on the result assigns it. A new entry is marked changed so a delta write includes
        /// it, and the snapshot is invalidated.
        /// </summary>
        private BlobEntry Bind(string key)
        {
            if (ObjectPooled)
                ThrowObjectDisposedException();
            BlobEntry value;
            if (_entries.TryGetValue(key, out value) == false)
            {
                int abbreviation;
                // On a failed lookup TryGetValue leaves abbreviation at 0, and that 0 is passed on
                // below. Later, WriteInnerBlob writes an abbreviation of 0 as the full key text.
                if (Abbrev.TryGetValue(key, out abbreviation) == false)
                    NewKey(key);

                value = BlobAllocator.BlobEntry(abbreviation);
                value.Master = Master;
                value.Parent = ParentBlobEntry;
                value.MarkChanged();
                _entries.Add(key, value);
                _entriesCacheLength = -1;
            }

            return value;
        }

        private static void ThrowObjectDisposedException()
        {
            throw new ObjectDisposedException("Lansatia.Base.Blob");
        }


        /// <summary>
        /// A missing key and a deleted entry both report Invalid, so callers need only one check.
        /// </summary>
        public BlobEntryKind GetEntryKind(string key)
        {
            if (ObjectPooled)
                ThrowObjectDisposedException();
            BlobEntry value;
            if (_entries.TryGetValue(key, out value) == false)
                return BlobEntryKind.Invalid;

            if (value.Kind == BlobEntryKind.Deleted)
                return BlobEntryKind.Invalid;
            return value.Kind;
        }

        /// <summary>
        /// Public typed bind that fixes an entry's kind on first use. The container kinds and the
        /// marker kinds Deleted and Invalid are refused. A fresh String entry starts as "" rather
        /// than null. An existing entry of another kind throws instead of being converted, and that
        /// includes one whose kind is Deleted, unlike SetString, which revives deleted entries.
        /// </summary>
        public BlobEntry Bind(string key, BlobEntryKind kind)
        {
            if (ObjectPooled)
                ThrowObjectDisposedException();
            if (kind == BlobEntryKind.Deleted || kind == BlobEntryKind.Invalid || kind == BlobEntryKind.List ||
                kind == BlobEntryKind.Blob)
                ThrowInvalidBindKind(kind);

            BlobEntry value;
            if (_entries.TryGetValue(key, out value) == false)
            {
                int abbreviation;
                if (Abbrev.TryGetValue(key, out abbreviation) == false)
                    NewKey(key);

                value = BlobAllocator.BlobEntry(abbreviation);
                value.Master = Master;
                value.Parent = ParentBlobEntry;
                value.MarkChanged();
                _entries.Add(key, value);
                _entriesCacheLength = -1;
            }

            if (value.Kind == BlobEntryKind.Invalid)
            {
                value.Kind = kind;
                if (kind == BlobEntryKind.String)
                    value.O = "";
            }
            else if (value.Kind != kind)
            {
                ThrowMismatchedBindKind(kind, value.Kind);
            }
            return value;
        }

        /// <summary>
        /// Raised when an existing entry's kind differs from the requested one. The message gives
        /// the requested kind first, then the stored one.
        /// </summary>
        private static void ThrowMismatchedBindKind(BlobEntryKind kind, BlobEntryKind originalKind)
        {
            throw new Exception("Failed to Bind BlobEnty, kind mismatch " + kind + " " + originalKind);
        }

        private static void ThrowInvalidBindKind(BlobEntryKind kind)
        {
            throw new Exception("Invalid bind kind " + kind);
        }

        /// <summary>
        /// Variant used while reading a binary stream, with the entry taken from the caller's
        /// allocator. MarkChanged is called only when there is a parent entry that isn't yet
        /// changed. With no parent, or with a parent already changed, only this entry's own Changed
        /// flag is set.
        /// </summary>
        private BlobEntry Bind(string key, BlobAllocator allocator)
        {
            if (ObjectPooled)
                ThrowObjectDisposedException();
            BlobEntry value;
            if (_entries.TryGetValue(key, out value) == false)
            {
                int abbreviation;
                if (Abbrev.TryGetValue(key, out abbreviation) == false)
                    NewKey(key);

                value = allocator.NewBlobEntry(abbreviation);
                value.Master = Master;
                value.Parent = ParentBlobEntry;

                if (ParentBlobEntry != null && ParentBlobEntry.Changed == false)
                    value.MarkChanged();
                else
                    value.Changed = true;

                _entries.Add(key, value);
                _entriesCacheLength = -1;
            }

            return value;
        }

        /// <summary>
        /// Same creation path as the allocator Bind, used by ReadJsonBlob for each JSON property. A
        /// key seen twice reuses the existing entry, except when a debugger is attached, where it
        /// throws ArgumentException naming the key.
        /// </summary>
        private BlobEntry NewEntry(string key, BlobAllocator allocator)
        {
            if (ObjectPooled)
                ThrowObjectDisposedException();
            BlobEntry value;
            if (_entries.TryGetValue(key, out value) == false)
            {
                int abbreviation;
                if (Abbrev.TryGetValue(key, out abbreviation) == false)
                    NewKey(key);

                value = allocator.NewBlobEntry(abbreviation);
                value.Master = Master;
                value.Parent = ParentBlobEntry;

                if (ParentBlobEntry != null && ParentBlobEntry.Changed == false)
                    value.MarkChanged();
                else
                    value.Changed = true;

                _entries.Add(key, value);
                _entriesCacheLength = -1;
            }
            else if (Debug.IsDebuggerAttached)
                ThrowDuplicateEntry(key);

            return value;
        }

        private static void ThrowDuplicateEntry(string key)
        {
            throw new ArgumentException("Duplicate entry in json: " + key);
        }

        /// <summary>
        /// True only when no keys exist at all. A blob whose entries are all deleted still counts
        /// as non-empty.
        /// </summary>
        public bool IsEmpty()
        {
            return _entries.Count == 0;
        }

        /// <summary>
        /// Key presence alone is not enough; the entry must also pass IsValid.
        /// </summary>
        public bool Contains(string key)
        {
            BlobEntry value;
            if (_entries.TryGetValue(key, out value) == false)
                return false;
            return value.IsValid();
        }

        /// <summary>
        /// Follows the same validity rule as Contains. An entry that exists but fails IsValid
        /// yields false, with entry set to null.
        /// </summary>
        public bool TryGetBlobEntry(string key, out BlobEntry entry)
        {
            if (_entries.TryGetValue(key, out entry))
                if (entry.IsValid() == false)
                {
                    entry = null;
                    return false;
                }
                else
                    return true;
            return false;
        }

        /// <summary>
        /// Reports whether any direct entry has Changed set; a nested blob is seen only through its
        /// own entry's flag. When the snapshot is stale it is rebuilt if it fits and then scanned.
        /// Otherwise the dictionary is scanned directly on every call.
        /// </summary>
        public bool HasChanges()
        {
            // This block attempts to make hasChanges cheaper by caching the _entriesCache and then only
            // enumerating it instead of enumerating the dictionary.
            if (_entriesCacheLength == -1)
            {
                // Example: with 5 entries the length goes from -1 to 0, then 5 values are copied,
                // leaving _entriesCacheLength at 5 for later calls until a new key arrives.
                if (_entries.Count < _entriesCache.Length)
                    _entriesCacheLength = 0;

                if (_entriesCacheLength != -1)
                {
                    foreach (KeyValuePair<string, BlobEntry> e in _entries)
                        _entriesCache[_entriesCacheLength++] = e.Value;
                }
                else
                {
                    // Worst case, can't cache result, still bail early to maintain benefits
                    foreach (KeyValuePair<string, BlobEntry> kv in _entries)
                        if (kv.Value.Changed)
                            return true;
                }
            }

            // This is still -1 only when the dictionary scan above found nothing changed, so false
            // follows.
            if (_entriesCacheLength != -1)
            {
                for (int i = 0; i < _entriesCacheLength; i++)
                {
                    BlobEntry bv = _entriesCache[i];
                    if (bv.Changed)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Strict getter: a missing key throws KeyNotFoundException. Conversion of the stored value
        /// is left to BlobEntry.GetLong.
        /// </summary>
        public long GetLong(string key)
        {
            BlobEntry value;
            if (_entries.TryGetValue(key, out value) == false)
                ThrowKeyNotFoundException(key);

            return value.GetLong();
        }

        private static void ThrowKeyNotFoundException(string key)
        {
            throw new KeyNotFoundException("Key not found: " + key);
        }

        /// <summary>
        /// A missing key returns _default without creating an entry. An existing entry receives the
        /// same default for its own fallback.
        /// </summary>
        public long GetLong(string key, long _default)
        {
            BlobEntry value;
            if (_entries.TryGetValue(key, out value))
                return value.GetLong(_default);
            return _default;
        }

        /// <summary>
        /// Stored as a plain long holding Step, so GetLong on the same key reads the raw step.
        /// </summary>
        public void SetTimestep(string key, Timestep value)
        {
            Bind(key).SetLong(value.Step);
        }

        /// <summary>
        /// Rebuilds a Timestep from the stored long. A missing key throws.
        /// </summary>
        public Timestep GetTimestep(string key)
        {
            BlobEntry value;
            if (_entries.TryGetValue(key, out value) == false)
                ThrowKeyNotFoundException(key);

            return new Timestep(value.GetLong());
        }

        /// <summary>
        /// The default's Step is passed to the entry, so both fallback paths yield the same value.
        /// </summary>
        public Timestep GetTimestep(string key, Timestep _default)
        {
            BlobEntry value;
            if (_entries.TryGetValue(key, out value))
                return new Timestep(value.GetLong(_default.Step));
            return _default;
        }

        /// <summary>
        /// Bind creates the entry on first use. Change tracking for the value itself is up to
        /// BlobEntry.SetLong.
        /// </summary>
        public void SetLong(string key, long value)
        {
            Bind(key).SetLong(value);
        }

        /// <summary>
        /// Same strict pattern as GetLong: a missing key throws.
        /// </summary>
        public double GetDouble(string key)
        {
            BlobEntry value;
            if (_entries.TryGetValue(key, out value) == false)
                ThrowKeyNotFoundException(key);

            return value.GetDouble();
        }

        /// <summary>
        /// A missing key returns _default without adding an entry.
        /// </summary>
        public double GetDouble(string key, double _default)
        {
            BlobEntry value;
            if (_entries.TryGetValue(key, out value))
                return value.GetDouble(_default);
            return _default;
        }

        public void SetDouble(string key, double value)
        {
            Bind(key).SetDouble(value);
        }

        /// <summary>
        /// Same strict pattern, applied to bools.
        /// </summary>
        public bool GetBool(string key)
        {
            BlobEntry value;
            if (_entries.TryGetValue(key, out value) == false)
                ThrowKeyNotFoundException(key);
            return value.GetBool();
        }

        public bool GetBool(string key, bool _default)
        {
            BlobEntry value;
            if (_entries.TryGetValue(key, out value))
                return value.GetBool(_default);
            return _default;
        }

        public void SetBool(string key, bool value)
        {
            Bind(key).SetBool(value);
        }

        /// <summary>
        /// A String entry returns its stored object directly; other kinds go through
        /// BlobEntry.GetString. A missing key throws.
        /// </summary>
        public string GetString(string key)
        {
            BlobEntry value;
            if (_entries.TryGetValue(key, out value) == false)
                ThrowKeyNotFoundException(key);
            if (value.Kind == BlobEntryKind.String)
                return (string) value.O;
            return value.GetString();
        }

        /// <summary>
        /// A missing key returns _default. A String entry returns its stored value and never uses
        /// the default.
        /// </summary>
        public string GetString(string key, string _default)
        {
            BlobEntry value;
            if (_entries.TryGetValue(key, out value))
            {
                if (value.Kind == BlobEntryKind.String)
                    return (string) value.O;
                return value.GetString(_default);
            }
            return _default;
        }

        /// <summary>
        /// Inlined bind rather than Bind(key, kind), so an entry whose kind is Invalid or Deleted
        /// becomes a String and is marked changed; this lets a deleted key be set again. Null is
        /// refused up front, and any other existing kind throws through ThrowIncorrectAccess.
        /// Setting "red" on a key that already holds "red" leaves Changed as it is, so unchanged
        /// writes add nothing to the next delta.
        /// </summary>
        public void SetString(string key, string value)
        {
            if (value == null) throw new ArgumentNullException("value");
            if (ObjectPooled)
                ThrowObjectDisposedException();
            BlobEntry entry;
            if (_entries.TryGetValue(key, out entry) == false)
            {
                int abbreviation;
                if (Abbrev.TryGetValue(key, out abbreviation) == false)
                    NewKey(key);

                entry = BlobAllocator.BlobEntry(abbreviation);
                entry.Master = Master;
                entry.Parent = ParentBlobEntry;
                entry.MarkChanged();
                _entries.Add(key, entry);
                _entriesCacheLength = -1;
            }

            if (entry.Kind == BlobEntryKind.Invalid || entry.Kind == BlobEntryKind.Deleted)
            {
                entry.Kind = BlobEntryKind.String;
                if (entry.Changed == false)
                    entry.MarkChanged();
            }

            if (entry.Kind != BlobEntryKind.String)
                BlobEntry.ThrowIncorrectAccess(entry.Kind, BlobEntryKind.String);

            // When entry.O is null the value is always stored. Otherwise the value is stored only
            // if the text differs.
            if (entry.O == null || value != (string) entry.O)
            {
                entry.O = value;
                if (entry.Changed == false)
                    entry.MarkChanged();
            }
        }

        /// <summary>
        /// Creates the entry when the key is new, then returns whatever BlobEntry.Blob yields for
        /// it.
        /// </summary>
        public Blob FetchBlob(string key)
        {
            return Bind(key).Blob();
        }

        /// <summary>
        /// Checking the key first means Bind here never creates an entry; a missing key throws
        /// instead.
        /// </summary>
        public Blob GetBlob(string key)
        {
            if (_entries.ContainsKey(key) == false)
                ThrowKeyNotFoundException(key);
            return Bind(key).Blob();
        }

        /// <summary>
        /// Returns false with a null result only for a missing key. Any existing entry is handed to
        /// BlobEntry.Blob, whatever its kind.
        /// </summary>
        public bool TryGetBlob(string key, out Blob result)
        {
            if (ObjectPooled)
                ThrowObjectDisposedException();
            BlobEntry value;
            if (_entries.TryGetValue(key, out value) == false)
            {
                result = null;
                return false;
            }

            result = value.Blob();
            return true;
        }

        /// <summary>
        /// Creates the entry when the key is new, then returns whatever BlobEntry.List yields.
        /// </summary>
        public List<BlobEntry> FetchList(string key)
        {
            return Bind(key).List();
        }

        /// <summary>
        /// Checking the key first means Bind never creates an entry here.
        /// </summary>
        public List<BlobEntry> GetList(string key)
        {
            if (_entries.ContainsKey(key) == false)
                ThrowKeyNotFoundException(key);
            return Bind(key).List();
        }

        /// <summary>
        /// Unknown keys are ignored, so deleting never adds an entry. The key stays in the
        /// dictionary, so the entry can still be written, with the BlobDeleted tag once its kind is
        /// Deleted.
        /// </summary>
        public void Delete(string key)
        {
            if (_entries.ContainsKey(key))
                Bind(key).Delete();
        }


        /// <summary>
        /// Writes every entry regardless of change flags.
        /// </summary>
        public void WriteFull(MemoryStream s)
        {
            WriteInnerBlob(s, true);
        }

        /// <summary>
        /// Writes only entries marked changed, plus every list.
        /// </summary>
        public void Write(MemoryStream s)
        {
            WriteInnerBlob(s, false);
        }

        /// <summary>
        /// Layout is one header byte, then a key and a tagged value for each entry; an empty blob,
        /// or one with nothing to send, is the single BlobEmpty byte. The first pass counts what
        /// will be written and validates every entry, throwing for pooled or Invalid entries even
        /// when they wouldn't be sent. The second pass must use the same filter so the count in the
        /// header matches. Lists are always included because a list is written whole, element by
        /// element.
        /// </summary>
        private void WriteInnerBlob(MemoryStream s, bool all)
        {
            if (ObjectPooled)
                ThrowObjectDisposedException();
            if (_entries.Count == 0)
            {
                s.WriteByte((byte) BlobTags.BlobEmpty);
                return;
            }

            uint entryCount = 0;
            foreach (KeyValuePair<string, BlobEntry> kv in _entries)
            {
                BlobEntry value = kv.Value;
                if (value.ObjectPooled)
                    ThrowObjectDisposedException();
                if (value.Kind == BlobEntryKind.Invalid)
                    throw new ArgumentException("Invalid entry.");
                if (all || value.Changed || value.Kind == BlobEntryKind.List)
                    entryCount++;
            }

            if (entryCount == 0)
            {
                s.WriteByte((byte) BlobTags.BlobEmpty);
                return;
            }


            // Small counts are folded into the tag as BlobEmpty plus the count, so 3 entries give
            // BlobEmpty + 3. When that sum passes 255, BlobStartV1 is written followed by the
            // count as an unsigned VLQ. ReadInnerObject reverses this by subtracting BlobEmpty.
            var blobTag = entryCount + (byte) BlobTags.BlobEmpty;
            if (blobTag <= 255)
                s.WriteByte((byte) blobTag);
            else
            {
                s.WriteByte((byte) BlobTags.BlobStartV1);
                s.WriteVlqu(entryCount);
            }


            foreach (KeyValuePair<string, BlobEntry> kv in _entries)
            {
                BlobEntry value = kv.Value;
                if (all || value.Changed || value.Kind == BlobEntryKind.List)
                {
                    // -1 marks an entry created without an abbreviation, as the list elements
                    // built by ReadInnerEntry are, and must not appear on a keyed entry.
                    int keyAbbreviation = kv.Value.KeyAbbreviation;
                    if (keyAbbreviation == -1)
                        throw new Exception("Incorrect state, abbreviation not set for key: " + kv.Key);

                    // Abbreviated keys are written as a negative VLQ and full keys as a
                    // non-negative byte length, so the reader tells them apart by sign:
                    // abbreviation 7 is written as -7. An abbreviation of 0 can't be negated into
                    // a distinct value, so such keys go out as text.
                    if (keyAbbreviation > 0)
                        s.WriteVlq(-keyAbbreviation);
                    else
                        WriteString(s, kv.Key);
                    WriteInnerEntry(s, all, value);
                }
            }
        }

        /// <summary>
        /// The length prefix is the UTF-8 byte count, not the char count; "é" is one char but two
        /// bytes.
        /// </summary>
        private static void WriteString(MemoryStream s, string text)
        {
            int byteCount = Encoding.UTF8.GetByteCount(text);
            s.WriteVlq(byteCount);
            s.WriteUtf8StringRaw(text, byteCount);
        }

        /// <summary>
        /// Writes one value's tag and payload; the tag alone fixes the kind on reading. The common
        /// constants (false, true, integer 0, float 0 and 1, and the empty string) take a single
        /// byte.
        /// </summary>
        private static void WriteInnerEntry(MemoryStream s, bool all, BlobEntry blob)
        {
            switch (blob.Kind)
            {
                case BlobEntryKind.Deleted:
                    s.WriteByte((byte) BlobTags.BlobDeleted);
                    break;
                case BlobEntryKind.Bool:
                    if (blob.I == 0)
                        s.WriteByte((byte) BlobTags.BlobFalse);
                    else
                        s.WriteByte((byte) BlobTags.BlobTrue);
                    break;
                case BlobEntryKind.Int:
                    if (blob.I == 0)
                    {
                        s.WriteByte((byte) BlobTags.BlobIntZero);
                        break;
                    }

                    // VLQ is used only while it stays under 8 bytes. Values that would need 8 or
                    // more go out as a fixed 8-byte long after BlobIntRaw8.
                    if (s.VlqByteCount(blob.I) < 8)
                    {
                        s.WriteByte((byte) BlobTags.BlobInt);
                        s.WriteVlq(blob.I);
                        break;
                    }
                    s.WriteByte((byte) BlobTags.BlobIntRaw8);
                    s.WriteLong(blob.I);
                    break;
                case BlobEntryKind.Float:
                {
                    if (blob.F == 0d)
                    {
                        s.WriteByte((byte) BlobTags.BlobFloatZero);
                        break;
                    }
                    if (blob.F == 1d)
                    {
                        s.WriteByte((byte) BlobTags.BlobFloatOne);
                        break;
                    }

                    // Narrowing keeps the value at 4 bytes when it survives exactly: 0.5 does, but
                    // 0.1 doesn't and is written as the full double.
                    var f = (float) blob.F;
                    if (f == blob.F)
                    {
                        s.WriteByte((byte) BlobTags.BlobFloat4);
                        s.WriteFloat(f);
                        break;
                    }

                    s.WriteByte((byte) BlobTags.BlobFloat);
                    s.WriteDouble(blob.F);
                    break;
                }
                case BlobEntryKind.String:
                {
                    // A null or empty text both become BlobStringEmpty, so a null reads back as
                    // "".
                    string text = blob.GetString();
                    if (string.IsNullOrEmpty(text))
                    {
                        s.WriteByte((byte) BlobTags.BlobStringEmpty);
                        break;
                    }

                    s.WriteByte((byte) BlobTags.BlobString);

                    // String values share the abbreviation table with keys, so a known string is
                    // written as a negative VLQ after the BlobString tag. An unknown one is passed
                    // to NewKey and then written out in full.
                    int abbrValue;
                    if (Abbrev.TryGetValue(text, out abbrValue))
                    {
                        s.WriteVlq(-abbrValue);
                        break;
                    }
                    NewKey(text);

                    WriteString(s, text);
                    break;
                }
                // A nested blob writes no separate tag; its own header byte serves as the value
                // tag, which is why ReadInnerEntry treats tags at or above BlobEmpty as blobs.
                // When all is false, the nested blob likewise writes only its changed entries.
                case BlobEntryKind.Blob:
                    ((Blob) blob.O).WriteInnerBlob(s, all);
                    break;
                // Written as the element count, then each element's tag and value with no keys.
                // Elements are checked one by one because the blob's first pass doesn't reach
                // them.
                case BlobEntryKind.List:
                    s.WriteByte((byte) BlobTags.BlobList);
                    List<BlobEntry> list = blob.List();
                    s.WriteVlq(list.Count);
                    foreach (BlobEntry b in list)
                    {
                        if (b.ObjectPooled)
                            throw new ObjectDisposedException("BlobEntry Use after release.");
                        if (b.Kind == BlobEntryKind.Invalid)
                            throw new Exception("Invalid entry.");
                        WriteInnerEntry(s, all, b);
                    }

                    break;
                default:
                    throw new Exception("Unknown blobentry kind: " + BlobEntryKindHelper.ToString(blob.Kind));
            }
        }

        /// <summary>
        /// Returns the flag fixed at construction.
        /// </summary>
        public bool IsMaster()
        {
            return Master;
        }


        /// <summary>
        /// Applies a stream written by Write or WriteFull using a pooled allocator, which is
        /// released even when parsing throws. Master blobs refuse to be updated.
        /// </summary>
        public void Read(MemoryStream stream)
        {
            if (Master)
                throw new Exception("Can't update master blob.");
            BlobAllocator localAllocator = BlobAllocator.AcquireAllocator();
            try
            {
                Read(stream, localAllocator);
            }
            finally
            {
                BlobAllocator.ReleaseAllocator(ref localAllocator);
            }
        }

        /// <summary>
        /// The first byte must be a blob header. An empty stream throws EndOfStreamException.
        /// </summary>
        public void Read(MemoryStream stream, BlobAllocator allocator)
        {
            if (Master)
                throw new Exception("Can't update master blob.");
            int tagByte = stream.ReadByte();
            if (tagByte == -1)
                throw new EndOfStreamException("Blob stream is empty.");
            var tag = (BlobTags) (byte) tagByte;
            ReadInnerObject(stream, tag, allocator);
        }

        /// <summary>
        /// Reads the entry count from the header, then each key and value. Existing entries are
        /// reused through Bind, so values in the stream overwrite them while keys absent from it
        /// stay untouched, which is how a delta from Write is applied. A failure while reading a
        /// value is rethrown with the key added, and each enclosing blob wraps it again, so the
        /// inner exceptions trace the key path.
        /// </summary>
        private void ReadInnerObject(MemoryStream stream, BlobTags preamble, BlobAllocator allocator)
        {
            if (ObjectPooled)
                ThrowObjectDisposedException();
            if (preamble == BlobTags.BlobEmpty)
                return;
            int localCount;
            if (preamble == BlobTags.BlobStartV1)
                localCount = (int) stream.ReadVlqu();
            else if ((byte) preamble >= 131) // Small block
                localCount = ((byte) preamble) - (byte) BlobTags.BlobEmpty;
            else
                throw new Exception("Blob stream incorrect format");

            for (uint i = 0; i < localCount; i++)
            {
                // Uses the same sign rule as the writer: a negative value indexes AbbrevReverse,
                // and a non-negative one is the byte length of the key text that follows.
                long tokenOrLength = stream.ReadVlq();
                string key;
                if (tokenOrLength < 0)
                    key = AbbrevReverse[-tokenOrLength];
                else
                    key = ReadString(stream, tokenOrLength);
                BlobEntry entry = Bind(key, allocator);
                try
                {
                    ReadInnerEntry(stream, entry, allocator);
                }
                catch (Exception exception)
                {
                    throw new Exception("Error parsing blob stream, key:" + key, exception);
                }
            }
        }

        /// <summary>
        /// Decodes straight from the stream's underlying buffer instead of copying; GetBuffer
        /// throws UnauthorizedAccessException for a MemoryStream whose buffer isn't exposable. The
        /// length is checked against the bytes left, so a corrupt length throws
        /// EndOfStreamException rather than reading past the data. The stream is advanced past the
        /// text before decoding.
        /// </summary>
        private static string ReadString(MemoryStream stream, long length)
        {
            if (length == 0)
                return "";
            long position = stream.Seek(0, SeekOrigin.Current);
            if (length < 0 || length > stream.Length - position)
                throw new EndOfStreamException("String length exceeds blob stream. Position: " + position +
                                               " Length: " + stream.Length);
            stream.Seek(length, SeekOrigin.Current);
            byte[] buffer = stream.GetBuffer();
            return Encoding.UTF8.GetString(buffer, (int) position, (int) length);
        }

        /// <summary>
        /// Reads one tagged value into entry, and EnsureCompatibleTag runs only when no debugger is
        /// attached. The entry is marked changed before any value is applied, whatever that value
        /// is.
        /// </summary>
        public void ReadInnerEntry(MemoryStream stream, BlobEntry entry, BlobAllocator allocator)
        {
            entry.Parent = ParentBlobEntry;
            int tokenByte = stream.ReadByte();
            if (tokenByte == -1)
                throw new Exception("Unexpected end of blob stream. Position: " + stream.Position + " Length: " +
                                    stream.Length);
            var token = (BlobTags) (byte) tokenByte;

            if (Debug.IsDebuggerAttached == false)
                EnsureCompatibleTag(entry, token);

            entry.MarkChanged();

            // Nested blob headers start at BlobEmpty, so any tag from there up is a nested blob
            // whose header is this same byte.
            if ((byte) token >= (byte) BlobTags.BlobEmpty) // Small block
            {
                entry.Blob(allocator).ReadInnerObject(stream, token, allocator);
                return;
            }
            switch (token)
            {
                case BlobTags.BlobStartV1:
                    entry.Blob(allocator).ReadInnerObject(stream, token, allocator);
                    break;
                case BlobTags.BlobDeleted:
                    entry.Delete();
                    break;
                case BlobTags.BlobFalse:
                    entry.SetBool(false);
                    break;
                case BlobTags.BlobTrue:
                    entry.SetBool(true);
                    break;
                case BlobTags.BlobInt:
                    entry.SetLong(stream.ReadVlq());
                    break;
                case BlobTags.BlobFloat:
                    entry.SetDouble(stream.ReadDouble());
                    break;
                case BlobTags.BlobFloat4:
                    // The 4-byte float is widened back to double, and values written as BlobFloat4
                    // return exactly.
                    entry.SetDouble(stream.ReadFloat());
                    break;
                case BlobTags.BlobString:
                    long tokenOrLength = stream.ReadVlq();
                    string result;
                    // Same sign rule as keys: a negative value is a string abbreviation, otherwise
                    // it is the UTF-8 byte length.
                    if (tokenOrLength < 0)
                        result = AbbrevReverse[-tokenOrLength];
                    else
                        result = ReadString(stream, tokenOrLength);
                    entry.SetString(result);
                    break;
                case BlobTags.BlobList:
                    long count = stream.ReadVlq();
                    // Each element is a fresh entry with abbreviation -1. It is read recursively
                    // and appended to the list that entry.List returns.
                    List<BlobEntry> list = entry.List(allocator);
                    for (var i = 0; i < count; i++)
                    {
                        BlobEntry newEntry = allocator.NewBlobEntry(-1);
                        ReadInnerEntry(stream, newEntry, allocator);
                        list.Add(newEntry);
                    }
                    break;
                case BlobTags.BlobIntRaw8:
                    entry.SetLong(stream.ReadLong());
                    break;
                case BlobTags.BlobIntZero:
                    entry.SetLong(0);
                    break;
                case BlobTags.BlobFloatZero:
                    entry.SetDouble(0);
                    break;
                case BlobTags.BlobFloatOne:
                    entry.SetDouble(1d);
                    break;
                case BlobTags.BlobStringEmpty:
                    entry.SetString("");
                    break;
                default:
                    throw new Exception("Unknown blob tag:" + BlobTagsHelper.ToString(token));
            }
        }

        /// <summary>
        /// Lets a stream change an entry's kind. Invalid and Deleted entries accept any tag, and
        /// BlobDeleted is accepted on any kind. Otherwise the tag family must match the current
        /// kind, as BlobInt, BlobIntZero or BlobIntRaw8 do for an Int. On a mismatch, such as an
        /// Int entry receiving BlobString, the entry is deleted first and ReadInnerEntry then
        /// applies the string. Unknown tags throw here.
        /// </summary>
        private void EnsureCompatibleTag(BlobEntry entry, BlobTags tag)
        {
            if (entry.Kind == BlobEntryKind.Invalid || entry.Kind == BlobEntryKind.Deleted)
                return; // Free pass
            if ((byte) tag >= (byte) BlobTags.BlobEmpty) // Small block
            {
                if (entry.Kind == BlobEntryKind.Blob)
                    return;
            }
            else
            {
                switch (tag)
                {
                    case BlobTags.BlobStartV1:
                        if (entry.Kind == BlobEntryKind.Blob)
                            return;
                        break;
                    case BlobTags.BlobDeleted:
                        return; // Free pass
                    case BlobTags.BlobFalse:
                    case BlobTags.BlobTrue:
                        if (entry.Kind == BlobEntryKind.Bool)
                            return;
                        break;
                    case BlobTags.BlobInt:
                    case BlobTags.BlobIntZero:
                    case BlobTags.BlobIntRaw8:
                        if (entry.Kind == BlobEntryKind.Int)
                            return;
                        break;
                    case BlobTags.BlobFloat:
                    case BlobTags.BlobFloatZero:
                    case BlobTags.BlobFloatOne:
                    case BlobTags.BlobFloat4:
                        if (entry.Kind == BlobEntryKind.Float)
                            return;
                        break;
                    case BlobTags.BlobString:
                    case BlobTags.BlobStringEmpty:
                        if (entry.Kind == BlobEntryKind.String)
                            return;
                        break;
                    case BlobTags.BlobList:
                        if (entry.Kind == BlobEntryKind.List)
                            return;
                        break;
                    default:
                        throw new Exception("Unknown blob tag:" + BlobTagsHelper.ToString(tag));
                }
            }

            entry.Delete();
        }

        /// <summary>
        /// Clears Changed on flagged entries and recurses into nested blobs so their entries are
        /// cleared too. Entries without the flag are skipped along with everything beneath them, so
        /// a nested blob whose own entry isn't flagged keeps its inner flags. A flagged list throws
        /// NotSupportedException, and by then its flag has already been cleared.
        /// </summary>
        public void ResetUpdated()
        {
            foreach (KeyValuePair<string, BlobEntry> kvp in _entries)
            {
                BlobEntry value = kvp.Value;
                if (value.ObjectPooled)
                    ThrowObjectDisposedException();
                if (value.Changed)
                {
                    value.Changed = false;
                    switch (value.Kind)
                    {
                        case BlobEntryKind.Invalid:
                            continue;
                        case BlobEntryKind.Deleted:
                            continue;
                        case BlobEntryKind.Bool:
                            continue;
                        case BlobEntryKind.Int:
                            continue;
                        case BlobEntryKind.Float:
                            continue;
                        case BlobEntryKind.String:
                            continue;
                        case BlobEntryKind.Blob:
                            ((Blob) value.O).ResetUpdated();
                            continue;
                        case BlobEntryKind.List:
                            ThrowNotSupportedException();
                            continue;
                        default:
                            ThrowUnknownBlobEntryKind(value.Kind);
                            break;
                    }
                }
            }
        }

        private static void ThrowNotSupportedException()
        {
            throw new NotSupportedException();
        }

        private static void ThrowUnknownBlobEntryKind(BlobEntryKind blobEntryKind)
        {
            throw new Exception("Unknown blob entry kind:" + BlobEntryKindHelper.ToString(blobEntryKind));
        }

        /// <summary>
        /// Copies every entry of blob into this one using a pooled allocator released in finally.
        /// Entries present here but absent from blob are kept, and combineLists is passed on to
        /// BlobEntry.CopyFrom.
        /// </summary>
        public void MergeFrom(Blob blob, bool combineLists = false)
        {
            if (ObjectPooled)
                ThrowObjectDisposedException();
            BlobAllocator localAllocator = BlobAllocator.AcquireAllocator();
            try
            {
                MergeFrom(blob, localAllocator, combineLists);
            }
            finally
            {
                BlobAllocator.ReleaseAllocator(ref localAllocator);
            }
        }

        /// <summary>
        /// Existing keys are updated in place through CopyFrom. New keys get kv.Value.Clone with
        /// this blob's ParentBlobEntry, take this blob's Master flag, and invalidate the snapshot.
        /// Keys added this way don't pass through Bind.
        /// </summary>
        internal void MergeFrom(Blob blob, BlobAllocator allocator, bool combineLists)
        {
            foreach (KeyValuePair<string, BlobEntry> kv in blob._entries)
            {
                BlobEntry existing;
                if (_entries.TryGetValue(kv.Key, out existing))
                {
                    existing.CopyFrom(kv.Value, allocator, combineLists);
                }
                else
                {
                    BlobEntry clone = kv.Value.Clone(allocator, ParentBlobEntry);
                    clone.Master = Master;
                    _entries.Add(kv.Key, clone);
                    _entriesCacheLength = -1;
                }
            }
        }

        /// <summary>
        /// Makes this blob match blob. Shared keys are copied with list combining off and new keys
        /// are cloned. Keys missing from blob stay in the dictionary, with Delete called on their
        /// entries.
        /// </summary>
        public void AssignFrom(Blob blob)
        {
            if (ObjectPooled)
                ThrowObjectDisposedException();
            BlobAllocator localAllocator = BlobAllocator.AcquireAllocator();
            try
            {
                AssignFrom(blob, localAllocator);
            }
            finally
            {
                BlobAllocator.ReleaseAllocator(ref localAllocator);
            }
        }

        internal void AssignFrom(Blob blob, BlobAllocator allocator)
        {
            foreach (KeyValuePair<string, BlobEntry> kv in blob._entries)
            {
                BlobEntry existing;
                if (_entries.TryGetValue(kv.Key, out existing))
                {
                    existing.CopyFrom(kv.Value, allocator, false);
                }
                else
                {
                    BlobEntry clone = kv.Value.Clone(allocator, ParentBlobEntry);
                    clone.Master = Master;
                    _entries.Add(kv.Key, clone);
                    _entriesCacheLength = -1;
                }
            }

            // Runs after the copy loop, so keys just added from blob exist in both blobs and are
            // never deleted.
            foreach (KeyValuePair<string, BlobEntry> kv in _entries)
            {
                if (blob._entries.ContainsKey(kv.Key) == false)
                    kv.Value.Delete();
            }
        }

        /// <summary>
        /// Builds a separate blob with the same Master flag by merging this one into an empty blob
        /// from a pooled allocator.
        /// </summary>
        public Blob Clone()
        {
            if (ObjectPooled)
                ThrowObjectDisposedException();
            BlobAllocator localAllocator = BlobAllocator.AcquireAllocator();
            try
            {
                Blob result = localAllocator.NewBlob(Master);
                result.MergeFrom(this, localAllocator, false);
                return result;
            }
            finally
            {
                BlobAllocator.ReleaseAllocator(ref localAllocator);
            }
        }

        /// <summary>
        /// The parent is set before merging so that each cloned entry takes parentEntry as its
        /// parent.
        /// </summary>
        public Blob Clone(BlobAllocator allocator, BlobEntry parentEntry)
        {
            Blob result = allocator.NewBlob(Master);
            result.ParentBlobEntry = parentEntry;
            result.MergeFrom(this, allocator, false);
            return result;
        }

        /// <summary>
        /// Fills the blob from JSON text that must be exactly one object, optionally preceded by
        /// comments. Date-like strings stay strings because dates aren't parsed, and the invariant
        /// culture is used. Any token after the closing brace throws, even a comment. Properties go
        /// through NewEntry, so keys already in the blob are reused.
        /// </summary>
        public void ReadJson(string json)
        {
            using (var reader = new JsonTextReader(new StringReader(json)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                reader.DateTimeZoneHandling = DateTimeZoneHandling.Utc;
                reader.Culture = CultureInfo.InvariantCulture;
                reader.CloseInput = true;

                do
                {
                    reader.Read();
                } while (reader.TokenType == JsonToken.Comment);

                if (reader.TokenType == JsonToken.StartObject)
                {
                    BlobAllocator localAllocator = BlobAllocator.AcquireAllocator();
                    try
                    {
                        ReadJsonBlob(reader, localAllocator);
                    }
                    finally
                    {
                        BlobAllocator.ReleaseAllocator(ref localAllocator);
                    }

                    // Moves past the closing brace so that the end-of-input check below sees None.
                    if (reader.TokenType == JsonToken.EndObject)
                        reader.Read();
                }
                else
                    throw new Exception("Expected json object.");

                if (reader.TokenType != JsonToken.None)
                    throw new Exception("Unexcepted trailing data after object.");
            }
        }

        /// <summary>
        /// Same as ReadJson but reads a stream decoded as UTF-8 with byte-order-mark detection. The
        /// StreamReader is created with leaveOpen, so disposing the reader under CloseInput leaves
        /// the caller's stream open. An empty stream gets its own message.
        /// </summary>
        public void LoadJsonStream(Stream stream)
        {
            using (var reader = new JsonTextReader(new StreamReader(stream, Encoding.UTF8, true, 1024, true)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                reader.DateTimeZoneHandling = DateTimeZoneHandling.Utc;
                reader.Culture = CultureInfo.InvariantCulture;
                reader.CloseInput = true;

                do
                {
                    reader.Read();
                } while (reader.TokenType == JsonToken.Comment);

                if (reader.TokenType == JsonToken.StartObject)
                {
                    BlobAllocator localAllocator = BlobAllocator.AcquireAllocator();
                    try
                    {
                        ReadJsonBlob(reader, localAllocator);
                    }
                    finally
                    {
                        BlobAllocator.ReleaseAllocator(ref localAllocator);
                    }

                    if (reader.TokenType == JsonToken.EndObject)
                        reader.Read();
                }
                else
                {
                    if (reader.TokenType == JsonToken.None)
                        throw new Exception("Expected to find the start of a json file, file was instead empty: " +
                                            reader.TokenType);
                    throw new Exception("Expected to find the start of a json file, found this instead: " +
                                        reader.TokenType);
                }

                if (reader.TokenType != JsonToken.None)
                    throw new Exception("Json file did not end correctly. Found unexpected trailing data.");
            }
        }

        /// <summary>
        /// Expects the reader on StartObject and leaves it on the matching EndObject. Comments and
        /// bare null tokens between properties are skipped, and a property whose value is null is
        /// skipped entirely, creating no entry. Every other value goes to NewEntry and then
        /// ReadJsonBlobEntry, which must leave the reader on the value's last token so the next
        /// Read reaches the following property.
        /// </summary>
        private void ReadJsonBlob(JsonTextReader jr, BlobAllocator allocator)
        {
            JsonToken token = jr.TokenType;
            if (token != JsonToken.StartObject)
                throw new Exception("Excepted json object.");

            while (true)
            {
                jr.Read();
                token = jr.TokenType;
                if (token == JsonToken.Comment)
                    continue;
                if (token == JsonToken.EndObject)
                    break;
                if (token == JsonToken.Null)
                    continue;
                if (token != JsonToken.PropertyName)
                    throw new Exception("Malformed json " + token);

                string key = (string) jr.Value;
                // Comments between a property name and its value are skipped so the value token is
                // read.
                do
                {
                    jr.Read();
                    token = jr.TokenType;
                } while (token == JsonToken.Comment);

                if (jr.TokenType != JsonToken.Null)
                {
                    BlobEntry entry = NewEntry(key, allocator);
                    ReadJsonBlobEntry(jr, entry, allocator);
                }
            }
        }
    }
}
