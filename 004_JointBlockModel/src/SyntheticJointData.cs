/*
 * Holds the settings for one synthetic joint set: the joint property it points to by ID, the
 * orientation method (dip/dip direction or Fisher) with its Fisher parameters, the spacing option,
 * four statistical distributions for dip, dip direction, spacing and radius, and a list of 3D
 * joint set locations. Every constructor runs initialize, which creates the four StatsDistribution
 * objects, fills defaults from the project's property library, and then registers those same
 * objects in a stats map that links back to this instance. Later copies and XML reads write into
 * the existing objects with CopyFrom, so the map stays valid. Values move between instances
 * through copyProperties, and to and from XML through toXML and fromXML, which use matching keys.
 * A static helper repoints joint IDs when a joint property is replaced, and a second static class
 * holds two operation value descriptors.
 */
using RFC;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using devDept.Geometry;
using System.Windows.Media;
using OperationFramework.OperationDescriptors;

namespace JointBlock_Model
{
    /// <summary>
    /// One property record in a project's property library; the interfaces it lists expose its
    /// statistics, grouping, import, Fisher orientation and unit handling.
    /// </summary>
    public class SyntheticJointData : PropertyData, IRFCProperty, IRFCStatsProperty, IGroupableProperty, IImportableProperty,iFisherDistributionProperty, IUnitConvertable
    {
        /// <summary>
        /// Returns null, so this property type supplies no pack URI for a texture image.
        /// </summary>
        public override string getPackURIForTextureImage()
        {
            return null;
        }

        /// <summary>
        /// Read-only view over the palette array, so callers can read the default colours but
        /// cannot replace entries through this property.
        /// </summary>
        public static IReadOnlyList<Color> DEFAULT_COLOURS => _DEFAULT_COLOURS;

        /// <summary>
        /// Palette indexed by DefaultColour; its length of five sets the wrap-around point.
        /// </summary>
        private static Color[] _DEFAULT_COLOURS = 
        {
            Color.FromArgb(255, 245, 167, 66), //yellow
            Color.FromArgb(255, 197, 245, 66), //green
            Color.FromArgb(255, 245, 215, 66),
            Color.FromArgb(255, 79, 173, 240), //blue
            Color.FromArgb(255, 108, 235, 178)
        };

        /// <summary>
        /// Expression-bodied, so each read evaluates the literal; no field backs these two values.
        /// </summary>
        public static double BLEND_MAX_FACTOR => 0.7;
        public static double BLEND_STEP_SIZE => 0.2;
        // overloaded constructor to create SyntheticJointData from all given parameters
        public SyntheticJointData(IStagedProject project, string name, Color colour)
            : base(name, colour, PROPERTY_TYPE_STRING, project)
        {
            // initialize must run in every constructor, because it creates the stats objects that
            // the mean properties and the stats map dereference.
            initialize();
        }
        // overloaded constructor to create SyntheticJointData from inputting a project only
        public SyntheticJointData(IStagedProject project) :
            base("", Color.FromArgb(255, 0, 0, 0), PROPERTY_TYPE_STRING, project)
        {
            // Starts with an empty name and opaque black; initialize then fills the joint and
            // distribution defaults.
            initialize();
        }

        //copy constructor
        public SyntheticJointData(SyntheticJointData other) :
            base(other.Name, other.Colour, other.PropertyType, other.StagedProject)
        {
            // initialize runs first so the stats objects and map exist; copyFrom then overwrites
            // the defaults with the other instance's values.
            initialize();
            copyFrom(other);
        }

        /// <summary>
        /// Wraps the index into the palette, e.g. mod 7 gives 7 % 5 = 2 and the third colour, while
        /// mod 3 is used as is; this holds for a non-negative mod.
        /// </summary>
        public override Color DefaultColour(int mod)//sets default colour
        {
            // either use a value as is if it's in range, or use remainder
            int usedMod = mod % _DEFAULT_COLOURS.Length;

            return _DEFAULT_COLOURS[usedMod];
        }
        private void initialize()
        //sets up the file label and values of the syntheticjoints
        {
            FileLabel = FILELABEL;
            // The four distributions are created before restoreDefaults, which calls
            // set_all_values on them, and before initStatsMap, which registers them.
            DipStats = new StatsDistribution(0, true);
            DipDirectionStats = new StatsDistribution(0, true);
            SpacingStats = new StatsDistribution(0, true);
            RadiusStats = new StatsDistribution(0, true);
            // Runs after the stats objects exist and before initStatsMap, so the map holds the
            // same objects that now carry the default values.
            restoreDefaults(StagedProject.GetUnits());
            //set up stats map
            initStatsMap();

        }

        /// <summary>
        /// Both branches return a fresh default instance on the source's project; no values are
        /// copied from other, and a null other passes a null project to the constructor.
        /// </summary>
        public static PropertyData addSyntheticJointHandler(PropertyData other)
        {// could be a project copy or an orientation property copy
            if (other is SyntheticJointData syntheticJointData)
            {// now create new SyntheticJointData
                return new SyntheticJointData(syntheticJointData.StagedProject);
            }
            else
            {
                return new SyntheticJointData(other?.StagedProject);
            }
        }

        public override void copyProperties(PropertyData other)
        //copies all the parameters from one syntheticjoint to another
        {

            // Acts only when other is a SyntheticJointData; any other property type leaves this
            // instance unchanged and raises no notification.
            if (other is SyntheticJointData otherJoint)
            {
                JointPropertyID = otherJoint.JointPropertyID;
                // Copies the orientation method and, on the same line, FisherK.
                jointOrientationDistributionMethod =otherJoint.jointOrientationDistributionMethod;                FisherK = otherJoint.FisherK;
                FisherStDv = otherJoint.FisherStDv;
                FisherDistOption = otherJoint.FisherDistOption;
                SpacingOption = otherJoint.SpacingOption;
                // The stats are copied into the existing objects instead of being reassigned,
                // which keeps the stats map entries and their backing_class link pointing at this
                // instance's objects.
                DipStats.CopyFrom(otherJoint.DipStats);
                DipDirectionStats.CopyFrom(otherJoint.DipDirectionStats);
                SpacingStats.CopyFrom(otherJoint.SpacingStats);
                RadiusStats.CopyFrom(otherJoint.RadiusStats);
                // The locations are rebuilt as new Point3D objects, so the two instances do not
                // share point objects in their lists.
                JointSetLocations.Clear();
                foreach (Point3D otherLocation in otherJoint.JointSetLocations)
                {
                    JointSetLocations.Add(new Point3D(otherLocation.X, otherLocation.Y, otherLocation.Z));
                }
                // A single notification is raised after all fields are copied, instead of one per
                // field.
                RaisePropertyChanged("copyProperties");
            }
        }

        /// <summary>
        /// Delegates to the copy constructor, so a clone gets its own stats objects and its own
        /// stats map.
        /// </summary>
        public override object Clone() => new SyntheticJointData(this);

        public void restoreDefaults(Units units)
        //restore all the default values of the syntheticjointdata
        {
            // Takes the first JointData in the project's property library as the default joint;
            // when the library has none, the ID becomes an empty string, and JointProperty then
            // resolves to null.
            var jointProps = ((StagedProject as IPropertyProject).PropertyLibrary).Where(x => x is JointData);
            JointPropertyID = jointProps.FirstOrDefault()?.ID ?? string.Empty;
            // Defaults set the Fisher K value as the active Fisher option, with plain dip/dip
            // direction orientation and true spacing.
            FisherK = 70;
            FisherStDv = 5;
            FisherDistOption = iFisherDistributionProperty.fisherDistOption.FisherK;
            jointOrientationDistributionMethod = JointOrientationDistributionMethod.DIP_DIP_DIRECTION;
            SpacingOption = eSpacingOption.TRUE;
            DipStats.set_all_values(45, StatsDistribution.StatsDistributionType.Fixed, 2, 5, 5, true);//sets the dip to a fixed distribution with mean 45 and std deviation 2,
                                                                                                       //truncated from 5 to 5.
            DipDirectionStats.set_all_values(125, StatsDistribution.StatsDistributionType.Fixed, 2, 6, 6, true);//sets the dip direction to a fixed distribution with a mean of 125, std dev 2, truncated 6,6
            SpacingStats.set_all_values(5, StatsDistribution.StatsDistributionType.Fixed, 1, 3, 3, true);//sets the spacing to a fixed distribution with a mean of 5, std dev1, truncated from 3 to 3
            RadiusStats.set_all_values(50, StatsDistribution.StatsDistributionType.Fixed, 10, 30, 30, true);//sets the radius to a fixed distribution with a mean of 50, std dev 10, truncated from 30 to 30.
            // A reset leaves no joint set locations.
            JointSetLocations.Clear();
        }

        // XML-related

        public void fromDifferentProject(SyntheticJointData otherProp, IReadOnlyList<Stage> otherStagelist)
        //copies from a SyntheticJointData of a different project
        {
            // The other project's stage list is not used here; the values come across through
            // copyFrom alone.
            copyFrom(otherProp);
        }

        public override void fromXML(XObjectElement xSyntheticJointData, XDocumentWithMetadata xDoc)
        //Wen importing, imports XML from the file. Note the key names used to import and export must be the same as leads to errors otherwise.
        {
            // The base class reads the common property fields first, and then each typed field is
            // read by its own key.
            base.fromXML(xSyntheticJointData, xDoc);
            // Each Item call gets the current value as its default argument, so the values set by
            // initialize serve as fallbacks on import.
            JointPropertyID = xSyntheticJointData.Item("JointPropertyID", JointPropertyID);
            FisherK = xSyntheticJointData.Item("FisherK", FisherK);
            FisherStDv = xSyntheticJointData.Item("FisherStDv", FisherStDv);
            FisherDistOption = xSyntheticJointData.Item<iFisherDistributionProperty.fisherDistOption>("FisherDistOption", FisherDistOption);
            jointOrientationDistributionMethod = xSyntheticJointData.Item<JointOrientationDistributionMethod>("jointOrientationDistributionMethod",jointOrientationDistributionMethod);
            SpacingOption = xSyntheticJointData.Item<eSpacingOption>("SpacingOption", SpacingOption);
            // The values read are copied into the existing DipStats object, so the stats map filled
            // by initStatsMap in the constructor and its backing_class link stay valid.
            DipStats.CopyFrom(xSyntheticJointData.Item("DipStats", DipStats));
            // Same CopyFrom pattern as DipStats, so the stats map keeps valid references for all
            // four distributions.
            DipDirectionStats.CopyFrom(xSyntheticJointData.Item("DipDirectionStats", DipDirectionStats));
            SpacingStats.CopyFrom(xSyntheticJointData.Item("SpacingStats", SpacingStats));
            RadiusStats.CopyFrom(xSyntheticJointData.Item("RadiusStats", RadiusStats));
            // The list is cleared before reading, so an import replaces the locations rather than
            // adding to them.
            JointSetLocations.Clear();
            // The count is read first and defaults to 0; with no count key the loop does not run
            // and the list stays empty.
            int numJointSetLocations = xSyntheticJointData.Item("numJointSetLocations", 0);
            var xjointSetLocations = xSyntheticJointData.ObjectElement("JointSetLocations");
            Point3D defaultLocation = new Point3D(0, 0, 0);//initialize to 0
            for (int i = 0; i < numJointSetLocations; i++)
            {
                // Keys are 1-based and match toXML, e.g. a count of 3 reads jointSetLocation1,
                // jointSetLocation2 and jointSetLocation3.
                var loc = xjointSetLocations.Item(String.Concat("jointSetLocation", (i + 1).ToString()), defaultLocation);//this will return the default location if the location is not valid
                JointSetLocations.Add(loc);

            }

        }
        public override XObjectElement toXML(RFC.XObjectElement xSyntheticJointData, XDocumentWithMetadata xDoc)
        //writes the syntheticjointdata to an xml file. Note key names have to be same as imported for importing to be successful.
        {
            // Each key written here must match the key that fromXML reads, or that value falls
            // back to its default on import.
            base.toXML(xSyntheticJointData, xDoc);
            xSyntheticJointData.Item("JointPropertyID", JointPropertyID);
            xSyntheticJointData.Item("FisherK", FisherK);
            xSyntheticJointData.Item("FisherStDv", FisherStDv);
            xSyntheticJointData.Item("FisherDistOption", FisherDistOption);
            xSyntheticJointData.Item("jointOrientationDistributionMethod", jointOrientationDistributionMethod);
            xSyntheticJointData.Item("SpacingOption", SpacingOption);
            xSyntheticJointData.Item("DipStats", DipStats);
            xSyntheticJointData.Item("DipDirectionStats", DipDirectionStats);
            xSyntheticJointData.Item("SpacingStats", SpacingStats);
            xSyntheticJointData.Item("RadiusStats", RadiusStats);
            // The count is written so that fromXML knows how many numbered location keys to read.
            xSyntheticJointData.Item("numJointSetLocations", JointSetLocations.Count);
            // The locations go into their own child element, which fromXML reads back with
            // ObjectElement("JointSetLocations").
            var xjointSetLocations = new XObjectElement("JointSetLocations", typeof(int), xDoc);
            // Numbering starts at 1, matching the 1-based keys that fromXML builds.
            int i = 1;
            foreach (var pt in JointSetLocations)
            {
                xjointSetLocations.Item("jointSetLocation" + (i++).ToString(), pt);//point3d converted into item with key
            }
            xSyntheticJointData.Add(xjointSetLocations);
            return xSyntheticJointData;
        }

        // IUnitConvertable
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
        }

        // JointData variables and methods

        //adding the spacing definition dropdown to the syntheticjointdata window
        public const int NUM_DECIMAL_PLACES_IN_CONVERT = 4;

        /// <summary>
        /// ComboProperty shows eSpacingOption as a dropdown; the setter raises a notification only
        /// when the value actually changes.
        /// </summary>
        [DisplayProperty("Orientation Definition Method", "SpacingOption"),
        ComboProperty(typeof(eSpacingOption))]
        public eSpacingOption SpacingOption
        {
            get { return _SpacingOption; }
            set
            {
                if (_SpacingOption != value)
                {
                    _SpacingOption = value;
                    RaisePropertyChanged("SpacingOption");
                }
            }
        }
        private eSpacingOption _SpacingOption;

        //adding dropdown to syntheticjoint window for JointOrientationDistributionMethod
        [DisplayProperty("Orientation Definition Method", "jointOrientationDistributionMethod"),
        ComboProperty(typeof(JointOrientationDistributionMethod))]
        public JointOrientationDistributionMethod jointOrientationDistributionMethod
        {
            // Same change-only notification pattern as SpacingOption; setting
            // useFisherDistribution also passes through this setter.
            get { return _jointOrientationDistributionMethod; }
            set
            {
                if (_jointOrientationDistributionMethod != value)
                {
                    _jointOrientationDistributionMethod = value;
                    RaisePropertyChanged("jointOrientationDistributionMethod");

                }
            }
        }
        private JointOrientationDistributionMethod _jointOrientationDistributionMethod;

        // adds a text box to the syntheticjoints entry window for entering Fisher K value
        [DisplayProperty("Fisher K", "FisherK")]
        public double FisherK
        {
            get { return _FisherK; }
            set
            {
                // An exact double comparison decides whether the value changed, so setting the
                // same value raises no notification.
                if (_FisherK != value)
                {
                    _FisherK = value;
                    RaisePropertyChanged("FisherK");
                }
            }
        }
        private double _FisherK;

        public bool CanRandomize()
        //checks whether any of the syntheticjoint properties can be randomized
        {
            // Example: the defaults (all four Fixed, DIP_DIP_DIRECTION) give false; switching only
            // the orientation to FISHER, or any one distribution away from Fixed, gives true.
            if (DipStats.dist != StatsDistribution.StatsDistributionType.Fixed ||
                DipDirectionStats.dist != StatsDistribution.StatsDistributionType.Fixed ||
                RadiusStats.dist != StatsDistribution.StatsDistributionType.Fixed ||
                SpacingStats.dist != StatsDistribution.StatsDistributionType.Fixed ||
                jointOrientationDistributionMethod == JointOrientationDistributionMethod.FISHER)
            //Checks whether any distribution is not fixed, or whether the fisher distribution is used for the orientation.
            {
                return true;
            }
            return false;

        }

        /// <summary>
        /// The range string is display metadata; the shown code does not enforce it on the mean.
        /// </summary>
        [DisplayProperty("Mean Dip", "[0,90]", Unit.UnitType.LENGTH_ANGLE, "DipStats")]
        [StatisticalProperty]
        public StatsDistribution DipStats { get; set; }

        /// <summary>
        /// Reads and writes DipStats.mean directly, so it raises no change notification of its own.
        /// </summary>
        [DisplayProperty("Mean Dip", "[0,90]", Unit.UnitType.LENGTH_ANGLE, "DipMean")]
        public double DipMean
        {
            get { return DipStats.mean; }
            set { DipStats.mean = value; }
        }


        [DisplayProperty("Mean Dip Direction", "[0,360]", Unit.UnitType.LENGTH_ANGLE, "DipDirectionStats")]
        [StatisticalProperty]
        public StatsDistribution DipDirectionStats { get; set; }
        /// <summary>
        /// Passes through to DipDirectionStats.mean, which FisherDipDirection also aliases.
        /// </summary>
        [DisplayProperty("Mean Dip Direction", "[0,360]", Unit.UnitType.LENGTH_ANGLE, "DipDirectionMean")]
        public double DipDirectionMean
        {
            get { return DipDirectionStats.mean; }
            set { DipDirectionStats.mean = value; }
        }


        [DisplayProperty("Mean Radius", "(0,inf)", Unit.UnitType.POSITION, "RadiusStats")]
        [StatisticalProperty]
        public StatsDistribution RadiusStats { get; set; }
        /// <summary>
        /// Passes through to RadiusStats.mean with no change notification.
        /// </summary>
        [DisplayProperty("Mean Radius", "(0,inf)", Unit.UnitType.POSITION, "RadiusMean")]
        public double RadiusMean
        {
            get { return RadiusStats.mean; }
            set { RadiusStats.mean = value; }
        }


        [DisplayProperty("Mean Spacing", "[0.1,inf)", Unit.UnitType.POSITION, "SpacingStats")]
        [StatisticalProperty]
        public StatsDistribution SpacingStats { get; set; }
        /// <summary>
        /// Passes through to SpacingStats.mean with no change notification.
        /// </summary>
        [DisplayProperty("Mean Spacing", "[0.1,inf)", Unit.UnitType.POSITION, "SpacingMean")]
        public double SpacingMean
        {
            get { return SpacingStats.mean; }
            set { SpacingStats.mean = value; }
        }

        /// <summary>
        /// A plain auto-property, so changing the ID raises no notification; the joint object is
        /// resolved from it on each read of JointProperty.
        /// </summary>
        public string JointPropertyID { get; set; }
        [DisplayProperty("Joint Property", "JointProperty")]
        public JointData JointProperty
        {
            get
            {
                // The lookup runs on every read and yields null when the ID is empty, the project
                // is not an IPropertyProject, or no JointData in the library has that ID.
                JointData jointData = null;
                if (!string.IsNullOrEmpty(JointPropertyID))
                {
                    var project = StagedProject as IPropertyProject;
                    if (project != null)
                    {
                        jointData = project.PropertyLibrary.Where(x => x is JointData && x.ID == JointPropertyID).FirstOrDefault() as JointData;
                    }
                }
                return jointData;
            }
        }

        /// <summary>
        /// Null whenever JointProperty resolves to null.
        /// </summary>
        [DisplayProperty("Joint Property", "JointPropertyName")]
        public string JointPropertyName => JointProperty?.Name;

        /// <summary>
        /// Locations are serialized one key per point by toXML, and a reset or import clears them.
        /// </summary>
        public List<devDept.Geometry.Point3D> JointSetLocations { get; set; } = new List<Point3D>();
        /// <summary>
        /// Filled once by initStatsMap; its entries are the stats objects created in initialize,
        /// which is why the copy and import paths use CopyFrom instead of assigning new objects.
        /// </summary>
        private StatsDictionary propStatsMap = new StatsDictionary();

        public StatsDictionary GetStatsMap() => propStatsMap;

        /// <summary>
        /// Each distribution is stored under the same string as its property name and its
        /// prop_name, and backing_class points back to this instance.
        /// </summary>
        protected void initStatsMap()
        {
            propStatsMap.Add("DipStats", DipStats);
            DipStats.prop_name = "DipStats";
            DipStats.backing_class = this;

            propStatsMap.Add("DipDirectionStats", DipDirectionStats);
            DipDirectionStats.prop_name = "DipDirectionStats";
            DipDirectionStats.backing_class = this;

            propStatsMap.Add("SpacingStats", SpacingStats);
            SpacingStats.prop_name = "SpacingStats";
            SpacingStats.backing_class = this;

            propStatsMap.Add("RadiusStats", RadiusStats);
            RadiusStats.prop_name = "RadiusStats";
            RadiusStats.backing_class = this;
        }
        //Key name for this group of Syntheticdata properties
        public string GroupName => FILELABEL;

        /// <summary>
        /// Used as FileLabel, GroupName and DisplayNameOfType, so one change renames all three.
        /// </summary>
        public const string FILELABEL = "Synthetic Joint Data";
        /// <summary>
        /// Passed as the property type by the first two constructors; the copy constructor takes
        /// the other instance's PropertyType instead.
        /// </summary>
        public static string PROPERTY_TYPE_STRING = "Synthetic Joint Property";

        public string DisplayNameOfType => FILELABEL;

        // enum for different joint orientation generation methods
        public enum JointOrientationDistributionMethod
        {
            /// <summary>
            /// Each entry carries a display label followed by a second, file-label string.
            /// </summary>
            [DescriptionWithFileLabel("Dip/Dip Direction", "DipDipDirection")]
            DIP_DIP_DIRECTION,
            [DescriptionWithFileLabel("Fisher", "Fisher")]
            FISHER
        }
        //enum for the definition of spaicng dropdown menu
        public enum eSpacingOption
        {
            /// <summary>
            /// The display label is listed first, then the file-label string, as in
            /// JointOrientationDistributionMethod.
            /// </summary>
            [DescriptionWithFileLabel("True Spacing", "TrueSpacing")]
            TRUE,
            [DescriptionWithFileLabel("Apparent Spacing", "ApparentSpacing")]
            APPARENT,
        }

        #region IFisherDistributionProperty Members

        public bool useFisherDistribution
        {
            // Maps the Fisher flag onto the orientation method: true selects FISHER and false
            // selects DIP_DIP_DIRECTION, with notification raised through that property's setter.
            get { return jointOrientationDistributionMethod == JointOrientationDistributionMethod.FISHER; }
            set { jointOrientationDistributionMethod = (value ? JointOrientationDistributionMethod.FISHER : JointOrientationDistributionMethod.DIP_DIP_DIRECTION); ; }
        }

        public double FisherDip
        {
            // The Fisher mean dip shares its storage with DipMean, and so with DipStats.mean;
            // changing one changes the others.
            get { return DipMean; }
            set { DipMean = value; }
        }

        public double FisherDipDirection
        {
            // Shares its storage with DipDirectionMean, and so with DipDirectionStats.mean.
            get { return DipDirectionMean; }
            set { DipDirectionMean = value; }
        }

        public double FisherStDv
        {
            get { return FisherStDv_; }
            // Unlike FisherK, this setter raises no change notification.
            set { FisherStDv_ = value; }
        }
        private double FisherStDv_;

        private iFisherDistributionProperty.fisherDistOption _FisherDistOption;
        [DisplayProperty("Fisher Distribution Option", "FisherDistOption")]
        [ComboProperty(typeof(iFisherDistributionProperty.fisherDistOption))]
        public iFisherDistributionProperty.fisherDistOption FisherDistOption
        {
            // Change-only notification, the same pattern as the other combo properties.
            get { return _FisherDistOption; }
            set
            {
                if (_FisherDistOption != value)
                {
                    _FisherDistOption = value;
                    RaisePropertyChanged("FisherDistOption");
                }
            }
        }

        #endregion IFisherDistributionProperty Members

        /// <summary>
        /// Handle the case that we deleted a Joint that possesses the same ID as our JointPropertyID field
        /// </summary>
        /// <param name="oldJD"></param>
        /// <param name="newJD"></param>
        /// <param name="propList"></param>
        public static void CheckAndFixJointPropertyForSyntheticJoints(JointData oldJD, JointData newJD, IEnumerable<SyntheticJointData> propList)
        {
            // Returns without changes when either joint is null or the list is null or empty.
            if (oldJD is null || newJD is null || propList is null || !propList.Any())
            {
                return;
            }
            foreach (var prop in propList)
            {
                // Every synthetic joint whose ID matches the old joint is repointed, e.g. all
                // props holding oldJD.ID end up holding newJD.ID, and the others are left alone.
                if (prop.JointPropertyID == oldJD.ID)
                {
                    prop.JointPropertyID = newJD.ID;
                }
            }
        }
    }
    /// <summary>
    /// Shared descriptors that pair a value type with a name string: point clouds under "3gsmFile"
    /// and meshes under "Mesh".
    /// </summary>
    public static class ValueTypeDescriptors
    {
        public static readonly OperationValueTypeDescriptorImpl<devDept.Eyeshot.Entities.PointCloud> TgsmFileValueDescription =
            new OperationValueTypeDescriptorImpl<devDept.Eyeshot.Entities.PointCloud>("3gsmFile");

        public static readonly OperationValueTypeDescriptorImpl<devDept.Eyeshot.Entities.Mesh> MeshValueDescription =
            new OperationValueTypeDescriptorImpl<devDept.Eyeshot.Entities.Mesh>("Mesh");
    }
}
