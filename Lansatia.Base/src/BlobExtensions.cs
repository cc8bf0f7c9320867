namespace Lansatia.Base
{
    /// <summary>
    ///     Vectors stored in a blob as doubles under "x", "y" (and "z").
    /// </summary>
    public static class BlobExtensions
    {
        public static Vector3D GetVector3D(this Blob blob)
        {
            return new Vector3D(blob.GetDouble("x"), blob.GetDouble("y"), blob.GetDouble("z"));
        }

        public static void SetVector3D(this Blob blob, Vector3D value)
        {
            blob.SetDouble("x", value.X);
            blob.SetDouble("y", value.Y);
            blob.SetDouble("z", value.Z);
        }

        public static Vector2F GetVector2F(this Blob blob)
        {
            return new Vector2F((float) blob.GetDouble("x"), (float) blob.GetDouble("y"));
        }

        public static void SetVector2F(this Blob blob, Vector2F value)
        {
            blob.SetDouble("x", value.X);
            blob.SetDouble("y", value.Y);
        }
    }
}
