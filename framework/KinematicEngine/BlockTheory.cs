using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace KinematicEngine
{
    /// <summary>Block theory (Goodman and Shi): removability from the inward normals of a block's joint faces.</summary>
    public static class BlockTheoryRemovability
    {
        private const double TOL = 1e-9;

        /// <summary>
        /// True when the joint pyramid, the directions d with d·n ≥ 0 for every inward normal n, holds a
        /// direction other than zero. Such a cone, if not trivial, contains one of the normals, a line
        /// where two of the face planes meet, or (when all normals are parallel) a direction across them.
        /// </summary>
        public static bool IsBlockRemovable(List<Vector3D> inwardNormals)
        {
            var normals = inwardNormals.Select(Unit).Where(n => n != null).ToList();
            if (normals.Count == 0)
                return true;

            var candidates = new List<Vector3D>(normals);
            for (int i = 0; i < normals.Count; i++)
                for (int j = i + 1; j < normals.Count; j++)
                {
                    var m = Unit(Vector3D.Cross(normals[i], normals[j]));
                    if (m != null)
                        candidates.AddRange(new[] { m, -m });
                }
            var across = Unit(Vector3D.Cross(normals[0], new Vector3D(normals[0].Y, normals[0].Z, -normals[0].X)))
                ?? Unit(Vector3D.Cross(normals[0], Vector3D.AxisX));
            candidates.AddRange(new[] { across, -across });

            return candidates.Any(d => normals.All(n => Vector3D.Dot(d, n) >= -TOL));
        }

        internal static Vector3D Unit(Vector3D v)
        {
            double l = v.Length;
            return l < TOL ? null : v / l;
        }
    }

    /// <summary>The sliding mode found for a block: its direction and the joints it slides on (none when it falls).</summary>
    public class SlidingInfo
    {
        private readonly string[] _slidingJoints;

        public SlidingInfo(Vector3D slidingDirection, IEnumerable<string> slidingJointIDs)
        {
            sliding_direction = slidingDirection;
            _slidingJoints = slidingJointIDs?.ToArray();
        }

        /// <summary>Unit direction of movement; zero when no mode exists.</summary>
        public Vector3D sliding_direction { get; }

        public bool IsValid() => _slidingJoints != null;

        public IEnumerable<string> GetAllSlidingJoints() => _slidingJoints ?? new string[0];
    }

    /// <summary>
    /// Mode analysis under the resultant active force r (Goodman and Shi): the block falls when r pulls it off
    /// every face, slides on one face when that face is pressed and the projected direction leaves every other
    /// face, or slides along the line of two faces when both are pressed and that line leaves the rest.
    /// </summary>
    public static class SlidingDirectionCompute
    {
        private const double TOL = 1e-9;

        public static SlidingInfo ComputeSlidingDirection<TJoint>(Vector3D activeForce, IEnumerable<TJoint> joints) where TJoint : IJointNormal
        {
            var js = joints.ToList();
            var n = js.Select(j => BlockTheoryRemovability.Unit(j.InwardNormal) ?? new Vector3D(0, 0, 0)).ToList();
            double mag = activeForce.Length;
            var none = new SlidingInfo(new Vector3D(0, 0, 0), null);
            if (mag < TOL)
                return none;
            var r = activeForce / mag;

            bool Leaves(Vector3D s, params int[] except) =>
                Enumerable.Range(0, n.Count).All(k => except.Contains(k) || Vector3D.Dot(s, n[k]) >= -TOL);

            if (Leaves(r))
                return new SlidingInfo(r, new string[0]);

            for (int i = 0; i < n.Count; i++)
            {
                double rn = Vector3D.Dot(r, n[i]);
                var s = BlockTheoryRemovability.Unit(r - rn * n[i]);
                if (rn < -TOL && s != null && Leaves(s, i))
                    return new SlidingInfo(s, new[] { js[i].JointID });
            }

            for (int i = 0; i < n.Count; i++)
                for (int j = i + 1; j < n.Count; j++)
                {
                    var s = BlockTheoryRemovability.Unit(Vector3D.Cross(n[i], n[j]));
                    if (s == null)
                        continue;
                    if (Vector3D.Dot(s, r) < 0)
                        s = -s;
                    if (Vector3D.Dot(s, r) <= TOL || !Leaves(s, i, j))
                        continue;
                    TwoPlaneReactions(r, n[i], n[j], out double ni, out double nj);
                    if (ni > TOL && nj > TOL)
                        return new SlidingInfo(s, new[] { js[i].JointID, js[j].JointID });
                }

            return none;
        }

        /// <summary>Normal reactions Ni, Nj (compression positive) on two faces that hold a force f: Ni·ni + Nj·nj = −f across the line of the faces.</summary>
        internal static void TwoPlaneReactions(Vector3D f, Vector3D ni, Vector3D nj, out double Ni, out double Nj)
        {
            double c = Vector3D.Dot(ni, nj), fi = Vector3D.Dot(f, ni), fj = Vector3D.Dot(f, nj), det = 1 - c * c;
            Ni = (-fi + c * fj) / det;
            Nj = (-fj + c * fi) / det;
        }
    }
}
