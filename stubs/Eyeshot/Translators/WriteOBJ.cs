// Stand-in for the OBJ writer of devDept.Eyeshot.Translators (Eyeshot CAD component, not served):
// writes the viewport's meshes as a plain Wavefront OBJ file, one group per mesh.
using System.Globalization;
using System.IO;
using System.Linq;
using devDept.Eyeshot.Entities;

namespace devDept.Eyeshot.Translators
{
    public class WriteParams
    {
        public ViewportLayout Viewport { get; }

        public WriteParams(ViewportLayout viewport)
        {
            Viewport = viewport;
        }
    }

    /// <summary>Materials are not written: the stand-in's meshes carry none.</summary>
    public class WriteParamsWithMaterials : WriteParams
    {
        public WriteParamsWithMaterials(ViewportLayout viewport, bool materials) : base(viewport) { }
    }

    public class WriteOBJ
    {
        private readonly WriteParams m_params;
        private readonly string m_fileName;

        public WriteOBJ(WriteParams writeParams, string fileName)
        {
            m_params = writeParams;
            m_fileName = fileName;
        }

        public void DoWork()
        {
            using (var w = new StreamWriter(m_fileName))
            {
                int offset = 1, group = 0;
                foreach (var mesh in m_params.Viewport.Entities.OfType<Mesh>())
                {
                    w.WriteLine("g mesh" + group++);
                    foreach (var v in mesh.Vertices)
                        w.WriteLine(string.Format(CultureInfo.InvariantCulture, "v {0:R} {1:R} {2:R}", v.X, v.Y, v.Z));
                    foreach (var t in mesh.Triangles)
                        w.WriteLine($"f {t.V1 + offset} {t.V2 + offset} {t.V3 + offset}");
                    offset += mesh.Vertices.Length;
                }
            }
        }
    }
}
