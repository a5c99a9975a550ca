using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using RFC;
using Xunit;

namespace Tests.JointBlockUI
{
    /// <summary>
    /// SupportCommands can't load under Mono (its window collection is typed on a WPF window), so its bolt-pattern
    /// step is followed here through the WPF-free piece it rests on: grouping the faces found by the volume they lie
    /// on (one group per imprinted node; several groups make the command keep the one with most points).
    /// </summary>
    public class SupportSpatialSearchTests
    {
        /// <summary>
        /// A 2 × 2 prism through a 4 × 4 × 4 box imprints its top and bottom faces: the two face pieces (each with its
        /// face's mesh) form one group with both faces' triangles; a face of another volume forms another.
        /// </summary>
        [Fact]
        public void FacesGroupByTheirVolume()
        {
            var box = new GeometryNode("box", "box", Mesh.CreateBox(4, 4, 4, Mesh.natureType.Plain), null, false, false);
            var prism = Mesh.CreateBox(2, 2, 6, Mesh.natureType.Plain);
            prism.Translate(1, 1, -1);
            List<int> inside = null;
            var imprint = AuxiliaryImprinter.DoImprint(null, new GeometryNode("shape", "shape", prism, null, true, false), box, ref inside).Item1;
            var faces = inside.Select(f => imprint.Sub.GetFaceEntityPieces()[f]).ToList();
            var other = new GeometryNode("other", "other", Mesh.CreateBox(1, 1, 1, Mesh.natureType.Plain), null, false, false);
            faces.Add(new EntityPiece(other, other.CleanEntity, EntityLevel.Face));

            var groups = Geometer.getEntityFromEntityPieces(faces);

            Assert.Equal(2, groups.Count);
            Assert.Contains(groups, g => g.Item3.SequenceEqual(new[] { 0, 1 }) && ((Mesh)g.Item1).Triangles.Length == faces.Take(2).Sum(f => ((Mesh)f.Entity).Triangles.Length));
            Assert.Contains(groups, g => g.Item3.SequenceEqual(new[] { 2 }) && g.Item1 == other.CleanEntity);
        }
    }
}
