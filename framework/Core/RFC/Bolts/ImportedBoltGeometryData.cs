/*
 * Holds one imported bolt as six coordinates for its start and end points, set together by the
 * constructor and still writable through the properties afterwards.
 */
namespace RFC.Bolts
{
    /// <summary>One imported bolt: its start and end points.</summary>
    public class ImportedBoltGeometryData
    {
        public double StartX { get; set; }
        public double StartY { get; set; }
        public double StartZ { get; set; }
        public double EndX { get; set; }
        public double EndY { get; set; }
        public double EndZ { get; set; }

        /// <summary>
        /// Arguments go start x, y, z, then end x, y, z; giving them in the other order swaps which
        /// point is the start.
        /// </summary>
        public ImportedBoltGeometryData(double startX, double startY, double startZ, double endX, double endY, double endZ)
        {
            StartX = startX; StartY = startY; StartZ = startZ;
            EndX = endX; EndY = endY; EndZ = endZ;
        }
    }
}
