namespace Lansatia.Base
{
    public enum BlobEntryKind
    {
        Invalid = 0,
        Deleted,
        Bool,
        Int,
        Float,
        String,
        Blob,
        List
    }

    public static class BlobEntryKindHelper
    {
        public static string ToString(BlobEntryKind kind)
        {
            switch (kind)
            {
                case BlobEntryKind.Invalid:
                    return "Invalid";
                case BlobEntryKind.Deleted:
                    return "Deleted";
                case BlobEntryKind.Bool:
                    return "Bool";
                case BlobEntryKind.Int:
                    return "Int";
                case BlobEntryKind.Float:
                    return "Float";
                case BlobEntryKind.String:
                    return "String";
                case BlobEntryKind.Blob:
                    return "Blob";
                case BlobEntryKind.List:
                    return "List";
                default:
                    return "BlobEntryKind" + (int) kind;
            }
        }
    }
}
