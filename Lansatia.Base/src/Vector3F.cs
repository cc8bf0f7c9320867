using System;

namespace Lansatia.Base
{
    /// <summary>
    ///     A float vector in three dimensional space.
    /// </summary>
    public struct Vector3F : IEquatable<Vector3F>
    {
        public float X;

        public float Y;

        public float Z;

        public Vector3F(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3F operator +(Vector3F left, Vector3F right)
        {
            return new Vector3F(left.X + right.X, left.Y + right.Y, left.Z + right.Z);
        }

        public static Vector3F operator /(Vector3F value, float divider)
        {
            return new Vector3F(value.X / divider, value.Y / divider, value.Z / divider);
        }

        public static bool operator ==(Vector3F left, Vector3F right)
        {
            return left.X == right.X && left.Y == right.Y && left.Z == right.Z;
        }

        public static bool operator !=(Vector3F left, Vector3F right)
        {
            return !(left == right);
        }

        public bool Equals(Vector3F other)
        {
            return X.Equals(other.X) && Y.Equals(other.Y) && Z.Equals(other.Z);
        }

        public override bool Equals(object obj)
        {
            return obj is Vector3F && Equals((Vector3F) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = X.GetHashCode();
                hashCode = (hashCode * 397) ^ Y.GetHashCode();
                hashCode = (hashCode * 397) ^ Z.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        ///     The vector scaled to length one; a zero vector is returned as it is.
        /// </summary>
        public Vector3F Normalized()
        {
            var length = (float) Math.Sqrt(X * X + Y * Y + Z * Z);
            if (length == 0)
                return this;
            return this / length;
        }

        /// <summary>
        ///     a at amount 0, b at amount 1, linear in between.
        /// </summary>
        public static Vector3F Lerp(Vector3F a, Vector3F b, float amount)
        {
            return new Vector3F(a.X + (b.X - a.X) * amount, a.Y + (b.Y - a.Y) * amount, a.Z + (b.Z - a.Z) * amount);
        }
    }
}
