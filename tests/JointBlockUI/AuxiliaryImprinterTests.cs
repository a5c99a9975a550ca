using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC;
using Tests.Framework;
using Xunit;

namespace Tests.JointBlockUI
{
    public class AuxiliaryImprinterTests
    {
        static double Area(EntityPiece f)
        {
            var pts = f.GetUnfilteredFace().Item2;
            return f.GetUnfilteredFace().Item1.Sum(t => Vector3D.Cross(pts[t.V2] - pts[t.V1], pts[t.V3] - pts[t.V1]).Length / 2);
        }

        /// <summary>The load wizard's 2 x 1 rectangle on the XY plane, swept through a 4 x 4 x 4 box, imprints itself on the top and bottom faces.</summary>
        [Fact]
        public void WizardRectangleIsSweptThroughTheModel()
        {
            var proj = new GraphProject();
            var box = proj.GeomGraph.addPrimitive(null, Mesh.CreateBox(4, 4, 4, Mesh.natureType.Plain), "Rock", CAD3DGraph.GEOLOGY_ROLE, null, false, false);
            var p = new BCApplicationWizardParameters { mode = BCGeometryApplicationMode.RECTANGLE, translation = new Point3D(2, 2, 4) };
            p.rectangular.width = 2;

            var shape = BCApplicationWizard.CreatePrimitiveForWizard(proj, p, true);
            Assert.True(proj.GeomGraph.Contains(shape));
            // It is the PrimitiveGeomNode the load and bolt commands cast it to; its faces (what the layer-deposit
            // modes take) are its mesh's flat faces: two caps and four sides.
            var shapeFaces = Assert.IsAssignableFrom<PrimitiveGeomNode>(shape).Sub.GetFaceEntityPieces();
            Assert.Equal(6, shapeFaces.Count);
            Assert.Equal(((Mesh)shape.Entity).Triangles.Length, shapeFaces.Sum(f => ((Mesh)f.Entity).Triangles.Length));
            foreach (var face in shapeFaces)
            {
                Assert.Same(shape, face.Node);
                var mesh = (Mesh)face.Entity;
                Vector3D n = face.GetNormal();
                foreach (var t in mesh.Triangles)
                {
                    var c = Vector3D.Cross(mesh.Vertices[t.V2] - mesh.Vertices[t.V1], mesh.Vertices[t.V3] - mesh.Vertices[t.V1]);
                    c.Normalize();
                    Assert.Equal(1, Vector3D.Dot(c, n), 9);
                }
            }
            List<int> inside = null;
            var node = AuxiliaryImprinter.DoImprint(proj.GeomGraph, shape, box, ref inside).Item1;

            var faces = node.Sub.GetFaceEntityPieces();
            Assert.Equal(new[] { 0.0, 4.0 }, inside.Select(f => System.Math.Round(faces[f].GetUnfilteredFace().Item2[faces[f].GetUnfilteredFace().Item1[0].V1].Z, 9)).OrderBy(z => z));
            Assert.All(inside, f => Assert.Equal(2, Area(faces[f]), 9));
        }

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
            var areas = faces.Select(Area).ToList();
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
