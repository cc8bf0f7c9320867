using System;
using System.IO;
using System.Linq;
using Lansatia.Base;
using Xunit;

namespace Dornenor.Tests
{
    public class GeometryTests
    {
        [Fact]
        public void RayHitsAndMissesABox()
        {
            var box = Shape.MakeBox(new Vector3D(-1, -1, -1), new Vector3D(2, 2, 2));
            var ray = new RayD { Position = new Vector3D(-5, 0, 0), Direction = new Vector3D(1, 0, 0) };

            Vector3D hit;
            Axis face;
            Assert.True(box.RayIntersection(ray, out hit));
            Assert.Equal(new Vector3D(-1, 0, 0), hit);
            Assert.True(box.BoxRayIntersection(ray, false, out hit, out face));
            Assert.Equal(Axis.NegativeX, face);

            var above = new RayD { Position = new Vector3D(-5, 3, 0), Direction = new Vector3D(1, 0, 0) };
            Assert.False(box.RayIntersection(above, out hit));
            var away = new RayD { Position = new Vector3D(-5, 0, 0), Direction = new Vector3D(-1, 0, 0) };
            Assert.False(box.RayIntersection(away, out hit));
        }

        [Fact]
        public void Vector3BEqualsAnObject()
        {
            var vector = new Vector3B(1, 2, 3);
            Assert.True(vector.Equals((object)new Vector3B(1, 2, 3)));
            Assert.False(vector.Equals(null));
            Assert.False(vector.Equals("{1, 2, 3}"));
        }

        [Fact]
        public void RayHitsAndMissesASphere()
        {
            var sphere = Shape.MakeSphere(new Vector3D(0, 0, 0), 1);

            Vector3D hit;
            var toward = new RayD { Position = new Vector3D(0, 0, -5), Direction = new Vector3D(0, 0, 1) };
            Assert.True(sphere.RayIntersection(toward, out hit));
            Assert.Equal(new Vector3D(0, 0, -1), hit);

            var beside = new RayD { Position = new Vector3D(0, 2, -5), Direction = new Vector3D(0, 0, 1) };
            Assert.False(sphere.RayIntersection(beside, out hit));
            var behind = new RayD { Position = new Vector3D(0, 0, -5), Direction = new Vector3D(0, 0, -1) };
            Assert.False(sphere.RayIntersection(behind, out hit));
            var inside = new RayD { Position = new Vector3D(0, 0.5, 0), Direction = new Vector3D(0, 0, 1) };
            Assert.True(sphere.RayIntersection(inside, out hit));
            Assert.Equal(inside.Position, hit);
        }

        [Fact]
        public void ShapesSavedToABlobReadBack()
        {
            var shape = Shape.MakeCylinder(new Vector3D(1, 2, 3), 0.5, 4);
            var blob = BlobAllocator.Blob(true);
            shape.SetBlob(blob);
            Assert.Equal((long) ShapeKind.Cylinder, blob.GetLong("kind"));
            Assert.True(Shape.FromBlob(blob) == shape);

            // Over whole numbers read from JSON, and grown downwards only.
            var fromJson = BlobAllocator.Blob(true);
            fromJson.ReadJson("{\"center\": {\"x\": 1, \"y\": 2, \"z\": 3}}");
            var box = Shape.MakeBox(0, 2, 0, 2, 0, 2).GrowRadiusDownwards(1);
            Assert.True(box == Shape.MakeBox(0, 2, -1, 2, 0, 2));
            box.SetBlob(fromJson);
            Assert.True(Shape.FromBlob(fromJson) == box);

            var flat = Shape2F.MakeSphere(new Vector2F(1.5f, -2f), 3f);
            var flatBlob = BlobAllocator.Blob(true);
            flat.SetBlob(flatBlob);
            Assert.True(Shape2F.FromBlob(flatBlob) == flat);
        }

        [Fact]
        public void RayPathWalksTheCellsBetweenTwoPoints()
        {
            var path = new Lyst<Vector3I>();
            RayPath.SingleStepLine(new Vector3D(0.5, 0.5, 0.5), new Vector3D(2.5, 1.5, 0.5), true, path);
            var expected = new[] { new Vector3I(0, 0, 0), new Vector3I(1, 0, 0), new Vector3I(1, 1, 0), new Vector3I(2, 1, 0) };
            Assert.Equal(expected, Enumerable.Range(0, path.Count).Select(i => path[i]).ToArray());

            // Backwards, without the start cell: the same cells in reverse, start excluded.
            var back = new Lyst<Vector3I>();
            RayPath.SingleStepLine(new Vector3D(2.5, 1.5, 0.5), new Vector3D(0.5, 0.5, 0.5), false, back);
            Assert.Equal(expected.Reverse().Skip(1).ToArray(), Enumerable.Range(0, back.Count).Select(i => back[i]).ToArray());

            var still = new Lyst<Vector3I>();
            RayPath.SingleStepLine(new Vector3D(3.2, -0.5, 7.9), new Vector3D(3.2, -0.5, 7.9), true, still);
            Assert.Equal(1, still.Count);
            Assert.Equal(new Vector3I(3, -1, 7), still[0]);
        }

        [Fact]
        public void SphereMakerPointsLieOnTheUnitSphere()
        {
            var points = SphereMaker.BuildPointSphere(1);
            Assert.Equal(80, points.Count);
            foreach (var p in points)
                Assert.InRange(Math.Sqrt(p.X * p.X + p.Y * p.Y + p.Z * p.Z), 0.99999, 1.00001);
        }

        [Fact]
        public void SigBundleDiffFindsSummonAlterAndVanish()
        {
            // A compressed bundle in the layout SigBundle.Extract reads.
            var data = new MemoryStream();
            data.WriteVlq(4026777822L);
            data.WriteVlq(2);
            data.WriteString("a.txt");
            data.WriteVlq(3);
            data.Write(new byte[] { 1, 2, 3 }, 0, 3);
            data.WriteVlq(4);
            data.Write(new byte[] { 10, 11, 12, 13 }, 0, 4);
            data.WriteString("b.txt");
            data.WriteVlq(2);
            data.Write(new byte[] { 7, 7 }, 0, 2);
            data.WriteVlq(1);
            data.WriteByte(14);
            data.Position = 0;

            var newer = SigBundle.Extract("2", data);
            var older = new SigBundle("1");
            older.Add(new SigBundle.Entry("b.txt", new byte[] { 6 }));
            older.Add(new SigBundle.Entry("c.txt", new byte[] { 5 }));

            var diff = newer.Diff(older, data);
            Assert.Equal("1", diff.FromVersion);
            Assert.Equal("2", diff.ToVersion);
            var changes = diff.Changes.OrderBy(c => c.RelativePath, StringComparer.Ordinal).ToArray();
            Assert.Equal(new[] { "a.txt", "b.txt", "c.txt" }, changes.Select(c => c.RelativePath).ToArray());
            Assert.Equal(new[] { DiffBundle.Fate.Summon, DiffBundle.Fate.Alter, DiffBundle.Fate.Vanish }, changes.Select(c => c.Fate).ToArray());
            Assert.Equal(new byte[] { 1, 2, 3 }, changes[0].Data);
            Assert.Equal(new byte[] { 7, 7 }, changes[1].Data);
            Assert.Null(changes[2].Data);

            // Written and read back, the bundle has no differences from itself.
            var written = new MemoryStream();
            newer.Write(written);
            written.Position = 0;
            var reread = SigBundle.Read(written);
            Assert.True(reread.Equals(newer));
            Assert.False(older.Equals(newer));
        }
    }
}
