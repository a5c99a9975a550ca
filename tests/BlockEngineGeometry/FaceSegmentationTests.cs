/*
 * Tests how meshes are split into planar faces. A GeometryObject built from a unit box should give
 * six faces, and a user edge along a face's diagonal should split that face in two.
 * FaceControlMesh.MeshPatches should cut a bent strip where it bends, and the test shows its angle
 * argument is in degrees.
 */
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Xunit;

namespace BlockEngineGeometry.Tests
{
    public class FaceSegmentationTests
    {
        /// <summary>A unit box; vertex x + 2y + 4z, two triangles per side.</summary>
        internal static Mesh Box()
        {
            // Bit 0 of the index gives x, bit 1 gives y and bit 2 gives z, so vertex 6 is (0, 1,
            // 1).
            var pts = Enumerable.Range(0, 8).Select(i => new Point3D(i & 1, (i >> 1) & 1, (i >> 2) & 1)).ToArray();
            var quads = new[] { (0, 2, 3, 1), (4, 5, 7, 6), (0, 1, 5, 4), (2, 6, 7, 3), (0, 4, 6, 2), (1, 3, 7, 5) };
            // Each quad (a, b, c, d) is split along its a-c diagonal into (a, b, c) and (a, c, d),
            // giving 12 triangles in all.
            return new Mesh(pts, quads.SelectMany(q => new[] { new IndexTriangle(q.Item1, q.Item2, q.Item3), new IndexTriangle(q.Item1, q.Item3, q.Item4) }).ToArray());
        }

        /// <summary>
        /// Each of the 12 triangles must map to exactly one face, and the map's Reverse must agree
        /// with it. The face sizes are compared after sorting, so sizes must be passed in ascending
        /// order. All triangles of a face must have parallel normals.
        /// </summary>
        static void AssertFaces(GeometryObject g, params int[] sizes)
        {
            var map = g.Sub.MTtoFace;
            Assert.Equal(12, map.Count);
            Assert.All(map, kv => Assert.Single(kv.Value));
            Assert.Equal(sizes, map.Reverse.Select(f => f.Count()).OrderBy(n => n));
            foreach (var face in map.Reverse)
            {
                Assert.All(face, mt => Assert.Contains(face.Key, map[mt]));
                var normals = face.Select(mt => g.Mesh.Triangles[mt]).Select(t => new Vector3D(g.Mesh.Vertices[t.V1], g.Mesh.Vertices[t.V2], g.Mesh.Vertices[t.V3])).ToList();
                Assert.All(normals, n => Assert.True(Vector3D.AreParallel(n, normals[0], 1e-9)));
            }
        }

        [Fact]
        public void ClosedBoxGivesSixFacesAndAUserEdgeSplitsOne()
        {
            var box = new GeometryObject("box", Box(), GeometryObject.eRole.ROLE_GEOLOGY, "rock");
            AssertFaces(box, 2, 2, 2, 2, 2, 2);

            var m = Box();
            var t5 = m.Triangles[5];
            (t5.V2, t5.V3) = (t5.V3, t5.V2);
            // Vertices 0 and 3 lie on the bottom quad's diagonal, which that quad's two triangles
            // already share. The user edge (0, 3) therefore splits the bottom face into two
            // one-triangle faces, giving sizes 1, 1, 2, 2, 2, 2, 2.
            var split = box.CreateUpdate(MeshWithUserDefinedEdges.Create(m.Triangles, m.Vertices, new[] { (0, 3) }));
            Assert.Equal("box", split.UID);
            AssertFaces(split, 1, 1, 2, 2, 2, 2, 2);
            // Reoriented consistently: each directed edge is run by one triangle only.
            Assert.Equal(36, split.Mesh.Triangles.SelectMany(t => new[] { (t.V1, t.V2), (t.V2, t.V3), (t.V3, t.V1) }).Distinct().Count());
        }

        [Fact]
        public void MeshPatchesSplitsABentSurfaceIntoPlanarPatches()
        {
            // A strip of four unit quads along x: two flat, then two rising at 30 degrees.
            var c = System.Math.Sqrt(3) / 2;
            var xz = new[] { (0.0, 0.0), (1, 0), (2, 0), (2 + c, 0.5), (2 + 2 * c, 1) };
            var pts = xz.SelectMany(p => new[] { new Point3D(p.Item1, 0, p.Item2), new Point3D(p.Item1, 1, p.Item2) }).ToArray();
            // Even vertex indices lie at y = 0 and odd ones at y = 1. Quad i uses vertices 2i to
            // 2i + 3.
            var tris = Enumerable.Range(0, 4).SelectMany(i => new[] { new IndexTriangle(2 * i, 2 * i + 2, 2 * i + 3), new IndexTriangle(2 * i, 2 * i + 3, 2 * i + 1) }).ToArray();
            var strip = new FaceControlMesh(new Mesh(pts, tris));

            var patches = strip.MeshPatches();
            // The strip splits into the two flat quads and the two tilted ones. Each patch has 4
            // triangles over 6 vertices (three x positions times two y values), and the vertices
            // at x = 2 appear in both patches.
            Assert.Equal(2, patches.Count);
            Assert.All(patches, p => { Assert.Equal(4, p.Triangles.Length); Assert.Equal(6, p.Vertices.Length); });
            Assert.Single(patches, p => p.Vertices.All(v => v.Z == 0));
            var tilted = patches.Single(p => p.Vertices.Any(v => v.Z > 0));
            var plane = new Plane(tilted.Vertices[0], tilted.Vertices[1], tilted.Vertices[2]);
            Assert.All(tilted.Vertices, v => Assert.True(System.Math.Abs(v.DistanceTo(plane)) < 1e-12));

            // The angle is in degrees: a 30 degree bend lies within 45.
            Assert.Single(strip.MeshPatches(45));
        }
    }
}
