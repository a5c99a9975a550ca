/*
 * A load condition for support pressure that adds an active or passive force application and
 * presents the base load type as uniform or non-uniform pressure. The pressure type is not stored.
 * It is derived from the base LoadTypeIndex, and getSupportPressureType and setSupportPressureType
 * translate between LoadType and the display description. Copying, defaults and XML handle
 * forceApplication first and then defer to the base. buildTree shows the magnitude only while the
 * pressure is uniform.
 */
using RFC;
using System;
using System.Windows.Media;

namespace JointBlock_Model
{
    public class SupportPressureConditions : JointBlockLoadConditionsBase, IRFCProperty
    {
        public const string SUPPORT_PRESSURE_FILE_LABEL = "Support Pressure Property";

        public enum eForceApplication
        {
            [DescriptionWithFileLabel("Passive", "Passive")] PASSIVE,
            [DescriptionWithFileLabel("Active", "Active")] ACTIVE,
        }

        public enum eSupportPressureType
        {
            [DescriptionWithFileLabel("Uniform Pressure", "UniformPressure")] UNIFORM,
            [DescriptionWithFileLabel("Non-Uniform Pressure", "Non-Uniform Pressure")] NON_UNIFORM
        }

        private const eForceApplication DEFAULT_FORCE_APPLICATION = eForceApplication.PASSIVE;

        public SupportPressureConditions(IStagedProject project)
            : base(project)
        {
            // New conditions start as a uniform load of magnitude 10 acting normal to the
            // excavation face, with plunge 90 and trend 0.
            Colour = Colors.Green;
            FileLabel = SUPPORT_PRESSURE_FILE_LABEL;
            OrientationType = LoadOrientationType.NORMAL_TO_EXCAVATION_FACE;
            UniformLoad.Magnitude = 10.0;
            Plunge = 90.0;
            Trend = 0.0;
        }

        public SupportPressureConditions(SupportPressureConditions other, IStagedProject project)
            : base(other, project)
        {
            // All other values come from the base copy constructor.
            FileLabel = SUPPORT_PRESSURE_FILE_LABEL;
        }

        // =============================
        // Support Pressure Type
        [DisplayProperty("Support Pressure Type", "supportPressureType")]
        [ComboProperty(typeof(eSupportPressureType))]
        public eSupportPressureType supportPressureType
        {
            get
            {
                // Any load type other than UNIFORM reads as NON_UNIFORM; the property has no
                // setter, so changes go through setSupportPressureType.
                if (LoadTypeIndex == LoadType.UNIFORM)
                    return eSupportPressureType.UNIFORM;
                else
                {
                    return eSupportPressureType.NON_UNIFORM;
                }
            }
        }

        public static string getSupportPressureType(LoadType val)
        {
            // Only UNIFORM and MAGNITUDE_VS_POSITION have a description, and every other LoadType
            // yields an empty string.
            switch (val)
            {
                case LoadType.UNIFORM:
                    return EnumViewConverter.GetEnumDescription(eSupportPressureType.UNIFORM);
                case LoadType.MAGNITUDE_VS_POSITION:
                    return EnumViewConverter.GetEnumDescription(eSupportPressureType.NON_UNIFORM);
                default:
                    return string.Empty;
            }
        }

        // Allows the combo box to function properly
        public void setSupportPressureType(string value)
        {
            // The string is matched against the enum descriptions, which are the texts a combo box
            // shows; a string matching neither leaves LoadTypeIndex unchanged.
            if (value == EnumViewConverter.GetEnumDescription(eSupportPressureType.UNIFORM))
                LoadTypeIndex = LoadType.UNIFORM;
            else if (value == EnumViewConverter.GetEnumDescription(eSupportPressureType.NON_UNIFORM))
                LoadTypeIndex = LoadType.MAGNITUDE_VS_POSITION;
        }

        // =============================
        // Passive or Active
        [DisplayProperty("Force Application", "forceApplication")]
        [ComboProperty(typeof(eForceApplication))]
        public eForceApplication forceApplication { get; set; }

        // ============================
        // Uniform Simple Magnitude
        [DisplayProperty("Magnitude", Unit.UnitType.LOAD, "simpleMagnitude")]
        public double simpleMagnitude { get { return UniformLoad.Magnitude; } }

        public override void copyProperties(PropertyData other)
        {
            SupportPressureConditions spc = other as SupportPressureConditions;
            if (spc != null)
            {
                // forceApplication is set before the base copies the shared load values.
                forceApplication = spc.forceApplication;
            }
            base.copyProperties(other);
        }

        public override void restoreDefaults(Units units)
        {
            // The force application resets to PASSIVE, and then the base restores the shared
            // defaults in the given units.
            forceApplication = DEFAULT_FORCE_APPLICATION;
            base.restoreDefaults(units);
        }

        public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xData, xDoc);
            xData.Item("forceApplication", forceApplication);
            return xData;
        }

        public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xData, xDoc);
            // The current value is the fallback, so a file without this element keeps the existing
            // force application.
            forceApplication = xData.Item("forceApplication", forceApplication);
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree proptree = new RFCPropertyTree(this);
            // Colour is registered in the tree but hidden in every case.
            proptree.AddNodeToRoot("Colour",eRFCPropertyTreeFilters.HIDE_ALWAYS);
            proptree.AddNodeToRoot("supportPressureType");
            proptree.AddNodeToRoot("LoadAttachment");
            proptree.AddNodeToRoot("forceApplication");
            // The magnitude row is included only if the pressure type is uniform at the moment the
            // tree is built.
            if(supportPressureType == eSupportPressureType.UNIFORM)
            {
                proptree.AddNodeToRoot("simpleMagnitude");
            }
            return proptree;
        }

        
    }
}
