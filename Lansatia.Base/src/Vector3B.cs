/*
 * Vector3B is a mutable value type holding three byte components, used for coordinates, sizes and
 * tile positions. It offers exact equality and hashing, and a lexicographic CompareTo. Its
 * relational operators instead require every component to satisfy the test, and the Any… methods
 * require only one. Min/Max and conversions to float, double and tile-center vectors build new
 * values, while two comparer classes order vectors by squared length. Every method treats
 * components as unsigned 0..255, and the arithmetic that could exceed a byte is done in int or
 * long.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace Lansatia.Base
{
    /// <summary>
    ///     Represents a byte vector in three dimensional space.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Vector3B : IEquatable<Vector3B>, IComparable<Vector3B>
    {
        /// <summary>
        /// All three components are 255, set through the single-byte constructor.
        /// </summary>
        public static Vector3B MaxValue = new Vector3B(255);

        /// <summary>
        /// Equal to default(Vector3B), so an uninitialized field or array element compares equal to
        /// Zero.
        /// </summary>
        public static Vector3B Zero = new Vector3B(0, 0, 0);

        /// <summary>
        ///     Defines a Vector3B with all components set to one.
        /// </summary>
        public static Vector3B One = new Vector3B(1, 1, 1);

        /// <summary>
        ///     Defines a unit-length Vector3B that points upwards (in positive Y).
        /// </summary>
        public static Vector3B Up = new Vector3B(0, 1, 0);

        /// <summary>
        ///     The X component of the Vector3B.
        /// </summary>
        public byte X;

        /// <summary>
        ///     The Y component of the Vector3B.
        /// </summary>
        public byte Y;

        /// <summary>
        ///     The Z component of the Vector3B.
        /// </summary>
        public byte Z;

        /// <summary>Defines a unit-length Vector3B that points towards the X-axis.</summary>
        public static Vector3B UnitX = new Vector3B(1, 0, 0);

        /// <summary>Defines a unit-length Vector3B that points towards the Y-axis.</summary>
        public static Vector3B UnitY = new Vector3B(0, 1, 0);

        /// <summary>Defines a unit-length Vector3B that points towards the Z-axis.</summary>
        public static Vector3B UnitZ = new Vector3B(0, 0, 1);

        /// <summary>
        /// A shared comparer that orders by squared length. It is usable with List.Sort or
        /// SortedSet where CompareTo's axis order is not wanted.
        /// </summary>
        public static IComparer<Vector3B> LengthComparison = new LengthComparisonVector3B();

        /// <summary>
        ///     Constructs a new Vector3B.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("")]
        public Vector3B(byte x, byte y, byte z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        ///     Constructs a new Vector3B.
        /// </summary>
        public Vector3B(byte i)
        {
            // The chained assignment gives all three components the same value, e.g. new
            // Vector3B(7) is (7,7,7).
            X = Y = Z = i;
        }

        /// <summary>
        /// Orders lexicographically by X, then Z, then Y. Example: (1,9,0) vs (1,0,2) has equal X
        /// and then Z 0 &lt; 2, so the result is negative even though Y is larger. It returns 0
        /// only when all three components match, consistent with Equals.
        /// </summary>
        public int CompareTo(Vector3B position)
        {
            var x = X.CompareTo(position.X);
            if (x != 0)
                return x;
            
            var z = Z.CompareTo(position.Z);
            if (z != 0)
                return z;
            
            return Y.CompareTo(position.Y);
        }

        /// <summary>
        /// Performs the same component test as operator == and Equals(object), so all three agree.
        /// </summary>
        public bool Equals(Vector3B other)
        {
            return X == other.X && Y == other.Y && Z == other.Z;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("")]
        public static bool operator ==(Vector3B left, Vector3B right)
        {
            return left.X == right.X && left.Y == right.Y && left.Z == right.Z;
        }

        /// <summary>
        /// True only when every component is at least the other's. So for (2,0,0) and (0,2,0) both
        /// &gt;= and &lt;= are false. These operators give a partial order that does not match
        /// CompareTo.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("")]
        public static bool operator >=(Vector3B left, Vector3B right)
        {
            return left.X >= right.X && left.Y >= right.Y && left.Z >= right.Z;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("")]
        public static bool operator <=(Vector3B left, Vector3B right)
        {
            return left.X <= right.X && left.Y <= right.Y && left.Z <= right.Z;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("")]
        public static bool operator >(Vector3B left, Vector3B right)
        {
            // Strict on every component: (2,2,2) > (1,1,1) is true, but (2,2,1) > (1,1,1) is
            // false.
            return left.X > right.X && left.Y > right.Y && left.Z > right.Z;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("")]
        public static bool operator <(Vector3B left, Vector3B right)
        {
            return left.X < right.X && left.Y < right.Y && left.Z < right.Z;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("")]
        public static bool operator !=(Vector3B left, Vector3B right)
        {
            // The exact negation of operator ==.
            return left.X != right.X || left.Y != right.Y || left.Z != right.Z;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("")]
        public static Vector3B operator +(Vector3B left, Vector3B right)
        {
            // Because result is a copy of left, left is not modified. Each byte += converts the
            // sum back to byte, so in the default unchecked context it wraps modulo 256, e.g. 200
            // + 100 gives 44. In a checked context it would throw OverflowException.
            var result = left;
            result.X += right.X;
            result.Y += right.Y;
            result.Z += right.Z;
            return result;
        }

        #region Public Members

        #region public override bool Equals(object obj)

        /// <summary>
        ///     Compares this Vector3B with another object for equality.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("")]
        public override bool Equals(object obj)
        {
            // Null or any object that is not a boxed Vector3B is unequal.
            if (!(obj is Vector3B))
                return false;
            // The type test above guarantees that this unboxing cast succeeds.
            var comp = (Vector3B) obj;
            return X == comp.X && Y == comp.Y && Z == comp.Z;
        }

        #endregion

        #region public override int GetHashCode()

        /// <summary>
        ///     Returns the Vector3B hash code.
        /// </summary>
        public override int GetHashCode()
        {
            // Each byte fits in 8 bits, so the shifts place X, Y and Z in disjoint bit ranges and
            // distinct vectors always hash differently. Example: (1,2,3) gives 1048576 ^ 2048 ^ 3
            // = 1050627.
            return (X << 20) ^ (Y << 10) ^ Z;
        }

        #endregion

        #region public override string ToString()

        /// <summary>
        ///     Returns a System.String that represents the current Vector3B.
        /// </summary>
        public override string ToString()
        {
            // Produces braces with comma-separated components and no spaces, e.g. "{1,2,3}".
            var sb = new StringBuilder();
            sb.Append("{");
            sb.Append(X);
            sb.Append(",");
            sb.Append(Y);
            sb.Append(",");
            sb.Append(Z);
            sb.Append("}");
            return sb.ToString();
        }

        #endregion

        #endregion

        #region Static

        #region Static Functions

        #region Max

        /// <summary>
        ///     Returns a vector that contains the highest value from each matching pair of components.
        /// </summary>
        /// <param name="a">The first source Vector3B.</param>
        /// <param name="b">The second source Vector3B.</param>
        /// <returns>The maximized Vector3B.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Pure]
        [TargetedPatchingOptOut("")]
        public static Vector3B Max(Vector3B a, Vector3B b)
        {
            // Every field of result is assigned before it is returned, which satisfies definite
            // assignment without a constructor call. Example: Max((1,5,3),(4,2,3)) is (4,5,3).
            Vector3B result;
            result.X = a.X > b.X ? a.X : b.X;
            result.Y = a.Y > b.Y ? a.Y : b.Y;
            result.Z = a.Z > b.Z ? a.Z : b.Z;
            return result;
        }

        #endregion

        #region Min

        /// <summary>
        ///     Returns a vector that contains the lowest value from each matching pair of components.
        /// </summary>
        /// <param name="a">The first source Vector3B.</param>
        /// <param name="b">The second source Vector3B.</param>
        /// <returns>The minimized Vector3B.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Pure]
        [TargetedPatchingOptOut("")]
        public static Vector3B Min(Vector3B a, Vector3B b)
        {
            // Picks the smaller value per component, e.g. Min((1,5,3),(4,2,3)) is (1,2,3).
            Vector3B result;
            result.X = a.X < b.X ? a.X : b.X;
            result.Y = a.Y < b.Y ? a.Y : b.Y;
            result.Z = a.Z < b.Z ? a.Z : b.Z;
            return result;
        }

        #endregion

        #region ToVector3F(this Vector3B vec)

        /// <summary>
        /// Widens each byte to the float components. Values 0..255 are represented exactly.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Pure]
        [TargetedPatchingOptOut("")]
        public Vector3F ToVector3F()
        {
            Vector3F result;
            result.X = X;
            result.Y = Y;
            result.Z = Z;
            return result;
        }

        #endregion

        #region ToVector3D(this Vector3B vec)

        /// <summary>
        /// Widens each byte to the double components without loss.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Pure]
        [TargetedPatchingOptOut("")]
        public Vector3D ToVector3D()
        {
            Vector3D result;
            result.X = X;
            result.Y = Y;
            result.Z = Z;
            return result;
        }

        /// <summary>
        /// Convert to Vector3D and add 0.5 to all axis so that it's at the center of the tile.
        /// </summary>
        public Vector3D ToTileCenterVector3D()
        {
            // Adding the double 0.5 promotes each byte to double, e.g. (2,0,7) becomes
            // (2.5,0.5,7.5).
            return new Vector3D(X + 0.5, Y + 0.5, Z + 0.5);
        }

        #endregion

        #endregion

        #region Length[Sqrt]

        /// <summary>
        ///     Gets the squared length of the Vector3B.
        /// </summary>
        /// <see cref="Length" />
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Pure]
        [TargetedPatchingOptOut("")]
        public long LengthSquared()
        {
            // The result lies in 0..195075 (3 × 255²).
            return X*(long) X + Y*(long) Y + Z*(long) Z;
        }

        #endregion

        #region
        /// <summary>
        /// Seeds with the first element, so a single-element array returns that element. An empty
        /// array throws IndexOutOfRangeException and a null array throws NullReferenceException.
        /// </summary>
        public static Vector3B Min(Vector3B[] args)
        {
            var min = args[0];

            for (int i = 1; i < args.Length; i++)
            {
                min = Min(min, args[i]);
            }

            return min;
        }

        /// <summary>
        /// Same seeding as Min: it needs at least one element and folds the pairwise Max over the
        /// rest.
        /// </summary>
        public static Vector3B Max(Vector3B[] args)
        {
            var max = args[0];

            for (int i = 1; i < args.Length; i++)
            {
                max = Max(max, args[i]);
            }

            return max;
        }

        /// <summary>
        /// True if at least one component is larger, unlike operator &gt;, which needs all three.
        /// Example: (0,5,0) vs (1,1,1) is true.
        /// </summary>
        public bool AnyFactorGreaterThen(Vector3B other)
        {
            return X > other.X || Y > other.Y || Z > other.Z;
        }

        public bool AnyFactorGreaterEqualThen(Vector3B other)
        {
            return X >= other.X || Y >= other.Y || Z >= other.Z;
        }

        /// <summary>
        /// Because byte components are 0..255, the short cast and Math.Abs leave each value
        /// unchanged, so the result matches AnyFactorGreaterEqualThen.
        /// </summary>
        public bool AbsAnyFactorGreaterEqualThen(Vector3B other)
        {
            return Math.Abs((short)X) >= other.X || Math.Abs((short)Y) >= other.Y || Math.Abs((short)Z) >= other.Z;
        }

        /// <summary>
        /// True if at least one component is smaller.
        /// </summary>
        public bool AnyFactorSmallerThen(Vector3B other)
        {
            return X < other.X || Y < other.Y || Z < other.Z;
        }

        /// <summary>
        /// Returns the signed component along the given direction. Bytes are promoted to int before
        /// negation, so the negative cases range over -255..0. Example: (3,4,5) with NegativeY
        /// gives -4.
        /// </summary>
        public int DistanceAlongAxis(Axis face)
        {
            switch (face)
            {
                case Axis.PositiveX:
                    return X;
                case Axis.NegativeX:
                    return -X;
                case Axis.PositiveY:
                    return Y;
                case Axis.NegativeY:
                    return -Y;
                case Axis.PositiveZ:
                    return Z;
                case Axis.NegativeZ:
                    return -Z;
                default:
                    // The compiler cannot see that the helper always throws, so the return 0 after
                    // it is needed to satisfy definite-return rules.
                    ThrowUnknownAxis(face);
                    return 0;
            }
        }

        private static void ThrowUnknownAxis(Axis axis)
        {
            // Throws a plain Exception whose message includes the axis value.
            throw new Exception("Unknown axis " + axis);
        }

        public bool IsZero()
        {
            // Equivalent to comparing with Zero.
            return X == 0 && Y == 0 && Z == 0;
        }

        public int Volume()
        {
            // Computed in int, and the maximum of 255³ = 16581375 fits. The result is 0 whenever
            // any component is 0.
            return X*Y*Z;
        }

        public bool InBounds(Vector3B lower, Vector3B upper)
        {
            // A half-open box, with lower inclusive and upper exclusive. Example: (2,2,2) is
            // inside lower (0,0,0) and upper (3,3,3), but not inside upper (2,5,5). If any upper
            // component is not above the matching lower component, the result is always false.
            return X >= lower.X && Y >= lower.Y && Z >= lower.Z && X < upper.X && Y < upper.Y && Z < upper.Z;
        }

        public int ManhattanDistance()
        {
            // Because components are never negative, this is their plain sum, ranging 0..765.
            return Math.Abs((short) X) + Math.Abs((short) Y) + Math.Abs((short) Z);
        }

        public double Length()
        {
            // The Euclidean length, e.g. (1,2,2) gives 3.
            return Math.Sqrt(LengthSquared());
        }

        public Vector3B ZeroY()
        {
            // Projects onto the XZ plane, keeping X and Z.
            return new Vector3B(X, 0, Z);
        }

        /// <summary>
        /// Returns the largest component as an int, e.g. (3,9,4) gives 9.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Pure]
        [TargetedPatchingOptOut("")]
        public int MaxAxisLength()
        {
            // Starting at 0 means the zero vector yields 0.
            var r = 0;

            if (r < X)
            {
                r = X;
            }
            if (r < -X)
            {
                r = -X;
            }

            if (r < Y)
            {
                r = Y;
            }
            if (r < -Y)
            {
                r = -Y;
            }

            if (r < Z)
            {
                r = Z;
            }
            if (r < -Z)
            {
                r = -Z;
            }

            return r;
        }

        /// <summary>
        ///     Compares two Vector3B instances by their length.
        /// </summary>
        public class Vector3BLengthComparer : IComparer<Vector3B>
        {
            /// <summary>
            /// A stateless shared instance, so callers need not allocate their own.
            /// </summary>
            public static readonly Vector3BLengthComparer Instance = new Vector3BLengthComparer();

            /// <summary>
            ///     Compares two Vector3B instances by their squared length.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [Pure]
            [TargetedPatchingOptOut("")]
            public int Compare(Vector3B l, Vector3B r)
            {
                // The squared lengths are compared in long, avoiding Math.Sqrt while keeping the
                // same order. Different vectors of equal length, such as (3,0,0) and (0,3,0),
                // compare as 0.
                long ll = (long)l.X * l.X + (long)l.Y * l.Y + (long)l.Z * l.Z;
                long lr = (long)r.X * r.X + (long)r.Y * r.Y + (long)r.Z * r.Z;

                return ll.CompareTo(lr);
            }
             
        }

        #endregion

        #endregion

        /// <summary>
        /// Orders by squared length like Vector3BLengthComparer but returns exactly -1, 0 or 1. The
        /// static LengthComparison field holds an instance of this class.
        /// </summary>
        public class LengthComparisonVector3B : IComparer<Vector3B>
        {
            public int Compare(Vector3B a, Vector3B b)
            {
                // Widening to long before multiplying keeps the products exact. Ties between
                // vectors of equal length return 0.
                long aa = (long) a.X*(long) a.X + (long) a.Y*(long) a.Y + (long) a.Z*(long) a.Z;
                long bb = (long)b.X * (long)b.X + (long)b.Y * (long)b.Y + (long)b.Z * (long)b.Z;
                if (aa < bb)
                {
                    return -1;
                }
                if (aa > bb)
                {
                    return 1;
                }

                return 0;
            }
        }
    }
}
