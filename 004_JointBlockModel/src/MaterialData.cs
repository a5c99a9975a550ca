/*
 * Holds one material's inputs for the joint-block model: unit weight, groundwater method with its
 * chosen water surface, grid or Ru value, excess pore pressure settings, Hu coefficient, hydraulic
 * data, a statistics map and per-stage water conditions. Every constructor runs initialize, which
 * sets defaults in the project's units before a copy or a file read overwrites them, so fromXML
 * keeps those defaults for any element it does not find. Property setters raise change events
 * carrying the old and new values. buildTree picks which water input to show from
 * groundwaterMethod. toXML and fromXML use matching element names, and getMaterialDataAtStage
 * derives a stage-specific copy from StageFactors when staging is switched on.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.ComponentModel;
using System.Windows.Media;


using RFC;

namespace JointBlock_Model
{
    /// <summary>
    /// Material property whose groundwater inputs are read by name through the property tree, so
    /// the names passed to AddNodeToRoot must match the public property names below.
    /// </summary>
    public class MaterialData : MaterialProperty, IRFCProperty, IMaterialStrength, IRFCStatsProperty, IUnitConvertable
    {
        #region "enums"

        /// <summary>
        /// How Hu is set; restoreDefaults starts every material at CUSTOM, and files hold the
        /// member's file label rather than its number.
        /// </summary>
        public enum HuType
        {
            [DescriptionWithFileLabel("Custom", "Custom")]
            CUSTOM,
            [DescriptionWithFileLabel("Auto", "Auto")]
            AUTO
        }

        #endregion


        /// <summary>
        /// Passed to the base constructor as the property type of every new material.
        /// </summary>
        public static string PropertyTypeString = "Material";

        #region "constants"
        /// <summary>
        /// Rounding applied both to the default unit weight in restoreDefaults and to the converted
        /// unit weight in ConvertToUnit.
        /// </summary>
        public const int NUM_DECIMAL_PLACES_IN_CONVERT = 4;
        /// <summary>
        /// Assigned to FileLabel in initialize.
        /// </summary>
        public const string FILELABEL = "Material Property";
        #endregion

        #region "backing variables"

        //fundamental data
        private double _unitWeight;

        //excess pore pressure data
        private GroundwaterSettings.GroundwaterMethod _groundwaterMethod; //groundwater method applied to parent property type.
        /// <summary>
        /// Excess pore pressure inputs, shown together by buildExcessPorePressureTree.
        /// </summary>
        private double _bBar;
        private bool _useMatWeightExcessPP;

        //water surface
        private string _waterSurfaceID; //holds the reference to the water surface id for this material
        /// <summary>
        /// Either the UID of a water grid or the dry marker string; remove_reference_to_water sets
        /// it to an empty string.
        /// </summary>
        private string _waterGridID;
        /// <summary>
        /// Returned by the grid and surface name getters when no water object is chosen.
        /// </summary>
        private const string NONE_SELECTED = "None";

        //pore pressure coefficient data
        private HuType _huType;
        /// <summary>
        /// Reset to 1.0 and 0.0 by restoreDefaults.
        /// </summary>
        private double _huValue;
        private double _ruValue;

        //hydraulic data
        private HydraulicData _hydraulic;

        //stage factors
        private bool _applyStageFactors;
        /// <summary>
        /// Staging counts as active when either this or _applyStageFactors is true (see
        /// IsMaterialDataStaged).
        /// </summary>
        private bool _useGWStageFactors;


        #endregion

        public static System.Collections.Generic.IReadOnlyList <System.Windows.Media.Color> DEFAULT_COLOURS
        {
            get { return _DEFAULT_COLOURS; }
        }
        
        public static double BLEND_MAX_FACTOR
        {
            get { return 0.7; }
        }

        public static double BLEND_STEP_SIZE
        {
            get { return 0.2; }
        }

        /// <summary>
        /// Five entries; DefaultColour cycles through them by index.
        /// </summary>
        private static System.Windows.Media.Color[] _DEFAULT_COLOURS = new System.Windows.Media.Color[]
        {
            System.Windows.Media.Color.FromArgb(255, 167, 147, 195),
            System.Windows.Media.Color.FromArgb(255, 226, 234, 142),
            System.Windows.Media.Color.FromArgb(255, 243, 240, 243),
            System.Windows.Media.Color.FromArgb(255, 225, 145, 201),
            System.Windows.Media.Color.FromArgb(255, 208, 162, 107)
        };

        /// <summary>
        /// Only derived materials get a texture; any other material returns null.
        /// </summary>
        public override string getPackURIForTextureImage()
        {
            string uri = null;
            if (isDerivedMaterial)
            {
                uri = "/RFCApplication;component/Images/yellow_black.png";
            }
            return uri;
        }

        #region IRFCProperty Members


        /// <summary>
        /// Hands out the live dictionary; copyProperties replaces the field with a new dictionary,
        /// so a reference taken earlier no longer tracks this material after a copy.
        /// </summary>
        public StatsDictionary GetStatsMap()
        {
            return propStatsMap;
        }
        private StatsDictionary propStatsMap = new StatsDictionary();

        public string GroupName { get { return "Materials"; } }

        #endregion

        #region "constructors"

        /// <summary>
        /// Creates an instance of the class.
        /// </summary>
        public MaterialData(IStagedProject project, string name, System.Windows.Media.Color colour) 
            : base(name, colour, PropertyTypeString, project)
        {
            // initialize reads StagedProject's units, so it must run after the base constructor
            // has stored the project.
            initialize();
        }

        /// <summary>
        /// Creates a copy an instance of the class.
        /// </summary>
        public MaterialData(IStagedProject project) : base("", System.Windows.Media.Color.FromArgb(255, 0, 0, 0), PropertyTypeString, project)
        {
            initialize();
        }

        public MaterialData(MaterialData other, IStagedProject project) : base(other.Name, other.Colour, other.PropertyType, project)
        {
            // initialize runs first so that _hydraulic and StageFactors exist before copyFrom
            // overwrites their values with those of other.
            initialize();
            copyFrom(other);
        }

        #endregion

        /// <summary>
        /// A bolt source yields a plain material in the bolt's project; any other source also gets
        /// its groundwater method from the project's analysis settings when the project provides
        /// them, so the new material matches the project's groundwater setup.
        /// </summary>
        public static PropertyData addMaterialHandler(PropertyData other)
        {
            if (other is BlockJointBoltData otherbolt)
            {
                return new MaterialData(otherbolt.StagedProject);
            }

            MaterialData newMaterial = new MaterialData(other?.StagedProject);
            if (other?.StagedProject is IAnalysisSettingsProvider provider && newMaterial != null)
            {
                newMaterial.groundwaterMethod = provider.analysisSettings.gwSettings.Method;
            }

            return newMaterial;

        }

        #region "Methods"

        /// <summary>
        /// Wraps the index into the array; for example mod 7 gives 7 % 5 = 2, the third colour. mod
        /// must not be negative, since C# % keeps the sign and the index would fall outside the
        /// array.
        /// </summary>
        public override System.Windows.Media.Color DefaultColour(int mod)
        {
            int newmod = mod % _DEFAULT_COLOURS.Length;
            return _DEFAULT_COLOURS[newmod];
        }

        /// <summary>
        /// performs instantiation of variables and collections
        /// </summary>
        private void initialize()
        {
            // _hydraulic must exist before restoreDefaults, which calls
            // _hydraulic.restoreDefaults.
            material_type = MaterialType.MATERIAL_MATERIAL;
            _hydraulic = new HydraulicData(this);
            FileLabel = MaterialData.FILELABEL;

            restoreDefaults(StagedProject.GetUnits());

            // Created after restoreDefaults, seeded with a MaterialStageFactors built from null,
            // which that class replaces with a new PhreaticCondition.
            StageFactors = new RFC.StageFactors.StageDictionary<MaterialStageFactors>(StagedProject, new MaterialStageFactors(null));
        }

        #region "PropertyData implementation"

        /// <summary>
        /// Does nothing unless other is a MaterialData; material_type is not among the fields
        /// copied here.
        /// </summary>
        public override void copyProperties(PropertyData other)
        {
            if (other is MaterialData otherMat)
            {
                _unitWeight = otherMat._unitWeight;
                _groundwaterMethod = otherMat._groundwaterMethod;
                _useMatWeightExcessPP = otherMat._useMatWeightExcessPP;
                _bBar = otherMat._bBar;
                _waterSurfaceID = otherMat._waterSurfaceID;
                _waterGridID = otherMat._waterGridID;
                _huType = otherMat._huType;
                _huValue = otherMat._huValue;
                _ruValue = otherMat._ruValue;
                // Copies into this material's own hydraulic object instead of sharing other's
                // instance.
                _hydraulic.copyFrom(otherMat._hydraulic);
                StageFactors = new RFC.StageFactors.StageDictionary<MaterialStageFactors>(otherMat.StageFactors); //need to make a shallow copy, leaving references to stages in either side.
                _applyStageFactors = otherMat._applyStageFactors;
                _useGWStageFactors = otherMat._useGWStageFactors;                       
                // A new dictionary built from other's, so later changes to one map are not seen in
                // the other.
                propStatsMap = new StatsDictionary(otherMat.propStatsMap);
            }
        }

        public override object Clone()
        {
            // Goes through the copy constructor, so the clone belongs to the same project.
            return new MaterialData(this, StagedProject);
        }

        /// <summary>The material's inputs in the property window: its unit weight and groundwater method, with the water that method takes.</summary>
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = base.buildTree(proj);
            tree.AddNodeToRoot("UnitWeight");
            tree.AddNodeToRoot("groundwaterMethod");
            // RU_COEFFICIENT shows RuValue, GRIDS shows WaterGrids, and any other method,
            // WATER_SURFACES included, shows WaterSurfs; the tree reflects the method at build
            // time only.
            tree.AddNodeToRoot(groundwaterMethod == GroundwaterSettings.GroundwaterMethod.RU_COEFFICIENT ? "RuValue"
                : groundwaterMethod == GroundwaterSettings.GroundwaterMethod.GRIDS ? "WaterGrids" : "WaterSurfs");
            return tree;
        }

        /// <summary>
        /// Resets every input to its starting value; the two staging flags go through their
        /// properties and so raise change events if they were set, while all other fields change
        /// silently. StageFactors entries are left as they are.
        /// </summary>
        public void restoreDefaults(Units units)
        {
            // The default unit weight is given in base units and converted into the project's
            // units, rounded to NUM_DECIMAL_PLACES_IN_CONVERT places.
            _unitWeight = units.convert_unit_weight(0.02600, NUM_DECIMAL_PLACES_IN_CONVERT);

            if (material_type != MaterialType.MATERIAL_MATERIAL && material_type != MaterialType.MATERIAL_DERIVED)
            {
                material_type = MaterialType.MATERIAL_MATERIAL; //default to material, but derived is ok too.
            }

            _groundwaterMethod = GroundwaterSettings.GroundwaterMethod.WATER_SURFACES;
            _useMatWeightExcessPP = false;
            _bBar = 0;

            // This marker stands for the dry condition; GroundwaterSurfaceName and
            // GroundwaterGridName answer NONE_SELECTED for it.
            _waterSurfaceID = "<RS-WaterCondition-Dry>";
            _waterGridID = "<RS-WaterCondition-Dry>";

            _huType = HuType.CUSTOM;
            _huValue = 1.0;
            _ruValue = 0.0;

            _hydraulic.restoreDefaults(units);

            ApplyStageFactors = false;
            UseGWStageFactors = false;

        }




        /// <summary>
        /// Copy properties from another models MaterialData instance
        /// This is different from a copyfrom, as:
        ///   1) we only need to copy the base variables (not specific interfaces because we are copying from another model)
        ///   2) There may be stage factors to perform a deepcopy on.
        /// </summary>
        /// <param name="otherProp"></param>
        /// <param name="otherStagelist"></param>
        public void fromDifferentProject(MaterialData otherProp, IReadOnlyList<Stage> otherStagelist)
        {
            // The stage list is not used; all copying goes through copyFrom.
            copyFrom(otherProp);
        }

        public override void fromXML(XObjectElement xMaterialData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xMaterialData, xDoc);

            // Material type falls back to MATERIAL_MATERIAL when the element is absent, not to the
            // current value.
            material_type = xMaterialData.Item<MaterialProperty.MaterialType>("MaterialType", MaterialProperty.MaterialType.MATERIAL_MATERIAL);

            // Each Item call passes the current field as its default, so an element missing from
            // the file keeps the value set by restoreDefaults.
            _unitWeight = xMaterialData.Item("UnitWeight", _unitWeight);

            string gwEnumLabel = xMaterialData.Item("groundwaterMethod", EnumViewConverter.GetEnumFileLabel(_groundwaterMethod));
            // Enums are stored as file labels and mapped back through EnumViewConverter, with the
            // current value's label as the fallback.
            _groundwaterMethod = (GroundwaterSettings.GroundwaterMethod)EnumViewConverter.GetEnumValueFromFileLabel(typeof(GroundwaterSettings.GroundwaterMethod), gwEnumLabel);

            _useMatWeightExcessPP = xMaterialData.Item("UseMatWeightExcessPP", _useMatWeightExcessPP);
            _bBar = xMaterialData.Item("BBar", _bBar);

            _waterSurfaceID = xMaterialData.Item("WaterSurfaceID", _waterSurfaceID);
            _waterGridID = xMaterialData.Item("WaterGridID", _waterGridID);

            string enumLabel = xMaterialData.Item("HuType", EnumViewConverter.GetEnumFileLabel(_huType));
            _huType = (HuType)EnumViewConverter.GetEnumValueFromFileLabel(typeof(HuType), enumLabel);
            _huValue = xMaterialData.Item("HuValue", _huValue);
            _ruValue = xMaterialData.Item("RuValue", _ruValue);

            XObjectElement xhydr = xMaterialData.ObjectElement("Hydraulic");
            // Hydraulic data and statistics are read only when their elements exist; otherwise the
            // defaults stay.
            if (xhydr != null)
            {
                _hydraulic.fromXML(xhydr, xDoc);
            }

            // Read in Statistics Dictionary
            XObjectElement statsList = xMaterialData.ObjectElement("propStatsMap");
            if (statsList != null)
            {
                propStatsMap.fromXML(statsList, xDoc, "matData");
            }

            // Unlike the fields above, both flags fall back to false rather than to their current
            // values.
            _applyStageFactors = xMaterialData.Item("ApplyStageFactors", false);
            _useGWStageFactors = xMaterialData.Item("UseGWStageFactors", false);

            // Existing factors are dropped before loading, so no entries from an earlier state
            // remain mixed with the file's.
            StageFactors.Clear();
            int stageFactorsCount = xMaterialData.Item("MaterialStageFactorsCount", 0);
            XObjectElement xStageFactors = xMaterialData.ObjectElement("MaterialStageFactors");
            if (xStageFactors != null)
            {
                foreach (XObjectElement xStageFactor in xStageFactors.ObjectElements())
                {
                    MaterialStageFactors sf = new MaterialStageFactors(null);
                    sf.fromXML(xStageFactor.ObjectElement("Factor"), xDoc);
                    // Each factor is keyed by the stage it resolved while loading;
                    // MaterialStageFactors.fromXML maps a stage ID it cannot find to
                    // Stage.BEFORE_FIRST.
                    this.StageFactors.Add(sf.Stage, sf);
                }
            }
        }


        /// <summary>
        /// Element names written here must stay identical to those read in fromXML, or saved values
        /// fall back to defaults on load.
        /// </summary>
        public override XObjectElement toXML(RFC.XObjectElement xMaterialData, RFC.XDocumentWithMetadata xDoc)
        {
            base.toXML(xMaterialData, xDoc);
            xMaterialData.Item<MaterialType>("MaterialType", material_type);

            xMaterialData.Item("UnitWeight", _unitWeight);

            xMaterialData.Item("groundwaterMethod", RFC.EnumViewConverter.GetEnumFileLabel(_groundwaterMethod));
            xMaterialData.Item("UseMatWeightExcessPP", _useMatWeightExcessPP);
            xMaterialData.Item("BBar", _bBar);
            xMaterialData.Item("WaterSurfaceID", _waterSurfaceID);
            xMaterialData.Item("WaterGridID", _waterGridID);

            xMaterialData.Item("HuType", RFC.EnumViewConverter.GetEnumFileLabel(_huType));
            xMaterialData.Item("HuValue", _huValue);
            xMaterialData.Item("RuValue", _ruValue);

            xMaterialData.Add(_hydraulic.toXML(new XObjectElement("Hydraulic", typeof(HydraulicData)), xDoc));
          
            // Write to Statistics Dictionary
            xMaterialData.Add(propStatsMap.toXML(new XObjectElement("propStatsMap", propStatsMap.GetType()), xDoc, "matData"));

            // Write to Stage Factors
            xMaterialData.Item("ApplyStageFactors", _applyStageFactors);
            xMaterialData.Item("UseGWStageFactors", _useGWStageFactors);
            xMaterialData.Item("MaterialStageFactorsCount", StageFactors.Count);

            XObjectElement xStageFactors = new XObjectElement("MaterialStageFactors", typeof(Dictionary<Stage, MaterialStageFactors>));

            // Factors are written in the dictionary's stage order, each wrapped in a StageFactor
            // element whose Factor child is the part fromXML reads back.
            foreach (KeyValuePair<Stage, MaterialStageFactors> kv in StageFactors.OrderedStageValues())
            {
                XObjectElement xStageFactor = new XObjectElement("StageFactor", kv.GetType());
                xStageFactor.Add(kv.Value.toXML(new XObjectElement("Factor", typeof(MaterialStageFactors)), xDoc));
                xStageFactors.Add(xStageFactor);
            }
            xMaterialData.Add(xStageFactors);

            return xMaterialData;
        }

        #endregion

        /// <summary>
        /// Only unit weight and hydraulic data change with units; B-bar, Hu and Ru are written back
        /// untouched.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Assigned through the property, so a change event is raised when the rounded result
            // differs from the old value.
            UnitWeight = Units.SpecialConversions(_unitWeight, oldUnit, newUnit, Unit.UnitType.UNIT_DENSITY_ACTUAL, NUM_DECIMAL_PLACES_IN_CONVERT);
            Hydraulic.ConvertToUnit(oldUnit, newUnit);

        }

        #endregion

        #region "Public Properties"

        [System.ComponentModel.DisplayName("Unit Weight")]
        [DisplayProperty("Unit Weight", "(0,inf)", Unit.UnitType.UNIT_DENSITY_ACTUAL, "UnitWeight")]
        [SearchableProperty(true, true)]
        [RFC.StatisticalPropertyAttribute()]
        public double UnitWeight
        {
            get { return _unitWeight; }
            set
            {
                // Exact comparison: an event fires only when the value really changes, carrying
                // old and new values; every setter in this class follows the same pattern.
                if (_unitWeight != value)
                {
                    double savevalue = _unitWeight;
                    _unitWeight = value;
                    base.RaisePropertyChanged("UnitWeight", savevalue, value,null);
                }
            }
        }

        [DisplayProperty("Groundwater Method", "groundwaterMethod")]
        [ComboProperty(typeof(GroundwaterSettings.GroundwaterMethod))]
        [ResettingPropertyAttribute()]
        public GroundwaterSettings.GroundwaterMethod groundwaterMethod
        {
            get { return this._groundwaterMethod; }
            set
            {
                if (this._groundwaterMethod != value)
                {
                    GroundwaterSettings.GroundwaterMethod savevalue = _groundwaterMethod;
                    _groundwaterMethod = value;
                    base.RaisePropertyChanged("groundwaterMethod", savevalue, value,null);
                }
            }
        }


        [DisplayProperty("B-bar", "BBar")]
        public double BBar
        {
            get { return _bBar; }
            set
            {
                if (_bBar != value)
                {
                    double savevalue = _bBar;
                    _bBar = value;
                    base.RaisePropertyChanged("BBar", savevalue, value,null);
                }
            }
        }

        [DisplayProperty("Material weight creates excess pore pressure", "UseMatWeightExcessPP")]
        public bool UseMatWeightExcessPP
        {
            get { return _useMatWeightExcessPP; }
            set
            {
                if (_useMatWeightExcessPP != value)
                {
                    bool savevalue = _useMatWeightExcessPP;
                    _useMatWeightExcessPP = value;
                    base.RaisePropertyChanged("UseMatWeightExcessPP", savevalue, value,null);
                }
            }
        }

        [DisplayProperty("Water Surface", "WaterSurfs")]
        [ListComboPropertyDataProperty(typeof(PhreaticCondition), "Name", "WaterSurfaceID", "UID")]
        public List<PhreaticCondition> WaterSurfs
        {
            // Builds a new list on each read: a default PhreaticCondition first, then the
            // project's water surfaces when the project provides them.
            get
            {
                List<PhreaticCondition> returnList = new List<PhreaticCondition>();
                returnList.Add(new PhreaticCondition());


                List<PhreaticCondition> waterSurfLst = (StagedProject as IPhreaticWaterProvider)?.getPhreaticWaterSurfaceProperties();

                if (waterSurfLst != null && waterSurfLst.Any()) { returnList.AddRange(waterSurfLst); }

                return returnList;
            }

            // Assignments are ignored; the chosen surface is held in WaterSurfaceID, which the
            // attribute above names.
            set { }

        }

        [DisplayProperty("Water Surface", "WaterSurfaceID")]
        [ResettingPropertyAttribute()]
        public string WaterSurfaceID
        {
            get { return _waterSurfaceID; }
            set
            {
                if (_waterSurfaceID != value)
                {
                    string savevalue = _waterSurfaceID;
                    _waterSurfaceID = value;
                    base.RaisePropertyChanged("WaterSurfaceID", savevalue, value, null);
                }
            }
        }

        [DisplayProperty("Grid", "WaterGrids")]
        [ListComboPropertyDataProperty(typeof(PhreaticCondition), "Name", "WaterGridID", "UID")]
        public List<PhreaticCondition> WaterGrids
        {
            get
            {
                List<PhreaticCondition> returnList = new List<PhreaticCondition>();
                returnList.Add(new PhreaticCondition());

                IPhreaticWaterProvider waterProvider = StagedProject as IPhreaticWaterProvider;
                // Without a water provider the list holds only the default entry.
                if (waterProvider is null) { return returnList; }

                returnList.AddRange(waterProvider.getWaterGridsProperties());

                return returnList;
            }

            set { }

        }

        /// <summary>
        /// Id for the chosen water grid
        /// </summary>
        [DisplayProperty("Grid (Total Head)", "WaterGridID")]
        public string WaterGridID
        {
            get { return _waterGridID; }
            set
            {
                if (_waterGridID != value)
                {
                    string savevalue = _waterGridID;
                    _waterGridID = value;
                    base.RaisePropertyChanged("WaterGridID", savevalue, value, null);
                }
            }
        }

        /// <summary>
        /// Name of the chosen water grid (e.g. for the report)
        /// </summary>
        [DisplayProperty("Grid", "GroundwaterGridName")]
        public string GroundwaterGridName
        {
            get
            {
                // For a grid UID, searches the project's geometry for childless PWPPointSetNode
                // nodes and returns the matching node's name, or null when none matches.
                if (WaterGridID != "<RS-WaterCondition-Dry>")
                {
                    GeometryNode gridnode =
                        ((StagedProject as CAD3DProject).GeomGraph.GeometryNodes.Where(
                        node =>
                        ((node is PWPPointSetNode) &&
                        !((PWPPointSetNode)node).Children.Any()))).ToList().Find((g) => g.UID == WaterGridID);
                    if (gridnode is null) { return null; }
                    return gridnode.Name;
                }
                return NONE_SELECTED;
            }
        }

        /// <summary>
        /// Name of the chosen gw water surface (e.g for the report)
        /// </summary>
        [DisplayProperty("Water Surface", "GroundwaterSurfaceName")]
        public string GroundwaterSurfaceName
        {
            get
            {
                // An empty ID, as left by remove_reference_to_water, is treated like the dry
                // marker and gives NONE_SELECTED.
                if (WaterSurfaceID != string.Empty && WaterSurfaceID != "<RS-WaterCondition-Dry>")
                {
                    // Looks the UID up in WaterSurfs and returns null when no surface matches.
                    return
                        WaterSurfs?.Where(x => x.UID == WaterSurfaceID)
                            .FirstOrDefault()?.Name;
                }
                return NONE_SELECTED;
            }
        }

        [DisplayName("Hu Type")]
        [DisplayProperty("Hu Type", "huType")]
        [ComboProperty(typeof(HuType))]
        [ResettingPropertyAttribute()]
        public HuType huType
        {
            get { return this._huType; }
            set
            {
                if (this._huType != value)
                {
                    HuType savevalue = _huType;
                    _huType = value;
                    base.RaisePropertyChanged("huType", savevalue, value, null);
                }
            }
        }

        [DisplayProperty("Hu", "HuValue")]
        public double HuValue
        {
            get { return _huValue; }
            set
            {
                if (_huValue != value)
                {
                    double savevalue = _huValue;
                    _huValue = value;
                    base.RaisePropertyChanged("HuValue", savevalue, value, null);
                }
            }
        }

        [DisplayProperty("Ru Value", "RuValue")]
        [RFC.StatisticalPropertyAttribute()]
        public double RuValue
        {
            get { return _ruValue; }
            set
            {
                if (_ruValue != value)
                {
                    double savevalue = _ruValue;
                    _ruValue = value;
                    base.RaisePropertyChanged("RuValue", savevalue, value, null);
                }
            }
        }

        /// <summary>
        /// Clears every reference this material holds to a removed water object; the IDs are set
        /// straight on the fields, so no change events are raised. For example, deleting the
        /// surface whose UID equals _waterSurfaceID leaves "" there, which GroundwaterSurfaceName
        /// reports as NONE_SELECTED.
        /// </summary>
        public void remove_reference_to_water(string id_to_kill)
        {
            if (Hydraulic.Phreatic.UID == id_to_kill) { Hydraulic.Phreatic = new PhreaticCondition(); }
            if (_waterSurfaceID == id_to_kill) { _waterSurfaceID = ""; }
            if (_waterGridID == id_to_kill) { _waterGridID = ""; }
        }

        /// <summary>
        /// Hydraulic Class containing Hydraulic Data, Water Condition and the Hydraulic Method
        /// </summary>
        [DisplayProperty("Hydraulic Data", "Hydraulic")]
        public HydraulicData Hydraulic
        {
            get { return _hydraulic; }
        }

        #endregion "Public Properties"

        /// <summary>
        /// Builds a tree of properties that need to be applied for the "Excess Pore Pressure" checkbox.
        /// </summary>
        /// <returns></returns>
        public RFCPropertyTree buildExcessPorePressureTree()
        {
            // Rooted at this material, holding only the two excess pore pressure inputs.
            RFCPropertyTree tree = new RFCPropertyTree(this);

            tree.AddNodeToRoot("BBar");
            tree.AddNodeToRoot("UseMatWeightExcessPP");

            return tree;
        }

        public bool ApplyStageFactors
        {
            get { return _applyStageFactors; }
            set
            {
                if (_applyStageFactors != value)
                {
                    bool savevalue = _applyStageFactors;
                    _applyStageFactors = value;
                    RaisePropertyChanged("ApplyStageFactors", savevalue, value, null);
                }
            }
        }

        public bool UseGWStageFactors
        {
            get { return _useGWStageFactors; }
            set
            {
                if (_useGWStageFactors != value)
                {
                    bool savevalue = _useGWStageFactors;
                    _useGWStageFactors = value;
                    RaisePropertyChanged("UseGWStageFactors", savevalue, value, null);
                }
            }
        }

        /// <summary>
        /// Stage related variables
        /// </summary>
        public RFC.StageFactors.StageDictionary<MaterialStageFactors> StageFactors { get; set; }

        /// <summary>
        /// Checks to see if the material data has been staged
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public bool IsMaterialDataStaged(Stage s)
        {
            // Requires a staging flag, a non-null stage and a stage known to StageFactors; whether
            // a factor exists for s is checked separately by getMaterialDataAtStage.
            return ((ApplyStageFactors || UseGWStageFactors) && s != null && StageFactors.ProjectContainsStage(s));

        }

        /// <summary>
        /// Used by the PropEditorVM to get the values at a particular stage.
        /// Called from the Material to get a copy of the material data that applies at a stage when staging is in effect
        /// The material data contains a stageFactors property that manages the different values to use 
        /// for a stage that is not the current stage
        /// <para>
        /// When the material data is not staged at s, this material data itself is returned
        /// </para>
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public MaterialData getMaterialDataAtStage(Stage s)
        {

            MaterialStageFactors msf;

            // Both the staging check and an entry for s are needed; otherwise the caller gets this
            // instance itself, so changing the result then changes this material.
            if (IsMaterialDataStaged(s) && StageFactors.TryGetValue(s, out msf))
            {
                // A copy, so the stage's values do not overwrite this material's own inputs.
                MaterialData sp = new MaterialData(this, StagedProject);

                sp.Hydraulic.Phreatic = msf.PhreaticCondition;

                // The stage's water type chooses the groundwater method: a point set selects GRIDS
                // with that grid's UID, a user value selects RU_COEFFICIENT and keeps the copied
                // Ru value, a water surface selects that surface, and any type not listed keeps
                // the copied method.
                if (msf.PhreaticCondition.Type == PhreaticCondition.WaterType.PWP_POINT_SET)
                {
                    sp.WaterGridID = msf.PhreaticCondition.UID;
                    sp.groundwaterMethod = GroundwaterSettings.GroundwaterMethod.GRIDS;
                }
                else if (msf.PhreaticCondition.Type == PhreaticCondition.WaterType.USER_DEFINED_VALUE)
                {
                    sp.groundwaterMethod = GroundwaterSettings.GroundwaterMethod.RU_COEFFICIENT;
                }
                else if (msf.PhreaticCondition.Type == PhreaticCondition.WaterType.WATER_SURFACE)
                {
                    sp.WaterSurfaceID = msf.PhreaticCondition.UID;
                    sp.groundwaterMethod = GroundwaterSettings.GroundwaterMethod.WATER_SURFACES;
                }
                else if(msf.PhreaticCondition.Type == PhreaticCondition.WaterType.DRY)
                {
                    // A dry stage is expressed as water surfaces with the dry marker, so
                    // GroundwaterSurfaceName on the copy gives NONE_SELECTED.
                    sp.groundwaterMethod = GroundwaterSettings.GroundwaterMethod.WATER_SURFACES;
                    sp.WaterSurfaceID = "<RS-WaterCondition-Dry>";
                }

                return sp;
            }
            else
            {
                return this;
            }
        }

        #region "IFRCStreamStorage for HandleVersioningClass"


        /// <summary>
        /// Explicit interface member forwarding to the base ID.
        /// </summary>
        string IMaterialStrength.ID => base.ID;


        #endregion
    }
}
