using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using KinematicEngine.ExternalForces.Supports;

namespace KinematicEngine
{
    /// <summary>
    /// Limit equilibrium along the sliding direction s. The normal reactions of the sliding joints balance the
    /// applied force (active plus passive) across s: N = −F·n on one plane, the 2×2 system of both normals on two.
    /// FS = resisting / driving, resisting = Σ (τ(σ) + τ_waviness)·A over the sliding joints − passive·s,
    /// driving = active·s, with σ = N / A and no strength on a joint that is not pressed.
    /// </summary>
    public static class FactorOfSafetyCompute
    {
        /// <summary>The value kept for a block that the forces do not drive.</summary>
        public const double STABLE_FACTOR_OF_SAFETY = 100;

        public static double ComputeFactorOfSafety<TFace, TProp, TStrength>(out double resistingForce, out double drivingForce,
            IEnumerable<IJointForShearComp<TFace, TProp, TStrength>> joints, SlidingInfo slidingInfo,
            Vector3D activeForce, Vector3D passiveForce, IDesignStandards designStandards, bool includeBolts = true)
        {
            // Passive bolts are part of the passive force, so leaving the bolts out leaves that force out.
            var passive = includeBolts ? passiveForce : new Vector3D(0, 0, 0);
            return Compute(out resistingForce, out drivingForce, joints, slidingInfo, activeForce, passive, designStandards, true);
        }

        /// <summary>
        /// The uniform pressure p on the free faces (and on the exposed parts of the joints) that brings FS to
        /// designFS, found by bisection on 0 .. kh; false when even kh does not reach it.
        /// </summary>
        public static bool ComputeRequiredSupportPressure<TFace, TProp, TStrength>(out double p, double designFS, IEnumerable<Mesh> freeFaceMeshes, double kh,
            IEnumerable<IJointForSuppPressComp<TFace, TProp, TStrength>> joints, SlidingInfo slidingInfo,
            Vector3D activeForce, Vector3D passiveForce, IDesignStandards designStandards)
        {
            var js = joints.ToList();
            var unitForce = SupportPressureCompute.ComputeSupportPressureForceVector(1.0, freeFaceMeshes ?? new Mesh[0]);
            foreach (var j in js)
                unitForce += j.ComputeSupportPressureForceVector(1.0);

            double Excess(double pressure) =>
                Compute(out _, out _, js, slidingInfo, activeForce, passiveForce + pressure * unitForce, designStandards, false) - designFS;

            p = 0;
            if (Excess(0) >= 0)
                return true;
            if (kh <= 0 || Excess(kh) < 0)
                return false;
            double lo = 0, hi = kh;
            for (int i = 0; i < 100 && hi - lo > 1e-10 * kh; i++)
            {
                double mid = 0.5 * (lo + hi);
                if (Excess(mid) < 0) lo = mid; else hi = mid;
            }
            p = hi;
            return true;
        }

        private static double Compute<TFace, TProp, TStrength>(out double resisting, out double driving,
            IEnumerable<IJointForShearComp<TFace, TProp, TStrength>> joints, SlidingInfo slidingInfo,
            Vector3D active, Vector3D passive, IDesignStandards designStandards, bool record)
        {
            var s = slidingInfo.sliding_direction;
            var ids = slidingInfo.GetAllSlidingJoints().ToList();
            var sliding = ids.Select(id => joints.First(j => j.JointID == id)).ToList();
            var total = active + passive;
            var normals = new double[sliding.Count];
            if (sliding.Count == 1)
                normals[0] = -Vector3D.Dot(total, BlockTheoryRemovability.Unit(sliding[0].InwardNormal));
            else if (sliding.Count == 2)
                SlidingDirectionCompute.TwoPlaneReactions(total, BlockTheoryRemovability.Unit(sliding[0].InwardNormal),
                    BlockTheoryRemovability.Unit(sliding[1].InwardNormal), out normals[0], out normals[1]);

            driving = Vector3D.Dot(active, s);
            resisting = -Vector3D.Dot(passive, s);
            for (int i = 0; i < sliding.Count; i++)
            {
                double area = sliding[i].Area;
                double sigma = area > 0 ? normals[i] / area : 0;
                double tau = 0, tauW = 0;
                if (normals[i] > 0)
                {
                    tau = sliding[i].ComputeShearStrength(sigma, designStandards);
                    tauW = sliding[i].ComputeWavinessStrength(sigma, designStandards);
                }
                resisting += (tau + tauW) * area;
                if (record)
                    sliding[i].RecordShearStrengthResults(normals[i], tau, tauW);
            }

            if (driving <= 1e-12 * Math.Max(1, total.Length))
                return STABLE_FACTOR_OF_SAFETY;
            return Math.Max(0, resisting / driving);
        }
    }
}
