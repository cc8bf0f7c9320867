using System;

namespace Lansatia.Base
{
    /// <summary>
    ///     A double vector in two dimensional space.
    /// </summary>
    public struct Vector2D
    {
        public double X;

        public double Y;

        public Vector2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        public static Vector2D operator *(Vector2D value, double scale)
        {
            return new Vector2D(value.X * scale, value.Y * scale);
        }

        public double LengthSquared()
        {
            return X * X + Y * Y;
        }

        /// <summary>
        ///     The vector scaled to length one; a zero vector is returned as it is.
        /// </summary>
        public Vector2D Normalized()
        {
            var length = Math.Sqrt(LengthSquared());
            if (length == 0)
                return this;
            return this * (1.0 / length);
        }
    }
}
