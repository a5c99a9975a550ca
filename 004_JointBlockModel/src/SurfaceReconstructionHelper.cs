/*
 * Converts meshes between Eyeshot's Mesh and g4's DMesh3 and wraps the SurfaceReconstruction open
 * and closed surface builders, so callers pass in and get back Eyeshot meshes. Each Reconstruct
 * variant either converts its input mesh with FromEyeshotMesh or passes raw points and normals,
 * runs OpenSurface.Create or ClosedSurface.Create, and converts the result back with Fromg4Mesh.
 * The class keeps no state between calls.
 */
using RFC;
using g4;
using SurfaceReconstruction;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Collections.Generic;
using System.Threading;
using System.Linq;


namespace JointBlock_Model
{
    public static class SurfaceReconstructionHelper
    {
        /// <summary>
        /// Vertex positions and triangle index triples go to Utility.Create as tuples, in Eyeshot's
        /// order.
        /// </summary>
        public static DMesh3 FromEyeshotMesh(Mesh input)
        {
            var outputMesh = SurfaceReconstruction.Utility.Create(
                vertices: input.Vertices.Select(v => (v.X, v.Y, v.Z)),
                triangleIndices: input.Triangles.Select(t => (t.V1, t.V2, t.V3)));
            return outputMesh;
        }
        public static Mesh Fromg4Mesh(DMesh3 input)
        {
            // g4 vertices become Point3D and triangles become IndexTriangle, and the a, b, c
            // indices are copied unchanged.
            var mesh = new Mesh(input.Vertices().Select(v => new Point3D(v.x, v.y, v.z)).ToArray(),
                                input.Triangles().Select(t => new IndexTriangle(t.a, t.b, t.c)).ToArray());
            return mesh;
        }
        /// <summary>
        /// default(CancellationToken) can never be cancelled, so this overload always runs to
        /// completion.
        /// </summary>
        public static Mesh Reconstruct(Mesh input, int density, int numBufferPartitions)
        {
            return Fromg4Mesh(SurfaceReconstruction.OpenSurface.Create(FromEyeshotMesh(input), density, numBufferPartitions, default(CancellationToken)));
        }

        public static Mesh Reconstruct(IEnumerable<(double x, double y, double z)> points, IEnumerable<(float x, float y, float z)> normals, int density, int numBufferPartitions, CancellationToken cancelationToken)
        {
            return Fromg4Mesh(OpenSurface.Create(points: points, normals: normals, density: density, numBufferPartitions: numBufferPartitions, cancelationToken));
        }

        public static Mesh Reconstruct(Mesh m, int density, int numBufferPartitions, CancellationToken cancelationToken)
        {
            return Fromg4Mesh(OpenSurface.Create(FromEyeshotMesh(m), density, numBufferPartitions, cancelationToken));
        }
        public static Mesh ReconstructClosedVolume(Mesh m, int density, int numBufferPartitions, CancellationToken cancelationToken)
        {
            return Fromg4Mesh(ClosedSurface.Create(FromEyeshotMesh(m), density, numBufferPartitions, cancelationToken));
        }


        /// <summary>
        /// An empty normals sequence is passed, so OpenSurface.Create receives only positions.
        /// </summary>
        public static Mesh ReconstructPointsNoNormalsOpen(IEnumerable<(double x, double y, double z)> points, int density, int numBufferPartitions, CancellationToken cancelationToken)
        {
            return Fromg4Mesh(OpenSurface.Create(points, Enumerable.Empty<(float x, float y, float z)>(), density: density, numBufferPartitions: numBufferPartitions, cancelationToken));
        }

    }
}
