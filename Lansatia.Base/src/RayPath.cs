/*
 * Walks the integer grid cells that a straight segment crosses, in order from the start point's
 * cell, and appends each one to the caller's list. Each axis tracks the distance along the ray to
 * its next cell boundary. Every step advances only the axis whose boundary is nearest, so
 * consecutive cells share a face.
 */
using System;

namespace Lansatia.Base {
	public sealed class RayPath {
		/// <summary>
		/// Returns the distance along the ray to the next integer boundary on one axis; a negative
		/// ds is mirrored so that the lower boundary is the one measured. For s=2.3 and ds=-0.5,
		/// the fraction becomes 0.7 and the result is (1-0.7)/0.5=0.6.
		/// </summary>
		private static double IntBound(double s, double ds) {
			if (ds == 0f) {
				return float.MaxValue;
			}
			if (ds < 0) {
				s = -s;
				ds = -ds;
			}
			// Keeps the fraction in [0,1) even for negative s, because C# % takes the sign of the
			// dividend.
			s = (s % 1 + 1) % 1;
			return (1 - s) / ds;
		}

		public static void SingleStepLine(Vector3D from, Vector3D to, bool includeFrom, Lyst<Vector3I> path) {
			Vector3D startPos = from;
			Vector3D direction = to - from;

			var maxDist = direction.Length();
			direction = direction.Normalized();

			int stepX = (int) Math.Floor(startPos.X);
			int stepY = (int) Math.Floor(startPos.Y);
			int stepZ = (int) Math.Floor(startPos.Z);

			double dirX = direction.X;
			double dirY = direction.Y;
			double dirZ = direction.Z;
			int stepDirX = Math.Sign(dirX);
			int stepDirY = Math.Sign(dirY);
			int stepDirZ = Math.Sign(dirZ);

			double boundX = IntBound(startPos.X, dirX);
			double boundY = IntBound(startPos.Y, dirY);
			double boundZ = IntBound(startPos.Z, dirZ);

			// This is the ray distance needed to cross one whole cell on the axis, which is
			// 1/|dir|. A zero component gets Double.MaxValue instead of dividing by zero.
			double deltaX;
			if (dirX == 0) {
				deltaX = Double.MaxValue;
			}
			else {
				deltaX = stepDirX / dirX;
			}
			double deltaY;
			if (dirY == 0) {
				deltaY = Double.MaxValue;
			}
			else {
				deltaY = stepDirY / dirY;
			}
			double deltaZ;
			if (dirZ == 0) {
				deltaZ = Double.MaxValue;
			}
			else {
				deltaZ = stepDirZ / dirZ;
			}

			if (includeFrom) {
				path.Add(new Vector3I(stepX, stepY, stepZ));
			}

			// On ties the later axis wins (Y over X, Z over Y). The walk stops once the nearest
			// boundary lies beyond the segment's length.
			while (true) {
				if (boundX < boundY) {
					if (boundX < boundZ) {
						if (boundX > maxDist) {
							break;
						}
						stepX += stepDirX;
						boundX += deltaX;
					}
					else {
						if (boundZ > maxDist) {
							break;
						}
						stepZ += stepDirZ;
						boundZ += deltaZ;
					}
				}
				else {
					if (boundY < boundZ) {
						if (boundY > maxDist) {
							break;
						}
						stepY += stepDirY;
						boundY += deltaY;
					}
					else {
						if (boundZ > maxDist) {
							break;
						}
						stepZ += stepDirZ;
						boundZ += deltaZ;
					}
				}

				path.Add(new Vector3I(stepX, stepY, stepZ));
			}
		}
	}
}
