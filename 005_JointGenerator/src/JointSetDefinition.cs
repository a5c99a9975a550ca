/*
 * Holds the statistical inputs for one synthetic joint set: distributions for dip, dip direction,
 * radius and spacing, plus a spacing type, a location polygon and Fisher options. JointMesher
 * hands it to SyntheticJointStatisticalSampler to draw joint definitions. JointInfoHelper keys its
 * results by SetID, so sets that share a SetID overwrite one another.
 */
using System.Collections.Generic;
using RFC;


using devDept.Geometry;
namespace JointGenerator
{
  /// <summary>
  /// Synthetic Joint Set Definition class.
  /// </summary>
  public class JointSetDefinition
  {
    #region <members>
    public string SetID;
    public StatsDistribution Dip;
    public StatsDistribution DipDirection;
    public StatsDistribution Radius;
    public StatsDistribution Spacing;
    public eSpacingType SpacingType;
    public List<Point3D> LocationPoly;
    public bool UseFisherDist;
    public bool UseFisherK;
    public double FisherVal;

    #endregion

    public JointSetDefinition(string setID, StatsDistribution dipStats, StatsDistribution dipDirStats, StatsDistribution radiusStats, StatsDistribution spacingStats, eSpacingType spacingType, List<Point3D> locationPoly, bool useFisherDist, bool useFisherK, double fisherVal)
    {
      SetID = setID;
      Dip = dipStats;
      DipDirection = dipDirStats;
      Radius = radiusStats;
      Spacing = spacingStats;
      SpacingType = spacingType;
      LocationPoly = locationPoly;
      UseFisherDist = useFisherDist;
      UseFisherK = useFisherK;
      this.FisherVal = fisherVal;
    }
  }
}
