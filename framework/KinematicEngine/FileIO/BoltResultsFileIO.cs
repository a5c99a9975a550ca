using devDept.Geometry;
using KinematicEngine.ExternalForces;
using RFC;

namespace KinematicEngine.FileIO
{
    /// <summary>
    /// Reads and writes BoltResultsV2: a flag (false for no results), the block count, then per block a child
    /// object "block{i}" holding its ID and total bolt force X, Y, Z. Write and read must stay in step.
    /// </summary>
    public static class BoltResultsFileIO
    {
        private const string BLOCK_LABEL = "block";

        public static void WriteBoltResultsTwo(BoltResultsV2 boltResults, SerialHierarchicalObjectElement sho)
        {
            sho.Write(boltResults != null);
            if (boltResults == null)
                return;
            sho.Write(boltResults.Blocks.Count);
            for (int i = 0; i < boltResults.Blocks.Count; i++)
            {
                var block = boltResults.Blocks[i];
                var blockObj = sho.beginWriteNewObject(BLOCK_LABEL + i);
                blockObj.Write(block.blockID);
                blockObj.Write(block.totalBoltForce.X);
                blockObj.Write(block.totalBoltForce.Y);
                blockObj.Write(block.totalBoltForce.Z);
                sho.endWriteNewObject();
            }
        }

        /// <summary>Reads what WriteBoltResultsTwo wrote; null when no results were written.</summary>
        public static BoltResultsV2 ReadBoltResultsTwo(SerialHierarchicalObjectElement sho)
        {
            if (!sho.ReadBoolean())
                return null;
            int count = sho.ReadInt32();
            var blocks = new BlockBoltResults[count];
            for (int i = 0; i < count; i++)
            {
                var blockObj = sho.ReadObjectElement(BLOCK_LABEL + i);
                blocks[i] = new BlockBoltResults(blockObj.ReadString(),
                    new Vector3D(blockObj.ReadDouble(), blockObj.ReadDouble(), blockObj.ReadDouble()));
            }
            return new BoltResultsV2(blocks);
        }
    }
}
