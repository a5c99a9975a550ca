/*
 * Writes a list of meshes to an OBJ file. It puts them into a new viewport and hands that to the
 * Eyeshot OBJ writer with materials.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using System.Collections.Generic;

namespace JointGenerator
{
    public class ObjExporter
    {
        public ObjExporter()
        {
        }

        public static void ExportMeshesToObj(IList<Mesh> jointMeshes, string outputFileName)
        {
            // The writer reads entities from this viewport, so each mesh must be added before the
            // write parameters are built.
            var viewPort = new ViewportLayout();
            foreach (var mesh in jointMeshes)
            {
                viewPort.Entities.Add(mesh);
            }
            WriteParams writeParams = new WriteParamsWithMaterials(viewPort, false);
            WriteOBJ weOBJ = new WriteOBJ(writeParams, outputFileName);
            // DoWork performs the actual write to outputFileName.
            weOBJ.DoWork();
        }
    }
}
