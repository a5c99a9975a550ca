/*
 * Holds the joint-block analysis settings of a project: scalar values such as the design factor of
 * safety, joint discretization and block-generation tolerances, plus nested statistics,
 * groundwater and design-standard settings. Each scalar property raises PropertyChanged only when
 * its value actually changes. A new object gets its values either from the defaults in init or
 * from another instance through copyFrom. The same values are written by toXML and read back by
 * fromXML, which must use matching element names. buildTree assembles the settings-editor property
 * tree from per-group subtrees and records each group's node in groupToTreeNode, while
 * GetPropertyListGroups lists the editor pages and adds a Stages page only for staged projects.
 */
using RFC;
using System.Collections.Generic;
using System.Xml.Linq;

namespace JointBlock_Model
{
    /// <summary>
    /// Scalar settings live in private fields behind properties. The three nested settings objects
    /// are never reassigned after construction; copyFrom, fromXML and init update them in place.
    /// </summary>
    public class AnalysisSettings : PropertyChangedRaiser, IXMLConvertible, IRFCProperty, ICopyableSettings, IHasDefaultsIO, IGravityDirection, IPropertyListItemGroupGenerator
    {
        private double _designFOS;
        private double _joint_rot_angle;
        private int _numDisc;
        private bool _SuccessiveFailure;

        private bool _is_mega_blocks_on;
        private bool _is_combined_blocks_on;

        private double _blockMergeTolerance;
        private BlockFeaturePreservation _blockFeaturePreservation;
        private double _minBlockVolume;
        private double _boltSnapTolerancePercentage;

        /// <summary>
        /// These initializer values match the ones init sets. The copy constructor does not call
        /// init, so they are what a copied object keeps if copyFrom copies nothing.
        /// </summary>
        private double _maxFailureDepth = 20.0;
        private bool _useMaxFailureDepthBlocks = false;

        public StatisticsSettings statsSettings { get; private set; } = new StatisticsSettings();

        public DesignStandardSettings designStandardSettings { get; private set; } = new DesignStandardSettings();

        /// <summary>
        /// The given units object becomes this instance's Units, and copyFrom then calls copyFrom
        /// on that same object with the other instance's units. init is not called on this path.
        /// </summary>
        public AnalysisSettings(AnalysisSettings other, Units units)
        {
            Units = units;
            // gwSettings must exist before copyFrom runs, because copyFrom calls
            // gwSettings.copyFrom unconditionally once other.Units is non-null.
            gwSettings = new GroundwaterSettings(units);
            copyFrom(other);            
        }

        public AnalysisSettings(Units units, string defaultsFilename, bool isStaged)
        {
            Units = units;
            gwSettings = new GroundwaterSettings(units);

            // Default gravity is the unit vector along negative Z. init does not touch it, so it
            // is set only here, in copyFrom and in fromXML.
            GravityDirection = new devDept.Geometry.Vector3D(0.0, 0.0, -1.0);
            DEFAULTS_FILENAME = defaultsFilename;
            IsStaged = isStaged;

            // init runs last because it passes the already assigned units to
            // gwSettings.restoreDefaults.
            init(units);
        }

        public bool IsStaged { get; private set; }

        public void copyFrom(AnalysisSettings other)
        {
            // When other.Units is null nothing is copied at all, not even the scalar values.
            if (other.Units != null)
            {
                Units.copyFrom(other.Units);
                // A new vector is built from the components, so the two objects do not share a
                // GravityDirection instance.
                GravityDirection = new devDept.Geometry.Vector3D(other.GravityDirection.X, other.GravityDirection.Y, other.GravityDirection.Z);

                // Assigning through the properties rather than the fields raises PropertyChanged
                // for every value that differs from the current one.
                designFOS = other.designFOS;
                joint_rot_angle = other.joint_rot_angle;
                numDisc = other.numDisc;
                SuccessiveFailure = other.SuccessiveFailure;                

                blockMergeTolerance = other.blockMergeTolerance;
                blockFeaturePreservation = other.blockFeaturePreservation;
                minBlockVolume = other.minBlockVolume;
                boltSnapTolerancePercentage = other.boltSnapTolerancePercentage;

                is_mega_blocks_on = other.is_mega_blocks_on;
                is_combined_blocks_on = other.is_combined_blocks_on;
                maxFailureDepthForCombinedBlocks = other.maxFailureDepthForCombinedBlocks;
                useMaxFailureDepthBlocksForCombinedBlocks = other.useMaxFailureDepthBlocksForCombinedBlocks;

                // Nested settings are copied into this object's existing instances rather than
                // replacing the references.
                statsSettings.copyFrom(other.statsSettings);
                gwSettings.copyFrom(other.gwSettings);
                designStandardSettings.copyFrom(other.designStandardSettings);

                // DEFAULTS_FILENAME and IsStaged are carried over here, although toXML never
                // writes them.
                DEFAULTS_FILENAME = other.DEFAULTS_FILENAME;
                IsStaged = other.IsStaged;
            }
        }


        /// <summary>
        /// Resets every scalar setting and the three nested settings objects to their defaults.
        /// GravityDirection, Units, IsStaged and DEFAULTS_FILENAME are left as they are.
        /// </summary>
        private void init(Units units)
        {
            designFOS = 1.0;
            joint_rot_angle = 0.0;
            numDisc = 20;
            SuccessiveFailure = true;

            blockMergeTolerance = 0.000001;
            blockFeaturePreservation = BlockFeaturePreservation.HIGH;
            minBlockVolume = 0.01;
            boltSnapTolerancePercentage = 10.0;

            // This line and the two at the end of the scalar block write the backing fields
            // directly, so no PropertyChanged is raised for them. The other assignments go through
            // the properties.
            _is_mega_blocks_on = false;
            is_combined_blocks_on = false;

            _maxFailureDepth = 20.0;
            _useMaxFailureDepthBlocks = false;

            statsSettings.restore_defaults();
            gwSettings.restoreDefaults(units);
            designStandardSettings.restore_defaults();
        }

        /// <summary>
        /// Has no storage of its own: it reads and writes Units.Unit_System, so a change here
        /// changes the shared Units object.
        /// </summary>
        [DisplayProperty("Units", "unitSystem")]
        [ComboProperty(typeof(Units.UnitSystem))]
        [ResettingProperty]
        public Units.UnitSystem unitSystem
        {
            get { return Units.Unit_System; }
            set { Units.Unit_System = value; }
        }

        /// <summary>
        /// Values are cast to byte and used as keys in groupToTreeNode. The numbering skips 5.
        /// </summary>
        public enum eDisplayGroups
        {
            UNITS = 1,
            ANALYSIS = 2,
            STATISTICS = 3,
            DESIGN_STANDARD = 4,
            GROUNDWATER = 6,
            GEOMETRY = 7,
            ADVANCED = 8,
        }

        public devDept.Geometry.Vector3D GravityDirection { get; protected set; }

        public Units Units { get; protected set; }

        /// <summary>
        /// The range text only travels in the display attribute; the setter stores any value.
        /// Because NaN never equals itself, assigning NaN raises PropertyChanged every time.
        /// </summary>
        [DisplayProperty("Design Factor of Safety", "(0, 10]", Unit.UnitType.DIMENSIONLESS, nameof(designFOS))]
        public double designFOS
        {
            get { return _designFOS; }
            set
            {
                if (this._designFOS != value)
                {
                    this._designFOS = value;
                    RaisePropertyChanged(nameof(designFOS));
                }
            }
        }

        [DisplayProperty("Joint Rotation Angle", "[0, 60)", Unit.UnitType.ANGLE, nameof(joint_rot_angle))]
        public double joint_rot_angle
        {
            get { return _joint_rot_angle; }
            set
            {
                if (this._joint_rot_angle != value)
                {
                    this._joint_rot_angle = value;
                    RaisePropertyChanged(nameof(joint_rot_angle));
                }
            }
        }

        /// <summary>
        /// The default of 20 set in init is the top of the displayed range [3, 20].
        /// </summary>
        [DisplayProperty("Number of Joint Discretizations", "[3, 20]", Unit.UnitType.DIMENSIONLESS, nameof(numDisc))]
        public int numDisc
        {
            get { return _numDisc; }
            set
            {
                if (this._numDisc != value)
                {
                    this._numDisc = value;
                    RaisePropertyChanged(nameof(numDisc));
                }
                
            }
        }

        [DisplayProperty("Successive Failure", nameof(SuccessiveFailure))]
        public bool SuccessiveFailure
        {
            get { return _SuccessiveFailure; }
            set
            {
                if (this._SuccessiveFailure != value)
                {
                    this._SuccessiveFailure = value;
                    RaisePropertyChanged(nameof(SuccessiveFailure));
                }
            }
        }


        [DisplayProperty("Mega Blocks Setting", nameof(is_mega_blocks_on))]
        public bool is_mega_blocks_on
        {
            get
            {
                return _is_mega_blocks_on;
            }

            set
            {
                if (value != _is_mega_blocks_on)
                {
                    _is_mega_blocks_on = value;
                    RaisePropertyChanged(nameof(is_mega_blocks_on));
                }
                
            }
        }        

        [DisplayProperty("Mega Blocks Setting", nameof(is_combined_blocks_on))]
        public bool is_combined_blocks_on
        {
            get
            {
                return _is_combined_blocks_on;
            }

            set
            {
                if (value != _is_combined_blocks_on)
                {
                    _is_combined_blocks_on = value;
                    RaisePropertyChanged(nameof(is_combined_blocks_on));
                }
                
            }
        }

        /// <summary>
        /// Created in each constructor with the units passed in, and never reassigned afterwards.
        /// </summary>
        public GroundwaterSettings gwSettings { get; private set; }

        [DisplayProperty("Block Merge Tolerance", "[1e-06, inf)", Unit.UnitType.DIMENSIONLESS, nameof(blockMergeTolerance))]
        public double blockMergeTolerance
        {
            get { return _blockMergeTolerance; }
            set
            {
                if (_blockMergeTolerance != value)
                {
                    _blockMergeTolerance = value;
                    RaisePropertyChanged(nameof(blockMergeTolerance));
                }
            }
        }

        [DisplayProperty("Block Feature Preservation", nameof(blockFeaturePreservation))]
        [ComboProperty(typeof(BlockFeaturePreservation))]
        [ResettingProperty]
        public BlockFeaturePreservation blockFeaturePreservation
        {
            get { return _blockFeaturePreservation; }
            set
            {
                if (_blockFeaturePreservation != value)
                {
                    _blockFeaturePreservation = value;
                    RaisePropertyChanged(nameof(blockFeaturePreservation));
                }

            }
        }

        [DisplayProperty("Minimum Block Volume", "[0.01, inf)", Unit.UnitType.VOLUME, nameof(minBlockVolume))]
        public double minBlockVolume
        {
            get { return _minBlockVolume; }
            set { if (_minBlockVolume != value) { _minBlockVolume = value; RaisePropertyChanged(nameof(minBlockVolume)); } }
        }

        [DisplayProperty("Pre-compute bolt snap tolerance (bolt length %)", "[0, 100]", Unit.UnitType.PERCENT, nameof(boltSnapTolerancePercentage))]
        public double boltSnapTolerancePercentage
        {
            get { return _boltSnapTolerancePercentage; }
            set { if (_boltSnapTolerancePercentage != value) { _boltSnapTolerancePercentage = value; RaisePropertyChanged(nameof(boltSnapTolerancePercentage)); } }
        }

        /// <summary>
        /// The backing field _maxFailureDepth defaults to 20.0, in the length unit selected by
        /// Units.
        /// </summary>
        [DisplayProperty("Max Failure Depth", "(0, 1000000]", Unit.UnitType.LENGTH, nameof(maxFailureDepthForCombinedBlocks))]
        public double maxFailureDepthForCombinedBlocks
        {
            get { return _maxFailureDepth; }
            set { if (_maxFailureDepth != value) { _maxFailureDepth = value; RaisePropertyChanged(nameof(maxFailureDepthForCombinedBlocks)); } }
        }

        [DisplayProperty("Max Failure depth blocks", nameof(useMaxFailureDepthBlocksForCombinedBlocks))]
        public bool useMaxFailureDepthBlocksForCombinedBlocks
        {
            get { return _useMaxFailureDepthBlocks; }
            set { if (_useMaxFailureDepthBlocks != value) { _useMaxFailureDepthBlocks = value; RaisePropertyChanged(nameof(useMaxFailureDepthBlocksForCombinedBlocks)); } }
        }

        public enum BlockFeaturePreservation
        {
            [DescriptionWithFileLabel("High", "High")]
            HIGH,
            [DescriptionWithFileLabel("Medium", "Medium")]
            MEDIUM,
            [DescriptionWithFileLabel("Low", "Low")]
            LOW
        }

        public RFCPropertyTree buildUnitsTree(IStagedProject proj)
        {
            var tree = new RFCPropertyTree(this);
            tree.AddNodeToRoot(nameof(unitSystem));
            return tree;
        }

        /// <summary>
        /// Builds the subtree through statsSettings, then renames the root's thisVariableName to
        /// this class's member name. The "as" cast means a root of any other node type is left
        /// unrenamed.
        /// </summary>
        public RFCPropertyTree buildStatsTree(IStagedProject proj)
        {
            RFCPropertyTree tree = statsSettings.buildTree(proj);
            RFCPropertyNode root = tree.GetRootNode() as RFCPropertyNode;
            if (root != null) root.thisVariableName = "statsSettings";
            return tree;
        }

        public RFCPropertyTree buildGroundwaterTree(IStagedProject proj)
        {
            var tree = gwSettings.buildTree(proj);
            var root = tree.GetRootNode() as RFCPropertyNode;
            if (root != null) root.thisVariableName = "gwSettings";
            return tree;
        }

        /// <summary>
        /// Returns null when designStandardSettings is null. buildTree only calls this when
        /// DesignStandardInUse is true.
        /// </summary>
        public RFCPropertyTree buildDesignStandardsTree(IStagedProject proj)
        {
            if (designStandardSettings != null)
            {
                var tree = designStandardSettings.buildTree(proj);
                var root = tree.GetRootNode() as RFCPropertyNode;
                if (root != null) root.thisVariableName = "designStandardSettings";
                return tree;
            }
            else return null;
        }

        /// <summary>
        /// joint_rot_angle, boltSnapTolerancePercentage, the mega and combined block flags and the
        /// max-failure-depth pair appear in none of the trees built in this class.
        /// </summary>
        public RFCPropertyTree buildAdvancedTree(IStagedProject proj)
        {
            var tree = new RFCPropertyTree(this);
            tree.AddNodeToRoot(nameof(numDisc));
            tree.AddNodeToRoot(nameof(blockFeaturePreservation));
            tree.AddNodeToRoot(nameof(blockMergeTolerance));
            tree.AddNodeToRoot(nameof(minBlockVolume));
            return tree;
        }



        /// <summary>
        /// Stays null until buildTree first runs. It is keyed by (byte)eDisplayGroups and maps each
        /// group to the tree node that represents it.
        /// </summary>
        public Dictionary<byte, RFCTreeNode> groupToTreeNode { get; set; }

        public virtual RFCPropertyTree buildTree(IStagedProject proj)
        {
            var tree = new RFCPropertyTree(this);
            // A fresh dictionary on every call ensures that no node from a previously built tree
            // remains reachable through it.
            groupToTreeNode = new Dictionary<byte, RFCTreeNode>();
            
            var unitsTree = buildUnitsTree(proj);
            // The Units group is recorded through GetCurrentNode of its subtree, while every other
            // group uses GetRootNode.
            groupToTreeNode[(byte)eDisplayGroups.UNITS] = unitsTree.GetCurrentNode();
            tree.AddSubTreeToRoot(unitsTree);

            //Analysis tree
            var analysisTree = new RFCPropertyTree(this);
            analysisTree.AddNodeToRoot(nameof(designFOS));
            analysisTree.AddNodeToRoot(nameof(SuccessiveFailure));

            // AddNodeToRoot returns the index of the new header node, and the group subtree is
            // then attached as that node's child.
            int lastRootIndex = tree.AddNodeToRoot("Analysis");
            tree.AddSubTreeAsChild(lastRootIndex, analysisTree);
            groupToTreeNode[(byte)eDisplayGroups.ANALYSIS] = analysisTree.GetRootNode();

            //Statistics
            var statsTree = buildStatsTree(proj);
            lastRootIndex = tree.AddNodeToRoot("Statistics");
            tree.AddSubTreeAsChild(lastRootIndex, statsTree);
            groupToTreeNode[(byte)eDisplayGroups.STATISTICS] = statsTree.GetRootNode();

            //Design Standard
            if (designStandardSettings.DesignStandardInUse)
            {
                var designStandardTree = buildDesignStandardsTree(proj);
                lastRootIndex = tree.AddNodeToRoot("Design Standards");
                tree.AddSubTreeAsChild(lastRootIndex, designStandardTree);
                groupToTreeNode[(byte)eDisplayGroups.DESIGN_STANDARD] = designStandardTree.GetRootNode();
            }

            //Groundwater
            var gw = buildGroundwaterTree(proj);
            lastRootIndex = tree.AddNodeToRoot("Groundwater");
            tree.AddSubTreeAsChild(lastRootIndex, gw);
            groupToTreeNode[(byte)eDisplayGroups.GROUNDWATER] = gw.GetRootNode();

            //Advanced
            var adv = buildAdvancedTree(proj);
            lastRootIndex = tree.AddNodeToRoot("Advanced");
            tree.AddSubTreeAsChild(lastRootIndex, adv);
            groupToTreeNode[(byte)eDisplayGroups.ADVANCED] = adv.GetRootNode();
            return tree;
        }

        /// <summary>
        /// A null element returns with nothing changed. Each Item call receives the current value
        /// alongside the name, and every assignment goes through a property, so changed values
        /// raise PropertyChanged.
        /// </summary>
        public void fromXML(XObjectElement xAnalysisSettings, XDocumentWithMetadata xDoc)
        {
            if (xAnalysisSettings == null) return;

            Units.fromXML(xAnalysisSettings.ObjectElement("Units"), xDoc);
            // Names come from nameof, so renaming a property changes the key being read and must
            // be mirrored in toXML.
            GravityDirection = xAnalysisSettings.Item(nameof(GravityDirection), GravityDirection);

            designFOS = xAnalysisSettings.Item(nameof(designFOS), designFOS);
            joint_rot_angle = xAnalysisSettings.Item(nameof(joint_rot_angle), joint_rot_angle);
            numDisc = xAnalysisSettings.Item(nameof(numDisc), numDisc);
            blockMergeTolerance = xAnalysisSettings.Item(nameof(blockMergeTolerance), blockMergeTolerance);
            blockFeaturePreservation = xAnalysisSettings.Item(nameof(blockFeaturePreservation), blockFeaturePreservation);
            minBlockVolume = xAnalysisSettings.Item(nameof(minBlockVolume), minBlockVolume);

            is_mega_blocks_on = xAnalysisSettings.Item(nameof(is_mega_blocks_on), is_mega_blocks_on);
            is_combined_blocks_on = xAnalysisSettings.Item(nameof(is_combined_blocks_on), is_combined_blocks_on);
            SuccessiveFailure = xAnalysisSettings.Item(nameof(SuccessiveFailure), SuccessiveFailure);

            boltSnapTolerancePercentage = xAnalysisSettings.Item(nameof(boltSnapTolerancePercentage), boltSnapTolerancePercentage);

            maxFailureDepthForCombinedBlocks = xAnalysisSettings.Item(nameof(maxFailureDepthForCombinedBlocks), maxFailureDepthForCombinedBlocks);
            useMaxFailureDepthBlocksForCombinedBlocks = xAnalysisSettings.Item(nameof(useMaxFailureDepthBlocksForCombinedBlocks), useMaxFailureDepthBlocksForCombinedBlocks);

            //GWSettings
            XObjectElement xGWSettings = xAnalysisSettings.ObjectElement("gwSettings");
            if (xGWSettings != null) gwSettings.fromXML(xGWSettings, xDoc);

            //statS
            XObjectElement xStats = xAnalysisSettings.ObjectElement(nameof(statsSettings));
            if (xStats != null) statsSettings.fromXML(xStats, xDoc);

            XObjectElement xDS = xAnalysisSettings.ObjectElement("designStandardSettings");
            if (xDS != null) designStandardSettings.fromXML(xDS, xDoc);
        }

        /// <summary>
        /// Writes into the element passed in and returns that same element. DEFAULTS_FILENAME and
        /// IsStaged are not written.
        /// </summary>
        public XObjectElement toXML(XObjectElement xAnalysisSettings, XDocumentWithMetadata xDoc)
        {
            xAnalysisSettings.Add(Units.toXML(new XObjectElement("Units", typeof(Units)), xDoc));
            xAnalysisSettings.Item(nameof(GravityDirection), GravityDirection);
            
            xAnalysisSettings.Item(nameof(designFOS), designFOS);
            xAnalysisSettings.Item(nameof(joint_rot_angle), joint_rot_angle);
            xAnalysisSettings.Item(nameof(numDisc), numDisc);
            xAnalysisSettings.Item(nameof(blockMergeTolerance), blockMergeTolerance);
            xAnalysisSettings.Item(nameof(blockFeaturePreservation), blockFeaturePreservation);
            xAnalysisSettings.Item(nameof(minBlockVolume), minBlockVolume);

            xAnalysisSettings.Item(nameof(is_mega_blocks_on), is_mega_blocks_on);
            xAnalysisSettings.Item(nameof(is_combined_blocks_on), is_combined_blocks_on);
            xAnalysisSettings.Item(nameof(SuccessiveFailure), SuccessiveFailure);

            xAnalysisSettings.Item(nameof(boltSnapTolerancePercentage), boltSnapTolerancePercentage);

            xAnalysisSettings.Item(nameof(maxFailureDepthForCombinedBlocks), maxFailureDepthForCombinedBlocks);
            xAnalysisSettings.Item(nameof(useMaxFailureDepthBlocksForCombinedBlocks), useMaxFailureDepthBlocksForCombinedBlocks);

            xAnalysisSettings.Add(gwSettings.toXML(new XObjectElement("gwSettings", typeof(GroundwaterSettings)), xDoc));
            xAnalysisSettings.Add(statsSettings.toXML(new XObjectElement(nameof(statsSettings), typeof(StatisticsSettings)), xDoc));
            xAnalysisSettings.Add(designStandardSettings.toXML(new XObjectElement("designStandardSettings", typeof(DesignStandardSettings)), xDoc));

            return xAnalysisSettings;
        }

        /// <summary>
        /// An argument of any other type is ignored without error.
        /// </summary>
        public void copy_settings(object otherObj)
        {
            if (otherObj is AnalysisSettings other)
            {
                copyFrom(other);
            }
        }

        /// <summary>
        /// Only the unit-dependent groundwater values are reset. Every other setting keeps its
        /// value.
        /// </summary>
        public void setDefaultsForUnits()
        {
            gwSettings.restoreDefaults_unitDependentValues(Units);
        }

        public string DEFAULTS_FILENAME { get; private set; }

        public void restore_defaults()
        {
            // If the container instance or its generator is null, the whole chain yields null and
            // GetValueOrDefault gives the enum's zero value.
            Units.Unit_System = (RFC.AppDataGeneratorContainer.Instance?.AppDataGenerator?.GetDefaultUnitSystem()).GetValueOrDefault();
            // init runs after the unit system is set so that gwSettings restores its defaults
            // against the updated Units.
            init(Units);
        }

        public IList<PropertyListItemGroup> GetPropertyListGroups(IStagedProject proj)
        {
            // Both lists are built afresh on each call. The staged list has eight groups, with
            // Stages second; the other has the remaining seven in the same order. The third string
            // of each entry has the "Namespace.Type, Assembly" form of an assembly-qualified type
            // name.
            if (IsStaged)
                return new List<PropertyListItemGroup>() {
                    new PropertyListItemGroup("Units", "AnnotationMeasure", "JointBlock_UI.UnitsUC, JointBlock_UI", null),
                    new PropertyListItemGroup("Stages", "AppendRow", "JointBlock_UI.StageEditorControl, JointBlock_UI", null),
                    new PropertyListItemGroup("Analysis", "Calculator", "JointBlock_UI.AnalysisSettingsUC, JointBlock_UI", null),
                    new PropertyListItemGroup("Statistics", "Histogram", "JointBlock_UI.StatisticsSettingsUC, JointBlock_UI", null),
                    new PropertyListItemGroup("Design Standard", "DesignStandard", "JointBlock_UI.DesignStandardUC, JointBlock_UI", null),
                    new PropertyListItemGroup("Groundwater", "GWBC", "JointBlock_UI.GroundwaterSettingsUC, JointBlock_UI", null),
                    new PropertyListItemGroup("Geometry", "Cutsplit", "JointBlock_UI.GeometrySettingsUC, JointBlock_UI", null),
                    new PropertyListItemGroup("Advanced", "ProjectSettings", "JointBlock_UI.AdvancedSettingsUC, JointBlock_UI", null)
                };
            else
                return new List<PropertyListItemGroup>() {
                    new PropertyListItemGroup("Units", "AnnotationMeasure", "JointBlock_UI.UnitsUC, JointBlock_UI", null),
                    new PropertyListItemGroup("Analysis", "Calculator", "JointBlock_UI.AnalysisSettingsUC, JointBlock_UI", null),
                    new PropertyListItemGroup("Statistics", "Histogram", "JointBlock_UI.StatisticsSettingsUC, JointBlock_UI", null),
                    new PropertyListItemGroup("Design Standard", "DesignStandard", "JointBlock_UI.DesignStandardUC, JointBlock_UI", null),
                    new PropertyListItemGroup("Groundwater", "GWBC", "JointBlock_UI.GroundwaterSettingsUC, JointBlock_UI", null),
                    new PropertyListItemGroup("Geometry", "Cutsplit", "JointBlock_UI.GeometrySettingsUC, JointBlock_UI", null),
                    new PropertyListItemGroup("Advanced", "ProjectSettings", "JointBlock_UI.AdvancedSettingsUC, JointBlock_UI", null)
                };
        }
    }
}
