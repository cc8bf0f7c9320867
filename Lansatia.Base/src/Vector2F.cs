using System;

namespace Lansatia.Base
{
    /// <summary>
    ///     A float vector in two dimensional space.
    /// </summary>
    public struct Vector2F : IEquatable<Vector2F>
    {
        public static readonly Vector2F Zero = new Vector2F(0, 0);

        public float X;

        public float Y;

        public Vector2F(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static Vector2F operator +(Vector2F left, Vector2F right)
        {
            return new Vector2F(left.X + right.X, left.Y + right.Y);
        }

        public static Vector2F operator -(Vector2F left, Vector2F right)
        {
            return new Vector2F(left.X - right.X, left.Y - right.Y);
        }

        public static Vector2F operator -(Vector2F value)
        {
            return new Vector2F(-value.X, -value.Y);
        }

        public static Vector2F operator *(Vector2F value, float scale)
        {
            return new Vector2F(value.X * scale, value.Y * scale);
        }

        public static Vector2F operator /(Vector2F value, float divider)
        {
            return new Vector2F(value.X / divider, value.Y / divider);
        }

        public static bool operator ==(Vector2F left, Vector2F right)
        {
            return left.X == right.X && left.Y == right.Y;
        }

        public static bool operator !=(Vector2F left, Vector2F right)
        {
            return !(left == right);
        }

        public bool Equals(Vector2F other)
        {
            return X.Equals(other.X) && Y.Equals(other.Y);
        }

        public override bool Equals(object obj)
        {
            return obj is Vector2F && Equals((Vector2F) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (X.GetHashCode() * 397) ^ Y.GetHashCode();
            }
        }

        public float LengthSquared()
        {
            return X * X + Y * Y;
        }

        public Vector2F Abs()
        {
            return new Vector2F(Math.Abs(X), Math.Abs(Y));
        }

        /// <summary>
        ///     The vector scaled to length one; a zero vector is returned as it is.
        /// </summary>
        public Vector2F Normalized()
        {
            var length = (float) Math.Sqrt(LengthSquared());
            if (length == 0)
                return this;
            return this / length;
        }
    }
}
