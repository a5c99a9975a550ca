using System;

namespace RFC
{
    public static class BCPlaneFunctions
    {
        /// <summary>
        /// Dip (0–90) and dip direction (0–360, clockwise from north = +Y, east = +X) in degrees of the
        /// plane with the given normal {x, y, z}, of either sense and any length.
        /// </summary>
        public static void ComputeDipDipDirectionFromPlaneNormal(double[] normal, ref double dip, ref double dipDirection)
        {
            double s = normal[2] < 0 ? -1 : 1, l = Math.Sqrt(normal[0] * normal[0] + normal[1] * normal[1] + normal[2] * normal[2]);
            double x = s * normal[0] / l, y = s * normal[1] / l, z = s * normal[2] / l;
            dip = Math.Acos(Math.Min(1, z)).ToDegrees();
            dipDirection = Math.Atan2(x, y).ToDegrees();
            if (dipDirection < 0) dipDirection += 360;
        }
    }
}
