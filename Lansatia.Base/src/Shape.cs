/*
 * Models an axis-aligned box, sphere or vertical cylinder as a center plus per-axis half extents,
 * and answers overlap, containment, nearest-point, push-out direction and ray-hit questions about
 * it. Factory methods turn corner, bottom-center or explicit-bounds input into the centered form
 * that every other method reads. Most queries begin with an axis-aligned extent check on Center ±
 * Radius and then refine by kind, and NearestPointTo is the shared step that Collision,
 * CollisionNormal, BoxCollision and Contains all build on. The Empty kind is rejected with an
 * exception by the collision and nearest-point queries. FromBlob and SetBlob store the three
 * fields under the keys "center", "radius" and "kind".
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace Lansatia.Base
{
	/// <summary>
	/// Value type, so assignment and Translate work on copies. Equality and hashing cover all three
	/// fields.
	/// </summary>
	public struct Shape : IEquatable<Shape>
	{
		// don't be too close to the floor (removes jitter)
		private const double TopBottomCollisionMargin = 0.01;

		/// <summary>
		/// Middle of the shape. For boxes built by MakeBox(position, dimensions) this is the corner
		/// position plus half the dimensions.
		/// </summary>
		public Vector3D Center;
		/// <summary>
		/// Selects which branch each query takes. Queries that meet an unhandled kind throw.
		/// </summary>
		public ShapeKind Kind;
		/// <summary>
		/// Half extents on each axis. A sphere stores its radius in all three components, and a
		/// cylinder stores its circular radius in X and Z and half its height in Y. The sphere and
		/// cylinder tests read only Radius.X as the circular radius.
		/// </summary>
		public Vector3D Radius;

		public bool Equals(Shape other)
		{
			// Compares the same three fields as operator ==, so the two agree.
			return Center.Equals(other.Center) && Kind == other.Kind && Radius.Equals(other.Radius);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				var hashCode = Center.GetHashCode();
				// Multiplying by the odd constant 397 before each XOR spreads the field hashes, so
				// swapped or similar fields rarely collide. unchecked lets the multiplication wrap
				// instead of throwing on overflow.
				hashCode = (hashCode * 397) ^ (int)Kind;
				hashCode = (hashCode * 397) ^ Radius.GetHashCode();
				return hashCode;
			}
		}

		private Shape(ShapeKind kind, Vector3D center, Vector3D radius)
		{
			Kind = kind;
			Center = center;
			Radius = radius;
		}

		// position, dimensions (2 times the radius)
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("")]
		public static Shape MakeBox(Vector3D position, Vector3D dimensions)
		{
			// Halves a copy of the full dimensions to get half extents. For example, dimensions
			// (2,4,6) become radius (1,2,3).
			var newRadius = dimensions;
			newRadius.X /= 2;
			newRadius.Y /= 2;
			newRadius.Z /= 2;
			// Treats position as the minimum corner. Position (0,0,0) with radius (1,2,3) gives
			// center (1,2,3).
			var newPos = position + (newRadius);
			return new Shape(ShapeKind.Box, newPos, newRadius);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("")]
		public static Shape MakeCylinder(Vector3D bottomCenter, double radius, double height)
		{
			// Lifts the bottom center by half the height. Bottom (0,0,0), radius 1 and height 4
			// give center (0,2,0) and Radius (1,2,1).
			var newpos = bottomCenter + new Vector3D(0, height / 2, 0);
			var radiuspoint = new Vector3D(radius, height / 2, radius);
			return new Shape(ShapeKind.Cylinder, newpos, radiuspoint);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("")]
		public static Shape MakeCenteredCylinder(Vector3D center, double radius, double height)
		{
			// Same Radius layout as MakeCylinder, but the given point is already the center, so no
			// vertical shift.
			var radiuspoint = new Vector3D(radius, height / 2, radius);
			return new Shape(ShapeKind.Cylinder, center, radiuspoint);
		}

		// position is center, radius (not diameter) is radius
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("")]
		public static Shape MakeSphere(Vector3D center, double radius)
		{
			return new Shape(ShapeKind.Sphere, center, new Vector3D(radius, radius, radius));
		}

		// center, radius (not diameter) is radius
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("")]
		public static Shape MakeCenteredBox(Vector3D center, Vector3D radius)
		{
			return new Shape(ShapeKind.Box, center, radius);
		}

		/**
         * Algorithm from http://www.realtimerendering.com/intersections.html
         */
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("")]
		public bool Collision(Shape other)
		{
			// Only Box, Sphere and Cylinder can be compared. An Empty shape on either side throws
			// before any math.
			if (Kind == ShapeKind.Empty || other.Kind == ShapeKind.Empty)
			{
				throw new Exception("Cannot determine Collision on empty shapes");
			}

			// early out bounding box check
			var r0 = Radius.X + other.Radius.X;
			var r1 = Radius.Y + other.Radius.Y;
			var r2 = Radius.Z + other.Radius.Z;
			var l0 = Center.X - other.Center.X;
			var l1 = Center.Y - other.Center.Y;
			var l2 = Center.Z - other.Center.Z;
			var labs0 = Math.Abs(l0);
			var labs1 = Math.Abs(l1);
			var labs2 = Math.Abs(l2);
			if (labs0 > r0 || labs1 > r1 || labs2 > r2)
				return false;

			// Box against round shape: take the point of this box nearest the other center and
			// check whether it lies within the other's radius. For a cylinder only the XZ distance
			// matters, because the Y check above already proved vertical overlap.
			if (Kind == ShapeKind.Box && (other.Kind == ShapeKind.Sphere || other.Kind == ShapeKind.Cylinder))
			{
				var d = NearestPointTo(other.Center) - other.Center;
				if (other.Kind == ShapeKind.Sphere)
					return d.LengthSquared() <= other.Radius.X * other.Radius.X;
				return new Vector2D(d.X, d.Z).LengthSquared() <= other.Radius.X * other.Radius.X;
			}
			// Two axis-aligned boxes overlap exactly when their extents overlap on all three axes,
			// which the early-out has already confirmed.
			if (Kind == ShapeKind.Box && other.Kind == ShapeKind.Box)
			{
				return true;
			}

			if (Kind == ShapeKind.Sphere && other.Kind == ShapeKind.Sphere)
			{
				// Compares squared distances to avoid a square root. Centers 3 apart with radii 1
				// and 2 give 9 <= 9, so touching counts as a collision.
				return labs0 * labs0 + labs1 * labs1 + labs2 * labs2 <=
					   (Radius.X + other.Radius.X) * (Radius.X + other.Radius.X);
			}

			// The remaining cases all have this shape as a sphere or cylinder. Find the point of
			// the other shape nearest this center, then test that point against this shape.
			var d2 = other.NearestPointTo(Center) - Center;
			var d2abs = d2.Abs();
			// The nearest point must first fall inside this shape's extent box. This also covers
			// the cylinder's height, which the XZ test below ignores.
			if (d2abs.X > Radius.X || d2abs.Y > Radius.Y || d2abs.Z > Radius.Z)
				return false;

			if (Kind == ShapeKind.Sphere)
				return d2.LengthSquared() <= Radius.X * Radius.X;

			if (Kind == ShapeKind.Cylinder)
				return new Vector2D(d2.X, d2.Z).LengthSquared() <= Radius.X * Radius.X;

			// Reached only for a kind other than the four handled above.
			throw new Exception("Unsupported Shape Kind " + Kind);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("")]
		public bool IsInside(Vector3D point)
		{
			if (Kind == ShapeKind.Empty)
			{
				throw new Exception("Cannot determine IsInside on empty shape");
			}

			// Works in offsets from Center. The extent check settles boxes completely and the Y
			// range of cylinders, leaving only the circular tests.
			var d = point - Center;
			var dabs = d.Abs();
			if (dabs.X > Radius.X || dabs.Y > Radius.Y || dabs.Z > Radius.Z)
				return false;
			if (Kind == ShapeKind.Box)
			{
				return true;
			}

			if (Kind == ShapeKind.Sphere)
				return d.LengthSquared() <= Radius.X * Radius.X;

			// Cylinder: the height was covered by the extent check, so only the horizontal
			// distance to the axis is compared with Radius.X.
			if (Kind == ShapeKind.Cylinder)
				return new Vector2D(d.X, d.Z).LengthSquared() <= Radius.X * Radius.X;

			throw new Exception("Unsupported Shape Kind " + Kind);
		}


		/**
         * This will return the nearest point contained in the shape to the given position.
         *
         * Example: calling NearestPointTo inside the maze cylinder will return the closest point on the cylinder
         * from the given position. We can use that to determine how much to adjust the player position to prevent
         * them from walking inside in between steps. Likewise the math generalizes to other shapes, e.g.
         * determining whether the caller is inside the bounds of a sphere or whatever.
         *
         * @param position
         * @return
         */
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("")]
		public Vector3D NearestPointTo(Vector3D position)
		{
			if (Kind == ShapeKind.Empty)
			{
				throw new Exception("Cannot determine NearestPointTo on empty shape");
			}

			if (Kind == ShapeKind.Box)
			{
				// A box's nearest point is the position clamped into its range on each axis
				// independently. A point already inside comes back unchanged.
				var x = Interpolation.Clamp(position.X, Center.X - Radius.X, Center.X + Radius.X);
				var y = Interpolation.Clamp(position.Y, Center.Y - Radius.Y, Center.Y + Radius.Y);
				var z = Interpolation.Clamp(position.Z, Center.Z - Radius.Z, Center.Z + Radius.Z);

				return new Vector3D(x, y, z);
			}

			if (Kind == ShapeKind.Sphere)
			{
				// Points inside or on the sphere are returned as is. Points outside are pulled
				// along the line to the center until they reach the surface.
				var d = position - Center;
				if (d.LengthSquared() <= Radius.X * Radius.X)
					return position;
				return Center + d.Normalized() * Radius.X;
			}

			if (Kind == ShapeKind.Cylinder)
			{
				// Horizontal offset from the axis, clamped to the radius disc, with Y clamped to
				// the height separately. With Center (0,0,0), Radius (1,2,1) and position (3,5,4),
				// the offset (3,4) of length 5 becomes (0.6,0.8) and Y clamps to 2, giving
				// (0.6,2,0.8).
				var xz = new Vector2D(position.X - Center.X, position.Z - Center.Z);
				if (xz.LengthSquared() > Radius.X * Radius.X)
					xz = xz.Normalized() * Radius.X;
				return new Vector3D(xz.X + Center.X, Interpolation.Clamp(position.Y, Center.Y - Radius.Y, Center.Y + Radius.Y), xz.Y + Center.Z);
			}


			throw new Exception("Unsupported Shape Kind " + Kind);
		}


		/// <summary>
		/// Rebuilds a shape from the keys written by SetBlob. The stored long is cast straight back
		/// to ShapeKind, and the constructor does no validation.
		/// </summary>
		public static Shape FromBlob(Blob blob)
			=> new Shape(
				(ShapeKind)blob.GetLong("kind"),
				BlobExtensions.GetVector3D(blob.FetchBlob("center")),
				BlobExtensions.GetVector3D(blob.FetchBlob("radius"))
			);

		/// <summary>
		/// Writes the two vectors into sub-blobs fetched by name, and the kind as its integer
		/// value, for FromBlob to read back.
		/// </summary>
		public void SetBlob(Blob blob)
		{
			blob.FetchBlob("center").SetVector3D(Center);
			blob.FetchBlob("radius").SetVector3D(Radius);
			blob.SetLong("kind", (int)Kind);
		}

		/**
         * This will return the collision normal between this and another shape, i.e. the direction
         * that the given shape should be moved to prevent colliding with this shape.
         * @param other
         * @return
         */
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("")]
		public Vector3D CollisionNormal(Shape other)
		{
			// Only this shape's kind is checked here. The other shape is passed on to
			// NearestPointTo or to a reversed call, which reject Empty themselves.
			if (Kind == ShapeKind.Empty)
			{
				throw new Exception("Cannot determine CollisionNormal on empty shape");
			}

			Vector3D normal;
			if (Kind == ShapeKind.Sphere)
			{
				// This shape is a sphere: push along the line from the other shape's closest point
				// toward this sphere's center.
				normal = Center - other.NearestPointTo(Center);
			}
			else if (other.Kind == ShapeKind.Sphere)
			{
				// Pairs are reduced to a handled order by swapping roles and negating. Sphere
				// cases are handled from the sphere's side and cylinder cases from the cylinder's
				// side, so each reversal ends in a branch that returns a value.
				return -other.CollisionNormal(this);
			}
			else if (Kind == ShapeKind.Cylinder)
			{
				// top is the higher of the two lower edges and bot is the lower of the two upper
				// edges, so diff is the height of their vertical overlap.
				var top = Math.Max(Center.Y - Radius.Y, other.Center.Y - other.Radius.Y);
				var bot = Math.Min(Center.Y + Radius.Y, other.Center.Y + other.Radius.Y);
				var diff = bot - top;
				// An overlap thinner than TopBottomCollisionMargin counts as resting on top or
				// underneath. The push is then straight up or down: -UnitY when this center is
				// below the other. This keeps contacts at a floor from producing sideways pushes.
				if (diff < TopBottomCollisionMargin)
				{
					normal = Center.Y < other.Center.Y ? -Vector3D.UnitY : Vector3D.UnitY;
				}
				else
				{
					// Otherwise take the point on this cylinder's axis at mid-overlap height and
					// find the other shape's closest point to it. The push is horizontal, from
					// that point to this Center, with the Y part dropped.
					var post = new Vector3D(Center.X, (bot + top) * 0.5f, Center.Z);
					var other_post = Center - other.NearestPointTo(post);
					normal = new Vector3D(other_post.X, 0, other_post.Z);
				}
			}
			else if (other.Kind == ShapeKind.Cylinder)
			{
				return -other.CollisionNormal(this);
			}
			else
			{
				// what we want is the normal between the boxes. if this normal has a Y component
				// because this box was within the other box in Y (e.g. box jumps into floor) we have to cancel that
				var otherNearestPoint = other.NearestPointTo(Center);
				var thisNearestPoint = NearestPointTo(other.Center);
				var diff = thisNearestPoint - otherNearestPoint;
				var aDiff = Math.Abs(diff.X);
				var bDiff = Math.Abs(diff.Y);
				var cDiff = Math.Abs(diff.Z);
				// Keeps only the axis with the smallest separation between the two closest points,
				// signed from the other box toward this Center. Ties go to X over Z and Y over Z,
				// and to X when X and Y are equal.
				normal = bDiff < aDiff ?
						cDiff < bDiff ? new Vector3D(0, 0, Center.Z - otherNearestPoint.Z) :
								new Vector3D(0, Center.Y - otherNearestPoint.Y, 0) :
							cDiff < aDiff ? new Vector3D(0, 0, Center.Z - otherNearestPoint.Z) :
								new Vector3D(Center.X - otherNearestPoint.X, 0, 0);
			}

			// A zero push, for example when the contact points coincide, falls back to the
			// direction between the centers.
			if (normal == Vector3D.Zero)
			{
				// if we can't figure out it doesn't seem to be a vertical collision so push away from center.
				normal = Center - other.Center;
			}

			// Normalizing is skipped when the centers also coincide, so a zero vector is returned
			// instead of dividing by zero.
			if (normal != Vector3D.Zero)
				normal = normal.Normalized();

			return normal;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("")]
		public bool Contains(Vector3D point)
		{
			// Relies on NearestPointTo returning the point unchanged when it lies in the shape,
			// and compares it with exact equality.
			return NearestPointTo(point) == point;
		}


		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[Pure]
		[TargetedPatchingOptOut("")]
		public bool BoxCollision(Shape other)
		{
			// This shape must be a box. Empty is rejected for the other, and unknown kinds reach
			// the throw at the end.
			if (Kind != ShapeKind.Box)
			{
				throw new Exception("Box Shape required for BoxCollision this argument");
			}
			if (other.Kind == ShapeKind.Empty)
			{
				throw new Exception("Empty shape not supported for BoxCollision");
			}

			// early out bounding box check
			if (Math.Abs(Center.Y - other.Center.Y) > Radius.Y + other.Radius.Y
				|| Math.Abs(Center.X - other.Center.X) > Radius.X + other.Radius.X
				|| Math.Abs(Center.Z - other.Center.Z) > Radius.Z + other.Radius.Z)
				return false;

			if (other.Kind == ShapeKind.Box)
			{
				return true;
			}

			// Same test as the box branch of Collision. The nearest point on this box to the other
			// center lies within the other's radius, using XZ only for a cylinder.
			var d = NearestPointTo(other.Center) - other.Center;
			if (other.Kind == ShapeKind.Sphere)
				return d.LengthSquared() <= other.Radius.X * other.Radius.X;

			if (other.Kind == ShapeKind.Cylinder)
				return new Vector2D(d.X, d.Z).LengthSquared() <= other.Radius.X * other.Radius.X;

			throw new Exception("Unsupported Kind " + other.Kind);
		}

		public override bool Equals(object obj)
		{
			return Equals((Shape)obj);
		}
		public static bool operator ==(Shape a, Shape b)
			=> a.Kind == b.Kind && a.Center == b.Center && a.Radius == b.Radius;

		public static bool operator !=(Shape a, Shape b)
			=> !(a == b);

		public Shape Translate(Vector3D offset)
		{
			// Works on a copy, so this shape is unchanged and only Center moves. Radius and Kind
			// carry over.
			var result = this;
			var pos = result.Center;
			pos.X += offset.X;
			pos.Y += offset.Y;
			pos.Z += offset.Z;
			result.Center = pos;
			return result;
		}

		public static Shape MakeBox(double lx, double hx, double ly, double hy, double lz, double hz)
		{
			// Builds a box from explicit bounds: the center is each midpoint and the radius half
			// each span. lx 0 and hx 4 give center X 2 and radius X 2. Bounds given as high below
			// low produce negative radius components.
			return new Shape(ShapeKind.Box, new Vector3D((hx + lx) / 2, (hy + ly) / 2, (hz + lz) / 2), new Vector3D((hx - lx) / 2, (hy - ly) / 2, (hz - lz) / 2));
		}

		/// <summary>
		/// Casts a ray against this box and reports the nearest hit point and which face was
		/// struck.
		/// </summary>
		public bool BoxRayIntersection(RayD ray, bool allowsContaining, out Vector3D hit, out Axis face)
		{
			if (Kind != ShapeKind.Box)
				throw new Exception("Must be Box Shape for BoxRayIntersection");
			// Face coordinates of the box, before the margin is added.
			double xmin = Center.X - Radius.X;
			double xmax = Center.X + Radius.X;
			double ymin = Center.Y - Radius.Y;
			double ymax = Center.Y + Radius.Y;
			double zmin = Center.Z - Radius.Z;
			double zmax = Center.Z + Radius.Z;

			// 99999 is the "no hit" distance. Any face farther than that along the ray is treated
			// as missed.
			const double positiveInfinity = 99999.0;
			double xplane0Dist = positiveInfinity;
			double xplane1Dist = positiveInfinity;
			double yplane0Dist = positiveInfinity;
			double yplane1Dist = positiveInfinity;
			double zPlane0Dist = positiveInfinity;
			double zPlane1Dist = positiveInfinity;

			// For each axis only the face the ray moves toward can be an entry face. Plane0 is the
			// max face, reached when the direction is negative, and plane1 is the min face,
			// reached when it is positive. A zero component leaves both at the sentinel, so
			// dividing by zero never happens.
			if (ray.Direction.X < 0)
			{
				xplane0Dist = (xmax - ray.Position.X) / ray.Direction.X;
			}
			else if (ray.Direction.X > 0)
			{
				xplane1Dist = (xmin - ray.Position.X) / ray.Direction.X;
			}

			if (ray.Direction.Y < 0)
			{
				yplane0Dist = (ymax - ray.Position.Y) / ray.Direction.Y;
			}
			else if (ray.Direction.Y > 0)
			{
				yplane1Dist = (ymin - ray.Position.Y) / ray.Direction.Y;
			}

			if (ray.Direction.Z < 0)
			{
				zPlane0Dist = (zmax - ray.Position.Z) / ray.Direction.Z;
			}
			else if (ray.Direction.Z > 0)
			{
				zPlane1Dist = (zmin - ray.Position.Z) / ray.Direction.Z;
			}

			// Faces behind the ray start give negative distances and are discarded by resetting
			// them to the sentinel.
			if (xplane0Dist < 0)
			{
				xplane0Dist = positiveInfinity;
			}
			if (xplane1Dist < 0)
			{
				xplane1Dist = positiveInfinity;
			}

			if (yplane0Dist < 0)
			{
				yplane0Dist = positiveInfinity;
			}
			if (yplane1Dist < 0)
			{
				yplane1Dist = positiveInfinity;
			}

			if (zPlane0Dist < 0)
			{
				zPlane0Dist = positiveInfinity;
			}
			if (zPlane1Dist < 0)
			{
				zPlane1Dist = positiveInfinity;
			}

			// Widens the acceptance box by 0.01 on every side, so hit points that land exactly on
			// a face still pass the inclusive checks despite rounding.
			const double TopBottomCollisionMargin = 0.01;
			xmin -= TopBottomCollisionMargin;
			xmax += TopBottomCollisionMargin;
			ymin -= TopBottomCollisionMargin;
			ymax += TopBottomCollisionMargin;
			zmin -= TopBottomCollisionMargin;
			zmax += TopBottomCollisionMargin;

			// Default face when the origin is inside the box and no face replaces the zero
			// distance.
			face = Axis.PositiveX;
			double dist = positiveInfinity;
			// With allowsContaining, a start inside the widened box counts as a hit at distance 0.
			// No face can beat it, because each face test needs a distance strictly below the
			// current one.
			if (allowsContaining && xmin <= ray.Position.X && xmax >= ray.Position.X &&
				ymin <= ray.Position.Y && ymax >= ray.Position.Y &&
				zmin <= ray.Position.Z && zmax >= ray.Position.Z)
			{
				dist = 0;
			}

			// Each face in turn becomes the answer if it is closer than the best so far and its
			// hit point lies inside the widened box. For a box centered at the origin with radius
			// 1 and a ray from (5,0,0) along -X, xplane0Dist is 4, giving hit (1,0,0) on
			// PositiveX.
			if (xplane0Dist < dist &&
				xmin <= ray.Position.X + xplane0Dist * ray.Direction.X &&
				xmax >= ray.Position.X + xplane0Dist * ray.Direction.X &&
				ymin <= ray.Position.Y + xplane0Dist * ray.Direction.Y &&
				ymax >= ray.Position.Y + xplane0Dist * ray.Direction.Y &&
				zmin <= ray.Position.Z + xplane0Dist * ray.Direction.Z &&
				zmax >= ray.Position.Z + xplane0Dist * ray.Direction.Z)
			{
				face = Axis.PositiveX;
				dist = xplane0Dist;
			}

			if (xplane1Dist < dist &&
				xmin <= ray.Position.X + xplane1Dist * ray.Direction.X &&
				xmax >= ray.Position.X + xplane1Dist * ray.Direction.X &&
				ymin <= ray.Position.Y + xplane1Dist * ray.Direction.Y &&
				ymax >= ray.Position.Y + xplane1Dist * ray.Direction.Y &&
				zmin <= ray.Position.Z + xplane1Dist * ray.Direction.Z &&
				zmax >= ray.Position.Z + xplane1Dist * ray.Direction.Z)
			{
				face = Axis.NegativeX;
				dist = xplane1Dist;
			}

			if (yplane0Dist < dist &&
				xmin <= ray.Position.X + yplane0Dist * ray.Direction.X &&
				xmax >= ray.Position.X + yplane0Dist * ray.Direction.X &&
				ymin <= ray.Position.Y + yplane0Dist * ray.Direction.Y &&
				ymax >= ray.Position.Y + yplane0Dist * ray.Direction.Y &&
				zmin <= ray.Position.Z + yplane0Dist * ray.Direction.Z &&
				zmax >= ray.Position.Z + yplane0Dist * ray.Direction.Z)
			{
				face = Axis.PositiveY;
				dist = yplane0Dist;
			}

			if (yplane1Dist < dist &&
				xmin <= ray.Position.X + yplane1Dist * ray.Direction.X &&
				xmax >= ray.Position.X + yplane1Dist * ray.Direction.X &&
				ymin <= ray.Position.Y + yplane1Dist * ray.Direction.Y &&
				ymax >= ray.Position.Y + yplane1Dist * ray.Direction.Y &&
				zmin <= ray.Position.Z + yplane1Dist * ray.Direction.Z &&
				zmax >= ray.Position.Z + yplane1Dist * ray.Direction.Z)
			{
				face = Axis.NegativeY;
				dist = yplane1Dist;
			}

			if (zPlane0Dist < dist &&
				xmin <= ray.Position.X + zPlane0Dist * ray.Direction.X &&
				xmax >= ray.Position.X + zPlane0Dist * ray.Direction.X &&
				ymin <= ray.Position.Y + zPlane0Dist * ray.Direction.Y &&
				ymax >= ray.Position.Y + zPlane0Dist * ray.Direction.Y &&
				zmin <= ray.Position.Z + zPlane0Dist * ray.Direction.Z &&
				zmax >= ray.Position.Z + zPlane0Dist * ray.Direction.Z)
			{
				face = Axis.PositiveZ;
				dist = zPlane0Dist;
			}

			if (zPlane1Dist < dist &&
				xmin <= ray.Position.X + zPlane1Dist * ray.Direction.X &&
				xmax >= ray.Position.X + zPlane1Dist * ray.Direction.X &&
				ymin <= ray.Position.Y + zPlane1Dist * ray.Direction.Y &&
				ymax >= ray.Position.Y + zPlane1Dist * ray.Direction.Y &&
				zmin <= ray.Position.Z + zPlane1Dist * ray.Direction.Z &&
				zmax >= ray.Position.Z + zPlane1Dist * ray.Direction.Z)
			{
				face = Axis.NegativeZ;
				dist = zPlane1Dist;
			}

			// A distance still at the sentinel means no face qualified.
			if (dist != positiveInfinity)
			{
				var hitX = ray.Position.X + dist * ray.Direction.X;
				var hitY = ray.Position.Y + dist * ray.Direction.Y;
				var hitZ = ray.Position.Z + dist * ray.Direction.Z;

				hit = new Vector3D(hitX, hitY, hitZ);

				// A zero distance without allowsContaining can only come from a start lying on a
				// face. hit is still filled in, but the result is false.
				if (dist == 0 && !allowsContaining)
					return false;

				return true;
			}
			hit = new Vector3D();
			return false;

		}

		/// <summary>
		/// Same box ray cast as the overload above, minus the face report. Changes to either copy's
		/// steps need matching edits in the other to keep their results equal.
		/// </summary>
		public bool BoxRayIntersection(RayD ray, bool allowsContaining, out Vector3D hit)
		{
			if (Kind != ShapeKind.Box)
				throw new Exception("Must be Box Shape for BoxRayIntersection");
			double xmin = Center.X - Radius.X;
			double xmax = Center.X + Radius.X;
			double ymin = Center.Y - Radius.Y;
			double ymax = Center.Y + Radius.Y;
			double zmin = Center.Z - Radius.Z;
			double zmax = Center.Z + Radius.Z;

			const double positiveInfinity = 99999.0;
			double xplane0Dist = positiveInfinity;
			double xplane1Dist = positiveInfinity;
			double yplane0Dist = positiveInfinity;
			double yplane1Dist = positiveInfinity;
			double zPlane0Dist = positiveInfinity;
			double zPlane1Dist = positiveInfinity;

			if (ray.Direction.X < 0)
			{
				xplane0Dist = (xmax - ray.Position.X) / ray.Direction.X;
			}
			else if (ray.Direction.X > 0)
			{
				xplane1Dist = (xmin - ray.Position.X) / ray.Direction.X;
			}

			if (ray.Direction.Y < 0)
			{
				yplane0Dist = (ymax - ray.Position.Y) / ray.Direction.Y;
			}
			else if (ray.Direction.Y > 0)
			{
				yplane1Dist = (ymin - ray.Position.Y) / ray.Direction.Y;
			}

			if (ray.Direction.Z < 0)
			{
				zPlane0Dist = (zmax - ray.Position.Z) / ray.Direction.Z;
			}
			else if (ray.Direction.Z > 0)
			{
				zPlane1Dist = (zmin - ray.Position.Z) / ray.Direction.Z;
			}

			if (xplane0Dist < 0)
			{
				xplane0Dist = positiveInfinity;
			}
			if (xplane1Dist < 0)
			{
				xplane1Dist = positiveInfinity;
			}

			if (yplane0Dist < 0)
			{
				yplane0Dist = positiveInfinity;
			}
			if (yplane1Dist < 0)
			{
				yplane1Dist = positiveInfinity;
			}

			if (zPlane0Dist < 0)
			{
				zPlane0Dist = positiveInfinity;
			}
			if (zPlane1Dist < 0)
			{
				zPlane1Dist = positiveInfinity;
			}

			const double TopBottomCollisionMargin = 0.01;
			xmin -= TopBottomCollisionMargin;
			xmax += TopBottomCollisionMargin;
			ymin -= TopBottomCollisionMargin;
			ymax += TopBottomCollisionMargin;
			zmin -= TopBottomCollisionMargin;
			zmax += TopBottomCollisionMargin;

			// Starts from the sentinel, or from 0 when allowsContaining and the origin is inside
			// the widened box, exactly as in the face-reporting overload.
			double dist = positiveInfinity;
			if (allowsContaining && xmin <= ray.Position.X && xmax >= ray.Position.X &&
				ymin <= ray.Position.Y && ymax >= ray.Position.Y &&
				zmin <= ray.Position.Z && zmax >= ray.Position.Z)
			{
				dist = 0;
			}

			if (xplane0Dist < dist &&
				xmin <= ray.Position.X + xplane0Dist * ray.Direction.X &&
				xmax >= ray.Position.X + xplane0Dist * ray.Direction.X &&
				ymin <= ray.Position.Y + xplane0Dist * ray.Direction.Y &&
				ymax >= ray.Position.Y + xplane0Dist * ray.Direction.Y &&
				zmin <= ray.Position.Z + xplane0Dist * ray.Direction.Z &&
				zmax >= ray.Position.Z + xplane0Dist * ray.Direction.Z)
			{
				dist = xplane0Dist;
			}

			if (xplane1Dist < dist &&
				xmin <= ray.Position.X + xplane1Dist * ray.Direction.X &&
				xmax >= ray.Position.X + xplane1Dist * ray.Direction.X &&
				ymin <= ray.Position.Y + xplane1Dist * ray.Direction.Y &&
				ymax >= ray.Position.Y + xplane1Dist * ray.Direction.Y &&
				zmin <= ray.Position.Z + xplane1Dist * ray.Direction.Z &&
				zmax >= ray.Position.Z + xplane1Dist * ray.Direction.Z)
			{
				dist = xplane1Dist;
			}

			if (yplane0Dist < dist &&
				xmin <= ray.Position.X + yplane0Dist * ray.Direction.X &&
				xmax >= ray.Position.X + yplane0Dist * ray.Direction.X &&
				ymin <= ray.Position.Y + yplane0Dist * ray.Direction.Y &&
				ymax >= ray.Position.Y + yplane0Dist * ray.Direction.Y &&
				zmin <= ray.Position.Z + yplane0Dist * ray.Direction.Z &&
				zmax >= ray.Position.Z + yplane0Dist * ray.Direction.Z)
			{
				dist = yplane0Dist;
			}

			if (yplane1Dist < dist &&
				xmin <= ray.Position.X + yplane1Dist * ray.Direction.X &&
				xmax >= ray.Position.X + yplane1Dist * ray.Direction.X &&
				ymin <= ray.Position.Y + yplane1Dist * ray.Direction.Y &&
				ymax >= ray.Position.Y + yplane1Dist * ray.Direction.Y &&
				zmin <= ray.Position.Z + yplane1Dist * ray.Direction.Z &&
				zmax >= ray.Position.Z + yplane1Dist * ray.Direction.Z)
			{
				dist = yplane1Dist;
			}

			if (zPlane0Dist < dist &&
				xmin <= ray.Position.X + zPlane0Dist * ray.Direction.X &&
				xmax >= ray.Position.X + zPlane0Dist * ray.Direction.X &&
				ymin <= ray.Position.Y + zPlane0Dist * ray.Direction.Y &&
				ymax >= ray.Position.Y + zPlane0Dist * ray.Direction.Y &&
				zmin <= ray.Position.Z + zPlane0Dist * ray.Direction.Z &&
				zmax >= ray.Position.Z + zPlane0Dist * ray.Direction.Z)
			{
				dist = zPlane0Dist;
			}

			if (zPlane1Dist < dist &&
				xmin <= ray.Position.X + zPlane1Dist * ray.Direction.X &&
				xmax >= ray.Position.X + zPlane1Dist * ray.Direction.X &&
				ymin <= ray.Position.Y + zPlane1Dist * ray.Direction.Y &&
				ymax >= ray.Position.Y + zPlane1Dist * ray.Direction.Y &&
				zmin <= ray.Position.Z + zPlane1Dist * ray.Direction.Z &&
				zmax >= ray.Position.Z + zPlane1Dist * ray.Direction.Z)
			{
				dist = zPlane1Dist;
			}

			// Same ending as the face overload: no qualifying face gives a zero hit and false, and
			// a zero distance counts only when containment is allowed.
			if (dist != positiveInfinity)
			{
				var hitX = ray.Position.X + dist * ray.Direction.X;
				var hitY = ray.Position.Y + dist * ray.Direction.Y;
				var hitZ = ray.Position.Z + dist * ray.Direction.Z;

				hit = new Vector3D(hitX, hitY, hitZ);

				if (dist == 0 && !allowsContaining)
					return false;

				return true;
			}
			hit = new Vector3D();
			return false;

		}

		/// <summary>
		/// Ray against sphere. t0 projects the center onto the ray, which gives the
		/// closest-approach point when Direction has unit length.
		/// </summary>
		public bool SphereRayIntersection(RayD ray, out Vector3D hit)
		{
			var t0 = Vector3D.Dot(Center - ray.Position, ray.Direction);
			var d = ray.Position + ray.Direction * t0;
			var rsq = Radius.X * Radius.X;
			var distancesq = (d - Center).LengthSquared();
			// The closest approach lies outside the radius, so the ray misses. hit is set to that
			// closest point, not to a surface point.
			if (distancesq > rsq)
			{
				hit = d;
				return false;
			}
			// Steps back by half the chord length to reach the entry point. With center (0,0,10),
			// radius 2 and a ray from the origin along +Z, t0 goes from 10 to 8 and the hit is
			// (0,0,8).
			var distance = Math.Sqrt(rsq - distancesq);
			t0 -= distance;
			// An entry point behind the origin means the ray starts inside or past the sphere. The
			// origin becomes the hit, and the result says whether it lies inside.
			if (t0 < 0)
			{
				hit = ray.Position;
				return (Center - hit).LengthSquared() <= rsq;
			}
			hit = ray.Position + ray.Direction * t0;
			return true;
		}

		public Shape Scale(float scalar)
		{
			// Scales Center as well as Radius, so the shape scales about the world origin, not
			// about its own center.
			return new Shape(Kind, Center * scalar, Radius * scalar);
		}

		public bool CylinderRayIntersection(RayD ray, out Vector3D hit)
		{
			// Uses the cylinder's extent box, so rays passing near its vertical edges report hits
			// on the box. Containment is allowed, so a start inside returns the origin.
			return BoundingBox().BoxRayIntersection(ray, true, out hit);
		}
		public Shape BoundingBox()
		{
			// Reuses Center and Radius unchanged. For a sphere or cylinder this is the tightest
			// enclosing axis-aligned box.
			return new Shape(ShapeKind.Box, Center, Radius);
		}

		/// <summary>
		/// Center of the lowest face of the extent box, such as a cylinder's base.
		/// </summary>
		public Vector3D BottomOffset()
			=> Center - new Vector3D(0, Radius.Y, 0);

		/// <summary>
		/// Center of the highest face of the extent box.
		/// </summary>
		public Vector3D TopOffset()
			=> Center + new Vector3D(0, Radius.Y, 0);

		public bool RayIntersection(RayD ray, out Vector3D hit)
		{
			// Dispatches by kind. Boxes always allow a start inside to count as a hit.
			if (Kind == ShapeKind.Box)
				return this.BoxRayIntersection(ray, true, out hit);
			if (Kind == ShapeKind.Sphere)
				return SphereRayIntersection(ray, out hit);
			if (Kind == ShapeKind.Cylinder)
				return CylinderRayIntersection(ray, out hit);
			throw new Exception("Unsupported Kind " + Kind);
		}


		/// <summary>
		/// Static ray-versus-bounds cast. It treats the start as always allowed inside and skips
		/// faces behind the ray inline instead of resetting them to a sentinel.
		/// </summary>
		public static bool BoxRayIntersection(double xmin, double xmax, double ymin, double ymax, double zmin, double zmax, RayD ray, out Vector3D hit)
		{
			var rayX = ray.Position.X;
			var rayY = ray.Position.Y;
			var rayZ = ray.Position.Z;
			var rayDirX = ray.Direction.X;
			var rayDirY = ray.Direction.Y;
			var rayDirZ = ray.Direction.Z;
			const double TopBottomCollisionMargin = 0.01;
			var xminMargin = xmin - TopBottomCollisionMargin;
			var xmaxMargin = xmax + TopBottomCollisionMargin;
			var yminMargin = ymin - TopBottomCollisionMargin;
			var ymaxMargin = ymax + TopBottomCollisionMargin;
			var zminMargin = zmin - TopBottomCollisionMargin;
			var zmaxMargin = zmax + TopBottomCollisionMargin;

			{
				// A start inside the box widened by the margin returns at once, with the start as
				// the hit point.
				if (xminMargin <= rayX && xmaxMargin >= rayX &&
				yminMargin <= rayY && ymaxMargin >= rayY &&
				zminMargin <= rayZ && zmaxMargin >= rayZ)
				{
					hit.X = rayX;
					hit.Y = rayY;
					hit.Z = rayZ;
					return true;
				}
			}

			const double positiveInfinity = 99999.0;
			double dist = positiveInfinity;
			{
				// As in the instance overloads, only the face the ray moves toward on each axis is
				// tested, with the same widened bounds, sentinel and strictly-closer rule.
				if (rayDirX < 0)
				{
					double xplane0Dist = (xmax - rayX) / rayDirX;
					if (xplane0Dist >= 0 && xplane0Dist < dist &&
						xminMargin <= rayX + xplane0Dist * rayDirX &&
						xmaxMargin >= rayX + xplane0Dist * rayDirX &&
						yminMargin <= rayY + xplane0Dist * rayDirY &&
						ymaxMargin >= rayY + xplane0Dist * rayDirY &&
						zminMargin <= rayZ + xplane0Dist * rayDirZ &&
						zmaxMargin >= rayZ + xplane0Dist * rayDirZ)
					{
						dist = xplane0Dist;
					}
				}
				else if (rayDirX > 0)
				{
					double xplane1Dist = (xmin - rayX) / rayDirX;
					if (xplane1Dist >= 0 && xplane1Dist < dist &&
						xminMargin <= rayX + xplane1Dist * rayDirX &&
						xmaxMargin >= rayX + xplane1Dist * rayDirX &&
						yminMargin <= rayY + xplane1Dist * rayDirY &&
						ymaxMargin >= rayY + xplane1Dist * rayDirY &&
						zminMargin <= rayZ + xplane1Dist * rayDirZ &&
						zmaxMargin >= rayZ + xplane1Dist * rayDirZ)
					{
						dist = xplane1Dist;
					}
				}
			}

			{
				if (rayDirY < 0)
				{
					double yplane0Dist = (ymax - rayY) / rayDirY;
					if (yplane0Dist >= 0 && yplane0Dist < dist &&
						xminMargin <= rayX + yplane0Dist * rayDirX &&
						xmaxMargin >= rayX + yplane0Dist * rayDirX &&
						yminMargin <= rayY + yplane0Dist * rayDirY &&
						ymaxMargin >= rayY + yplane0Dist * rayDirY &&
						zminMargin <= rayZ + yplane0Dist * rayDirZ &&
						zmaxMargin >= rayZ + yplane0Dist * rayDirZ)
					{
						dist = yplane0Dist;
					}
				}
				else if (rayDirY > 0)
				{
					double yplane1Dist = (ymin - rayY) / rayDirY;
					if (yplane1Dist >= 0 && yplane1Dist < dist &&
						xminMargin <= rayX + yplane1Dist * rayDirX &&
						xmaxMargin >= rayX + yplane1Dist * rayDirX &&
						yminMargin <= rayY + yplane1Dist * rayDirY &&
						ymaxMargin >= rayY + yplane1Dist * rayDirY &&
						zminMargin <= rayZ + yplane1Dist * rayDirZ &&
						zmaxMargin >= rayZ + yplane1Dist * rayDirZ)
					{
						dist = yplane1Dist;
					}
				}
			}

			{

				if (rayDirZ < 0)
				{
					double zPlane0Dist = (zmax - rayZ) / rayDirZ;
					if (zPlane0Dist >= 0 && zPlane0Dist < dist &&
						xminMargin <= rayX + zPlane0Dist * rayDirX &&
						xmaxMargin >= rayX + zPlane0Dist * rayDirX &&
						yminMargin <= rayY + zPlane0Dist * rayDirY &&
						ymaxMargin >= rayY + zPlane0Dist * rayDirY &&
						zminMargin <= rayZ + zPlane0Dist * rayDirZ &&
						zmaxMargin >= rayZ + zPlane0Dist * rayDirZ)
					{
						dist = zPlane0Dist;
					}
				}
				else if (rayDirZ > 0)
				{
					double zPlane1Dist = (zmin - rayZ) / rayDirZ;
					if (zPlane1Dist >= 0 && zPlane1Dist < dist &&
						xminMargin <= rayX + zPlane1Dist * rayDirX &&
						xmaxMargin >= rayX + zPlane1Dist * rayDirX &&
						yminMargin <= rayY + zPlane1Dist * rayDirY &&
						ymaxMargin >= rayY + zPlane1Dist * rayDirY &&
						zminMargin <= rayZ + zPlane1Dist * rayDirZ &&
						zmaxMargin >= rayZ + zPlane1Dist * rayDirZ)
					{
						dist = zPlane1Dist;
					}
				}
			}

			{
				// dist left at the sentinel means no face qualified, and hit is zeroed below.
				if (dist != positiveInfinity)
				{
					var hitX = rayX + dist * rayDirX;
					var hitY = rayY + dist * rayDirY;
					var hitZ = rayZ + dist * rayDirZ;

					hit.X = hitX;
					hit.Y = hitY;
					hit.Z = hitZ;

					return true;
				}
			}

			hit.X = 0;
			hit.Y = 0;
			hit.Z = 0;
			return false;
		}

		public static Shape MakeBoundingBox(IEnumerable<Shape> shapes)
		{
			// The first shape seeds min and max, so an empty sequence throws instead of producing
			// a box from sentinel values.
			var enumerator = shapes.GetEnumerator();
			if (!enumerator.MoveNext())
			{
				throw new Exception("Cannot determine bounding box from empty set");
			}

			var min = enumerator.Current.Center - enumerator.Current.Radius;
			var max = enumerator.Current.Center + enumerator.Current.Radius;
			// Grows the corners component-wise over each remaining shape's extent box.
			while (enumerator.MoveNext())
			{
				min = Vector3D.Min(min, enumerator.Current.Center - enumerator.Current.Radius);
				max = Vector3D.Max(max, enumerator.Current.Center + enumerator.Current.Radius);
			}
			enumerator.Dispose();
			// MakeBox takes the minimum corner and full size and re-centers. Spheres of radius 1
			// at (0,0,0) and (4,0,0) give min (-1,-1,-1) and max (5,1,1), and so center (2,0,0)
			// and radius (3,1,1).
			return MakeBox(min, max - min);
		}

		public Shape GrowRadiusDownwards(double downWardsExtension)
		{
			// Lowers Center by half the extension and adds that half to Radius.Y, which keeps the
			// top fixed and moves the bottom down by the full amount. Extension 2 on Center.Y c
			// and Radius.Y r gives top c+r and bottom c-r-2.
			return new Shape(Kind, Center + new Vector3D(0, -downWardsExtension / 2, 0), Radius + new Vector3D(0, downWardsExtension / 2, 0));
		}
	}
}
