/*
 * Holds a project property made of measured joints, each with orientation, location, radius,
 * waviness, water pressure, an ID, an optional joint property ID, optional per-joint strength
 * parameters and extra columns keyed by index. MeasuredJointData owns the joint list, a shear
 * option, a strength type, a list of saved joint IDs and raw spreadsheet bytes, and writes all of
 * them to and from XML. Each IndividualMeasuredJoint writes its own element inside that list.
 * Every constructor runs initialize, which sets the file label and clears all data; the copy
 * constructor then copies from its source. Per-joint numbers are reached either through typed
 * properties or through the eMeasuredJointProp enum via SetDataProp and GetDataProp, which route
 * strength values into five strength objects kept side by side, with NaN marking an unset value.
 */
using RFC;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Media;
using System.Xml.Linq;

namespace JointBlock_Model
{
    /// <summary>
    /// The top-level property: a shear option, a strength type, the joint list, saved IDs and
    /// spreadsheet bytes. FILELABEL serves as the file label, the group name and the import display
    /// name alike.
    /// </summary>
    public class MeasuredJointData : PropertyData, IRFCProperty, IGroupableProperty, IImportableProperty
    {
        public const string FILELABEL = "Measured Joint Data";
        public const int NUM_DECIMAL_PLACES_IN_CONVERT = 4;
        public static string PROPERTY_TYPE_STRING = "Measured Joint";

        #region Protected Members
        public override string getPackURIForTextureImage()
        {
            return null;
        }
        #endregion

        #region Static Methods

        /// <summary>
        /// Palette read by DefaultColour, which cycles through these five entries by index.
        /// </summary>
        static Color[] _DEFAULT_COLOURS = new Color[] {Color.FromArgb(255, 245, 167, 66),
        Color.FromArgb(255, 197, 245, 66),
        Color.FromArgb(255, 245, 215, 66),
        Color.FromArgb(255, 79, 173, 240),
        Color.FromArgb(255, 108, 235, 178),
        };

        public static IReadOnlyList<Color> DEFAULT_COLOURS { get { return _DEFAULT_COLOURS; } }
        public static double BLEND_MAX_FACTOR { get { return 0.7; } }
        public static double BLEND_STEP_SIZE { get { return 0.2; } }

        /// <summary>
        /// Joint ID strings kept alongside the joint list. They are persisted as numbered mjID
        /// entries, and copyProperties gives each object its own list.
        /// </summary>
        public List<string> savedMeasuredJointIDs { get; private set; } = new List<string>();
        /// <summary>
        /// Backing list for individualMeasuredJoints. clearAllData empties this same list object in
        /// place, so any holder of the reference sees it emptied, but the setter's change
        /// notification does not fire.
        /// </summary>
        private List<IndividualMeasuredJoint> individualMeasuredJoints_ = new List<IndividualMeasuredJoint>();
        
        #endregion

        #region Constructors
        /// <summary>
        /// initialize reads the project's units through StagedProject, so it runs only after the
        /// base constructor has been given the project.
        /// </summary>
        public MeasuredJointData(IStagedProject project, string name, Color colour) : base(name, colour,PROPERTY_TYPE_STRING,project)
        {
            initialize();
        }

        /// <summary>
        /// Blank property with an empty name and opaque black colour, used by
        /// addMeasuredJointHandler when there is no MeasuredJointData to copy.
        /// </summary>
        public MeasuredJointData(IStagedProject project) :
            base("", System.Windows.Media.Color.FromArgb(255, 0, 0, 0), PROPERTY_TYPE_STRING, project)
        {
            initialize();
        }

        /// <summary>
        /// Takes name, colour and type from other but the project passed in. initialize runs first,
        /// so state the copy does not overwrite keeps its default, and copyFrom then brings in
        /// other's values.
        /// </summary>
        public MeasuredJointData(MeasuredJointData other, IStagedProject project) :
            base(other.Name, other.Colour, other.PropertyType, project)
        {
            initialize();
            copyFrom(other);
        }
        #endregion
        #region Static Methods
        /// <summary>
        /// Factory for adding a property: a MeasuredJointData source is cloned into its own
        /// project, and anything else yields a blank one in the source's project. A null source
        /// passes a null project along through the null-conditional.
        /// </summary>
        public static PropertyData addMeasuredJointHandler(PropertyData other)
        {
            if (other is MeasuredJointData other2)
                return new MeasuredJointData(other2, other2.StagedProject);
            return new MeasuredJointData(other?.StagedProject);
        }

        /// <summary>
        /// Picks a palette colour by remainder, so indices wrap: mod 7 gives 7 % 5 = 2, the third
        /// colour. C# % keeps the sign of the dividend, so mod is expected to be non-negative.
        /// </summary>
        public override Color DefaultColour(int mod)
        {
            int i = mod % _DEFAULT_COLOURS.Length;
            return _DEFAULT_COLOURS[i];
        }
        #endregion
        #region Initializer and Data Initializers
        /// <summary>
        /// Shared setup for all constructors: sets the file label, then restoreDefaults resets both
        /// options and clears joints, saved IDs and spreadsheet bytes.
        /// </summary>
        private void initialize()
        {
            FileLabel = FILELABEL;

            restoreDefaults(StagedProject.GetUnits());
        }

        /// <summary>
        /// Copies options, the joint list, saved IDs and spreadsheet bytes from another
        /// MeasuredJointData. Any other PropertyData type falls through the pattern match and
        /// leaves this object untouched.
        /// </summary>
        public override void copyProperties(PropertyData other)
        {
            if (other is MeasuredJointData mjd)
            {
                //copy the values from other into Tthe current one
                shearModelOption = mjd.shearModelOption;
                jointStrengthType = mjd.jointStrengthType;
                // Each joint is copied, so editing a joint through either set leaves the other.
                individualMeasuredJoints = mjd.individualMeasuredJoints.Select(joint =>
                {
                    var copy = new IndividualMeasuredJoint();
                    copy.copyFrom(joint);
                    return copy;
                }).ToList();
                // A fresh list, so adding or removing IDs on one object does not change the other.
                savedMeasuredJointIDs = new List<string>(mjd.savedMeasuredJointIDs);
                // The byte array reference is assigned, not duplicated; both objects point at the
                // same bytes until one of them assigns a new array.
                savedSpreadsheetData = mjd.savedSpreadsheetData;
            }
        }

        /// <summary>
        /// Clone goes through the copy constructor and keeps the same project.
        /// </summary>
        public override object Clone()
        {
            return new MeasuredJointData(this, StagedProject);
        }

        /// <summary>
        /// Resets to joint-property mode with Mohr-Coulomb strength and empties all data.
        /// clearAllData changes the list in place rather than through the setter, so the change
        /// event for individualMeasuredJoints is raised by hand afterwards.
        /// </summary>
        public void restoreDefaults(Units units)
        {
            shearModelOption = ShearModelOption.USE_JOINT_PROPERTIES;
            jointStrengthType = JointStrengthType.MOHR_COULOMB;
            clearAllData();
            RaisePropertyChanged("individualMeasuredJoints");
        }

        public void fromDifferentProject(MeasuredJointData otherProp, IReadOnlyList<Stage> otherStagelist)
        {
            this.copyFrom(otherProp);
            //nothing needs to be adjusted to switch projects.  
        }
        #endregion

        #region IXMLRFCFileLoad

        /// <summary>
        /// Reads base fields, then options, joints, saved IDs and spreadsheet bytes. Each Item call
        /// passes the current value as its default, so a missing entry leaves what initialize set.
        /// Joints are appended to the existing list in document order.
        /// </summary>
        public override void fromXML(XObjectElement xMeasuredJointData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xMeasuredJointData, xDoc);
            shearModelOption = xMeasuredJointData.Item("shearModelOption", this.shearModelOption);
            jointStrengthType = xMeasuredJointData.Item("jointStrengthType", jointStrengthType);
            int numIndMeas = xMeasuredJointData.Item("numindividualMeasuredJoints", 0);
            // Each child of the individualMeasuredJoints element becomes a new joint; the new
            // joint starts with a fresh GUID, replaced by the stored ID when the element has one.
            foreach (XObjectElement x in xMeasuredJointData.ObjectElement("individualMeasuredJoints").ObjectElements())
            {
                IndividualMeasuredJoint ind = new IndividualMeasuredJoint();
                ind.fromXML(x, xDoc);
                individualMeasuredJoints.Add(ind);
            }
            // The stored count drives the read: with numsavedMeasuredJointIDs = 2 the keys mjID1
            // and mjID2 are read, and a missing key adds an empty string rather than being
            // skipped. The list is cleared first so only file contents remain.
            int numSavedIDs = xMeasuredJointData.Item("numsavedMeasuredJointIDs", 0);
            var list = xMeasuredJointData.ObjectElement("savedMeasuredJointIDs");
            savedMeasuredJointIDs.Clear();
            for (int i = 0; i < numSavedIDs; i++)
            {
                string meas = list.Item("mjID" + (i+1).ToString(), "");
                this.savedMeasuredJointIDs.Add(meas);
            }
            // Absent when nothing was saved, in which case the current value, null after
            // initialize, is kept.
            savedSpreadsheetData = xMeasuredJointData.Item("savedSpreadsheetData", savedSpreadsheetData);
        }

        /// <summary>
        /// Writes base fields and options, the joints as iMeasuredJoint children with their count,
        /// the saved IDs as mjID1..mjIDn with their count, and the spreadsheet bytes when present.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xMeasuredJointData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xMeasuredJointData, xDoc);

            xMeasuredJointData.Item("shearModelOption", shearModelOption);
            xMeasuredJointData.Item("jointStrengthType", jointStrengthType);

            // The count is written alongside the list; fromXML walks the child elements of the
            // list to rebuild the joints.
            xMeasuredJointData.Item("numindividualMeasuredJoints", individualMeasuredJoints.Count);
            var list = new XObjectElement("individualMeasuredJoints", typeof(int), xDoc);
            foreach (IndividualMeasuredJoint p in individualMeasuredJoints)
            {
                var ind = new XObjectElement("iMeasuredJoint", typeof(IndividualMeasuredJoint));
                p.toXML(ind, xDoc);
                list.Add(ind);
            }
            xMeasuredJointData.Add(list);

            xMeasuredJointData.Item("numsavedMeasuredJointIDs", savedMeasuredJointIDs.Count);
            //write out savedMeasuredJointIDs
            var savedList = new XObjectElement("savedMeasuredJointIDs", typeof(int), xDoc);
            // Numbering starts at 1 to match the "mjID" + (i+1) keys that fromXML builds.
            int i = 1;
            foreach (string e in savedMeasuredJointIDs)
            {
                savedList.Item("mjID" + (i++).ToString(), e);
            }
            xMeasuredJointData.Add(savedList);
            // Skipped when null, so a file without spreadsheet data has no savedSpreadsheetData
            // entry and loads back with the null left by initialize.
            if (savedSpreadsheetData != null)
            {
                xMeasuredJointData.Item("savedSpreadsheetData", savedSpreadsheetData);
            }

            return xMeasuredJointData;
        }
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
        }
        #endregion
        #region Public Properties
        [DisplayPropertyAttribute("Shear Strength Option", "shearModelOption")]
        [ComboPropertyAttribute(typeof(ShearModelOption))]
        public ShearModelOption shearModelOption
        {
            get { return _shearModelOption; }
            // The setter raises the change event on every assignment, even when the value is
            // unchanged.
            set { _shearModelOption = value; RaisePropertyChanged("shearModelOption"); }
        }
        private ShearModelOption _shearModelOption;

        [DisplayPropertyAttribute("Joint Strength Type", "jointStrengthType")]
        [ComboPropertyAttribute(typeof(JointStrengthType))]
        public JointStrengthType jointStrengthType
        {
            get { return _jointStrengthType; }
            set { _jointStrengthType = value; RaisePropertyChanged("jointStrengthType"); }
        }
        private JointStrengthType _jointStrengthType;

        /// <summary>
        /// Assigning a new list raises the change event; adding to or clearing the current list
        /// does not, so code that mutates it in place raises the event itself, as restoreDefaults
        /// does.
        /// </summary>
        public List<IndividualMeasuredJoint> individualMeasuredJoints
        {
            get { return this.individualMeasuredJoints_; }
            set { this.individualMeasuredJoints_ = value; RaisePropertyChanged("individualMeasuredJoints"); }
        }

        /// <summary>
        /// Built anew on each read, mapping joint ID to list position. Duplicate IDs keep the last
        /// position: IDs A, B, A give A→2 and B→1. Joints copied with copyFrom carry the source's
        /// ID, so a copy in the same list maps to one entry.
        /// </summary>
        public Dictionary<string,int> mjdIDToIndex
        {
            get
            {
                var dict = new Dictionary<string, int>(individualMeasuredJoints.Count);
                for(int i=0;i<individualMeasuredJoints.Count;++i)
                {
                    dict[individualMeasuredJoints[i].ID] = i;
                }
                return dict;
            }
        }
        /// <summary>
        /// Saved through Item in toXML and read back in fromXML; each value carries a display label
        /// and a file label.
        /// </summary>
        public enum ShearModelOption
        {
            [DescriptionWithFileLabelAttribute("Use Joint Properties", "UseJointProperties")]
            USE_JOINT_PROPERTIES,
            [DescriptionWithFileLabelAttribute("Use Shear Model for all Joints", "UseShearModel")]
            USE_SHEAR_MODEL
        };
        #endregion

        #region Handling Data
        /// <summary>
        /// Empties spreadsheet bytes, saved IDs and joints in place without raising change events.
        /// </summary>
        public void clearAllData()
        {
            savedSpreadsheetData = null;
            savedMeasuredJointIDs.Clear();
            individualMeasuredJoints.Clear();
        }
        /// <summary>
        /// Raw bytes; this class only stores, copies and serializes them without reading their
        /// contents.
        /// </summary>
        public byte[] savedSpreadsheetData { get; set; }
        #endregion

        #region IGroupableProperty Members

        public string GroupName { get { return FILELABEL; } }

        #endregion

        #region IImportableProperty Members

        public string DisplayNameOfType { get { return FILELABEL; } }

        #endregion

        #region Individual Measured Joint Class
        /// <summary>
        /// One measured joint: orientation, location, radius, waviness, water pressure, an ID, a
        /// joint property ID, one strength object per model with StrengthType selecting the active
        /// one, and userData columns keyed by integer index.
        /// </summary>
        public class IndividualMeasuredJoint : IXMLConvertible, IRFCProperty, IJointStrength, IRFCStatsProperty
        {
            /// <summary>
            /// Key passed to IDecimalPlaceProvider in GetToolTip to choose decimal places for all
            /// three coordinates.
            /// </summary>
            public const string COORD_FORMAT_STRING = "d_coordinates";

            /// <summary>
            /// Names every per-joint value that SetDataProp and GetDataProp reach. JOINT_PROPERTY
            /// is the only string-valued member and goes through the string overload of
            /// SetDataProp.
            /// </summary>
            public enum eMeasuredJointProp
            {
                [DescriptionWithFileLabelAttribute("Dip", "Dip")]
                DIP,
                [DescriptionWithFileLabelAttribute("Dip Direction", "Dip Direction")]
                DIP_DIRECTION,
                [DescriptionWithFileLabelAttribute("X", "LocationX")]
                LOCATION_X,
                [DescriptionWithFileLabelAttribute("Y", "LocationY")]
                LOCATION_Y,
                [DescriptionWithFileLabelAttribute("Z", "LocationZ")]
                LOCATION_Z,
                [DescriptionWithFileLabelAttribute("Radius", "Radius")]
                RADIUS,
                [DescriptionWithFileLabelAttribute("Joint Property", "JointProperty")]
                JOINT_PROPERTY,
                [DescriptionWithFileLabelAttribute("Cohesion", "Cohesion")]
                COHESION,
                [DescriptionWithFileLabelAttribute("Phi", "Phi")]
                PHI,
                [DescriptionWithFileLabelAttribute("JRC", "JRC")]
                BARTONBANDIS_JRC,
                [DescriptionWithFileLabelAttribute("JCS", "JCS")]
                BARTONBANDIS_JCS,
                [DescriptionWithFileLabelAttribute("Phir", "Phir")]
                BARTONBANDIS_PHIR,
                [DescriptionWithFileLabelAttribute("UCS", "UCS")]
                HOEKBROWN_UCS,
                [DescriptionWithFileLabelAttribute("m", "m")]
                HOEKBROWN_M,
                [DescriptionWithFileLabelAttribute("s", "s")]
                HOEKBROWN_S,
                [DescriptionWithFileLabelAttribute("UCS", "GenHoekUCS")]
                GENHOEKBROWN_UCS,
                [DescriptionWithFileLabelAttribute("mb", "GenHoekmb")]
                GENHOEKBROWN_MB,
                [DescriptionWithFileLabelAttribute("s", "GenHoeks")]
                GENHOEKBROWN_S,
                [DescriptionWithFileLabelAttribute("a", "GenHoeka")]
                GENHOEKBROWN_A,
                [DescriptionWithFileLabelAttribute("a", "PCa")]
                POWERCURVE_A,
                [DescriptionWithFileLabelAttribute("b", "PCb")]
                POWERCURVE_B,
                [DescriptionWithFileLabelAttribute("c", "PCc")]
                POWERCURVE_C,
                [DescriptionWithFileLabelAttribute("d", "PCd")]
                POWERCURVE_D,
                [DescriptionWithFileLabelAttribute("Waviness", "Waviness")]
                WAVINESS,
                [DescriptionWithFileLabelAttribute("Water Pressure", "WaterPressure")] //Used for Stability Visualization Water Output
                WATER_PRESSURE
            }

            /// <summary>
            /// The five models that init and copyFrom walk to reset or copy every strength
            /// parameter, active or not.
            /// </summary>
            private static List<JointStrengthType> allStrengthTypes = new List<JointStrengthType>() {
                JointStrengthType.MOHR_COULOMB,JointStrengthType.BARTON_BANDIS, JointStrengthType.HOEK_BROWN, JointStrengthType.GENERALIZED_HOEK_BROWN, JointStrengthType.POWER_CURVE
            };

            /// <summary>
            /// Keys are column indices as given to AddUserData. copyFrom rebuilds it entry by
            /// entry, so a copy never shares the source's dictionary.
            /// </summary>
            public Dictionary<int, string> userData { get; set; } = new Dictionary<int, string>();//This is the "Additional Properties" Dictionary
            /// <summary>
            /// One strength object per model exists at all times, so switching StrengthType keeps
            /// values already entered for the other models.
            /// </summary>
            MohrCoulombStrength mc = new MohrCoulombStrength();
            BartonBandisStrength bb = new BartonBandisStrength();
            PowerCurveStrength pc = new PowerCurveStrength();
            HoekBrownStrength hb = new HoekBrownStrength();
            GeneralizedHoekBrownStrength ghb = new GeneralizedHoekBrownStrength();
            public IndividualMeasuredJoint()
            {
                init();
            }

            /// <summary>
            /// A new joint gets a fresh GUID as ID and NaN in every numeric field and every
            /// strength parameter, marking them unset. The joint property ID starts empty, strength
            /// type starts as Mohr-Coulomb and useJointStrength starts off.
            /// </summary>
            void init()
            {
                ID = Guid.NewGuid().ToString();
                Waviness = WaterPressure = Radius = LocationZ = LocationY = LocationX = DipDirection = Dip = double.NaN;
                useJointStrength = false;
                StrengthType = JointStrengthType.MOHR_COULOMB;
                JointPropID = string.Empty;
                foreach (JointStrengthType jst in allStrengthTypes)
                {
                    foreach (eMeasuredJointProp propType in GetStrengthProps(jst))
                        SetDataProp(propType, double.NaN);
                }
            }

            /// <summary>
            /// Treats NaN on either side as a match: Dip NaN against Dip 30 counts as equal, so an
            /// unset value never makes two joints differ. Two set values are compared with
            /// IsEqualTo.
            /// </summary>
            private bool checkEqualOrNAN(double val1, double val2)
            {
                if (double.IsNaN(val1) || double.IsNaN(val2) || val1.IsEqualTo(val2))
                    return true;
                return false;
            }

            /// <summary>
            /// Compares the eight numeric fields, NaN acting as a wildcard, and the
            /// useJointStrength flag. Strength type and parameters count only when this joint uses
            /// joint strength; ID, JointPropID and userData take no part.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj != null)
                {
                    if (obj is IndividualMeasuredJoint mjd)
                    {
                        bool ret = true;
                        ret &= checkEqualOrNAN(this.Dip, mjd.Dip);
                        ret &= checkEqualOrNAN(this.DipDirection, mjd.DipDirection);
                        ret &= checkEqualOrNAN(this.LocationX, mjd.LocationX);
                        ret &= checkEqualOrNAN(this.LocationY, mjd.LocationY);
                        ret &= checkEqualOrNAN(this.LocationZ, mjd.LocationZ);
                        ret &= checkEqualOrNAN(this.Radius, mjd.Radius);
                        ret &= checkEqualOrNAN(this.Waviness, mjd.Waviness);
                        ret &= checkEqualOrNAN(this.WaterPressure, mjd.WaterPressure);
                        ret &= this.useJointStrength == mjd.useJointStrength;
                        if (this.useJointStrength)
                        {
                            ret &= this.StrengthType == mjd.StrengthType;
                            // GetJointStrength builds new objects from stored values. If either
                            // result is not a strength, for example null from an unlisted
                            // StrengthType, the parameter comparison is skipped and ret keeps its
                            // value.
                            if (mjd.GetJointStrength() is strength oS && this.GetJointStrength() is strength tS)
                                ret &= oS.StrengthEquals(tS);
                        }
                        return ret;
                    }
                }
                return false;
            }

            /// <summary>
            /// Property-tree validity, plus, when joint properties are in use, a non-null
            /// JointPropID. init sets JointPropID to an empty string, which is not null.
            /// </summary>
            public bool isValid(bool useJointProperties, out string errorMsg)
            {
                bool ret = CheckValidity(out errorMsg);
                if (useJointProperties)
                {
                    ret &= this.JointPropID != null;
                }
                return ret;
            }

            /// <summary>
            /// Copies every field including ID, so the copy shares the source's ID. All five
            /// strength models are copied, not only the active one, and userData is rebuilt so the
            /// two joints hold separate dictionaries.
            /// </summary>
            public void copyFrom(IndividualMeasuredJoint other)
            {
                this.ID = other.ID;
                this.Dip = other.Dip;
                this.DipDirection = other.DipDirection;
                this.LocationX = other.LocationX;
                this.LocationY = other.LocationY;
                this.LocationZ = other.LocationZ;
                this.Radius = other.Radius;
                this.Waviness = other.Waviness;
                this.WaterPressure = other.WaterPressure;
                this.useJointStrength = other.useJointStrength;
                this.StrengthType = other.StrengthType;
                this.JointPropID = other.JointPropID;
                foreach (JointStrengthType jst in allStrengthTypes)
                {
                    foreach (eMeasuredJointProp propType in GetStrengthProps((jst)))
                    {
                        // Goes through the enum accessors, so each parameter lands in the matching
                        // strength object of this joint.
                        other.GetDataProp(propType, out double val);
                        SetDataProp(propType, val);
                    }
                }
                this.userData.Clear();
                foreach (var pair in other.userData)
                {
                    this.userData.Add(pair.Key, pair.Value);
                }
            }
            #region Helper Methods
            // Mapping between Enum and property names

            public static List<eMeasuredJointProp> GetStrengthProps(JointStrengthType strengthType)
            {
                // Lists the parameters of one model. A type not in the switch gives an empty list,
                // so loops in init and copyFrom run zero times for it.
                List<eMeasuredJointProp> propType = new List<eMeasuredJointProp>();
                switch (strengthType)
                {
                    case JointStrengthType.MOHR_COULOMB:
                        propType.Add(eMeasuredJointProp.COHESION);
                        propType.Add(eMeasuredJointProp.PHI);
                        break;
                    case JointStrengthType.BARTON_BANDIS:
                        propType.Add(eMeasuredJointProp.BARTONBANDIS_JCS);
                        propType.Add(eMeasuredJointProp.BARTONBANDIS_JRC);
                        propType.Add(eMeasuredJointProp.BARTONBANDIS_PHIR);
                        break;
                    case JointStrengthType.HOEK_BROWN:
                        propType.Add(eMeasuredJointProp.HOEKBROWN_UCS);
                        propType.Add(eMeasuredJointProp.HOEKBROWN_M);
                        propType.Add(eMeasuredJointProp.HOEKBROWN_S);
                        break;
                    case JointStrengthType.GENERALIZED_HOEK_BROWN:
                        propType.Add(eMeasuredJointProp.GENHOEKBROWN_UCS);
                        propType.Add(eMeasuredJointProp.GENHOEKBROWN_MB);
                        propType.Add(eMeasuredJointProp.GENHOEKBROWN_S);
                        propType.Add(eMeasuredJointProp.GENHOEKBROWN_A);
                        break;
                    case JointStrengthType.POWER_CURVE:
                        propType.Add(eMeasuredJointProp.POWERCURVE_A);
                        propType.Add(eMeasuredJointProp.POWERCURVE_B);
                        propType.Add(eMeasuredJointProp.POWERCURVE_C);
                        propType.Add(eMeasuredJointProp.POWERCURVE_D);
                        break;
                }
                return propType;
            }
            /// <summary>
            /// Builds the tree with no project and passes it to RFCPropertyValidator. The nodes in
            /// that tree depend on useJointStrength and StrengthType, so toggling either changes
            /// what the validator is given.
            /// </summary>
            public bool CheckValidity(out string errorMsg)
            {
                RFCPropertyTree tree = buildTree(null);
                return RFCPropertyValidator.CheckIsTreeValid(this, tree, out errorMsg);
            }
            #endregion

            #region Public Properties

            /// <summary>
            /// Private set: only init, copyFrom and fromXML change it.
            /// </summary>
            public string ID { get; private set; }

            [ComboPropertyAttribute(typeof(JointStrengthType))]
            [DisplayPropertyAttribute("Strength Type", "StrengthType")]
            public JointStrengthType StrengthType { get; set; }

            [DisplayPropertyAttribute("Use Joint Strength", "useJointStrength")]
            public bool useJointStrength { get; set; }

            [DisplayPropertyAttribute("Dip", "[0,90]", Unit.UnitType.ANGLE, "Dip")]
            public double Dip { get; set; }

            [DisplayPropertyAttribute("Dip Direction", "[0, 360]", Unit.UnitType.ANGLE, "DipDirection")]
            public double DipDirection { get; set; }

            [DisplayPropertyAttribute("Location [X]", "(-inf,inf)", Unit.UnitType.LENGTH, "LocationX")]
            public double LocationX { get; set; }

            [DisplayPropertyAttribute("Location [Y]", "(-inf,inf)", Unit.UnitType.LENGTH, "LocationY")]
            public double LocationY { get; set; }

            [DisplayPropertyAttribute("Location [Z]", "(-inf,inf)", Unit.UnitType.LENGTH, "LocationZ")]
            public double LocationZ { get; set; }

            [DisplayPropertyAttribute("Radius", "[0,inf)", Unit.UnitType.LENGTH, "Radius")]
            public double Radius { get; set; }

            [DisplayPropertyAttribute("Waviness", "[0,90)", Unit.UnitType.ANGLE, "Waviness")]  //This is the dip uncertainty
            public double Waviness { get; set; }

            [DisplayPropertyAttribute("Water Pressure", "[0, inf)", Unit.UnitType.PRESSURE, "WaterPressure")]
            public double WaterPressure { get; set; }


            [DisplayPropertyAttribute("Joint Property ID", "JointPropID")]
            public string JointPropID { get; set; }

            #endregion

            #region Handling Inputs

            // Setters & Getters between enum and properties
            public bool SetDataProp(eMeasuredJointProp propType, double val)
            {
                // Every member except JOINT_PROPERTY writes to a field or to one of the five
                // strength objects and returns true; JOINT_PROPERTY falls to default and returns
                // false. Setting a parameter of an inactive model still stores it.
                switch (propType)
                {
                    case eMeasuredJointProp.DIP:
                        Dip = val;
                        break;
                    case eMeasuredJointProp.DIP_DIRECTION:
                        DipDirection = val;
                        break;
                    case eMeasuredJointProp.LOCATION_X:
                        LocationX = val;
                        break;
                    case eMeasuredJointProp.LOCATION_Y:
                        LocationY = val;
                        break;
                    case eMeasuredJointProp.LOCATION_Z:
                        LocationZ = val;
                        break;
                    case eMeasuredJointProp.RADIUS:
                        Radius = val;
                        break;
                    case eMeasuredJointProp.COHESION:
                        mc.Cohesion = val;
                        break;
                    case eMeasuredJointProp.PHI:
                        mc.Phi = val;
                        break;
                    case eMeasuredJointProp.BARTONBANDIS_JCS:
                        bb.Jcs = val;
                        break;
                    case eMeasuredJointProp.BARTONBANDIS_JRC:
                        bb.Jrc = val;
                        break;
                    case eMeasuredJointProp.BARTONBANDIS_PHIR:
                        bb.Phir = val;
                        break;
                    case eMeasuredJointProp.HOEKBROWN_UCS:
                        hb.IntactCompressiveStrength = val;
                        break;
                    case eMeasuredJointProp.HOEKBROWN_M:
                        hb.MbParameter = val;
                        break;
                    case eMeasuredJointProp.HOEKBROWN_S:
                        hb.SParameter = val;
                        break;
                    case eMeasuredJointProp.GENHOEKBROWN_UCS:
                        ghb.IntactCompressiveStrength = val;
                        break;
                    case eMeasuredJointProp.GENHOEKBROWN_MB:
                        ghb.MbParameter = val;
                        break;
                    case eMeasuredJointProp.GENHOEKBROWN_S:
                        ghb.SParameter = val;
                        break;
                    case eMeasuredJointProp.GENHOEKBROWN_A:
                        ghb.AParameter = val;
                        break;
                    case eMeasuredJointProp.POWERCURVE_A:
                        pc.PC_a = val;
                        break;
                    case eMeasuredJointProp.POWERCURVE_B:
                        pc.PC_b = val;
                        break;
                    case eMeasuredJointProp.POWERCURVE_C:
                        pc.PC_c = val;
                        break;
                    case eMeasuredJointProp.POWERCURVE_D:
                        pc.PC_d = val;
                        break;
                    case eMeasuredJointProp.WAVINESS:
                        Waviness = val;
                        break;
                    case eMeasuredJointProp.WATER_PRESSURE:
                        WaterPressure = val;
                        break;
                    default:
                        return false;
                }
                return true;
            }
            /// <summary>
            /// Mirror of SetDataProp. For JOINT_PROPERTY it returns false and sets val to NaN, so
            /// callers get NaN rather than an unassigned value.
            /// </summary>
            public bool GetDataProp(eMeasuredJointProp propType, out double val)
            {
                switch (propType)
                {
                    case eMeasuredJointProp.DIP:
                        val = Dip;
                        break;
                    case eMeasuredJointProp.DIP_DIRECTION:
                        val = DipDirection;
                        break;
                    case eMeasuredJointProp.LOCATION_X:
                        val = LocationX;
                        break;
                    case eMeasuredJointProp.LOCATION_Y:
                        val = LocationY;
                        break;
                    case eMeasuredJointProp.LOCATION_Z:
                        val = LocationZ;
                        break;
                    case eMeasuredJointProp.RADIUS:
                        val = Radius;
                        break;
                    case eMeasuredJointProp.COHESION:
                        val = mc.Cohesion;
                        break;
                    case eMeasuredJointProp.PHI:
                        val = mc.Phi;
                        break;
                    case eMeasuredJointProp.BARTONBANDIS_JCS:
                        val = bb.Jcs;
                        break;
                    case eMeasuredJointProp.BARTONBANDIS_JRC:
                        val = bb.Jrc;
                        break;
                    case eMeasuredJointProp.BARTONBANDIS_PHIR:
                        val = bb.Phir;
                        break;
                    case eMeasuredJointProp.HOEKBROWN_UCS:
                        val = hb.IntactCompressiveStrength;
                        break;
                    case eMeasuredJointProp.HOEKBROWN_M:
                        val = hb.MbParameter;
                        break;
                    case eMeasuredJointProp.HOEKBROWN_S:
                        val = hb.SParameter;
                        break;
                    case eMeasuredJointProp.GENHOEKBROWN_UCS:
                        val = ghb.IntactCompressiveStrength;
                        break;
                    case eMeasuredJointProp.GENHOEKBROWN_MB:
                        val = ghb.MbParameter;
                        break;
                    case eMeasuredJointProp.GENHOEKBROWN_S:
                        val = ghb.SParameter;
                        break;
                    case eMeasuredJointProp.GENHOEKBROWN_A:
                        val = ghb.AParameter;
                        break;
                    case eMeasuredJointProp.POWERCURVE_A:
                        val = pc.PC_a;
                        break;
                    case eMeasuredJointProp.POWERCURVE_B:
                        val = pc.PC_b;
                        break;
                    case eMeasuredJointProp.POWERCURVE_C:
                        val = pc.PC_c;
                        break;
                    case eMeasuredJointProp.POWERCURVE_D:
                        val = pc.PC_d;
                        break;
                    case eMeasuredJointProp.WAVINESS:
                        val = Waviness;
                        break;
                    case eMeasuredJointProp.WATER_PRESSURE:
                        val = WaterPressure;
                        break;
                    default:
                        val = double.NaN;
                        return false;
                }
                return true;
            }


            /// <summary>
            /// String counterpart: only JOINT_PROPERTY is accepted and it sets JointPropID; any
            /// other member returns false and changes nothing.
            /// </summary>
            public bool SetDataProp(eMeasuredJointProp propType, string val)
            {
                if (propType == eMeasuredJointProp.JOINT_PROPERTY)
                {
                    JointPropID = val;
                }
                else
                {
                    return false;
                }
                return true;
            }
            /// <summary>
            /// Stores by column index, overwriting an earlier value at the same index. A null value
            /// is stored as an empty string.
            /// </summary>
            public void AddUserData(int relativeColumnIndex, string data)
            {
                this.userData[relativeColumnIndex] = (data == null) ? string.Empty : data;
            }
            #endregion
            #region Interface Implementations

            #region IXMLRFCFileSave Members

            /// <summary>
            /// Each Item passes the current value as its default, so a missing entry keeps what
            /// init set: a new GUID, NaN, an empty joint property ID. The XML key for StrengthType
            /// is jointStrengthType.
            /// </summary>
            public void fromXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
            {
                ID = xElement.Item("ID", this.ID);
                Dip = xElement.Item("Dip", Dip);
                DipDirection = xElement.Item("DipDirection", DipDirection);
                LocationX = xElement.Item("LocationX", LocationX);
                LocationY = xElement.Item("LocationY", LocationY);
                LocationZ = xElement.Item("LocationZ", LocationZ);
                Radius = xElement.Item("Radius", Radius);
                Waviness = xElement.Item("Waviness", Waviness);
                WaterPressure = xElement.Item("WaterPressure", WaterPressure);
                JointPropID = xElement.Item("JointPropID", JointPropID);
                useJointStrength = xElement.Item("useJointStrength", useJointStrength);
                StrengthType = xElement.Item("jointStrengthType", StrengthType);
                // Only the active model's strength element is read, matching what toXML writes;
                // the other four models keep their NaN defaults. A missing element is skipped and
                // leaves that model at NaN too.
                if (this.useJointStrength)
                {
                    switch (this.StrengthType)
                    {
                        case JointStrengthType.MOHR_COULOMB:
                            var mc = xElement.ObjectElement("MCStrength");
                            if (mc != null)
                                this.mc.fromXML(mc, xDoc);
                            break;
                        case JointStrengthType.BARTON_BANDIS:
                            var bb = xElement.ObjectElement("BBStrength");
                            if (bb != null)
                                this.bb.fromXML(bb, xDoc);
                            break;
                        case JointStrengthType.POWER_CURVE:
                            var pc = xElement.ObjectElement("PCStrength");
                            if (pc != null)
                                this.pc.fromXML(pc, xDoc);
                            break;
                        case JointStrengthType.HOEK_BROWN:
                            var hb = xElement.ObjectElement("HBStrength");
                            if (hb != null)
                                this.hb.fromXML(hb, xDoc);
                            break;
                        case JointStrengthType.GENERALIZED_HOEK_BROWN:
                            var ghb = xElement.ObjectElement("GHBStrength");
                            if (ghb != null)
                                this.ghb.fromXML(ghb, xDoc);
                            break;
                    }
                }
                //pick-up the userData
                int numData = xElement.Item("numUserData", 0);
                // numUserData gives how many Key/Value pairs to read from each userData element.
                // The dictionary is cleared first so only file contents remain.
                userData.Clear();
                int userDataCount = 0;
                //iterate through all userData
                foreach (XElement xUserData in xElement.Elements("userData"))
                {
                    XObjectElement xuserData = new XObjectElement(xUserData);
                    // Keys run Key0, Key1, and so on: with numUserData 2, Key0=3, Value0=a,
                    // Key1=5, Value1=b give {3:a, 5:b}. A missing key falls back to userDataCount,
                    // which is 0, and a missing value to an empty string.
                    int entry = 0;
                    //iterate through each instance in that userData
                    for (int i = 0; i < numData; i++)
                    {
                        int key = xuserData.Item(String.Format("Key{0}", entry), userDataCount);
                        string value = xuserData.Item(String.Format("Value{0}", entry), "");
                        //pair the key to the value
                        userData[key] = value;
                        //move the entry 
                        entry += 1;
                    }
                }
            }

            /// <summary>
            /// Writes the scalar fields, then the active strength as a child element only when
            /// useJointStrength is set, then userData as numbered Key/Value pairs with their count.
            /// </summary>
            public XObjectElement toXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
            {
                xElement.Item("ID", ID);
                xElement.Item("Dip", Dip);
                xElement.Item("DipDirection", DipDirection);
                xElement.Item("LocationX", LocationX);
                xElement.Item("LocationY", LocationY);
                xElement.Item("LocationZ", LocationZ);
                xElement.Item("Radius", Radius);
                xElement.Item("Waviness", Waviness);
                xElement.Item("WaterPressure", WaterPressure);
                xElement.Item("JointPropID", JointPropID);
                xElement.Item("useJointStrength", useJointStrength);
                xElement.Item("jointStrengthType", StrengthType);

                // Parameters of inactive models are not written, so after a save and load only the
                // active model's values come back; the others return as NaN from init.
                if (useJointStrength)
                {
                    switch (StrengthType)
                    {
                        case JointStrengthType.MOHR_COULOMB:
                            xElement.Add(mc.toXML(new XObjectElement("MCStrength", mc.GetType()), xDoc));
                            break;
                        case JointStrengthType.BARTON_BANDIS:
                            xElement.Add(bb.toXML(new XObjectElement("BBStrength", bb.GetType()), xDoc));
                            break;
                        case JointStrengthType.POWER_CURVE:
                            xElement.Add(pc.toXML(new XObjectElement("PCStrength", pc.GetType()), xDoc));
                            break;
                        case JointStrengthType.HOEK_BROWN:
                            xElement.Add(hb.toXML(new XObjectElement("HBStrength", hb.GetType()), xDoc));
                            break;
                        case JointStrengthType.GENERALIZED_HOEK_BROWN:
                            xElement.Add(ghb.toXML(new XObjectElement("GHBStrength", ghb.GetType()), xDoc));
                            break;
                    }
                }
                //save the userData length
                xElement.Item("numUserData", userData.Count);
                //save the userData
                XObjectElement xuserData = new XObjectElement("userData", userData.GetType());
                // Entries are numbered from 0 in the dictionary's enumeration order, matching the
                // Key{n} and Value{n} names fromXML reads.
                int entry = 0;
                foreach (var data in userData)
                {
                    xuserData.Item(String.Format("Key{0}", entry), data.Key);
                    xuserData.Item(String.Format("Value{0}", entry), data.Value);
                    entry += 1;
                }
                xElement.Add(xuserData, xDoc);

                return xElement;
            }

            #endregion


            #endregion

            #region RFCPropertyTree

            /// <summary>
            /// Orientation, location, radius, joint property ID and the flag are added with a
            /// MINIMIZE and READ_ONLY filter. Waviness, water pressure, strength type and the
            /// active model's own sub-tree are added, without a filter, only when useJointStrength
            /// is set.
            /// </summary>
            public RFCPropertyTree buildTree(IStagedProject proj)
            {
                RFCPropertyFilter mask = new RFCPropertyFilter(
                    eRFCPropertyTreeFilters.MINIMIZE,eRFCPropertyTreeFilters.READ_ONLY);
                var ret = new RFCPropertyTree(this);
                ret.AddNodeToRoot("Dip", mask);
                ret.AddNodeToRoot("DipDirection", mask);
                ret.AddNodeToRoot("LocationX", mask);
                ret.AddNodeToRoot("LocationY", mask);
                ret.AddNodeToRoot("LocationZ", mask);
                ret.AddNodeToRoot("Radius", mask);
                ret.AddNodeToRoot("JointPropID", mask);
                ret.AddNodeToRoot("useJointStrength", mask);
                if (useJointStrength)
                {
                    ret.AddNodeToRoot("Waviness");
                    ret.AddNodeToRoot("WaterPressure");
                    ret.AddNodeToRoot("StrengthType");
                    switch (this.StrengthType)
                    {
                        case JointStrengthType.MOHR_COULOMB:
                            ret.AddSubTreeToRoot(mc.buildTree(proj));
                            break;
                        case JointStrengthType.BARTON_BANDIS:
                            ret.AddSubTreeToRoot(bb.buildTree(proj));
                            break;
                        case JointStrengthType.HOEK_BROWN:
                            ret.AddSubTreeToRoot(hb.buildTree(proj));
                            break;
                        case JointStrengthType.GENERALIZED_HOEK_BROWN:
                            ret.AddSubTreeToRoot(ghb.buildTree(proj));
                            break;
                        case JointStrengthType.POWER_CURVE:
                            ret.AddSubTreeToRoot(pc.buildTree(proj));
                            break;
                    }
                }
                return ret;
            }

            #endregion
            #region Polymorphic Methods
            /// <summary>
            /// Builds multi-line text with each number rounded to the places the provider gives for
            /// its unit type; coordinates use COORD_FORMAT_STRING. Math.Round leaves NaN as NaN, so
            /// unset values appear as NaN.
            /// </summary>
            public string GetToolTip(IPropertyProject proj, Units units, IDecimalPlaceProvider dpp)
            {
                StringBuilder sb = new StringBuilder();

                sb.AppendLine(String.Format("Dip ({0}): {1}",
                    units.angle(Units.LabelLength.LONG), Math.Round(this.Dip, dpp.GetDecimalPlaces(Unit.UnitType.ANGLE))));

                sb.AppendLine(String.Format("Dip Direction ({0}): {1}", units.angle(Units.LabelLength.LONG),
                    Math.Round(this.DipDirection, dpp.GetDecimalPlaces(Unit.UnitType.ANGLE))));

                sb.AppendLine(String.Format("Location: {0}, {1}, {2}",
                    Math.Round(this.LocationX, dpp.GetDecimalPlaces(IndividualMeasuredJoint.COORD_FORMAT_STRING)),
                    Math.Round(this.LocationY, dpp.GetDecimalPlaces(IndividualMeasuredJoint.COORD_FORMAT_STRING)),
                    Math.Round(this.LocationZ, dpp.GetDecimalPlaces(IndividualMeasuredJoint.COORD_FORMAT_STRING))));

                sb.AppendLine(String.Format("Radius ({0}): {1}", units.length(Units.LabelLength.LONG),
                    Math.Round(this.Radius, dpp.GetDecimalPlaces(Unit.UnitType.LENGTH))));

                // The joint property line appears only when joint strength is off and JointPropID
                // is found in the project's keyed property library; otherwise it is left out.
                if (!useJointStrength)
                    //Use a strong link to grab the propertydata out for the person
                    if (proj.KeyedPropertyLibrary.ReadOnlyTryGetValue(JointPropID, out PropertyData pd))
                        sb.AppendLine(String.Format("Joint Property: {0}", pd.Name));
                return sb.ToString();
            }

            public string PropID => null;

            #endregion
            #region IJointStrength
            /// <summary>
            /// Returns a new strength object for the StrengthType model, filled from this joint's
            /// stored values, so changing the result does not change the joint. A StrengthType
            /// outside the five cases returns null.
            /// </summary>
            public Istrength GetJointStrength()
            {
                strength js = null;
                double val = 0;
                switch (this.StrengthType)
                {
                    case JointStrengthType.MOHR_COULOMB:
                        js = new MohrCoulombStrength();
                        GetDataProp(eMeasuredJointProp.COHESION, out val);
                        (js as MohrCoulombStrength).Cohesion = val;
                        GetDataProp(eMeasuredJointProp.PHI, out val);
                        (js as MohrCoulombStrength).Phi = val;
                        break;
                    case JointStrengthType.BARTON_BANDIS:
                        js = new BartonBandisStrength();
                        var BBjs = js as BartonBandisStrength;
                        GetDataProp(eMeasuredJointProp.BARTONBANDIS_JCS, out val);
                        BBjs.Jcs = val;
                        GetDataProp(eMeasuredJointProp.BARTONBANDIS_JRC, out val);
                        BBjs.Jrc = val;
                        GetDataProp(eMeasuredJointProp.BARTONBANDIS_PHIR, out val);
                        BBjs.Phir = val;
                        break;
                    case JointStrengthType.HOEK_BROWN:
                        js = new HoekBrownStrength();
                        var HBjs = js as HoekBrownStrength;
                        GetDataProp(eMeasuredJointProp.HOEKBROWN_M, out val);
                        HBjs.MbParameter = val;
                        GetDataProp(eMeasuredJointProp.HOEKBROWN_S, out val);
                        HBjs.SParameter = val;
                        GetDataProp(eMeasuredJointProp.HOEKBROWN_UCS, out val);
                        HBjs.IntactCompressiveStrength = val;
                        break;
                    case JointStrengthType.GENERALIZED_HOEK_BROWN:
                        js = new GeneralizedHoekBrownStrength();
                        var GHBjs = js as GeneralizedHoekBrownStrength;
                        GetDataProp(eMeasuredJointProp.GENHOEKBROWN_A, out val);
                        GHBjs.AParameter = val;
                        GetDataProp(eMeasuredJointProp.GENHOEKBROWN_MB, out val);
                        GHBjs.MbParameter = val;
                        GetDataProp(eMeasuredJointProp.GENHOEKBROWN_S, out val);
                        GHBjs.SParameter = val;
                        GetDataProp(eMeasuredJointProp.GENHOEKBROWN_UCS, out val);
                        GHBjs.IntactCompressiveStrength = val;
                        break;
                    case JointStrengthType.POWER_CURVE:
                        js = new PowerCurveStrength();
                        var PCjs = js as PowerCurveStrength;
                        GetDataProp(eMeasuredJointProp.POWERCURVE_A, out val);
                        PCjs.PC_a = val;
                        GetDataProp(eMeasuredJointProp.POWERCURVE_B, out val);
                        PCjs.PC_b = val;
                        GetDataProp(eMeasuredJointProp.POWERCURVE_C, out val);
                        PCjs.PC_c = val;
                        GetDataProp(eMeasuredJointProp.POWERCURVE_D, out val);
                        PCjs.PC_d = val;
                        break;
                }
                return js;
            }

            /// <summary>
            /// Fixed answers for the strength interfaces: no material-dependent strengths, as a new
            /// empty list on each call, uniform water pressure, no water surface or grid IDs, and
            /// an empty stats map.
            /// </summary>
            public List<MaterialDependentShearStrength> materialDependentShearStrengths => new List<MaterialDependentShearStrength>();
            public GroundwaterSettings.JointWaterPressureMethod WaterPressureMethod => GroundwaterSettings.JointWaterPressureMethod.UNIFORM;

            public string WaterSurfaceID => null;

            public string WaterGridID => null;

            public StatsDictionary GetStatsMap() => new StatsDictionary();
            #endregion
        }

        #endregion

        #region No Stat Functions
        /// <summary>
        /// Returns an empty list whatever the stage and provider, so this property reports no
        /// validation messages.
        /// </summary>
        public override List<string> validate(Stage activeStage, ValidationInfoProvider validationInfoProvider)
        {
            List<string> returnStrings = new List<string>();

            return returnStrings;
        }
        #endregion
    }
}
