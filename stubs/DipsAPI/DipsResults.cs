// Stand-in for DipsAPI's results of the Dips program (another program, not served): the data of a
// .dipsresults file as read by the data-sharing loader; it holds values only. Angles in radians,
// lengths in the file's unit system; a value a pole lacks is null.
using System.Collections.Generic;

namespace DipsAPI
{
    public class DipsResults
    {
        public bool IsMetric { get; set; }

        public List<DipsSet> Sets { get; set; } = new List<DipsSet>();

        public List<DipsUserPlane> UserPlanes { get; set; } = new List<DipsUserPlane>();

        public List<DipsPole> Poles { get; set; } = new List<DipsPole>();
    }

    public class DipDipDirection
    {
        public double Dip { get; set; }

        public double DipDirection { get; set; }
    }

    public class DipsSet
    {
        public string Name { get; set; }

        public DipDipDirection MeanPlane { get; set; }

        public DipDipDirection MeanPlaneWeighted { get; set; }

        public double? FisherK { get; set; }

        public double? FisherKWeighted { get; set; }
    }

    public class DipsUserPlane
    {
        public string Name { get; set; }

        public DipDipDirection Plane { get; set; }
    }

    public class DipsPole
    {
        public DipDipDirection Plane { get; set; }

        public double? X { get; set; }

        public double? Y { get; set; }

        public double? Z { get; set; }

        public double? Persistence { get; set; }

        public double? Distance { get; set; }

        public string Traverse { get; set; }

        public string Set { get; set; }
    }
}
