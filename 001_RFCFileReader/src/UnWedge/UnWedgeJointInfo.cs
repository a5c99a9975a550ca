/*
 * Joint data collected by the UnWedge reader: materials in file order, orientations keyed by joint
 * id, and polygons keyed both by joint id and by wedge name with joint id.
 */
using EntityOperators.Map;
using System.Collections.Generic;

namespace RFCFileReader.UnWedge
{
    public class UnWedgeJointInfo
    {
        public const int TRUNCATION_PLANE = -4;

        public Dictionary<int, JointOrientation> m_jointID2JointOrientations;
        public List<JointProperty> m_joint_properties;
        public KeyedHashset<int, JointPolygon> m_jointID2JointPolygons;
        public KeyedHashset<(string wedge_name, int joint_id), JointPolygon> m_wedgeNameJointID2JointPolygons;
        public List<JointPolygon> m_truncationSurfacePolygons;
        /// <summary>
        /// Any id without an orientation yields "Truncation", not only TRUNCATION_PLANE. If no
        /// orientations section was read, the dictionary is null and TryGetValue throws
        /// NullReferenceException.
        /// </summary>
        public string GetJointPropertyNameFromPlaneID(int joint_id)
        {
            if(m_jointID2JointOrientations.TryGetValue(joint_id, out JointOrientation orient))
            {
                return orient.m_joint_prop_name;
            }
            return "Truncation";
        }

    }

    public class JointProperty
    {
        public JointProperty(string name, ShearStrength strength, StatsVar waviness)
        {
            m_joint_prop_name = name;
            m_shear_strength = strength;
            m_waviness = waviness;
        }

        public string m_joint_prop_name;
        public ShearStrength m_shear_strength;
        public StatsVar m_waviness;
    }

    /// <summary>
    /// A polygon is only its vertex list, kept in file order.
    /// </summary>
    public class JointPolygon : List<(double x, double y, double z)>
    {
        public JointPolygon() { } // default constructor
    }

    public class JointOrientation
    {
        public JointOrientation() { } // default constructor
        public double m_dip;
        public double m_dip_direction;
        public string m_joint_prop_name;
    }
} // End namespace RFCFileReader.UnWedge
