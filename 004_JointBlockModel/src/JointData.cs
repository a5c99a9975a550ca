/*
 * Holds one joint property of a staged project: a set of interchangeable shear strength models,
 * waviness, groundwater settings, Hu settings, per-material strength overrides and a statistics
 * map. Every constructor calls initialize, which builds one strength object for each entry of
 * strength.StrengthTypeToType and then resets all values through restoreDefaults in the project's
 * units. StrengthType only chooses which array entry Strength returns; the other models keep their
 * values and are also copied and saved. toXML and fromXML mirror each other by key, and by
 * position for the strength elements. GetTabPropertyTree gives the property editor one tree for
 * each tab header.
 */
using RFC;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace JointBlock_Model
{
    public partial class JointData : InterfaceData, IRFCProperty, IGroupableProperty, IImportableProperty, IJointStrength, IRFCStatsProperty, ITabbedProperty, IUnitConvertable
    {
        public const string FILELABEL = "Joint Property";
        public const int NUM_DECIMAL_PLACES_IN_CONVERT = 4;
        private const string JOINT_PROP_NAME = "Joint Property";

        public override string getPackURIForTextureImage()
        {
            return null;
        }

        public static IReadOnlyList<Color> DEFAULT_COLOURS
        {
            get { return _DEFAULT_COLOURS; }
        }

        /// <summary>
        /// DefaultColour indexes this table modulo its length, so new joints cycle through these
        /// five colours.
        /// </summary>
        static Color[] _DEFAULT_COLOURS = new Color[] { Color.FromArgb(255, 245, 167, 66), Color.FromArgb(255, 197, 245, 66),
    Color.FromArgb(255, 245, 215, 66), Color.FromArgb(255, 79, 173, 240), Color.FromArgb(255, 108, 235, 178)};


        /// <summary>
        /// Per-material strength overrides. The property has no setter, so copyProperties,
        /// restoreDefaults and fromXML clear and refill this list in place.
        /// </summary>
        public List<MaterialDependentShearStrength> materialDependentShearStrengths { get; } = new List<MaterialDependentShearStrength>();

        private bool _isMaterialDependent;
        private double _Waviness;
        private GroundwaterSettings.JointWaterPressureMethod _WaterPressureMethod;
        private double _WaterPressure;
        private string _waterSurfaceID;
        private string _waterGridID;
        private MaterialData.HuType _huType;
        private double _huValue;
        private JointStrengthType _strengthType;
        /// <summary>
        /// initialize replaces the array sized here with instances built from
        /// strength.StrengthTypeToType. Slot i holds the model for the i-th key of that sorted map,
        /// and Strength reads it with (int)StrengthType, so each enum value's integer must equal
        /// its position in that sorted order.
        /// </summary>
        private strength[] _strengths = new strength[Enum.GetNames(typeof(JointStrengthType)).Length];


        public JointData(IStagedProject project, string name, Color colour)
        : base(project, name, colour, FILELABEL)
        {
            initialize();
        }

        /// <summary>
        /// Gives a default joint a black colour and the JOINT_PROP_NAME name; initialize then loads
        /// every other default.
        /// </summary>
        public JointData(IStagedProject project) : base(project, FILELABEL)
        {
            Colour = Color.FromArgb(255, 0, 0, 0);
            Name = JOINT_PROP_NAME;
            initialize();
        }

        /// <summary>
        /// initialize runs before copyFrom, so the strength array already exists when the other
        /// joint's values are applied to it.
        /// </summary>
        public JointData(JointData other, IStagedProject project)
            : base(project, other.Name, other.Colour, FILELABEL)
        {
            initialize();
            copyFrom(other);
        }

        /// <summary>
        /// Makes a fresh default joint in the project of other and copies none of other's values.
        /// For a JointData source, the water pressure method is read again from the project's
        /// groundwater settings when the project provides analysis settings. For any other input,
        /// including null, only its project (or null) is passed on.
        /// </summary>
        public static PropertyData addJointHandler(PropertyData other)
        {
            JointData otherJoint = other as JointData;
            if (otherJoint != null)
            {
                JointData newJoint = new JointData(otherJoint.StagedProject);

                IAnalysisSettingsProvider analysisSettingsProvider = otherJoint.StagedProject as IAnalysisSettingsProvider;
                if (analysisSettingsProvider != null)
                {
                    newJoint.WaterPressureMethod = analysisSettingsProvider.analysisSettings.gwSettings.jointWaterPressureMethod;
                }
                return newJoint;
            }
            return new JointData(other?.StagedProject);
        }

        public override Color DefaultColour(int mod)
        {
            // Example: mod 7 gives 7 % 5 = 2, the third colour. mod must not be negative, because
            // C# % keeps the sign of the left operand and a negative index throws.
            int cnt = mod % _DEFAULT_COLOURS.Length;
            return _DEFAULT_COLOURS[cnt];
        }

        private void initialize()
        {
            FileLabel = FILELABEL;
            // Invokes each mapped type's public parameterless constructor; Select keeps the
            // sorted-key order of StrengthTypeToType.
            _strengths = strength.StrengthTypeToType.Values.Select(type => type.GetConstructor(new Type[] { }).Invoke(new object[] { }) as strength).ToArray();
            // Defaults load only after the array exists, because restoreDefaults resets every
            // strength in it.
            restoreDefaults(StagedProject.GetUnits());
        }

        public override void copyProperties(PropertyData other)
        {
            base.copyProperties(other);

            JointData otherJoint = other as JointData;
            if (otherJoint != null)
            {
                // Deep copy by index: each clone is a new object with its own stats map. Both
                // arrays come from initialize, so they have the same length and order.
                for (int i = 0; i < _strengths.Length; i++)
                    _strengths[i] = otherJoint._strengths[i].clone();

                // Going through the property setters raises change notifications for each value
                // that differs.
                StrengthType = otherJoint.StrengthType;
                Waviness = otherJoint.Waviness;

                isMaterialDependent = otherJoint.isMaterialDependent;
                WaterPressureMethod = otherJoint.WaterPressureMethod;
                WaterPressure = otherJoint.WaterPressure;

                _waterSurfaceID = otherJoint._waterSurfaceID;
                _waterGridID = otherJoint._waterGridID;

                _huType = otherJoint._huType;
                _huValue = otherJoint._huValue;

                // Each entry is copied through MaterialDependentShearStrength's copy constructor
                // instead of sharing the instance.
                materialDependentShearStrengths.Clear();
                foreach (MaterialDependentShearStrength currentStrength in otherJoint.materialDependentShearStrengths)
                {
                    materialDependentShearStrengths.Add(new MaterialDependentShearStrength(currentStrength));
                }

                propStatsMap = new StatsDictionary(otherJoint.propStatsMap);
            }
        }

        /// <summary>
        /// Goes through the copy constructor, which calls initialize and then copyFrom.
        /// </summary>
        public override object Clone()
        {
            return new JointData(this, StagedProject);
        }

        /// <summary>
        /// Resets values only; StrengthType and propStatsMap keep their current contents.
        /// </summary>
        public override void restoreDefaults(Units units)
        {
            foreach (strength defaultitem in _strengths)
                defaultitem.restoreDefaults(units);

            Waviness = 0;
            isMaterialDependent = false;
            // MATERIAL_DEPENDENT is the fallback for a project without analysis settings;
            // otherwise the project's groundwater setting replaces it.
            WaterPressureMethod = GroundwaterSettings.JointWaterPressureMethod.MATERIAL_DEPENDENT;

            IAnalysisSettingsProvider analysisSettingsProvider = StagedProject as IAnalysisSettingsProvider;
            if (analysisSettingsProvider != null)
            {
                WaterPressureMethod = analysisSettingsProvider.analysisSettings.gwSettings.jointWaterPressureMethod;
            }

            WaterPressure = 0;
            // Both IDs start at the dry sentinel, which GroundwaterGridName and
            // GroundwaterSurfaceName map to null.
            _waterSurfaceID = "<RS-WaterCondition-Dry>";
            _waterGridID = "<RS-WaterCondition-Dry>";
            _huType = MaterialData.HuType.CUSTOM;
            _huValue = 1.0;
            materialDependentShearStrengths.Clear();
        }

        /// <summary>
        /// Copy the actual properties that are saved in project files from an other struct (doesn't affect their location)
        /// </summary>
        public void fromDifferentProject(JointData otherProp, IReadOnlyList<Stage> otherStagelist)
        {
            copyFrom(otherProp);
        }

        #region ISerializable
        /// <summary>
        /// Each Item call passes the current value as its fallback, so a key missing from the file
        /// leaves that field as it was before the call.
        /// </summary>
        public override void fromXML(XObjectElement xJointData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xJointData, xDoc);
            _strengthType = xJointData.Item("StrengthType", _strengthType);
            xJointData.Item("StrengthCount", Enum.GetNames(typeof(JointStrengthType)).Length);

            XObjectElement xstrengths = xJointData.ObjectElement("Strengths");
            if (xstrengths != null)
            {
                // Strength elements fill array slots by position, in the order toXML wrote them.
                // The break ignores extra elements, and slots without an element keep their
                // current values.
                int i = 0;
                foreach (XObjectElement xstrength in xstrengths.ObjectElements())
                {
                    if (i >= _strengths.Count())
                        break;
                    _strengths[i].fromXML(xstrength, xDoc);
                    i++;
                }
            }

            // These go through the setters, so loading raises change notifications for each value
            // that differs.
            isMaterialDependent = xJointData.Item("isMaterialDependent", isMaterialDependent);
            Waviness = xJointData.Item("Waviness", Waviness);
            WaterPressureMethod = xJointData.Item<GroundwaterSettings.JointWaterPressureMethod>("WaterPressureMethod", WaterPressureMethod);
            WaterPressure = xJointData.Item("WaterPressure", WaterPressure);
            _waterSurfaceID = xJointData.Item("WaterSurfaceID", _waterSurfaceID);
            _waterGridID = xJointData.Item("WaterGridID", _waterGridID);
            // Hu type is stored as its enum file label and is mapped back to the enum value here.
            string huType = xJointData.Item("HuType", EnumViewConverter.GetEnumFileLabel(_huType));
            _huType = (MaterialData.HuType)EnumViewConverter.GetEnumValueFromFileLabel(typeof(MaterialData.HuType), huType);
            _huValue = xJointData.Item("HuValue", _huValue);
            // The list is cleared before reading, so a file without MaterialDependentList leaves
            // it empty rather than keeping the old entries.
            materialDependentShearStrengths.Clear();
            XObjectElement xMaterialDependentList = xJointData.ObjectElement("MaterialDependentList");
            if (xMaterialDependentList != null)
            {
                foreach (var xMaterialStrengthData in xMaterialDependentList.ObjectElements())
                {
                    // Each entry starts with an empty name and takes its values from its own
                    // element.
                    MaterialDependentShearStrength newStrengthData = new MaterialDependentShearStrength(string.Empty);
                    newStrengthData.fromXML(xMaterialStrengthData, xDoc);
                    materialDependentShearStrengths.Add(newStrengthData);
                }
            }

            // Without a propStatsMap element the existing map is kept. The "jointData" label must
            // match the one toXML writes.
            XObjectElement xstatsMap = xJointData.ObjectElement("propStatsMap");
            if (xstatsMap != null)
            {
                propStatsMap.fromXML(xstatsMap, xDoc, "jointData");
            }

        }

        public override XObjectElement toXML(XObjectElement xJointData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xJointData, xDoc);
            xJointData.Item("StrengthType", _strengthType);
            xJointData.Item("StrengthCount", _strengths.Length);
            XObjectElement xstrengths = new XObjectElement("Strengths", typeof(strength[]));
            // Every strength is written, not only the selected one. Each goes under an element
            // named by TAB_GROUP_STRENGTH and tagged with its concrete type, and fromXML reads
            // them back in this same order.
            foreach (strength astrength in _strengths)
                xstrengths.Add(astrength.toXML(new XObjectElement(TAB_GROUP_STRENGTH, astrength.GetType()), xDoc));
            xJointData.Add(xstrengths);

            xJointData.Item("isMaterialDependent", isMaterialDependent);
            xJointData.Item("Waviness", Waviness);
            xJointData.Item("WaterPressureMethod", WaterPressureMethod);
            xJointData.Item("WaterPressure", WaterPressure);
            xJointData.Item("WaterSurfaceID", _waterSurfaceID);
            xJointData.Item("WaterGridID", _waterGridID);
            string huType = EnumViewConverter.GetEnumFileLabel(_huType);
            xJointData.Item("HuType", huType);
            xJointData.Item("HuValue", _huValue);
            var xMaterialDependentList = new XObjectElement("MaterialDependentList", typeof(List<MaterialDependentShearStrength>));
            foreach (var materialStrengthData in materialDependentShearStrengths)
            {
                // Each override goes into its own "one_mdss" element; fromXML reads every child of
                // the list regardless of its name.
                xMaterialDependentList.Add(materialStrengthData.toXML(new XObjectElement("one_mdss", materialStrengthData.GetType()), xDoc));
            }

            xJointData.Add(xMaterialDependentList);
            xJointData.Add(propStatsMap.toXML(new XObjectElement("propStatsMap", propStatsMap.GetType()), xDoc, "jointData"));

            return xJointData;
        }

        #endregion

        #region IUnitConvertable

        /// <summary>
        /// Each strength converts its own fields, and WaterPressure is converted as a stress here.
        /// Waviness and HuValue are left unchanged.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            foreach (strength strength in _strengths)
                strength.ConvertToUnit(oldUnit, newUnit);

            WaterPressure = Units.SpecialConversions(WaterPressure, oldUnit, newUnit, Unit.UnitType.STRESS, 3);
        }
        #endregion

        #region Joint Usability

        /// <summary>
        /// Like the other setters below, this raises a change notification only when the value
        /// actually differs, so assigning the same value has no effect.
        /// </summary>
        [SubDialogProperty]
        [ResettingProperty]
        [DisplayProperty("Override by Material", "isMaterialDependent")]
        public bool isMaterialDependent
        {
            get { return _isMaterialDependent; }
            set
            {
                if (_isMaterialDependent != value)
                {
                    _isMaterialDependent = value;
                    RaisePropertyChanged("isMaterialDependent");
                }
            }
        }

        [DisplayProperty("Waviness", "[0,90)", Unit.UnitType.ANGLE, nameof(Waviness))]
        [StatisticalProperty()]
        public double Waviness
        {
            get { return _Waviness; }
            set
            {
                if (_Waviness != value)
                {
                    _Waviness = value;
                    RaisePropertyChanged("Waviness");
                }
            }
        }

        [DisplayProperty("Water Pressure Method", nameof(WaterPressureMethod))]
        [ComboProperty(typeof(GroundwaterSettings.JointWaterPressureMethod))]
        [ResettingProperty]
        public GroundwaterSettings.JointWaterPressureMethod WaterPressureMethod
        {
            get { return _WaterPressureMethod; }
            set
            {
                if (_WaterPressureMethod != value)
                {
                    _WaterPressureMethod = value;
                    RaisePropertyChanged("WaterPressureMethod");
                }
            }
        }

        [DisplayProperty("Water Pressure", "[0, inf)", Unit.UnitType.STRESS, nameof(WaterPressure))]
        [StatisticalProperty()]
        public double WaterPressure
        {
            get { return _WaterPressure; }
            set
            {
                if (_WaterPressure != value)
                {
                    _WaterPressure = value;
                    RaisePropertyChanged("WaterPressure");
                }
            }
        }

        /// <summary>
        /// Builds a new list on every read: a default PhreaticCondition first, then the project's
        /// phreatic surfaces when the project is an IPhreaticWaterProvider and returns some. The
        /// attribute binds the entries' Name and UID to WaterSurfaceID, where the selection is
        /// held, so the setter discards writes.
        /// </summary>
        [DisplayProperty("Water Surface", "WaterSurfs")]
        [ListComboPropertyDataProperty(typeof(PhreaticCondition), "Name", nameof(WaterSurfaceID), "UID")]
        public List<PhreaticCondition> WaterSurfs
        {
            get
            {
                var list = new List<PhreaticCondition>();
                list.Add(new PhreaticCondition());
                List<PhreaticCondition> surfaces = (StagedProject as IPhreaticWaterProvider)?.getPhreaticWaterSurfaceProperties();

                if (surfaces != null && surfaces.Any())
                {
                    list.AddRange(surfaces);
                }

                return list;
            }
            set { } //intentionally left empty
        }

        [DisplayProperty("Water Surface", nameof(WaterSurfaceID))]
        [ResettingProperty]
        public string WaterSurfaceID
        {
            get { return _waterSurfaceID; }
            set
            {
                if (_waterSurfaceID != value)
                {
                    string oldVal = _waterSurfaceID;
                    _waterSurfaceID = value;
                    RaisePropertyChanged(nameof(WaterSurfaceID), oldVal, value);
                }
            }
        }

        /// <summary>
        /// Same shape as WaterSurfs: a default entry first, then the provider's water grids. The
        /// chosen UID is held in WaterGridID.
        /// </summary>
        [DisplayProperty("Grid", "WaterGrids")]
        [ListComboPropertyDataProperty(typeof(PhreaticCondition), "Name", nameof(WaterGridID), "UID")]
        public List<PhreaticCondition> WaterGrids
        {
            get
            {
                var list = new List<PhreaticCondition>();
                list.Add(new PhreaticCondition());
                IPhreaticWaterProvider phreaticProvider = StagedProject as IPhreaticWaterProvider;
                if (phreaticProvider != null)
                {
                    list.AddRange(phreaticProvider.getWaterGridsProperties());
                }
                return list;
            }
            set { } //intentionally left empty
        }

        [DisplayProperty("Grid", nameof(WaterGridID))]
        public string WaterGridID
        {
            get { return _waterGridID; }
            set
            {
                if (_waterGridID != value)
                {
                    string oldVal = _waterGridID;
                    _waterGridID = value;
                    RaisePropertyChanged(nameof(WaterGridID), oldVal, value);
                }
            }
        }

        /// <summary>
        /// Resolves WaterGridID to a node name. The dry sentinel gives null; otherwise it searches
        /// the project's geometry graph for a childless PWPPointSetNode with that UID and returns
        /// null when none matches. The lookup needs the project to be a CAD3DProject.
        /// </summary>
        [DisplayProperty("Grid", nameof(GroundwaterGridName))]
        public string GroundwaterGridName
        {
            get
            {
                if (WaterGridID == "<RS-WaterCondition-Dry>")
                {
                    return null;
                }
                else
                {
                    CAD3DProject project = StagedProject as CAD3DProject;
                    List<GeometryNode> points = project.GeomGraph.GeometryNodes.Where(node => node is PWPPointSetNode && !((CAD3DNode)node).Children.Any()).ToList();
                    GeometryNode rtnNode = points?.Find(g => g.UID == WaterGridID);
                    return rtnNode?.Name;
                }
            }
        }

        /// <summary>
        /// Returns null for an empty ID, for the dry sentinel, and when no entry in WaterSurfs has
        /// the UID; otherwise returns the matching surface's Name. Each read rebuilds WaterSurfs.
        /// </summary>
        [DisplayProperty("Water Surface", nameof(GroundwaterSurfaceName))]
        public string GroundwaterSurfaceName
        {
            get
            {
                if (WaterSurfaceID != string.Empty &&
                WaterSurfaceID != "<RS-WaterCondition-Dry>")
                {
                    return WaterSurfs?.Where(x => x.UID == WaterSurfaceID)
                        .FirstOrDefault()?.Name;
                }
                return null;
            }
        }

        [System.ComponentModel.DisplayName("Hu Type")]
        [DisplayProperty("Hu Type", nameof(huType))]
        [ComboProperty(typeof(MaterialData.HuType))]
        [ResettingProperty]
        public MaterialData.HuType huType
        {
            get { return _huType; }
            set
            {
                if (_huType != value)
                {
                    MaterialData.HuType oldValue = _huType;
                    _huType = value;
                    RaisePropertyChanged(nameof(huType), oldValue, value);
                }
            }
        }

        [DisplayProperty("Hu", nameof(HuValue))]
        public double HuValue
        {
            get { return _huValue; }
            set
            {
                if (_huValue != value)
                {
                    double oldValue = _huValue;
                    _huValue = value;
                    RaisePropertyChanged(nameof(HuValue), oldValue, value);
                }
            }
        }

        [System.ComponentModel.DisplayName("Strength")]
        [ComboProperty(typeof(JointStrengthType))]
        [DisplayProperty("Strength Type", nameof(StrengthType))]
        [SearchableSelectorProperty(nameof(GetStrengthIfMatchingStrengthType), nameof(GetTypeFromStrengthType),
            selfTreePanel: SearchableSelectorLocation.ABOVE, libTreePanel: SearchableSelectorLocation.ABOVE,
            expandSelfTreeOnSelect: true, expandLibTreeOnSelect: true, isClearable: true)]
        public JointStrengthType StrengthType
        {
            get { return _strengthType; }
            set
            {
                if (value != _strengthType)
                {
                    var tmp = _strengthType;
                    _strengthType = value;
                    RaisePropertyChanged(nameof(StrengthType), tmp, value);
                    // TAB_GROUP_STRENGTH equals nameof(Strength), so this second notification
                    // tells listeners that the selected strength object, and the Strength tab
                    // built from it, changed as well.
                    RaisePropertyChanged(TAB_GROUP_STRENGTH);
                }
            }
        }

        [DisplayProperty("Strength", nameof(Strength))]
        public strength Strength
        {
            // Example: when StrengthType's integer value is 2, this returns _strengths[2], the
            // object built for the third key of StrengthTypeToType.
            get { return _strengths[(int)StrengthType]; }
        }

        public strength[] Strengths
        {
            // Returns the live array, so callers change the stored models in place.
            get { return _strengths; }
        }

        /// <summary>
        /// Serves as the selector's lookup: it returns the selected model only for the current type
        /// and null for any other type.
        /// </summary>
        public strength GetStrengthIfMatchingStrengthType(JointStrengthType strengthType)
        {
            if (strengthType == StrengthType)
            {
                return Strength;
            }
            else
            {
                return null;
            }
        }

        public static Type GetTypeFromStrengthType(JointStrengthType strengthType)
        {
            // The dictionary indexer throws KeyNotFoundException for a type that has no entry in
            // the map.
            return strength.StrengthTypeToType[strengthType];
        }

        /// <summary>
        /// returns a predefined tree
        /// </summary>
        public RFCPropertyTree buildStrengthTree(IStagedProject proj)
        {
            // The root gets the selected strength's own subtree first, then the
            // isMaterialDependent and Waviness nodes.
            RFCPropertyTree theTree = new RFCPropertyTree(this);
            theTree.AddSubTreeToRoot(Strength.buildTree(proj));
            theTree.AddNodeToRoot(nameof(isMaterialDependent));
            theTree.AddNodeToRoot(nameof(Waviness));
            return theTree;
        }

        #endregion

        #region IGroupableProperty Members

        public string GroupName { get { return "Joint Properties"; } }
        public string DisplayNameOfType { get { return "Joint"; } }

        #endregion

        #region IPropertyData Members

        public string PropID { get { return ID; } }

        #endregion

        #region IJointStrength
        public Istrength GetJointStrength()
        {
            // Passing StrengthType itself always matches, so this returns Strength.
            return GetStrengthIfMatchingStrengthType(StrengthType);
        }
        #endregion

        #region IRFCStatsProperty Members
        public StatsDictionary GetStatsMap()
        {
            return propStatsMap;
        }

        /// <summary>
        /// copyProperties replaces this map and fromXML fills it; GetStatsMap hands out this same
        /// instance.
        /// </summary>
        private StatsDictionary propStatsMap = new StatsDictionary();
        #endregion

        public const string TAB_GROUP_STRENGTH = "Strength";
        public const string TAB_GROUP_WATER = "Water Parameters";

        #region ITabbedProperty Members
        public List<string> GetTabHeaders(IStagedProject proj)
        {
            // This order is the tab order, and each header must have a matching case in
            // GetTabPropertyTree.
            return new List<string>() { TAB_GROUP_STRENGTH, TAB_GROUP_WATER };
        }

        public RFCPropertyTree GetTabPropertyTree(string tabHeader, IStagedProject proj)
        {
            switch (tabHeader)
            {
                case TAB_GROUP_STRENGTH:
                    return buildStrengthTree(proj);

                case TAB_GROUP_WATER:
                    return buildWaterTree(proj);

                default:
                    // An unknown header yields null rather than an exception.
                    return null;
            }
        }
        #endregion
    }

}
