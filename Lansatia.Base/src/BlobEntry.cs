using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Lansatia.Base
{
    /// <summary>
    /// One value of a Blob: a bool or integer (in I), a float (in F), or a string, blob or list (in
    /// O). An entry that is neither Invalid nor Deleted takes no other kind until it is deleted.
    /// Parent is the entry holding the blob or list this entry sits in; a change marks the entry
    /// and every entry up the chain, so a delta write finds it from the root. A list is written
    /// whole wherever its blob is written, so a List entry itself is never left marked.
    /// </summary>
    public sealed class BlobEntry
    {
        public BlobEntryKind Kind { get; internal set; }
        internal long I;
        internal double F;
        internal object O;
        internal bool Changed;
        internal bool Master;
        internal bool ObjectPooled;
        internal int KeyAbbreviation;
        internal BlobEntry Parent;

        internal BlobEntry(BlobEntry parent, int keyAbbreviation)
        {
            Parent = parent;
            KeyAbbreviation = keyAbbreviation;
        }

        public bool IsValid()
        {
            return Kind != BlobEntryKind.Invalid && Kind != BlobEntryKind.Deleted;
        }

        public void MarkChanged()
        {
            Changed = Kind != BlobEntryKind.List;
            for (BlobEntry parent = Parent; parent != null; parent = parent.Parent)
                if (parent.Kind != BlobEntryKind.List)
                    parent.Changed = true;
        }

        public void Delete()
        {
            if (Kind == BlobEntryKind.Deleted)
                return;
            Kind = BlobEntryKind.Deleted;
            I = 0;
            F = 0;
            O = null;
            MarkChanged();
        }

        public static void ThrowIncorrectAccess(BlobEntryKind kind, BlobEntryKind requested)
        {
            throw new Exception("Incorrect blob entry access: entry is " + BlobEntryKindHelper.ToString(kind) +
                                ", accessed as " + BlobEntryKindHelper.ToString(requested));
        }

        // Makes an Invalid or Deleted entry take the given kind; any other kind must match.
        private bool Become(BlobEntryKind kind)
        {
            if (Kind == kind)
                return false;
            if (IsValid())
                ThrowIncorrectAccess(Kind, kind);
            Kind = kind;
            return true;
        }

        private void SetI(BlobEntryKind kind, long value)
        {
            if (Become(kind) || I != value)
            {
                I = value;
                MarkChanged();
            }
        }

        public long GetLong()
        {
            if (Kind != BlobEntryKind.Int)
                ThrowIncorrectAccess(Kind, BlobEntryKind.Int);
            return I;
        }

        public long GetLong(long _default)
        {
            if (IsValid() == false)
                return _default;
            return GetLong();
        }

        public void SetLong(long value)
        {
            SetI(BlobEntryKind.Int, value);
        }

        /// <summary>
        /// An Int entry reads as a double too (JSON gives "1" for a whole number).
        /// </summary>
        public double GetDouble()
        {
            if (Kind == BlobEntryKind.Int)
                return I;
            if (Kind != BlobEntryKind.Float)
                ThrowIncorrectAccess(Kind, BlobEntryKind.Float);
            return F;
        }

        public double GetDouble(double _default)
        {
            if (IsValid() == false)
                return _default;
            return GetDouble();
        }

        public void SetDouble(double value)
        {
            if (Kind == BlobEntryKind.Int)
                Kind = BlobEntryKind.Deleted; // a whole number read from JSON becomes a Float
            if (Become(BlobEntryKind.Float) || BitConverter.DoubleToInt64Bits(F) != BitConverter.DoubleToInt64Bits(value))
            {
                F = value;
                MarkChanged();
            }
        }

        public bool GetBool()
        {
            if (Kind != BlobEntryKind.Bool)
                ThrowIncorrectAccess(Kind, BlobEntryKind.Bool);
            return I != 0;
        }

        public bool GetBool(bool _default)
        {
            if (IsValid() == false)
                return _default;
            return GetBool();
        }

        public void SetBool(bool value)
        {
            SetI(BlobEntryKind.Bool, value ? 1 : 0);
        }

        public string GetString()
        {
            if (Kind != BlobEntryKind.String)
                ThrowIncorrectAccess(Kind, BlobEntryKind.String);
            return (string) O;
        }

        public string GetString(string _default)
        {
            if (IsValid() == false)
                return _default;
            return GetString();
        }

        public void SetString(string value)
        {
            if (value == null) throw new ArgumentNullException("value");
            if (Become(BlobEntryKind.String) || (string) O != value)
            {
                O = value;
                MarkChanged();
            }
        }

        public Blob Blob()
        {
            if (Kind == BlobEntryKind.Blob)
                return (Blob) O;
            Become(BlobEntryKind.Blob);
            return SetBlob(BlobAllocator.Blob(Master));
        }

        public Blob Blob(BlobAllocator allocator)
        {
            if (Kind == BlobEntryKind.Blob)
                return (Blob) O;
            Become(BlobEntryKind.Blob);
            return SetBlob(allocator.NewBlob(Master));
        }

        private Blob SetBlob(Blob blob)
        {
            blob.ParentBlobEntry = this;
            O = blob;
            MarkChanged();
            return blob;
        }

        public List<BlobEntry> List()
        {
            if (Kind == BlobEntryKind.List)
                return (List<BlobEntry>) O;
            Become(BlobEntryKind.List);
            var list = new List<BlobEntry>();
            O = list;
            MarkChanged();
            return list;
        }

        /// <summary>
        /// For the binary reader: a list always arrives whole, so it replaces the old items.
        /// </summary>
        internal List<BlobEntry> List(BlobAllocator allocator)
        {
            if (Kind == BlobEntryKind.List)
            {
                var old = (List<BlobEntry>) O;
                old.Clear();
                return old;
            }
            Become(BlobEntryKind.List);
            List<BlobEntry> list = allocator.NewList(4);
            O = list;
            MarkChanged();
            return list;
        }

        /// <summary>
        /// Takes other's kind and value. A blob merges into this one's blob; a list replaces this
        /// one's items with clones, or is appended to them when combineLists is set.
        /// </summary>
        public void CopyFrom(BlobEntry other, BlobAllocator allocator, bool combineLists)
        {
            if (other.Kind == BlobEntryKind.Invalid)
                return;
            if (Kind != other.Kind && IsValid())
                Delete();
            switch (other.Kind)
            {
                case BlobEntryKind.Deleted:
                    Delete();
                    break;
                case BlobEntryKind.Bool:
                    SetBool(other.I != 0);
                    break;
                case BlobEntryKind.Int:
                    SetLong(other.I);
                    break;
                case BlobEntryKind.Float:
                    SetDouble(other.F);
                    break;
                case BlobEntryKind.String:
                    SetString((string) other.O);
                    break;
                case BlobEntryKind.Blob:
                    Blob(allocator).MergeFrom((Blob) other.O, allocator, combineLists);
                    break;
                case BlobEntryKind.List:
                    List<BlobEntry> list = List();
                    if (combineLists == false)
                        list.Clear();
                    foreach (BlobEntry item in (List<BlobEntry>) other.O)
                        list.Add(item.Clone(allocator, this));
                    MarkChanged();
                    break;
            }
        }

        /// <summary>
        /// A deep copy under parent, marked changed.
        /// </summary>
        public BlobEntry Clone(BlobAllocator allocator, BlobEntry parent)
        {
            BlobEntry result = allocator.NewBlobEntry(KeyAbbreviation);
            result.Master = Master;
            result.Parent = parent;
            result.I = I;
            result.F = F;
            switch (Kind)
            {
                case BlobEntryKind.Blob:
                    result.O = ((Blob) O).Clone(allocator, result);
                    break;
                case BlobEntryKind.List:
                    var source = (List<BlobEntry>) O;
                    List<BlobEntry> list = allocator.NewList(source.Count);
                    foreach (BlobEntry item in source)
                        list.Add(item.Clone(allocator, result));
                    result.O = list;
                    break;
                default:
                    result.O = O;
                    break;
            }
            result.Kind = Kind;
            result.MarkChanged();
            return result;
        }

        /// <summary>
        /// Returns the entry and what it holds to the allocator's pool.
        /// </summary>
        public void Deallocate(BlobAllocator allocator)
        {
            switch (Kind)
            {
                case BlobEntryKind.Blob:
                    var blob = (Blob) O;
                    blob.ParentBlobEntry = null;
                    Lansatia.Base.Blob.Deallocate(ref blob, allocator);
                    break;
                case BlobEntryKind.List:
                    var list = (List<BlobEntry>) O;
                    foreach (BlobEntry item in list)
                        item.Deallocate(allocator);
                    allocator.ReleaseList(list);
                    break;
            }
            I = 0;
            F = 0;
            allocator.ReleaseBlobEntry(this);
        }

        public void InternalizeStrings(List<KeyValuePair<string, BlobEntry>> spare)
        {
            switch (Kind)
            {
                case BlobEntryKind.String:
                    O = string.Intern((string) O);
                    break;
                case BlobEntryKind.Blob:
                    ((Blob) O).InternalizeStrings(spare);
                    break;
                case BlobEntryKind.List:
                    foreach (BlobEntry item in (List<BlobEntry>) O)
                        item.InternalizeStrings(spare);
                    break;
            }
        }

        public void SaveToJson(JsonTextWriter ts, bool prettify)
        {
            switch (Kind)
            {
                case BlobEntryKind.Bool:
                    ts.WriteValue(I != 0);
                    break;
                case BlobEntryKind.Int:
                    ts.WriteValue(I);
                    break;
                case BlobEntryKind.Float:
                    ts.WriteValue(F);
                    break;
                case BlobEntryKind.String:
                    ts.WriteValue((string) O);
                    break;
                case BlobEntryKind.Blob:
                    ((Blob) O).SaveToJson(ts, prettify);
                    break;
                case BlobEntryKind.List:
                    ts.WriteStartArray();
                    foreach (BlobEntry item in (List<BlobEntry>) O)
                        if (item.IsValid())
                            item.SaveToJson(ts, prettify);
                    ts.WriteEndArray();
                    break;
                default:
                    ts.WriteNull();
                    break;
            }
        }

        internal bool EntryEquals(BlobEntry other)
        {
            if (Kind != other.Kind)
                return false;
            switch (Kind)
            {
                case BlobEntryKind.Bool:
                case BlobEntryKind.Int:
                    return I == other.I;
                case BlobEntryKind.Float:
                    return F.Equals(other.F);
                case BlobEntryKind.String:
                    return (string) O == (string) other.O;
                case BlobEntryKind.Blob:
                    return ((Blob) O).BlobEquals((Blob) other.O);
                case BlobEntryKind.List:
                    var list = (List<BlobEntry>) O;
                    var otherList = (List<BlobEntry>) other.O;
                    if (list.Count != otherList.Count)
                        return false;
                    for (int i = 0; i < list.Count; i++)
                        if (list[i].EntryEquals(otherList[i]) == false)
                            return false;
                    return true;
                default:
                    return true;
            }
        }
    }
}
