namespace Lansatia.Base
{
    /// <summary>
    ///     The kind of a Shape or Shape2F; stored as a long under "kind" in blobs.
    /// </summary>
    public enum ShapeKind
    {
        Empty = 0,
        Box,
        Sphere,
        Cylinder
    }
}
