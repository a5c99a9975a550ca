/*
 * Holds the location points and statistics settings of a synthetic joint set and moves them in and
 * out of the hierarchical document. Incoming points pass through CollectionUtil.DeepCopyClone on
 * construction and in copy_settings rather than being added by reference. Serialization writes a
 * version label, the point count, each point and then the stats settings. Reading mirrors that
 * order and reads the stats settings only when the stored version is above 1.0.
 */
using devDept.Geometry;
using RFC;
using System;
using System.Collections.Generic;

namespace JointBlock_Model.Model
{
    public class SyntheticJointParameters : PrimitiveParameters, ICopyableSettings
    {
        public const string PARAM_NAME = "SyntheticJointParameters";

        /// <summary>
        /// Starts empty; deepClonePoints clears and refills this same list, while fromSerialObject
        /// replaces it with a new one.
        /// </summary>
        public List<Point3D> Points { get; set; } = new List<Point3D>();
        public SyntheticJointStatsSettings syntheticJointStatsSettings { get; set; } = new SyntheticJointStatsSettings();

        public SyntheticJointParameters(SyntheticJointParameters other)
            : base(PARAM_NAME)
        {
            // The stats settings start from their defaults and then take the other's values; a
            // null other leaves both the points and the stats at defaults.
            copy_settings(other);
        }

        public SyntheticJointParameters(IList<Point3D> points)
            : base(PARAM_NAME)
        {
            deepClonePoints(points);
        }

        public SyntheticJointParameters(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
            : base(PARAM_NAME)
        {
            fromSerialObject(shObject, shDoc);
        }

        /// <summary>
        /// Field order must match fromSerialObject: count, each point, then stats settings.
        /// </summary>
        public override SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // Records version 1.001, which is what tells fromSerialObject that a stats block
            // follows the points.
            shDoc.addVersionMetadata("ROCSLOPE_LINE_PARAMS_VERSION_LABEL", 1.001, "F3");

            // A null list is written as a count of zero.
            if (Points == null)
            {
                shObject.Write(0);
            }
            else
            {
                shObject.Write(Points.Count);
            }

            foreach (var point in Points)
            {
                shDoc.pointToBinary(point);
            }

            syntheticJointStatsSettings.toSerialObject(shObject, shDoc);

            return shObject;
        }

        public override void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            Points = new List<Point3D>();
            int numPoints = shObject.ReadInt32();

            // A zero count leaves Points empty; otherwise capacity is reserved and exactly that
            // many points are read.
            if (numPoints != 0)
            {
                Points.Capacity = numPoints;
                for (int i = 0; i < numPoints; i++)
                {
                    Point3D point = shDoc.pointFromBinary();
                    Points.Add(point);
                }
            }

            // Data stored at version 1.0 or below has no stats block, so the settings keep their
            // current values, which are the defaults for a newly read instance.
            if (shDoc.getVersionMetadata("ROCSLOPE_LINE_PARAMS_VERSION_LABEL") > 1.0)
            {
                syntheticJointStatsSettings.fromSerialObject(shObject, shDoc);
            }
        }

        /// <summary>
        /// Null or empty input leaves Points empty.
        /// </summary>
        private void deepClonePoints(IList<Point3D> points)
        {
            Points.Clear();
            if (points != null && points.Count > 0)
            {
                Points.AddRange(CollectionUtil.DeepCopyClone<IList<Point3D>>(points));
            }
        }

        /// <summary>
        /// Any object that is not a SyntheticJointParameters is ignored and raises no change.
        /// Otherwise the stats are copied into the existing settings object, then the points are
        /// replaced, then a change for Points is raised.
        /// </summary>
        public void copy_settings(object other)
        {
            SyntheticJointParameters cast = other as SyntheticJointParameters;
            if (cast != null)
            {
                syntheticJointStatsSettings.copy_settings(cast.syntheticJointStatsSettings);

                deepClonePoints(cast.Points);
                RaisePropertyChanged(nameof(Points));
            }
        }

        /// <summary>
        /// A graph global offset change needs no handling here.
        /// </summary>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        public override void handleGraphGlobalOffsetChanged(Vector3D oldValue, Vector3D newValue)
        {
        }

        /// <summary>
        /// Not used, deserialization uses fromSerialObject(), which uses
        /// SerialObjects.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="version"></param>
        public override void FromSerial(System.IO.BinaryReader reader, double version)
        {
        }
    }
}
