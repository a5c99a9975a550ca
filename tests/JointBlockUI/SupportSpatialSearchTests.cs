using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC;
using Xunit;

namespace Tests.JointBlockUI
{
    /// <summary>
    /// SupportCommands can't load under Mono (its window collection is typed on a WPF window), so its bolt-pattern
    /// search is followed here through the WPF-free piece it rests on: splitting the faces found into continuous patches.
    /// </summary>
    public class SupportSpatialSearchTests
    {
        static EntityPiece Quad(Point3D a, Point3D b, Point3D c, Point3D d) =>
            new EntityPiece(null, new Mesh(new List<Point3D> { a, b, c, d }, new List<IndexTriangle> { new IndexTriangle(0, 1, 2), new IndexTriangle(0, 2, 3) }), EntityLevel.Face);

        /// <summary>Two faces of separate meshes meeting along an edge form one patch; a face apart forms another.</summary>
        [Fact]
        public void FacesSplitIntoContinuousPatches()
        {
            var faces = new List<EntityPiece>
            {
                Quad(new Point3D(0, 0, 0), new Point3D(1, 0, 0), new Point3D(1, 1, 0), new Point3D(0, 1, 0)),
                Quad(new Point3D(5, 0, 0), new Point3D(6, 0, 0), new Point3D(6, 1, 0), new Point3D(5, 1, 0)),
                Quad(new Point3D(1, 0, 0), new Point3D(1, 0, 1), new Point3D(1, 1, 1), new Point3D(1, 1, 0)),
            };

            var patches = Geometer.getEntityFromEntityPieces(faces);

            Assert.Equal(2, patches.Count);
            Assert.Contains(patches, p => p.Item3.OrderBy(i => i).SequenceEqual(new[] { 0, 2 }) && ((Mesh)p.Item1).Triangles.Length == 4);
            Assert.Contains(patches, p => p.Item3.SequenceEqual(new[] { 1 }));
        }
    }
}
