/*
 * Holds a triangle as three Vector3F vertices, with value equality that compares the vertices in
 * order.
 */
using System;

namespace Lansatia.Base {

    public struct Tri3F : IEquatable<Tri3F> {
        public Vector3F A, B, C;

        public Tri3F(Vector3F a, Vector3F b, Vector3F c) {
            A = a;
            B = b;
            C = c;
        }
        /// <summary>
        /// Order matters: (a,b,c) and (b,c,a) are unequal even though they describe the same
        /// triangle.
        /// </summary>
        public bool Equals(Tri3F other) => this.A == other.A && this.B == other.B && this.C == other.C;
        public override bool Equals(object obj) => obj is Tri3F && this.Equals((Tri3F)obj);
        public static bool operator ==(Tri3F a, Tri3F b) => a.Equals(b);
        public static bool operator !=(Tri3F a, Tri3F b) => !(a == b);
        /// <summary>
        /// Only A feeds the hash, which stays consistent with Equals, but triangles sharing A
        /// collide.
        /// </summary>
        public override int GetHashCode() => A.GetHashCode();
    }

}
