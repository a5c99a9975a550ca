using System;
using System.Collections.Generic;
using System.Linq;
using CSharpFunctionalExtensions;
using devDept.Geometry;
using KinematicEngine.Data;
using KinematicEngine.ExternalForces.Supports;

namespace KinematicEngine.ExternalForces
{
    /// <summary>The bolt force on one block.</summary>
    public class BlockBoltResults
    {
        public BlockBoltResults(string blockID, Vector3D totalBoltForce)
        {
            this.blockID = blockID;
            this.totalBoltForce = totalBoltForce;
        }

        public string blockID { get; }
        public Vector3D totalBoltForce { get; }
    }

    public static class BlockForceComputeHelper
    {
        /// <summary>A length tolerance of a fraction of the bolt's length, kept within min .. max.</summary>
        public class FractionalBoltLengthIntersectionTolerance
        {
            private readonly double _fraction, _min, _max;

            public FractionalBoltLengthIntersectionTolerance(double fraction, double min, double max)
            {
                _fraction = fraction;
                _min = min;
                _max = max;
            }

            public double For(double boltLength) => Math.Max(_min, Math.Min(_max, _fraction * boltLength));
        }

        /// <summary>k·W along the load's direction.</summary>
        public static Vector3D ComputeSeismicForceVector(double weight, ISeismicLoadDirectionKnown seismicLoad, IDesignStandards designStandards)
        {
            var d = (Vector3D)seismicLoad.Direction.Clone();
            d.Normalize();
            return seismicLoad.Coefficient * weight * d;
        }

        /// <summary>k·W along the block's sliding direction.</summary>
        public static Vector3D ComputeSeismicForceVectorAlongSlidingDirection(double weight, SlidingInfo slidingInfo, ISeismicLoadDirectionUnknown seismicLoad, IDesignStandards designStandards) =>
            seismicLoad.Coefficient * weight * slidingInfo.sliding_direction;

        public static IEnumerable<BoltCompute> GetActiveBoltComputes(IEnumerable<BoltCompute> boltComputes) =>
            boltComputes.Where(b => b?.ForceApplication == eForceApplication.Active);

        public static IEnumerable<BoltCompute> GetPassiveBoltComputes(IEnumerable<BoltCompute> boltComputes) =>
            boltComputes.Where(b => b?.ForceApplication == eForceApplication.Passive);

        /// <summary>
        /// The force of the bolts that hold the block: a bolt holds when its collar part lies in the block and it
        /// leaves the block through a face other than the excluded (free) ones before its end; it pulls along its
        /// axis, towards its end, with its capacity at that crossing. None when no bolt holds the block.
        /// </summary>
        public static Maybe<BlockBoltResults> ComputeBlockBoltInteraction(string blockID, SlidingInfo slidingInfo, BlockSurface3D blockSurface,
            IDesignStandards designStandards, HashSet<string> excludeFreeFaceIDs, FractionalBoltLengthIntersectionTolerance tolerance,
            IEnumerable<BoltCompute> boltComputes)
        {
            var total = new Vector3D(0, 0, 0);
            bool any = false;
            foreach (var bolt in boltComputes)
            {
                double length = bolt.Bolt.Start.DistanceTo(bolt.Bolt.End);
                if (length == 0)
                    continue;
                double tol = tolerance.For(length);
                var d = (bolt.Bolt.End - bolt.Bolt.Start) / length;

                // Crossings of the block's surface along the bolt's line, those closer than tol taken as one.
                var crossings = new List<(double t, bool throughJoint)>();
                foreach (var (t, tri) in blockSurface.RayHits(bolt.Bolt.Start, d))
                {
                    bool joint = excludeFreeFaceIDs == null || !excludeFreeFaceIDs.Contains(blockSurface.FaceIdOf(tri));
                    if (crossings.Count > 0 && t - crossings[crossings.Count - 1].t <= tol)
                        crossings[crossings.Count - 1] = (crossings[crossings.Count - 1].t, crossings[crossings.Count - 1].throughJoint || joint);
                    else
                        crossings.Add((t, joint));
                }

                int exit = crossings.FindIndex(c => c.t > tol && c.throughJoint);
                if (exit < 0 || crossings[exit].t >= length - tol)
                    continue;
                double lengthInBlock = crossings[exit].t;
                if (crossings.Count(c => c.t > lengthInBlock / 2) % 2 == 0)
                    continue;

                double capacity = bolt.ComputeCapacity(bolt.Bolt.Start + lengthInBlock * d, lengthInBlock);
                total += capacity * d;
                any = true;
            }
            return any ? Maybe<BlockBoltResults>.From(new BlockBoltResults(blockID, total)) : Maybe<BlockBoltResults>.None;
        }
    }
}
