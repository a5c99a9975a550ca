// Stand-in for the drawing side of the Eyeshot CAD component (not served): the parameters that
// entities receive when drawn, the viewport camera, the render context, the Model control and the
// OpenGL binding it ships. Nothing is drawn: the calls are no-ops, and the viewport's camera is the
// identity (screen coordinates equal world coordinates).
using System.Drawing;
using System.Linq;
using devDept.Geometry;
using devDept.Graphics;

namespace devDept.Graphics
{
    public class RenderContextBase
    {
        public void PushMatrices() { }
        public void PopMatrices() { }
        public void PopProjection() { }
        public void MultMatrixModelView(Transformation transformation) { }
        public void SetViewport(Rectangle viewFrame, float minDepth, float maxDepth) { }
        public void DrawLines(Point3D[] points) { }
        public void DrawLines(Point3D[] points, Color[] vertexColors) { }
        public void DrawPointsRGB(PointRGB[] points) { }
    }
}

namespace devDept.Eyeshot
{
    public class ShaderParams
    {
        public bool Lighting { get; set; } = true;
    }

    public partial class Viewport
    {
        public Rectangle GetViewFrame() => new Rectangle(0, 0, 0, 0);

        /// <summary>World to screen; the identity camera leaves the point as it is.</summary>
        public void Project(int height, double x, double y, double z, out double screenX, out double screenY, out double depth)
        {
            screenX = x; screenY = y; depth = z;
        }

        /// <summary>Screen to world; the identity camera leaves the points as they are.</summary>
        public Point3D[] UnProject(Point3D[] screenPoints, int height) => screenPoints.Select(p => (Point3D)p.Clone()).ToArray();
    }

    public class DrawParams
    {
        public ShaderParams ShaderParams { get; set; } = new ShaderParams();
        public Viewport Viewport { get; set; } = new Viewport();
        public RenderContextBase RenderContext { get; set; } = new RenderContextBase();
    }

    public class RenderParams : DrawParams { }

    public class GfxDrawForSelectionParams : DrawParams { }

    public class DrawSilhouettesParams : DrawParams { }

    /// <summary>The 3D model control: here only its size; it holds and draws nothing.</summary>
    public class Model
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }
}

namespace OpenGL
{
    public enum AttribMask { LightingBit = 0x40, CurrentBit = 0x1, PolygonBit = 0x8, LineBit = 0x4 }
    public enum EnableCap { Lighting = 0x0B50 }
    public enum FaceMode { Front = 0x0404, Back = 0x0405, FrontAndBack = 0x0408 }
    public enum RenderingMode { Point = 0x1B00, Line = 0x1B01, Fill = 0x1B02 }
    public enum BeginMode { Points = 0, Lines = 1, Triangles = 4 }

    /// <summary>The immediate-mode OpenGL calls: no-ops, nothing is drawn.</summary>
    public static class gl
    {
        public static void PushAttrib(AttribMask mask) { }
        public static void PopAttrib() { }
        public static void Disable(EnableCap cap) { }
        public static void Enable(EnableCap cap) { }
        public static void LineWidth(float width) { }
        public static void PointSize(float size) { }
        public static void Color4ub(byte r, byte g, byte b, byte a) { }
        public static void PolygonMode(FaceMode face, RenderingMode mode) { }
        public static void Begin(BeginMode mode) { }
        public static void End() { }
        public static void Vertex3d(double x, double y, double z) { }
    }
}
