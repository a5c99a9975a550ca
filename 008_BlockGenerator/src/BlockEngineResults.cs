/*
 * Holds the outputs of one block-engine run in public fields. Most getters hand back the stored
 * list itself, while the excavation and daylight getters build filtered copies.
 */
using System.Collections.Generic;
using System.Linq;

namespace BlockGenerator
{
   public class BlockEngineResults
   {
      /// <summary>
      /// Both flags start false; the configuration pipeline sets BlocksComputed to true once blocks
      /// are produced.
      /// </summary>
      public BlockEngineResults()
      {
         BlocksComputed     = false;
         MegablocksComputed = false;
      }

      public IList<JointGenerator.JointInfo>         JointInfos;
      public IList<BlockDefinition>                  BlockDefs;
      public IList<MegaBlockDefinition>              MegablockDefs;
      public IList<MaterialMesh>                     SlopeSocketedMatMeshes;
      public IList<MaterialMesh>                     ExcavationSocketedMatMeshes;
      public bool                                    BlocksComputed;
      public bool                                    MegablocksComputed;

      /// <summary>
      /// Returns null when BlockDefs is null; otherwise it returns a new list of the blocks that
      /// BlockHelper classifies as excavation blocks.
      /// </summary>
      public IList<BlockDefinition> GetValidExcavationBlocks()
      {
         return BlockDefs?.Where(b => BlockHelper.IsExcavationBlock(b)).ToList();
      }
      
      public IList<BlockDefinition> GetValidDaylightBlocks()
      {
         // Works like the excavation filter but keeps the daylighting blocks instead.
         return BlockDefs?.Where(b => BlockHelper.IsDaylightingBlock(b)).ToList();
      }
      
      public IList<BlockDefinition> GetAllValidBlocks()
      {
         return BlockDefs;
      }

      public IList<MaterialMesh> GetSocketedSlopeMeshes()
      {
         return SlopeSocketedMatMeshes;
      }
      
      public IList<MaterialMesh> GetSocketedExcavationMeshes()
      {
         return ExcavationSocketedMatMeshes;
      }

      public IList<MegaBlockDefinition> GetMegaBlockDefinitions()
      {
         return MegablockDefs;
      }
   }
}
