/*
 * Turns imported bolt geometry into a preview entity for the 3D view: one line segment per bolt
 * from start to end point, a color for each line vertex, and a head point at each start. The three
 * arrays are parallel by bolt order, so the input sequence is enumerated several times and must
 * yield the same items each time. Null entries are kept in place as origin points drawn in the
 * invalid color.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using devDept.Geometry;

using RFC.Bolts;

namespace JointBlock_UI.ViewModel.ImportBoltsFromCSVFile
{
    public static class PreviewImportedBolts
    {
        /// <summary>
        /// Creates a PreviewedSnapBoltsCollectionEntity from the given collection of ImportedBoltGeometryData.
        /// </summary>
        public static PreviewedSnapBoltsCollectionEntity CreatePreviewedBoltsCollectionEntity(IEnumerable<ImportedBoltGeometryData> boltEntriesData, Color boltColor)
        {
            Point3D[] lineVertices = GetBoltsEntityLineVertices(boltEntriesData);
            Color[] linesVertexColor = GetBoltsEntityLinesVertexColors(boltEntriesData, boltColor);
            PointRGB[] boltHeadsPointVertices = GetBoltHeadsEntityPointVertices(boltEntriesData, boltColor);

            return new PreviewedSnapBoltsCollectionEntity(lineVertices, linesVertexColor, boltHeadsPointVertices);
        }

        /// <summary>
        /// Two vertices per bolt, so 3 bolts give 6 vertices with bolt i at indices 2i and 2i+1.
        /// </summary>
        private static Point3D[] GetBoltsEntityLineVertices(IEnumerable<ImportedBoltGeometryData> boltEntriesData)
        {
            var lineVertices = new Point3D[boltEntriesData.Count() * 2];

            int index = 0;
            foreach (var data in boltEntriesData)
            {
                (Point3D startPoint, Point3D endPoint) = CreatePointsFromBoltGeometryData(data);
                lineVertices[index] = startPoint;
                lineVertices[index + 1] = endPoint;
                index += 2;
            }

            return lineVertices;
        }

        /// <summary>
        /// Both vertices of a line get the same color so each segment is drawn in one color.
        /// </summary>
        private static Color[] GetBoltsEntityLinesVertexColors(IEnumerable<ImportedBoltGeometryData> boltEntriesData, Color propColor)
        {
            var lineVertexColor = new Color[boltEntriesData.Count() * 2];

            int index = 0;
            foreach (var bolt in boltEntriesData)
            {
                var color = bolt != null
                    ? propColor
                    : PreviewedSnapBoltsCollectionEntity.InvalidColor;
                lineVertexColor[index] = color;
                lineVertexColor[index + 1] = color;
                index += 2;
            }

            return lineVertexColor;
        }

        /// <summary>
        /// A null bolt maps to two default points, which keeps its slot in the arrays.
        /// </summary>
        private static (Point3D start, Point3D end) CreatePointsFromBoltGeometryData(ImportedBoltGeometryData bolt)
            => bolt == null
                ? (new Point3D(), new Point3D())
                : (new Point3D(bolt.StartX, bolt.StartY, bolt.StartZ),
                   new Point3D(bolt.EndX, bolt.EndY, bolt.EndZ));

        /// <summary>
        /// One head point per bolt, placed at the start point.
        /// </summary>
        private static PointRGB[] GetBoltHeadsEntityPointVertices(IEnumerable<ImportedBoltGeometryData> boltEntriesData, Color propColor)
        {
            var pointVertices = new PointRGB[boltEntriesData.Count()];

            int index = 0;
            foreach (var data in boltEntriesData)
            {
                pointVertices[index] = data == null
                    ? new PointRGB(0, 0, 0, PreviewedSnapBoltsCollectionEntity.InvalidColor)
                    : new PointRGB(data.StartX, data.StartY, data.StartZ, propColor);
                index++;
            }

            return pointVertices;
        }
    }
}
