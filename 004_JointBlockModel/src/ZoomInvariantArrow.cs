/*
 * Draws a line arrow whose on-screen size stays fixed as the view zooms. Draw and Render both run
 * PreDraw, drawGeometry and PostDraw in that order. PreDraw measures the world length of one pixel
 * at the arrow's start, scales the model-view about that point, and narrows the depth range.
 * drawGeometry emits the shaft and two head strokes with immediate-mode OpenGL. PostDraw pops the
 * matrices and resets the depth range. The selection, flat, wireframe, edge, isocurve and
 * silhouette overrides are empty, so the arrow draws nothing in those passes. vp must be set
 * before drawing, because the projection uses its Height.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;
using System;
using System.Linq;

namespace JointBlock_Model
{
    public class ZoomInvariantArrow : Mesh
    {

        /// <summary>
        /// Half-angle between the shaft and each head stroke, 45°.
        /// </summary>
        private const double HEAD_ANGLE = Math.PI / 4;
        /// <summary>
        /// Fraction of the shaft's XZ length used to size the head, and of its Y extent used to
        /// offset the head points.
        /// </summary>
        private const double HEAD_MAX_LENGTH_PERCENT = 0.4;
        private const float VECTOR_BODY_WIDTH = 8f;

        private Point3D _from;
        private Point3D _to;
        public devDept.Eyeshot.Model vp { get; set; }
        public Point3D scaling_point { get; set; }
        private Point3D ObjectRealPosition;
        bool restoreMatrix;
        /// <summary>
        /// The direction is normalised, so only length sets the tip: from (0,0,0), direction
        /// (0,0,2) and length 3 give to (0,0,3). Vertices hold just the two endpoints, and
        /// Triangles is empty.
        /// </summary>
        public ZoomInvariantArrow(Point3D from, Vector3D direction, double length)
        {
            _from = from;
            var vector = direction.Clone() as Vector3D;
            vector.Normalize();
            _to = _from + length * vector;
            Vertices = new Point3D[2];
            Triangles = new IndexTriangle[0];
            Vertices[0] = _from;
            Vertices[1] = _to;
        }
        /// <summary>
        /// Lighting is switched off only while the base shader is set up, then restored, so the
        /// shared ShaderParams is left as it was found.
        /// </summary>
        protected override void SetShader(DrawParams data)
        {
            if (data.ShaderParams != null)
            {
                bool lighting = data.ShaderParams.Lighting;
                data.ShaderParams.Lighting = false;
                base.SetShader(data);
                data.ShaderParams.Lighting = lighting;
            }
        }

        protected override void Render(RenderParams data)
        {
            PreDraw(data);
            drawGeometry(data);
            PostDraw(data);
        }

        protected override void Draw(DrawParams data)
        {
            PreDraw(data);
            drawGeometry(data);
            PostDraw(data);
        }

        protected override void DrawForSelection(GfxDrawForSelectionParams data)
        {
        }
        protected override void DrawSelected(DrawParams data)
        {
        }
        protected override void DrawFlat(DrawParams data)
        {
        }
        protected override void DrawFlatSelected(DrawParams data)
        {
        }
        protected override void DrawWireframe(DrawParams data)
        {
        }
        protected override void DrawForSelectionWireframe(GfxDrawForSelectionParams data)
        {
        }
        protected override void DrawWireframeSelected(DrawParams drawParams)
        {
        }
        protected override void DrawEdges(DrawParams d) { }
        protected override void DrawIsocurves(DrawParams d) { }
        protected override void DrawSilhouettes(DrawSilhouettesParams data) { }
        /// <summary>
        /// Projects _from to window coordinates to get its depth, then unprojects two points one
        /// pixel apart at that depth. Their distance is the world size of one pixel there. It also
        /// sets ObjectRealPosition, which PreDraw reads right after this call.
        /// </summary>
        double ComputePreciseScreenToWorld(DrawParams data)
        {
            //Fetch the real coordinates.
            ObjectRealPosition = _from;

            //Compute the scaling factor for this position.
            var viewport = data.Viewport;
            viewport.Project(this.vp.Height, ObjectRealPosition.X, ObjectRealPosition.Y, ObjectRealPosition.Z, out var origin_proj1_x, out var y, out var origin_proj1_z);
            var up = viewport.UnProject(new[] { new Point3D(0, 0, origin_proj1_z), new Point3D(1, 0, origin_proj1_z) }, this.vp.Height);
            return up[0].DistanceTo(up[1]);
        }
        /// <summary>
        /// Pushes matrices that PostDraw pops, so the two calls must stay paired around
        /// drawGeometry.
        /// </summary>
        protected void PreDraw(DrawParams data)
        {
            data.RenderContext.PushMatrices();

            //https://stackoverflow.com/questions/49783263/zoom-and-rotate-invariant-text-in-opengl-in-c-with-modern-graphic-pipeline/
            //too big would mean arrow points are far from each other, yet we need it to be appropriate...
            float ARROW_SCALE = 5f;
            float final_scale = (float)ComputePreciseScreenToWorld(data) * ARROW_SCALE;
            var pan = new Translation(ObjectRealPosition.X, ObjectRealPosition.Y, ObjectRealPosition.Z);
            var panBack = new Translation(-ObjectRealPosition.X, -ObjectRealPosition.Y, -ObjectRealPosition.Z);
            var scale = new Scaling(final_scale, final_scale, final_scale);

            // pan * scale * panBack scales about the start point, which keeps it fixed. If a pixel
            // is 0.02 world units, final_scale is 0.1, and a 10-unit arrow spans 1 world unit, or
            // 50 pixels, at any zoom.
            var global = pan * scale * panBack;

            data.RenderContext.MultMatrixModelView(global);

            // Draws with depth range 0 to 1e-3. PostDraw sets the range back to 1e-3 to 1.
            data.RenderContext.SetViewport(data.Viewport.GetViewFrame(), 0, 1e-3f);
        }

        protected void drawGeometry(DrawParams data)
        {
            // Saving these attribute groups lets PopAttrib undo the lighting, colour, polygon mode
            // and line width changes below.
            OpenGL.gl.PushAttrib(OpenGL.AttribMask.LightingBit |
                OpenGL.AttribMask.CurrentBit |
                OpenGL.AttribMask.PolygonBit |
                OpenGL.AttribMask.LineBit);

            OpenGL.gl.Disable(OpenGL.EnableCap.Lighting);
            OpenGL.gl.LineWidth(VECTOR_BODY_WIDTH);
            OpenGL.gl.Color4ub(Color.R, Color.G, Color.B, byte.MaxValue);
            OpenGL.gl.PolygonMode(OpenGL.FaceMode.FrontAndBack, OpenGL.RenderingMode.Fill);
            // Three line segments are emitted: the shaft, then one stroke from the tip to each
            // head vertex.
            OpenGL.gl.Begin(OpenGL.BeginMode.Lines);
            OpenGL.gl.Vertex3d(_from.X, _from.Y, _from.Z);
            OpenGL.gl.Vertex3d(_to.X, _to.Y, _to.Z);

            // The head vertices would be null for an angle of at least 90° or a non-positive
            // percent, but the constants used here avoid that.
            GetVectorHeadTriangleVertices(_from, _to, HEAD_ANGLE, HEAD_MAX_LENGTH_PERCENT, out Point3D vertex1, out Point3D vertex2);
            OpenGL.gl.Vertex3d(_to.X, _to.Y, _to.Z);
            OpenGL.gl.Vertex3d(vertex1.X, vertex1.Y, vertex1.Z);

            OpenGL.gl.Vertex3d(_to.X, _to.Y, _to.Z);
            OpenGL.gl.Vertex3d(vertex2.X, vertex2.Y, vertex2.Z);
            OpenGL.gl.End();
            OpenGL.gl.PopAttrib();
        }

        protected void PostDraw(DrawParams data)
        {
            data.RenderContext.PopMatrices();
            data.RenderContext.SetViewport(data.Viewport.GetViewFrame(), 1e-3f, 1);
            if (restoreMatrix)
            {
                data.RenderContext.PopProjection();
                restoreMatrix = false;
            }
        }

        /// <summary>
        /// Builds the head in the XZ plane around the angle theta of from minus to. E.g. from
        /// (0,0,0) to (10,0,0) gives theta π and hypo 10·0.4/cos45° ≈ 5.66, so the head points are
        /// (6,0,-4) and (6,0,4). A shaft purely along Y has zero XZ length, so both points collapse
        /// onto the same spot above the tip.
        /// </summary>
        private static void GetVectorHeadTriangleVertices(Point3D from, Point3D to, double headAngleInRadians, double headLengthPercent,
                                                          out Point3D headVertex1, out Point3D headVertex2)
        {
            headVertex1 = null;
            headVertex2 = null;
            if (headAngleInRadians >= (Math.PI / 2) || headLengthPercent <= 0) return;

            var vector = from - to;
            double theta = 0.0;
            if (vector.X == 0)
            {
                if (vector.Z > 0) theta = Math.PI / 2;
                else theta = 3 * Math.PI / 2;
            }
            else if (vector.X > 0) theta = Math.Atan(vector.Z / vector.X);
            else if (vector.X < 0) theta = Math.Atan(vector.Z / vector.X) + Math.PI;
            double phi1, phi2;
            double hypo = Math.Sqrt(vector.X * vector.X + vector.Z * vector.Z) * headLengthPercent / Math.Cos(headAngleInRadians);
            phi1 = theta + headAngleInRadians;
            phi2 = theta - headAngleInRadians;

            headVertex1 = new Point3D();
            headVertex1.X = Math.Cos(phi1) * hypo + to.X;
            headVertex1.Z = Math.Sin(phi1) * hypo + to.Z;
            headVertex1.Y = vector.Y * headLengthPercent + to.Y;
            headVertex2 = new Point3D();
            headVertex2.X = Math.Cos(phi2) * hypo + to.X;
            headVertex2.Z = Math.Sin(phi2) * hypo + to.Z;
            headVertex2.Y = vector.Y * headLengthPercent + to.Y;
        }

        /// <summary>
        /// The clone is rebuilt from its endpoints; vp, scaling_point and colour are not set by
        /// this constructor, so they are copied afterwards.
        /// </summary>
        public override object Clone()
        {
            // The direction and distance from _from to _to rebuild the same tip after
            // normalisation in the constructor.
            var clone = new ZoomInvariantArrow(_from, new Vector3D(_from, _to), _from.DistanceTo(_to));
            clone.vp = vp;
            clone.scaling_point = scaling_point;
            clone.Color = Color;
            clone.ColorMethod = ColorMethod;
            return clone;
        }
    }
}
