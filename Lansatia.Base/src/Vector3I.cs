namespace Lansatia.Base
{
    /// <summary>
    ///     An int vector in three dimensional space, e.g. a voxel position or size.
    /// </summary>
    public struct Vector3I
    {
        public static readonly Vector3I Zero = new Vector3I(0, 0, 0);

        public int X;

        public int Y;

        public int Z;

        /// <summary>
        ///     All three components set to i.
        /// </summary>
        public Vector3I(int i)
        {
            X = Y = Z = i;
        }

        public Vector3I(int x, int y, int z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3I operator +(Vector3I left, Vector3I right)
        {
            return new Vector3I(left.X + right.X, left.Y + right.Y, left.Z + right.Z);
        }

        public static Vector3I operator -(Vector3I left, Vector3I right)
        {
            return new Vector3I(left.X - right.X, left.Y - right.Y, left.Z - right.Z);
        }

        public static Vector3I operator *(Vector3I value, int scale)
        {
            return new Vector3I(value.X * scale, value.Y * scale, value.Z * scale);
        }

        /// <summary>
        ///     Integer division per component, truncating toward zero: (-32,-32,-32) / 2 gives -16.
        /// </summary>
        public static Vector3I operator /(Vector3I value, int divider)
        {
            return new Vector3I(value.X / divider, value.Y / divider, value.Z / divider);
        }
    }
}
