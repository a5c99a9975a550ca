/*
 * Declares a block as an identified collection of volumes, mesh faces and vertices.
 */
using devDept.Geometry;
using devDept.Serialization;
using EntityOperators;
using IGLUtil;

using BlockEngineGeometry;

namespace BlockGenerator
{
  public interface IBlock<V, F> : IVolumeCollection<V>, IMeshFaceCollection<F>,
    IVertexCollection where V : IVolume where F : IMeshFace
  {
    string BlockID { get; }
  }
}
