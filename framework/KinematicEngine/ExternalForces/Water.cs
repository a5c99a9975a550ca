/*
 * Computes water forces on block meshes from three sources: a groundwater surface, a grid of pore
 * values, and pore pressure ratios of geology volumes. Each compute class defines one pressure
 * function of a point. It evaluates that function at the mesh vertices to fill a
 * MeshWaterPressureContourData, and integrates the same function over subdivided triangle pieces
 * through SurfaceIntegration, giving −∫ p·n dA for meshes wound outward. FaceWaterPressureContour
 * groups such per-mesh results by mesh ID. WaterPressureGridCompute needs Initialize2D or
 * Initialize3D before ComputeWaterForceVector, because the interpolation, coordinate mapping and
 * data are set only there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using KinematicEngine.Data;
using KinematicEngine.RTree;

namespace KinematicEngine.ExternalForces
{
    /// <summary>Water pressure at each vertex of a mesh.</summary>
    public class MeshWaterPressureContourData
    {
        /// <summary>
        /// Repeats the single pressure once per vertex, so the array length matches mesh.Vertices.
        /// </summary>
        public MeshWaterPressureContourData(Mesh mesh, double pressure)
            : this(mesh, Enumerable.Repeat(pressure, mesh.Vertices.Length).ToArray())
        {
        }

        public MeshWaterPressureContourData(Mesh mesh, double[] vertexPressures)
        {
            Mesh = mesh;
            // The array is kept by reference, so later writes to it show through VertexPressures.
            VertexPressures = vertexPressures;
        }

        public Mesh Mesh { get; }
        public double[] VertexPressures { get; }
    }

    /// <summary>The water pressure data of the meshes of one block face, by mesh ID.</summary>
    public class FaceWaterPressureContour
    {
        public FaceWaterPressureContour(string faceID)
        {
            FaceID = faceID;
        }

        public string FaceID { get; }
        public Dictionary<string, MeshWaterPressureContourData> MeshID2Data { get; } = new Dictionary<string, MeshWaterPressureContourData>();

        /// <summary>
        /// Assigning through the indexer makes a repeated meshID replace the earlier data, where
        /// Add would throw.
        /// </summary>
        public void AddMeshWaterPressureData(string meshID, MeshWaterPressureContourData data) => MeshID2Data[meshID] = data;
    }

    /// <summary>
    /// Pore pressure under a groundwater surface: u = Hu·γw·h, h the height of the surface above the point
    /// (at most maxHead); none above the surface or outside its footprint.
    /// </summary>
    public class WaterSurfaceCompute : RTreeSurface3D
    {
        private readonly double _unitWeight;

        public WaterSurfaceCompute(IList<IndexTriangle> triangles, IList<Point3D> vertices, double unitWeight, bool isWaterTable)
        {
            BuildRTree(triangles, vertices);
            _unitWeight = unitWeight;
            IsWaterTable = isWaterTable;
        }

        public bool IsWaterTable { get; }

        public Vector3D ComputeWaterForceVector(Mesh mesh, double hu, out MeshWaterPressureContourData data, double maxHead = double.MaxValue)
        {
            double Pressure(Point3D p)
            {
                // The ray runs along +Z, not along GravityDirection, so hits[0].t is taken as the
                // height of the surface above p. Example: 3 below the surface, hu = 1, γw = 9.81
                // gives 29.43; with maxHead = 2 it gives 19.62.
                var hits = RayHits(p, new Vector3D(0, 0, 1));
                return hits.Count == 0 ? 0 : hu * _unitWeight * Math.Min(maxHead, hits[0].t);
            }
            // Vertex values feed only the contour. The force is summed at the piece centroids, so
            // it does not come from these values.
            data = new MeshWaterPressureContourData(mesh, mesh.Vertices.Select(Pressure).ToArray());
            return SurfaceIntegration.PressureForce(mesh, Pressure);
        }
    }

    /// <summary>Pore pressure interpolated from a grid of values in a plane (2D) or in space (3D).</summary>
    public class WaterPressureGridCompute
    {
        private readonly ePorePressureType _type;
        private readonly double _unitWeight;
        private eInterpolationType _interpolation;
        /// <summary>
        /// Maps a point to grid coordinates: two of X, Y, Z in 2D, all three in 3D, so the length
        /// matches each entry of _locations.
        /// </summary>
        private Func<Point3D, double[]> _coordinates;
        private List<double[]> _locations;
        private List<double> _values;

        public WaterPressureGridCompute(ePorePressureType porePressureType, double waterUnitWeight)
        {
            _type = porePressureType;
            _unitWeight = waterUnitWeight;
        }

        public void Initialize2D(eInterpolationType interpolationType, ePlane2DType plane2DType, List<double> xs, List<double> ys, List<double> values)
        {
            _interpolation = interpolationType;
            // Any plane type other than XY or XZ falls through to YZ. The cast gives the
            // conditional expression its delegate type.
            _coordinates = plane2DType == ePlane2DType.XY ? p => new[] { p.X, p.Y }
                : plane2DType == ePlane2DType.XZ ? (Func<Point3D, double[]>)(p => new[] { p.X, p.Z }) : p => new[] { p.Y, p.Z };
            // ys and values are paired with xs by index, so each must have at least xs.Count
            // entries.
            _locations = xs.Select((x, i) => new[] { x, ys[i] }).ToList();
            _values = values;
        }

        public void Initialize3D(eInterpolationType interpolationType, List<double> xs, List<double> ys, List<double> zs, List<double> values)
        {
            _interpolation = interpolationType;
            _coordinates = p => new[] { p.X, p.Y, p.Z };
            _locations = xs.Select((x, i) => new[] { x, ys[i], zs[i] }).ToList();
            _values = values;
        }

        public Vector3D ComputeWaterForceVector(Mesh mesh, out MeshWaterPressureContourData data)
        {
            data = new MeshWaterPressureContourData(mesh, mesh.Vertices.Select(PorePressure).ToArray());
            return SurfaceIntegration.PressureForce(mesh, PorePressure);
        }

        /// <summary>The grid value at the point made a pressure, never below zero.</summary>
        private double PorePressure(Point3D p)
        {
            double v = Interpolate(_coordinates(p));
            // PressureHead is scaled by γw. Any other type is treated as a total head, from which
            // elevation is removed. Example: head 12 at Z = 10, γw = 9.81 gives 19.62. Negative
            // results, above the water, are clamped to zero.
            double u = _type == ePorePressureType.Pressure ? v
                : _type == ePorePressureType.PressureHead ? _unitWeight * v
                : _unitWeight * (v - p.Z);
            return Math.Max(0, u);
        }

        /// <summary>Inverse distance (squared) weighting, or the nearest value.</summary>
        private double Interpolate(double[] q)
        {
            // An empty grid interpolates to 0, but the total-head branch still subtracts Z.
            if (_locations.Count == 0)
                return 0;
            double Dist2(double[] l) => l.Select((x, k) => (x - q[k]) * (x - q[k])).Sum();
            if (_interpolation == eInterpolationType.NearestNeighbour)
                return _values[Enumerable.Range(0, _locations.Count).OrderBy(i => Dist2(_locations[i])).First()];
            double sw = 0, sv = 0;
            for (int i = 0; i < _locations.Count; i++)
            {
                double d2 = Dist2(_locations[i]);
                // A location closer than 1e-12 returns its own value, avoiding a huge or infinite
                // weight.
                if (d2 < 1e-24)
                    return _values[i];
                sw += 1 / d2;
                sv += _values[i] / d2;
            }
            // Example: value 10 at distance 1 and 20 at distance 2 give weights 1 and 0.25, so (10
            // + 5) / 1.25 = 12.
            return sv / sw;
        }
    }

    /// <summary>∫ d·n dA over a mesh for each material above it, d the depth of that material above each point.</summary>
    public class DepthSumVectorByMaterial : Dictionary<string, Vector3D>
    {
    }

    /// <summary>
    /// Pore pressure from a pore pressure ratio: u = Ru·σv, σv = Σ γ·d over the materials above the point (the
    /// geology volumes a vertical line crosses) and Ru that of the material the point lies in.
    /// </summary>
    public class WaterRUCompute
    {
        private readonly List<RTreeSurface3D> _volumes;
        private readonly List<string> _materialIds;

        public WaterRUCompute(List<Mesh> meshes, List<string> materialIds)
        {
            _volumes = meshes.Select(m =>
            {
                var s = new RTreeSurface3D();
                s.BuildRTree(m.Triangles, m.Vertices);
                return s;
            }).ToList();
            _materialIds = materialIds;
        }

        public Vector3D ComputeWaterForceVector<T>(Mesh mesh, Dictionary<string, T> materialPropertyID2Materials,
            out MeshWaterPressureContourData meshWaterPressureContourData, out DepthSumVectorByMaterial depthSumVectorsByMaterial)
            where T : RuMaterialProperty
        {
            var depthSums = new DepthSumVectorByMaterial();
            double Pressure(Point3D p, Vector3D areaVector)
            {
                double ru = 0, sigmaV = 0;
                for (int v = 0; v < _volumes.Count; v++)
                {
                    // The vertical ray is unbounded, so the returned length is this volume's
                    // extent above p along +Z, and inside tells whether p lies in the volume.
                    double depth = _volumes[v].LengthInside(p, new Vector3D(0, 0, 1), double.MaxValue, out bool inside);
                    materialPropertyID2Materials.TryGetValue(_materialIds[v], out T material);
                    // When p lies in several volumes, the last one in list order sets Ru. A
                    // material ID missing from the dictionary adds neither Ru nor weight.
                    if (inside && material != null)
                        ru = material.RuValue;
                    sigmaV += (material?.UnitWeight ?? 0) * depth;
                    // areaVector is null for the vertex evaluations, so depth sums collect only
                    // from the integration pieces.
                    if (areaVector != null && depth > 0)
                        depthSums[_materialIds[v]] = (depthSums.TryGetValue(_materialIds[v], out var sum) ? sum : new Vector3D(0, 0, 0)) + depth * areaVector;
                }
                // Example: γ = 25 over depth 4 gives σv = 100; with Ru = 0.3 the pressure is 30.
                return ru * sigmaV;
            }
            meshWaterPressureContourData = new MeshWaterPressureContourData(mesh, mesh.Vertices.Select(p => Pressure(p, null)).ToArray());
            // Matches PressureForce, but passes each piece's area vector so that depthSums fills
            // during this call. That is why it is returned only afterwards.
            var force = SurfaceIntegration.Sum(mesh, (c, a) => -Pressure(c, a) * a);
            depthSumVectorsByMaterial = depthSums;
            return force;
        }
    }
}
