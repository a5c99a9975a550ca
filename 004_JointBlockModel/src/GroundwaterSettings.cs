/*
 * Holds project-wide groundwater options: the default groundwater method, the default joint water
 * pressure method, solver values such as tolerance, time steps and iteration limit, and the water
 * unit weight and fluid bulk modulus. The Units constructor and restoreDefaults both go through
 * init, which sets fixed defaults and then lets restoreDefaults_unitDependentValues overwrite the
 * two values that carry units. Equals, copyFrom, fromXML and toXML each walk the same ten values,
 * so a new setting must be added to all four to survive comparison, copying and saving. Method,
 * jointWaterPressureMethod and is_auto_time raise change notifications; the other auto-properties
 * do not.
 */
using System;
using RFC;

namespace JointBlock_Model
{
    public class GroundwaterSettings : RFC.PropertyChangedRaiser, RFC.IXMLConvertible, RFC.IRFCProperty
    {
        /// <summary>
        /// Choices for the default groundwater method; each member carries a display text and the
        /// label used in files.
        /// </summary>
        public enum GroundwaterMethod
        {
            [DescriptionWithFileLabelAttribute("Water Surfaces", "WaterSurfaces")]
            WATER_SURFACES,
            [DescriptionWithFileLabelAttribute("Ru Coefficient", "RuCoefficient")]
            RU_COEFFICIENT,
            [DescriptionWithFileLabelAttribute("Water Grids", "Grids")]
            GRIDS
        }
        /// <summary>
        /// Choices for how water pressure on joints is defined by default; the second attribute
        /// argument is the file label, which toXML writes for this enum.
        /// </summary>
        public enum JointWaterPressureMethod
        {
            [DescriptionWithFileLabelAttribute("Material Dependent", "MaterialDependent")]
            MATERIAL_DEPENDENT,
            [DescriptionWithFileLabelAttribute("Water Surfaces", "WaterSurfaces")]
            WATER_SURFACES,
            [DescriptionWithFileLabelAttribute("Water Grids", "WaterGrids")]
            WATER_GRIDS,
            [DescriptionWithFileLabelAttribute("Dry", "Dry")]
            DRY,
            [DescriptionWithFileLabelAttribute("Uniform", "Uniform")]
            UNIFORM
        }

        private GroundwaterMethod method_;
        private JointWaterPressureMethod _jointWaterPressureMethod;

        /// <summary>
        /// Compares the same ten values that copyFrom copies, using each type's Equals, so doubles
        /// must match exactly: a Tolerance of 1e-06 against 1.0000001e-06 gives false. A null other
        /// throws as soon as its Method is read.
        /// </summary>
        public bool Equals(GroundwaterSettings other)
        {
            bool same = true;

            return same && this.Method.Equals(other.Method) &&
                this.Tolerance.Equals(other.Tolerance) &&
                this.TimeSteps.Equals(other.TimeSteps) &&
                this.is_auto_time.Equals(other.is_auto_time) &&
                this.max_num_iterations.Equals(other.max_num_iterations) &&
                this.fluid_bulk_modulus.Equals(other.fluid_bulk_modulus) &&
                this.is_add_fluid_body_force.Equals(other.is_add_fluid_body_force) &&
                this.is_scale_tolerance.Equals(other.is_scale_tolerance) &&
                this.WaterUnitWeight.Equals(other.WaterUnitWeight) &&
                this.jointWaterPressureMethod.Equals(other.jointWaterPressureMethod);
        }

        /// <summary>
        /// Rescales only the two values that carry units, WaterUnitWeight as a unit weight and
        /// fluid_bulk_modulus as a pressure; the tolerance, counts and flags have no units and stay
        /// as they are.
        /// </summary>
        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            WaterUnitWeight = Units.SpecialConversions(WaterUnitWeight, oldUnit, newUnit, Unit.UnitType.UNIT_WEIGHT, 3);
            fluid_bulk_modulus = Units.SpecialConversions(fluid_bulk_modulus, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
        }

        /// <summary>
        /// Copies through the property setters, so the notifying setters raise their change events
        /// on this instance during the copy.
        /// </summary>
        public virtual void copyFrom(GroundwaterSettings other)
        {
            Method = other.Method;

            Tolerance = other.Tolerance;
            TimeSteps = other.TimeSteps;
            is_auto_time = other.is_auto_time;
            max_num_iterations = other.max_num_iterations;

            fluid_bulk_modulus = other.fluid_bulk_modulus;
            is_add_fluid_body_force = other.is_add_fluid_body_force;
            is_scale_tolerance = other.is_scale_tolerance;

            WaterUnitWeight = other.WaterUnitWeight;
            jointWaterPressureMethod = other.jointWaterPressureMethod;
        }

        /// <summary>
        /// The copy constructor skips init, so every value comes from other.
        /// </summary>
        public GroundwaterSettings(GroundwaterSettings other)
        {
            copyFrom(other);
        }

        /// <summary>
        /// Only Method, jointWaterPressureMethod and WaterUnitWeight become editable nodes; the
        /// solver values are saved and copied but not placed in this tree.
        /// </summary>
        public virtual RFC.RFCPropertyTree buildTree(RFC.IStagedProject proj)
        {
            RFC.RFCPropertyTree tree = new RFC.RFCPropertyTree(this);

            tree.AddNodeToRoot("Method");
            tree.AddNodeToRoot("jointWaterPressureMethod");
            tree.AddNodeToRoot("WaterUnitWeight");

            return tree;
        }

        /// <summary>
        /// Uses the same element names toXML writes, including GroundwaterMethod for the Method
        /// property, and passes each current value as the second argument of Item.
        /// </summary>
        public void fromXML(RFC.XObjectElement xGWSettings, RFC.XDocumentWithMetadata xDoc)
        {
            Method = xGWSettings.Item("GroundwaterMethod", Method);

            Tolerance = xGWSettings.Item("Tolerance", Tolerance);
            TimeSteps = xGWSettings.Item("TimeSteps", TimeSteps);

            is_auto_time = xGWSettings.Item("is_auto_time", is_auto_time);
            max_num_iterations = xGWSettings.Item("max_num_iterations", max_num_iterations);

            fluid_bulk_modulus = xGWSettings.Item("fluid_bulk_modulus", fluid_bulk_modulus);
            is_add_fluid_body_force = xGWSettings.Item("is_add_fluid_body_force", is_add_fluid_body_force);
            is_scale_tolerance = xGWSettings.Item("is_scale_tolerance", is_scale_tolerance);
            WaterUnitWeight = xGWSettings.Item("WaterUnitWeight", WaterUnitWeight);
            jointWaterPressureMethod = xGWSettings.Item("jointWaterPressureMethod",
               jointWaterPressureMethod);
        }

        /// <summary>
        /// Writes under the names fromXML reads; jointWaterPressureMethod is written as the file
        /// label from its enum attribute, while Method is handed to Item directly.
        /// </summary>
        public XObjectElement toXML(XObjectElement xGWSettings, XDocumentWithMetadata xDoc)
        {
            xGWSettings.Item("GroundwaterMethod", Method);

            xGWSettings.Item("Tolerance", Tolerance);
            xGWSettings.Item("TimeSteps", TimeSteps);

            xGWSettings.Item("is_auto_time", is_auto_time);
            xGWSettings.Item("max_num_iterations", max_num_iterations);

            xGWSettings.Item("fluid_bulk_modulus", fluid_bulk_modulus);
            xGWSettings.Item("is_add_fluid_body_force", is_add_fluid_body_force);
            xGWSettings.Item("is_scale_tolerance", is_scale_tolerance);
            xGWSettings.Item("WaterUnitWeight", WaterUnitWeight);
            xGWSettings.Item("jointWaterPressureMethod", EnumViewConverter.GetEnumFileLabel(jointWaterPressureMethod));
            return xGWSettings;
        }

        /// <summary>
        /// The setter does nothing for an unchanged value; otherwise it also raises IsRu and
        /// IsWaterSurfaces, since both are computed from Method and have no setters of their own to
        /// announce a change.
        /// </summary>
        [DisplayPropertyAttribute("Default Groundwater Method", "Method")]
        [ComboPropertyAttribute(typeof(GroundwaterMethod))]
        public GroundwaterMethod Method
        {
            get { return method_; }
            set
            {
                if (value != method_)
                {
                    method_ = value;
                    RaisePropertyChanged("Method");
                    RaisePropertyChanged("IsRu");
                    RaisePropertyChanged("IsWaterSurfaces");

                }
            }
        }

        /// <summary>
        /// True only for RU_COEFFICIENT; bound views learn of changes through the Method setter.
        /// </summary>
        public bool IsRu
        {
            get {
                return Method == GroundwaterMethod.RU_COEFFICIENT;
            }
        }

        public bool IsWaterSurfaces {
            get
            {
                return Method == GroundwaterMethod.WATER_SURFACES;
            }
        }

        /// <summary>
        /// Unlike Method, this setter raises its event on every assignment, even when the value is
        /// the same.
        /// </summary>
        [DisplayPropertyAttribute("Default Joint Water Pressure Method", "jointWaterPressureMethod")]
        [ComboPropertyAttribute(typeof(JointWaterPressureMethod))]
        public JointWaterPressureMethod jointWaterPressureMethod {
            get { return _jointWaterPressureMethod; }
            set { _jointWaterPressureMethod = value;
                RaisePropertyChanged("jointWaterPressureMethod");
            }
        }

        [DisplayPropertyAttribute("Tolerance", "Tolerance")]
        public double Tolerance { get; set; }

        public int TimeSteps { get; set; }

        [DisplayPropertyAttribute("Water Unit Weight", RFC.Unit.UnitType.UNIT_WEIGHT, "WaterUnitWeight")]
        public double WaterUnitWeight { get; set; }

        /// <summary>
        /// Always reports the analysis as not transient.
        /// </summary>
        public bool isTransient()
        {
            return false;
        }

        private bool is_auto_time_;
        /// <summary>
        /// Raises is_auto_time only when the value actually changes.
        /// </summary>
        public bool is_auto_time
        {
            get { return is_auto_time_; }
            set { if (value != is_auto_time_)
                {
                    is_auto_time_ = value;
                    RaisePropertyChanged("is_auto_time");
                }
            }
        }
        public int max_num_iterations { get; set; }

        public double fluid_bulk_modulus { get; set; }
        public bool is_add_fluid_body_force { get; set; }
        public bool is_scale_tolerance { get; set; }
        /// <summary>
        /// Always true for these settings.
        /// </summary>
        public bool is_hydraulics_definable {
            get { return true;  }
        }
        /// <summary>
        /// Goes through init, so a new object and one reset by restoreDefaults hold the same
        /// values.
        /// </summary>
        public GroundwaterSettings(Units units)
        {
            init(units);
        }

        /// <summary>
        /// On a new object method_ already holds WATER_SURFACES, the first enum member, so the
        /// Method assignment here raises nothing. The unit-dependent call runs last, so the bulk
        /// modulus of 2200000.00 set here is replaced by units.convert_pressure(2200, 4).
        /// </summary>
        void init(Units units)
        {
            Method = GroundwaterMethod.WATER_SURFACES;
            Tolerance = 1e-06;
            TimeSteps = 1;
            is_auto_time = true;
            max_num_iterations = 500;
            fluid_bulk_modulus = 2200000.00;
            is_add_fluid_body_force = true;
            is_scale_tolerance = true;
            jointWaterPressureMethod = JointWaterPressureMethod.MATERIAL_DEPENDENT;

            restoreDefaults_unitDependentValues(units);
        }

        public void restoreDefaults(Units units)
        {
            init(units);
        }

        /// <summary>
        /// Sets WaterUnitWeight from 0.00981 and fluid_bulk_modulus from 2200, each passed through
        /// the given Units; being public, it can reset just these two values without touching the
        /// rest.
        /// </summary>
        public void restoreDefaults_unitDependentValues(Units units)
        {
            WaterUnitWeight = units.convert_unit_weight(0.00981, 5);
            fluid_bulk_modulus = units.convert_pressure(2200, 4);
        }
    }
}
