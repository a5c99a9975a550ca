/*
 * Records a sub-volume's material ID, volume and centroid, set once in the constructor.
 */
using BlockEngineGeometry;
using devDept.Geometry;

namespace BlockGenerator
{
    public class Subvolume: IVolume
    {
        public Subvolume(string materialID, double volume, Point3D centroid)
        {
            MaterialID = materialID;
            Volume = volume;
            Centroid = centroid;
        }

        //identity
        public string MaterialID { get; protected set; }
        public double Volume { get; protected set; }
        public Point3D Centroid { get; protected set; }
    }
}
