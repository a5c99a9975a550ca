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
    /// step is followed here through the WPF-free piece it rests on: grouping the faces found by the entity they lie
    /// on (one group per imprinted node; several groups make the command keep the one with most points).
    /// </summary>
    public class SupportSpatialSearchTests
    {
        /// <summary>Faces of one mesh form one group (its triangles, the pieces' indices); a face of another mesh forms another.</summary>
        [Fact]
        public void FacesGroupByTheirEntity()
        {
            var box = new Mesh(new List<Point3D> { new Point3D(0, 0, 0), new Point3D(1, 0, 0), new Point3D(1, 1, 0), new Point3D(0, 1, 0), new Point3D(1, 0, 1), new Point3D(1, 1, 1) },
                new List<IndexTriangle> { new IndexTriangle(0, 1, 2), new IndexTriangle(0, 2, 3), new IndexTriangle(1, 4, 5), new IndexTriangle(1, 5, 2) });
            var other = new Mesh(new List<Point3D> { new Point3D(5, 0, 0), new Point3D(6, 0, 0), new Point3D(6, 1, 0) }, new List<IndexTriangle> { new IndexTriangle(0, 1, 2) });
            var faces = new List<EntityPiece>
            {
                new EntityPiece(null, box, EntityLevel.Face, new List<int> { 0, 1 }),
                new EntityPiece(null, other, EntityLevel.Face, new List<int> { 0 }),
                new EntityPiece(null, box, EntityLevel.Face, new List<int> { 2, 3 }),
            };

            var groups = Geometer.getEntityFromEntityPieces(faces);

            Assert.Equal(2, groups.Count);
            Assert.Contains(groups, g => g.Item3.SequenceEqual(new[] { 0, 2 }) && ((Mesh)g.Item1).Triangles.Length == 4 && g.Item2 == EntityLevel.Face);
            Assert.Contains(groups, g => g.Item3.SequenceEqual(new[] { 1 }));
        }
    }
}
