/*
 * Shape2F is a value type that describes a 2D shape as a kind (Box or Sphere), a center and a
 * per-axis half-extent in Radius. Collision, BoxCollision and IsInside first reject by comparing
 * extents per axis, then handle sphere cases with NearestPointTo or squared distances.
 * CollisionNormal, Contains and the collision tests all rely on NearestPointTo. FromBlob and
 * SetBlob store the three fields under the keys "center", "radius" and "kind". Most queries throw
 * when a shape involved is of the Empty kind.
 */
using System;
using System.Diagnostics.Contracts;
using System.Runtime;
using System.Runtime.CompilerServices;

namespace Lansatia.Base {
    /// <summary>
    /// Fields are public and mutable. Box and sphere factories differ only in how they fill Radius.
    /// </summary>
    public struct Shape2F : IEquatable<Shape2F> {
        public Vector2F Center;
        public ShapeKind Kind;
        /// <summary>
        /// For a Box this holds half the width and half the height. MakeSphere puts the radius in
        /// both components, but the distance tests read only X.
        /// </summary>
        public Vector2F Radius;

        private Shape2F(ShapeKind kind, Vector2F center, Vector2F radius) {
            Kind = kind;
            Center = center;
            Radius = radius;
        }

        public bool Equals(Shape2F other) {
            return Center.Equals(other.Center) && Kind == other.Kind && Radius.Equals(other.Radius);
        }

        public override int GetHashCode() {
            var result = Center.GetHashCode();
            // Each step multiplies the running hash by 397 and XORs in the next field, so the same
            // values in different fields tend to give different hashes.
            result = result * 397 ^ (int) Kind;
            result = result * 397 ^ Radius.GetHashCode();
            return result;
        }

        /// <summary>
        /// Position is assumed to be the left bottom corner
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("")]
        public static Shape2F MakeBox(Vector2F position, Vector2F dimensions) {
            // Position is the lower corner, so the center is offset by half the size. Example:
            // position (0,0), dimensions (4,2) gives radius (2,1) and center (2,1).
            var radius = dimensions/2f;
            var center = position + radius;
            return new Shape2F(ShapeKind.Box, center, radius);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("")]
        public static Shape2F MakeSphere(Vector2F center, float radius) {
            // Filling Y as well lets the per-axis extent rejection treat the sphere as its
            // enclosing square.
            return new Shape2F(ShapeKind.Sphere, center, new Vector2F(radius, radius));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("")]
        public static Shape2F MakeCenteredBox(Vector2F center, Vector2F radius) {
            return new Shape2F(ShapeKind.Box, center, radius);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("")]
        public bool Collision(Shape2F other) {
            if (Kind == ShapeKind.Empty || other.Kind == ShapeKind.Empty)
                throw new Exception("Cannot determine Collision for empty shapes " + Kind + " " + other.Kind);
            // If the centers are farther apart on either axis than the summed half-extents, the
            // shapes cannot touch, whatever their kinds.
            var difference = Center - other.Center;
            var radiusSum = Radius + other.Radius;
            var absDifference = difference.Abs();

            if (absDifference.X > radiusSum.X || absDifference.Y > radiusSum.Y)
                return false;

            if (Kind == ShapeKind.Box) {
                // For two boxes, overlap on both axes is an exact collision test.
                if (other.Kind == ShapeKind.Box)
                    return true;
                // For a Box against a Sphere, the sphere collides if the point of this box nearest
                // its center lies within its radius.
                var toCenter = NearestPointTo(other.Center) - other.Center;
                if (other.Kind == ShapeKind.Sphere)
                    return toCenter.LengthSquared() <= other.Radius.X * other.Radius.X;
            }

            // For two spheres, the squared center distance is compared with the squared sum of the
            // radii.
            if (Kind == ShapeKind.Sphere && other.Kind == ShapeKind.Sphere)
                return absDifference.LengthSquared() <= (Radius.X + other.Radius.X) * (Radius.X + other.Radius.X);

            // The remaining case is a Sphere against a Box: the point of the other shape nearest
            // this center is tested against this radius.
            var toCenterOther = other.NearestPointTo(Center) - Center;
            var absToCenterOther = toCenterOther.Abs();

            if (absToCenterOther.X > Radius.X || absToCenterOther.Y > Radius.Y)
                return false;

            if (Kind == ShapeKind.Sphere)
                return toCenterOther.LengthSquared() <= Radius.X * Radius.X;

            throw new Exception("Unsupported Kind " + Kind);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("")]
        public bool IsInside(Vector2F point) {
            if (Kind == ShapeKind.Empty)
                throw new Exception("Cannot find IsInside on an empty shape " + Kind);
            // Example for a sphere at (0,0) with radius 1: point (0.8,0.8) passes the extent
            // check, but its squared length is 1.28 > 1, so the result is false.
            var diff = point - Center;
            var absDiff = diff.Abs();
            if (absDiff.X > Radius.X || absDiff.Y > Radius.Y)
                return false;

            if (Kind == ShapeKind.Box)
                return true;

            if (Kind == ShapeKind.Sphere)
                return diff.LengthSquared() <= Radius.X * Radius.X;
            throw new Exception("Unsupported Kind " + Kind);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("")]
        public Vector2F NearestPointTo(Vector2F position) {
            if (Kind == ShapeKind.Empty)
                throw new Exception("Cannot find NearestPointTo an empty shape " + Kind);

            if (Kind == ShapeKind.Box) {
                // Each coordinate is clamped into the box's span on that axis. A point already
                // inside comes back unchanged.
                return new Vector2F(
                    Interpolation.Clamp(position.X, Center.X - Radius.X, Center.X + Radius.X),
                    Interpolation.Clamp(position.Y, Center.Y - Radius.Y, Center.Y + Radius.Y)
                );
            }

            if (Kind == ShapeKind.Sphere) {
                var toCenter = position - Center;
                // A point inside the sphere is returned as is, which Contains relies on. Otherwise
                // it is projected onto the rim. Example: center (0,0), radius 2, position (3,4)
                // gives (1.2,1.6).
                if (toCenter.LengthSquared() <= Radius.X * Radius.X)
                    return position;
                return Center + toCenter.Normalized() * Radius.X;
            }

            throw new Exception("Unsupported Kind " + Kind);
        }

        /// <summary>
        /// Reads back what SetBlob writes: kind is stored as a long and cast back to ShapeKind.
        /// </summary>
        public static Shape2F FromBlob(Blob blob) {
            return new Shape2F((ShapeKind) blob.GetLong("kind"),
                blob.FetchBlob("center").GetVector2F(),
                blob.FetchBlob("radius").GetVector2F());
        }

        public void SetBlob(Blob blob) {
            blob.FetchBlob("center").SetVector2F(Center);
            blob.FetchBlob("radius").SetVector2F(Radius);
            blob.SetLong("kind", (long) Kind);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("")]
        public Vector2F CollisionNormal(Shape2F other) {
            if (Kind == ShapeKind.Empty)
                throw new Exception("Cannot determing Collision normal with an empty shape " + Kind);

            Vector2F normal;
            if (Kind == ShapeKind.Sphere) {
                // The normal points from the nearest point of the other shape toward this center.
                // It is zero when this center lies inside the other shape.
                normal = Center - other.NearestPointTo(Center);
            } else {
                if (other.Kind == ShapeKind.Sphere)
                    return -other.CollisionNormal(this);
                var otherHitSelf = other.NearestPointTo(Center);
                var selfHitOther = NearestPointTo(other.Center);
                // The vector between the two nearest points is compared per axis. If its Y part is
                // smaller, the normal is the Y gap from the other's nearest point to this center;
                // otherwise it is the X gap.
                var whichSideOfBox = selfHitOther - otherHitSelf;
                var absWhichSide = Math.Abs(whichSideOfBox.X);
                var absWhichSideY = Math.Abs(whichSideOfBox.Y);

                normal = absWhichSideY < absWhichSide
                    ? new Vector2F(0, Center.Y - otherHitSelf.Y)
                    : new Vector2F(Center.X - otherHitSelf.X, 0);
            }
            // When the chosen rule gives no direction, the vector between the centers is used
            // instead.
            if (normal == Vector2F.Zero)
                normal = Center - other.Center;
            // Identical centers still give zero, which is returned as is rather than normalized.
            if (normal != Vector2F.Zero)
                normal = normal.Normalized();
            return normal;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("")]
        public bool Contains(Vector2F point) {
            // This is exact float equality, so it holds only when NearestPointTo returns the input
            // unchanged, as it does for points inside.
            return NearestPointTo(point) == point;
        }

        /// <summary>
        /// Assumes both rectangles are aligned with coordinate system
        /// findes minimum coordinates between 2 boxes and maximum between 2
        /// if maximum &lt; minimum we collide
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure, TargetedPatchingOptOut("")]
        public bool BoxCollision(Shape2F other) {
            if (other.Kind == ShapeKind.Empty)
                throw new Exception("Can only call BoxCollision with a non empty shape " + other.Kind);
            if (Kind != ShapeKind.Box)
                throw new Exception("Can only call BoxCollision on a Box shape " + Kind);
            // This does the same extent rejection as Collision, but here only this shape has to be
            // a Box.
            if (Math.Abs(Center.Y - other.Center.Y) > Radius.Y + other.Radius.Y ||
                Math.Abs(Center.X - other.Center.X) > Radius.X + other.Radius.X)
                return false;
            if (other.Kind == ShapeKind.Box)
                return true;
            var toCenterOther = NearestPointTo(other.Center) - other.Center;

            if (other.Kind == ShapeKind.Sphere)
                return toCenterOther.LengthSquared() <= other.Radius.X * other.Radius.X;
            throw new Exception("Unsupported Shape Kind " + other.Kind);
        }

        public override bool Equals(object obj) {
            if (!(obj is Shape2F))
                return false;
            var shape = (Shape2F) obj;
            return Equals(shape);
        }

        public static bool operator ==(Shape2F a, Shape2F b) {
            // Compares the same three fields as Equals, using Vector2F's == operator rather than
            // its Equals.
            return a.Kind == b.Kind && a.Center == b.Center && a.Radius == b.Radius;
        }

        public static bool operator !=(Shape2F a, Shape2F b) {
            return !(a == b);
        }

        public Shape2F Translate(Vector2F offset) {
            // Only the center moves. Kind and radius stay the same.
            return new Shape2F(Kind, Center + offset, Radius);
        }

        public static Shape2F MakeBox(float lx, float hx, float ly,float hy) {
            // The bounds are given as low and high per axis. Example: lx=0, hx=4, ly=1, hy=3 gives
            // center (2,2) and radius (2,1).
            return new Shape2F(ShapeKind.Box,new Vector2F((hx+lx)*0.5f,(hy+ly)*0.5f),new Vector2F((hx-lx)*.5f,(hy-ly)*0.5f));
        }

        public bool BoxRayIntersection(Vector2F rayPosition, Vector2F rayDirection, bool allowsContaining, out Vector2F hit, out Axis face) {
            if (Kind != ShapeKind.Box)
                throw new Exception("Can only call BoxRayIntersection with a Box shape " + Kind);

            //+ X, + Y is always top right 
            var xmax = Center.X + Radius.X;
            var xmin = Center.X - Radius.X;
            var ymin = Center.Y - Radius.Y;
            var ymax = Center.Y + Radius.Y;

            // 99999 marks a side the ray cannot reach. Each variable gets a ray parameter only
            // when the direction moves toward that side: negative X reaches xmax, positive X
            // reaches xmin, and Y works the same way.
            var top = 99999f;
            var right = 99999f;
            var bottom = 99999f;
            var left = 99999f;
            if (rayDirection.X < 0f) {
                top = (xmax - rayPosition.X) / rayDirection.X;
            }
            else if (rayDirection.X > 0f) {
                right = (xmin - rayPosition.X) / rayDirection.X;
            }
            if (rayDirection.Y < 0f) {
                bottom = (ymax - rayPosition.Y) / rayDirection.Y;
            }
            else if (rayDirection.Y > 0f) {
                left = (ymin - rayPosition.Y) / rayDirection.Y;
            }

            // Parameters behind the ray origin are dropped by resetting them to the sentinel.
            if (top < 0)
                top = 99999f;
            if (right < 0)
                right = 99999f;
            if (bottom < 0)
                bottom = 99999f;
            if (left < 0)
                left = 99999f;

            //make sure we test with an epsilon when we're checking to not miss an intersection
            xmin -= 0.01f;
            // Widening the box by 0.01 lets hit points computed exactly on a side pass isBetween
            // despite rounding.
            xmax += 0.01f;
            ymin -= 0.01f;
            ymax += 0.01f;

            // Tells whether the point at parameter d along the ray lies within the widened box.
            Func<float, bool> isBetween = d => {
                var x = rayPosition.X + d * rayDirection.X;
                var y = rayPosition.Y + d * rayDirection.Y;
                return xmin <= x && xmax >= x && ymin <= y && ymax >= y;
            };
            face = Axis.PositiveX;
            var minimumFound = 99999f;
            // When containing is allowed and the origin is inside, the hit is at distance 0 and
            // face stays PositiveX.
            if (allowsContaining && isBetween(0f))
                minimumFound = 0f;
            else {
                // Keeps the smallest parameter whose hit point lies on the box. Example: box at
                // (0,0) with radius (1,1) and a ray from (3,0) in direction (-1,0) gives top=2,
                // face PositiveX and hit (1,0).
                if (top < minimumFound && isBetween(top)) {
                    face = Axis.PositiveX;
                    minimumFound = top;
                }
                if (right < minimumFound && isBetween(right)) {
                    face = Axis.NegativeX;
                    minimumFound = right;
                }
                if (bottom < minimumFound && isBetween(bottom)) {
                    face = Axis.PositiveY;
                    minimumFound = bottom;
                }
                if (left < minimumFound && isBetween(left)) {
                    face = Axis.NegativeY;
                    minimumFound = left;
                }
            }
            if (minimumFound != 99999f) {
                var x = rayPosition.X + minimumFound*rayDirection.X;
                var y = rayPosition.Y + minimumFound*rayDirection.Y;
                hit = new Vector2F(x,y);
                // A ray starting on a side gives parameter 0. When containing is not allowed, hit
                // is still set but the result is false.
                if (allowsContaining == false && minimumFound == 0f)
                    return false;
                return true;
            }
            // No side was reached, so hit is the default vector.
            hit = new Vector2F();
            return false;
        }

        public Shape2F BoundingBox() {
            // Center and radius are kept, so a sphere yields the square that encloses it.
            return new Shape2F(ShapeKind.Box, Center, Radius);
        }
    }
}
