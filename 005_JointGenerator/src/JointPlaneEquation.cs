/*
 * Converts dip and dip direction in degrees into a unit plane normal and a plane through a given
 * point.
 */
using System;
using RFC;
using devDept.Geometry;

namespace JointGenerator
{
  public class JointPlaneEquation
  {
    #region <Plane Equation>
    public static PlaneEquation GetPlaneEquation(double dip, double dipDirection, Point3D pt)
    {
      Vector3D normal = GetNormal(dip, dipDirection);
      // get plane that it lies upon
      PlaneEquation planeEquation = new PlaneEquation(pt, normal);
      return planeEquation;
    }

    public static Vector3D GetNormal(double dip, double dipDirection)
    {
      double dip_Rad = dip * Math.PI / 180;
      double dipDirection_Rad = dipDirection * Math.PI / 180;
      // Cos(π/2 − dip) equals sin(dip), so the normal is (sin dd·sin dip, cos dd·sin dip, cos
      // dip), always unit length; dip 0 gives (0,0,1), a horizontal plane.
      double nx_p = Math.Sin(dipDirection_Rad) * Math.Cos(-dip_Rad + Math.PI / 2);
      double ny_p = Math.Cos(dipDirection_Rad) * Math.Cos(-dip_Rad + Math.PI / 2);
      double nz_p = Math.Sin(-dip_Rad + Math.PI / 2);
      Vector3D normal = new Vector3D(nx_p, ny_p, nz_p);

      return normal;
    }

    #endregion
  }    
}
