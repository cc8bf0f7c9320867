/*
 * Approximates a unit sphere by starting from a regular icosahedron and repeatedly splitting its
 * faces. BuildTriangleSphere keeps vertex positions in one list and faces as index triples,
 * subdivides the faces the requested number of times, then expands the indices into positioned
 * triangles. BuildPointSphere calls it and reduces each triangle to one point. Each pass turns
 * every triangle into four, so the result has 20 × 4^subdivision triangles, for example 320 for
 * subdivision 2; a subdivision of zero or less leaves the 20 icosahedron faces.
 */
using System;
using System.Collections.Generic;

namespace Lansatia.Base
{
    /// <summary>
    ///     This class is used as a utility to normalize icosahedrons to be sphere shaped,
    ///     then interpolate more edges to make them more equidistant.
    /// </summary>
    public sealed class SphereMaker
    {
        public static List<Tri3F> BuildTriangleSphere(int subdivision)
        {
            var vertices = new List<Vector3F>();
            var tris = new List<TriIndices>();

            List<Tri3F> result;

            #region Generate initial icosahedron (this is a lot of work)

            // Golden ratio
            var phi = (float)((1 + Math.Sqrt(5)) / 2.0);

            // 12 points
            vertices.Add(new Vector3F(-1, phi, 0));
            vertices.Add(new Vector3F(1, phi, 0));
            vertices.Add(new Vector3F(-1, -phi, 0));
            vertices.Add(new Vector3F(1, -phi, 0));
            vertices.Add(new Vector3F(0, -1, phi));
            vertices.Add(new Vector3F(0, 1, phi));
            vertices.Add(new Vector3F(0, -1, -phi));
            vertices.Add(new Vector3F(0, 1, -phi));
            vertices.Add(new Vector3F(phi, 0, -1));
            vertices.Add(new Vector3F(phi, 0, 1));
            vertices.Add(new Vector3F(-phi, 0, -1));
            vertices.Add(new Vector3F(-phi, 0, 1));

            // The raw corners have length sqrt(1 + phi²) ≈ 1.902; dividing by that puts all twelve
            // on the unit sphere, so later normalized midpoints share the same radius.
            for (var i = 0; i < vertices.Count; i++)
            {
                var v = vertices[i];
                v = v.Normalized();
                vertices[i] = v;
            }

            // 20 Triangles
            tris.Add(new TriIndices(5, 11, 0));
            tris.Add(new TriIndices(1, 5, 0));
            tris.Add(new TriIndices(7, 1, 0));
            tris.Add(new TriIndices(10, 7, 0));
            tris.Add(new TriIndices(11, 10, 0));

            tris.Add(new TriIndices(9, 5, 1));
            tris.Add(new TriIndices(4, 11, 5));
            tris.Add(new TriIndices(2, 10, 11));
            tris.Add(new TriIndices(6, 7, 10));
            tris.Add(new TriIndices(8, 1, 7));

            tris.Add(new TriIndices(4, 9, 3));
            tris.Add(new TriIndices(2, 4, 3));
            tris.Add(new TriIndices(6, 2, 3));
            tris.Add(new TriIndices(8, 6, 3));
            tris.Add(new TriIndices(9, 8, 3));

            tris.Add(new TriIndices(5, 9, 4));
            tris.Add(new TriIndices(11, 4, 2));
            tris.Add(new TriIndices(10, 2, 6));
            tris.Add(new TriIndices(7, 6, 8));
            tris.Add(new TriIndices(1, 8, 9));

            #endregion

            #region Normalize and subdivide triangles

            for (var i = 0; i < subdivision; i++)
            {
                // For each triangle, interpolate more vertices.
                var vnext = new List<TriIndices>();
                foreach (var tri in tris)
                {
                    // Edge midpoints lie inside the sphere: for two unit vectors an angle θ apart,
                    // the midpoint has length cos(θ/2), so each is normalized back onto the
                    // surface.
                    var v1 = Vector3F.Lerp(vertices[tri.A], vertices[tri.B], 0.5f);
                    var v2 = Vector3F.Lerp(vertices[tri.B], vertices[tri.C], 0.5f);
                    var v3 = Vector3F.Lerp(vertices[tri.C], vertices[tri.A], 0.5f);

                    v1 = v1.Normalized();
                    v2 = v2.Normalized();
                    v3 = v3.Normalized();

                    // Midpoints are appended without a check for existing ones, so an edge shared
                    // by two triangles gets two identical vertices, and the list grows by three
                    // per triangle per pass.
                    var ia = vertices.Count;
                    vertices.Add(v1);
                    vertices.Add(v2);
                    vertices.Add(v3);

                    // ia, ia + 1 and ia + 2 are the AB, BC and CA midpoints; the four children are
                    // the corner at A, the middle triangle, the corner at C and the corner at B.
                    vnext.Add(new TriIndices(tri.A, ia, ia + 2));
                    vnext.Add(new TriIndices(ia, ia + 1, ia + 2));
                    vnext.Add(new TriIndices(ia + 2, ia + 1, tri.C));
                    vnext.Add(new TriIndices(ia, tri.B, ia + 1));
                }
                // Only the face list is replaced; old vertices stay in the list and remain valid
                // targets for the indices in vnext.
                tris = vnext;
            }

            #endregion

            result = new List<Tri3F>();
            foreach (var t in tris)
            {
                result.Add(new Tri3F(vertices[t.A], vertices[t.B], vertices[t.C]));
            }
            return result;
        }


        public static List<Vector3F> BuildPointSphere(int subdivision)
        {
            var tris = BuildTriangleSphere(subdivision);
            var vertices = new List<Vector3F>();

            foreach (var tri in tris)
            {
                // A face's centroid lies inside the sphere, so it is normalized; the result has
                // one point per triangle, 20 × 4^subdivision in all.
                var v = (tri.A + tri.B + tri.C) / 3.0f;
                v = v.Normalized();
                vertices.Add(v);
            }

            return vertices;
        }

        #region Nested type: TriIndices

        /// <summary>
        /// Indices into BuildTriangleSphere's vertex list, kept apart from the positions until the
        /// final expansion.
        /// </summary>
        private struct TriIndices
        {
            public readonly int A;
            public readonly int B;
            public readonly int C;


            public TriIndices(int a, int b, int c)
            {
                A = a;
                B = b;
                C = c;
            }
        }

        #endregion
    }
}
