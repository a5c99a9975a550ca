using DipsAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using RFC;

namespace JointBlock_UI.ViewModel
{
    #region OutputData Classes
    /// <summary>
    /// Data structure to hold information about a given set for display in a user control.
    /// </summary>
    public class Dips9ResultsSetData
    {
        /// <summary>
        /// The name of the set.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// An ID given to the set for indexing into a UI list.
        /// </summary>
        public int SetID { get; set; }
        /// <summary>
        /// The mean plane value for the set
        /// </summary>
        public DipDipDirection MeanPlaneUnweighted { get; set; }

        /// <summary>
        /// The Fisher K value for the set
        /// </summary>
        public double FisherKUnweighted { get; set; }

        /// <summary>
        /// The mean plane calculated with the weighted orientation scheme. This may be desirable, especially in the
        /// presence of templates.
        /// </summary>
        public DipDipDirection MeanPlaneWeighted { get; set; }

        /// <summary>
        /// The weighted Fisher K value. This is based on the weighted mean plane value.
        /// </summary>
        public double FisherKWeighted { get; set; }
    }

    /// <summary>
    /// Data structure to hold information about a given user plane for display in a user control.
    /// </summary>
    public class Dips9ResultsUserPlaneData
    {
        /// <summary>
        /// The name of the user plane.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The dip of the user plane (if available)
        /// </summary>
        public double Dip { get; set; }
        /// <summary>
        /// The dip direction of the user plane (if available)
        /// </summary>
        public double DipDirection { get; set; }
    }
    #endregion

    /// <summary>
    /// Turns DIPS results into set, plane and pole-column data in degrees and project length units.
    /// </summary>
    public class Dips9ResultsHelper
    {
        #region Private Fields
        private DipsResults results;
        /// <summary>
        /// Angles in the results are in radians; for example 0.5 rad times this factor gives about
        /// 28.65 degrees.
        /// </summary>
        private const double radiansToDegrees = 180 / Math.PI;
        private double lengthConversionFactor;
        #endregion        

        #region Constructor and Public Methods
        public Dips9ResultsHelper(DipsResults dipsResults, Units projectUnits)
        {
            if (dipsResults == null) { throw new ArgumentNullException("dipsResults"); }
            results = dipsResults;

            if (projectUnits == null) { throw new ArgumentNullException("projectUnits"); }

            //Determine the conversion factor from the DYPSIS report to the project unit system.
            var dipsUnitSystem = new Units();
            dipsUnitSystem.Unit_System = dipsResults.IsMetric ? Units.UnitSystem.MN : Units.UnitSystem.Kips;
            // The factor for converting one length unit of the results into project units; every
            // length goes through ConvertLength.
            lengthConversionFactor = Units.SpecialConversions(1, dipsUnitSystem, projectUnits, Unit.UnitType.LENGTH, 3);
        }

        /// <summary>
        /// Converts a length (distance/XYZ coordinates) from the DYPSIS unit system to the project unit system.
        /// </summary>
        /// <param name="value">The DYPSIS length value to convert.</param>
        /// <returns>The converted value.</returns>
        private double ConvertLength(double value)
        {
            //Any of these values may be double.MaximumValue. These will be interpreted as N/A,
            //and no conversion should be attempted (or it will result in overflow).
            if (value == double.MaxValue || value == double.MinValue) { return value; }

            // For example 10 feet read from an imperial file, in a metric project, gives about
            // 3.048.
            return value * lengthConversionFactor;
        }

        /// <summary>
        /// Gets the Orientations/Sets measurements from a DYPSIS 9 report file.
        /// </summary>
        /// <returns>A list of results, or null in the case of invalid data.</returns>
        public List<Dips9ResultsSetData> GetSets()
        {
            // Null, not an empty list, means there are no sets; callers must check for it.
            if (results.Sets == null || results.Sets.Count == 0) { return null; }

            List<Dips9ResultsSetData> orientations = new List<Dips9ResultsSetData>();

            foreach (var set in results.Sets)
            {
                DipDipDirection meanPlaneUnweighted = null;

                if (set.MeanPlane != null) //Not guaranteed that this exists
                {
                    meanPlaneUnweighted = new DipDipDirection()
                    {
                        Dip = set.MeanPlane.Dip * Dips9ResultsHelper.radiansToDegrees,
                        DipDirection = set.MeanPlane.DipDirection * Dips9ResultsHelper.radiansToDegrees
                    };
                }

                DipDipDirection meanPlaneWeighted = null;

                if (set.MeanPlaneWeighted != null) //Not guaranteed that this exists
                {
                    meanPlaneWeighted = new DipDipDirection()
                    {
                        Dip = set.MeanPlaneWeighted.Dip * Dips9ResultsHelper.radiansToDegrees,
                        DipDirection = set.MeanPlaneWeighted.DipDirection * Dips9ResultsHelper.radiansToDegrees
                    };
                }

                Dips9ResultsSetData ornt = new Dips9ResultsSetData()
                {
                    Name = set.Name,
                    SetID = orientations.Count + 1,
                    MeanPlaneUnweighted = meanPlaneUnweighted,
                    FisherKUnweighted = set.FisherK.GetValueOrDefault(),
                    MeanPlaneWeighted = meanPlaneWeighted,
                    FisherKWeighted = set.FisherKWeighted.GetValueOrDefault()
                };

                orientations.Add(ornt);
            }

            return orientations;
        }

        /// <summary>
        /// Gets the user planes from the DYPSIS results
        /// </summary>
        /// <returns></returns>
        public List<Dips9ResultsUserPlaneData> GetPlanes()
        {
            if (results.UserPlanes == null || results.UserPlanes.Count == 0) { return null; }

            List<Dips9ResultsUserPlaneData> planes = new List<Dips9ResultsUserPlaneData>();

            foreach (var userPlane in results.UserPlanes)
            {
                Dips9ResultsUserPlaneData plane = new Dips9ResultsUserPlaneData()
                {
                    Name = userPlane.Name,
                    Dip = userPlane.Plane != null ? userPlane.Plane.Dip * radiansToDegrees : 0,
                    DipDirection = userPlane.Plane != null ? userPlane.Plane.DipDirection * radiansToDegrees : 0
                };

                planes.Add(plane);
            }

            return planes;
        }

        /// <summary>
        /// Gets the dip/dipDirection for the "Grid" data set of a .dips9 file.
        /// </summary>
        /// <param name="dips">Out parameter: A list containing the dips for the given dataset, or empty if it is not found.</param>
        /// <param name="dipDirections">Out parameter: A list containing the dipDirections for the given dataset, or empty if it is not found.</param>
        /// <returns>A flag indicating whether or not the data was found in the input and parsed correctly.</returns>
        public bool GetGridDataDipDipDirection(out List<double> dips, out List<double> dipDirections)
        {
            dips = new List<double>();
            dipDirections = new List<double>();

            if(results.Poles == null || results.Poles.Count == 0) { return false; }

            foreach (var pole in results.Poles)
            {
                // A pole with no plane gets double.MaxValue in both lists, so the lists keep one
                // entry per pole and line up with the X, Y and Z columns.
                if (pole.Plane != null)
                {
                    dips.Add(pole.Plane.Dip * Dips9ResultsHelper.radiansToDegrees);
                    dipDirections.Add(pole.Plane.DipDirection * Dips9ResultsHelper.radiansToDegrees);
                }
                else
                {
                    dips.Add(double.MaxValue);
                    dipDirections.Add(double.MaxValue);
                }
            }

            return dips.Any(d => d != double.MaxValue);
        }

        /// <summary>
        /// Gets the X column of the Grid data set in the .dips9 file.
        /// </summary>
        /// <param name="xVals">Out paramter: The x column of data.</param>
        /// <returns>A flag indicating whether or not the data exists.</returns>
        public bool GetGridDataXColumn(out List<double> xVals)
        {
            xVals = new List<double>();
            if (results.Poles == null || results.Poles.Count == 0) { return false; }

            foreach (var pole in results.Poles)
            {
                // A missing value is stored as double.MaxValue so each column keeps one entry per
                // pole; ConvertLength leaves that value unconverted.
                double val = pole.X ?? double.MaxValue;

                xVals.Add(ConvertLength(val));
            }

            // The column counts as present only if at least one pole has a real value.
            return xVals.Any(x => x != double.MaxValue);
        }

        /// <summary>
        /// Gets the Y column of the Grid data set in the .dips9 file.
        /// </summary>
        /// <param name="yVals">Out paramter: The y column of data.</param>
        /// <returns>A flag indicating whether or not the data exists.</returns>
        public bool GetGridDataYColumn(out List<double> yVals)
        {
            yVals = new List<double>();
            if (results.Poles == null || results.Poles.Count == 0) { return false; }

            foreach (var pole in results.Poles)
            {
                double val = pole.Y ?? double.MaxValue;

                yVals.Add(ConvertLength(val));
            }

            return yVals.Any(y => y != double.MaxValue);
        }

        /// <summary>
        /// Gets the Z column of the Grid data set in the .dips9 file.
        /// </summary>
        /// <param name="zVals">Out paramter: The z column of data.</param>
        /// <returns>A flag indicating whether or not the data exists.</returns>
        public bool GetGridDataZColumn(out List<double> zVals)
        {
            zVals = new List<double>();
            if (results.Poles == null || results.Poles.Count == 0) { return false; }

            foreach (var pole in results.Poles)
            {
                double val = pole.Z ?? double.MaxValue;

                zVals.Add(ConvertLength(val));
            }

            return zVals.Any(z => z != double.MaxValue);
        }

        /// <summary>
        /// Gets the persistence column of the Grid dataset in the .dips9 file
        /// </summary>
        /// <param name="persistenceVals">Out paramter: The persistence column of data.</param>
        /// <returns>A flag indicating whether or not the data exists.</returns>
        public bool GetGridDataPersistenceColumn(out List<double> persistenceVals)
        {
            persistenceVals = new List<double>();
            
            if (results.Poles == null || results.Poles.Count == 0) { return false; }

            foreach (var pole in results.Poles)
            {
                double val = pole.Persistence ?? double.MaxValue;

                // Persistence is treated as a length and converted like the coordinates.
                persistenceVals.Add(ConvertLength(val));
            }

            return persistenceVals.Any(p => p != double.MaxValue);
        }

        /// <summary>
        /// Gets the extra columns of the Grid data set in the .dips9 file.
        /// </summary>
        /// <param name="extraCols">Out paramter: A dictionary mapping string names to the string data values (if the data exists).</param>
        /// <returns>A flag indicating whether or not the data exists.</returns>
        public bool GetExtraColumns(out Dictionary<string, List<string>> extraCols)
        {
            extraCols = new Dictionary<string, List<string>>();
            if (results.Poles == null || results.Poles.Count == 0) { return false; }

            var traverses = new List<string>();

            foreach (var pole in results.Poles)
            {
                traverses.Add(pole.Traverse ?? string.Empty);
            }

            // Each extra column is added only when some pole has a value, and it keeps one entry
            // per pole, with empty strings for the gaps.
            if (traverses.Any(t => !string.IsNullOrEmpty(t)))
            {
                extraCols["Traverse"] = traverses;
            }

            var sets = new List<string>();

            foreach(var pole in results.Poles)
            {
                sets.Add(pole.Set ?? string.Empty);
            }

            if(sets.Any(s => !string.IsNullOrEmpty(s)))
            {
                extraCols["Set"] = sets;
            }

            var distances = new List<string>();

            foreach (var pole in results.Poles)
            {
                if (pole.Distance.HasValue)
                {
                    double convertedDist = ConvertLength(pole.Distance.Value);
                    // The distance is written as text in the current culture's number format.
                    distances.Add(convertedDist.ToString());
                }
                else
                {
                    distances.Add(string.Empty);
                }                    
            }

            if(distances.Any(d => !string.IsNullOrEmpty(d)))
            {
                extraCols["Distance"] = distances;
            }            

            return extraCols.Count > 0;
        }
        #endregion
    }
}
