using System.Collections.Generic;
using devDept.Geometry;
using KinematicEngine.ExternalForces.Supports;

namespace KinematicEngine.Data
{
    /// <summary>A bolt from its collar (Start, on the free face) to its far end (End, in the rock).</summary>
    public interface IIntersectableBolt
    {
        string BoltPropertyID { get; }
        Point3D Start { get; }
        Point3D End { get; }
    }

    public class IntersectableBolt : IIntersectableBolt
    {
        public IntersectableBolt(string boltPropertyID, Point3D start, Point3D end)
        {
            BoltPropertyID = boltPropertyID;
            Start = start;
            End = end;
        }

        public string BoltPropertyID { get; }
        public Point3D Start { get; }
        public Point3D End { get; }
    }

    public interface IBoltProperty
    {
        string PropertyID { get; }
        eForceApplication ForceApplication { get; }
    }

    public abstract class BoltProperty : IBoltProperty
    {
        protected BoltProperty(string propertyID, eForceApplication forceApplication)
        {
            PropertyID = propertyID;
            ForceApplication = forceApplication;
        }

        public string PropertyID { get; }
        public eForceApplication ForceApplication { get; }
    }

    /// <summary>Mechanically anchored: holds with the least of its tensile, plate and anchor capacities once anchored beyond the block.</summary>
    public class EndAnchoredBoltProperty : BoltProperty
    {
        public EndAnchoredBoltProperty(string propertyID, eForceApplication forceApplication, double tensileCapacity, double plateCapacity, double anchorCapacity)
            : base(propertyID, forceApplication)
        {
            TensileCapacity = tensileCapacity;
            PlateCapacity = plateCapacity;
            AnchorCapacity = anchorCapacity;
        }

        public double TensileCapacity { get; }
        public double PlateCapacity { get; }
        public double AnchorCapacity { get; }
    }

    /// <summary>Friction bolt (split set): a bond (force per length) along its whole length and a plate at the collar.</summary>
    public class FrictionBoltProperty : BoltProperty
    {
        public FrictionBoltProperty(string propertyID, eForceApplication forceApplication, double tensileCapacity, double plateCapacity, double bondStrength)
            : base(propertyID, forceApplication)
        {
            TensileCapacity = tensileCapacity;
            PlateCapacity = plateCapacity;
            BondStrength = bondStrength;
        }

        public double TensileCapacity { get; }
        public double PlateCapacity { get; }
        public double BondStrength { get; }
    }

    /// <summary>Grouted dowel: a bond (force per length) along its whole length, no plate.</summary>
    public class GroutedBoltProperty : BoltProperty
    {
        public GroutedBoltProperty(string propertyID, eForceApplication forceApplication, double tensileCapacity, double bondStrength)
            : base(propertyID, forceApplication)
        {
            TensileCapacity = tensileCapacity;
            BondStrength = bondStrength;
        }

        public double TensileCapacity { get; }
        public double BondStrength { get; }
    }

    /// <summary>A bolt that holds with a given force once it crosses into the rock beyond the block.</summary>
    public class SimpleForceBoltProperty : BoltProperty
    {
        public SimpleForceBoltProperty(string propertyID, eForceApplication forceApplication, double force)
            : base(propertyID, forceApplication)
        {
            Force = force;
        }

        public double Force { get; }
    }

    /// <summary>A bolt whose capacity is given against the distance from the collar at which it leaves the block.</summary>
    public class UserDefinedBoltProperty : BoltProperty
    {
        public UserDefinedBoltProperty(string propertyID, eForceApplication forceApplication, IList<double> distances, IList<double> forces)
            : base(propertyID, forceApplication)
        {
            Distances = distances;
            Forces = forces;
        }

        public IList<double> Distances { get; }
        public IList<double> Forces { get; }
    }
}
