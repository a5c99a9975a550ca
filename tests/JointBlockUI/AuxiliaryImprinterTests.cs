using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC;
using Xunit;

namespace Tests.JointBlockUI
{
    public class AuxiliaryImprinterTests
    {
        /// <summary>A 2 x 2 square prism through a 4 x 4 x 4 box splits its top and bottom faces; the box stays closed with its volume.</summary>
        [Fact]
        public void SquareSplitsTheBoxFaces()
        {
            var box = new GeometryNode("box", "box", Mesh.CreateBox(4, 4, 4, Mesh.natureType.Plain), null, false, false);
            var prism = Mesh.CreateBox(2, 2, 6, Mesh.natureType.Plain);
            prism.Translate(1, 1, -1);
            var shape = new GeometryNode("shape", "shape", prism, null, true, false);

            List<int> inside = null;
            var result = AuxiliaryImprinter.DoImprint(null, shape, box, ref inside);

            var node = result.Item1;
            Assert.Same(box, node.Parents[0]);
            var faces = node.Sub.GetFaceEntityPieces();
            var areas = faces.Select(f => f.GetUnfilteredFace().Item1.Sum(t => Vector3D.Cross(f.GetUnfilteredFace().Item2[t.V2] - f.GetUnfilteredFace().Item2[t.V1], f.GetUnfilteredFace().Item2[t.V3] - f.GetUnfilteredFace().Item2[t.V1]).Length / 2)).ToList();
            // Six box faces, the top and bottom ones each split into the square and the ring around it.
            Assert.Equal(8, faces.Count);
            Assert.Equal(new[] { 0, 1 }.Select(_ => 4.0), inside.Select(f => System.Math.Round(areas[f], 9)));
            Assert.All(inside, f => Assert.Equal(0, node.Sub.FaceToComponentMap[f]));
            Assert.Equal(2, Enumerable.Range(0, faces.Count).Count(f => System.Math.Abs(areas[f] - 12) < 1e-9));

            var mesh = (Mesh)node.Entity;
            var edges = mesh.Triangles.SelectMany(t => new[] { (t.V1, t.V2), (t.V2, t.V3), (t.V3, t.V1) }).ToList();
            Assert.Equal(edges.Count, edges.Distinct().Count());
            Assert.All(edges, e => Assert.Contains((e.Item2, e.Item1), edges));
            Point3D c = null;
            Assert.Equal(64, mesh.GetVolume(ref c), 9);
        }
    }
}
