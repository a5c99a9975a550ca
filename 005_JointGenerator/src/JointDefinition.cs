/*
 * Describes one planar joint disk by its dip and dip direction in degrees, its radius and its
 * center point. The constructor used decides whether it is tagged as measured, synthetic or added
 * surface. Each non-default constructor gives it a fresh GUID as JointID, and ComputePlaneEquation
 * turns the stored angles and center into a plane through JointPlaneEquation.
 */
using System;
using System.Collections.Concurrent;
using BlockEngineGeometry;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using RFC;


namespace JointGenerator
{ 
  public class JointDefinition
  {
    public enum eJointType
    {
      [DescriptionWithFileLabel("Joint Type Measured", "JointTypeMeasured")]
      JointTypeMeasured,
      [DescriptionWithFileLabel("Joint Type Synthetic", "JointTypeSynthetic")]
      JointTypeSynthetic,
      [DescriptionWithFileLabel("Added Joint Surface", "JointTypeAddedJointSurface")]
      JointTypeAddedJointSurface
    }

    public string ModelerID;
    public string JointID;
    public eJointType JointType;
    public double Dip;
    public double DipDirection;
    public double Radius;
    public Point3D CenterPt;

    public JointDefinition()
    { }

    public JointDefinition(String modelerId, double dip, double dipDirection, double radius, Point3D centerPt)
    {
      ModelerID = modelerId;
      JointID = Guid.NewGuid().ToString();
      JointType = eJointType.JointTypeMeasured;
      Dip = dip;
      DipDirection = dipDirection;
      Radius = radius;
      CenterPt = centerPt;
    }

    //synthetic
    public JointDefinition(double dip, double dipDirection, double radius, Point3D centerPt)
    {
      ModelerID = null;
      JointID = Guid.NewGuid().ToString();
      JointType = eJointType.JointTypeSynthetic;
      Dip = dip;
      DipDirection = dipDirection;
      Radius = radius;
      CenterPt = centerPt;
    }

    /// <summary>
    /// ModelerID is left null and Radius is 0; Dip and DipDirection are derived from the normal
    /// instead of being passed in.
    /// </summary>
    public JointDefinition(Vector3D normal, Point3D centerPt)
    {
      //for added joint surface      
      JointID = Guid.NewGuid().ToString();
      JointType = eJointType.JointTypeAddedJointSurface;
      Radius = 0;
      CenterPt = centerPt;
      //normal point into the direction of normal, compute dip/ dipDir
      this.ComputeDipDipDirection(normal);
    }

    public PlaneEquation ComputePlaneEquation()
    {
      return JointPlaneEquation.GetPlaneEquation(Dip, DipDirection, CenterPt);
    }

    private void ComputeDipDipDirection(Vector3D normal)
    {
      // Dividing by Length lets a non-unit normal work; a normal along +Z gives the negated
      // Asin(1), so upward normals produce negative dips.
      Dip = -Math.Asin(normal.Z / normal.Length).ToDegrees();
      // Adding 180 makes the horizontal direction face away from the normal's X/Y component rather
      // than toward it.
      DipDirection = Math.Atan2(normal.X, normal.Y).ToDegrees() + 180;
    }
}
}
