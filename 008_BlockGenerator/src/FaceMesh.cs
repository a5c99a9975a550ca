/*
 * Pairs a mesh with a tag: a joint UID, or a result face constant.
 */
using devDept.Eyeshot.Entities;

namespace BlockGenerator
{
    public class FaceMesh
    {
        public FaceMesh(string jointUID, Mesh mesh)
        {
            JointUID = jointUID;
            Mesh = mesh;
        }
        public string JointUID { get; }
        public Mesh Mesh { get; }
    }
}
