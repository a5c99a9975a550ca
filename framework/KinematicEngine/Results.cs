using System.Collections.Generic;
using devDept.Geometry;
using KinematicEngine.ExternalForces;

namespace KinematicEngine
{
    /// <summary>The bolt forces found on the blocks, one entry per block.</summary>
    public class BoltResultsV2
    {
        public BoltResultsV2(IEnumerable<BlockBoltResults> blockBoltResults)
        {
            Blocks = new List<BlockBoltResults>(blockBoltResults);
        }

        public List<BlockBoltResults> Blocks { get; }
    }

    /// <summary>Water pressure contours of the analysed blocks, the latest per block; blocks add theirs in parallel.</summary>
    public class WaterPressureResults
    {
        public Dictionary<string, BlockWaterPressureContour> Blocks { get; } = new Dictionary<string, BlockWaterPressureContour>();

        public void AddFaceWaterPressureData(BlockWaterPressureContour blockPressure)
        {
            lock (Blocks)
                Blocks[blockPressure.BlockID] = blockPressure;
        }

        public bool TryGetBlockWaterPressureData(string blockID, out BlockWaterPressureContour blockPressure) =>
            Blocks.TryGetValue(blockID, out blockPressure);
    }

    public class BlockWaterPressureContour
    {
        private BlockWaterPressureContour(string blockID, List<FaceWaterPressureContour> faces)
        {
            BlockID = blockID;
            Faces = faces;
        }

        public string BlockID { get; }
        public List<FaceWaterPressureContour> Faces { get; }

        public class Builder
        {
            private readonly string _blockID;
            private readonly List<FaceWaterPressureContour> _faces = new List<FaceWaterPressureContour>();

            public Builder(string blockID)
            {
                _blockID = blockID;
            }

            public void AddJointPressure(FaceWaterPressureContour face) => _faces.Add(face);

            public BlockWaterPressureContour Build() => new BlockWaterPressureContour(_blockID, new List<FaceWaterPressureContour>(_faces));
        }
    }

    /// <summary>The line where two joints of a block meet (kept for reading old result files).</summary>
    public class JointLineIntersection
    {
        public double InternalAngle { get; set; }
        public Vector3D IntersectionVector { get; set; }
        public string JointID1 { get; set; }
        public string JointID2 { get; set; }
    }

    /// <summary>A block corner and the joints through it (kept for reading old result files).</summary>
    public class BlockVertex
    {
        public Point3D Vertex { get; set; }
        public List<string> JointIDs { get; } = new List<string>();
    }
}
