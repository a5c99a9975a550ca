/*
 * Describes the block-joint bolt property: it pins its bolt type, property type and file label,
 * maps each supported BoltType to a fresh bolt model, and builds the property trees the UI shows
 * for the chosen bolt. The trees are assembled from the bolt returned by GetBoltByType.
 * Orientation-efficiency, pullout and design-factor sections are added only when that bolt
 * implements the matching interface. The copy constructor and restoreDefaults both rerun
 * initialize after the base class has done its work, so the three pinned values hold afterwards.
 */
using RFC;
using System;
using System.Collections.Generic;
namespace JointBlock_Model
{
	//Bolt data.
	public class BlockJointBoltData : BoltDataLE, IRFCProperty, IUnitConvertable
	{
		#region CONSTANT
		public const int NUM_DEFAULT_DECIMALS = 4;
		public const string FILELABEL = "Bolt Property";
		public const string USE_BOLT_EFFICIENCY_LABEL = "Use Bolt Orientation Efficiency";
		public const string BOLT_EFFICIENCY_LABEL = "Bolt Orientation Efficiency";
		public const string USE_SHEAR_CAPACITY_LABEL = "Use Shear Capacity";
		public const string SHEAR_CAPACITY_LABEL = "Shear Capacity";
		public const string TENSILE_CAPACITY_LABEL = "Tensile Capacity";
		public const string PLATE_CAPACITY_LABEL = "Plate Capacity";
		public const string COMPRESSION_CAPACITY_LABEL = "Compression Capacity";
		public const string USE_COMPRESSION_CAPACITY_LABEL = "Use Compression Capacity";
		public const string BOND_STRENGTH_LABEL = "Bond Strength";
		public const string MATERIAL_DEPENDENT_LABEL = "Material Dependent";
		#endregion // CONSTANT

		/// <summary>
		/// Type name of the Support Property
		/// This string is used whenever a Support Property of this type is passed to the UI to determine which
		/// make it the current selected support tab.
		/// </summary>
		public static string PropertyTypeString { get; } = FILELABEL;

		public BlockJointBoltData(IStagedProject project) : base(project)
		{
			initialize();
		}

		public BlockJointBoltData(IStagedProject project, string name, System.Windows.Media.Color colour) : base(project, name, colour)
		{
			initialize();
		}

		/// <summary>
		/// initialize runs before copyFrom, so anything copyFrom assigns takes precedence over the
		/// values initialize just wrote.
		/// </summary>
		public BlockJointBoltData(BlockJointBoltData other, IStagedProject project) : base(other, project)
		{
			initialize();
			copyFrom(other);
		}

		/// <summary>
		/// Shared by every constructor and by restoreDefaults; the bolt type defaults to
		/// BLOCK_JOINT_BOLT, which GetBolt maps to MechanicallyAnchoredBolt.
		/// </summary>
		private void initialize()
		{
			BoltType = BoltType.BLOCK_JOINT_BOLT;

			PropertyType = PropertyTypeString;
			FileLabel = FILELABEL;
		}

		#region ISupport Implementation

		public override object Clone()
		{
			return new BlockJointBoltData(this, StagedProject);
		}

		public override void restoreDefaults(Units units)
		{
			// The base reset runs first and initialize second, so the block-joint bolt type and
			// labels are reapplied after it.
			base.restoreDefaults(units);
			initialize();
		}

		public override List<BoltType> DefaultBoltTypes()
		{
			// The seven types listed here are exactly the seven cases GetBolt handles.
			return new List<BoltType>()
			{
                BoltType.BLOCK_JOINT_BOLT,
                BoltType.GROUTED_DOWEL,
                BoltType.CABLE_BOLT,
                BoltType.SPLIT_SET,
                BoltType.SWELLEX_BOLT,
                BoltType.SIMPLE_BOLT_FORCE,
                BoltType.USER_DEFINED_BOLT,
			};
		}

		public override Bolt GetBolt(BoltType type)
		{
			Bolt bolt = null;
			switch (type)
			{
				case BoltType.BLOCK_JOINT_BOLT:
					bolt = new MechanicallyAnchoredBolt();
					break;
				case BoltType.GROUTED_DOWEL:
					bolt = new GroutedDowel();
					break;
				case BoltType.CABLE_BOLT:
					bolt = new CableBolt();
					break;
				case BoltType.SPLIT_SET:
					bolt = new SplitSet();
					break;
				case BoltType.SWELLEX_BOLT:
					bolt = new SwellexBolt();
					break;
				case BoltType.SIMPLE_BOLT_FORCE:
					bolt = new SimpleBoltForce();
					break;
                case BoltType.USER_DEFINED_BOLT:
                    bolt = new BlockJointUserDefinedBolt();
                    break;
                // Any type outside those seven falls through, and the method returns null.
                default:
					break;
			}
			return bolt;
		}

		public override RFCPropertyTree buildGeneralTree(IStagedProject proj)
		{
			// Dynamic version. 
			RFCPropertyTree rTree = new RFCPropertyTree(this);
			Bolt bolt = GetBoltByType(BoltType);

			bool showBoltEfficiency = bolt is IUseBoltOrientationEfficiency;
			int nAppNode;
			// Chooses the group heading: a bolt with orientation efficiency, such as SplitSet
			// through SoilNailBaseBolt, gets "Force Application and Orientation" and also the
			// efficiency subtree below; any other bolt gets plain "Force Application".
			if (bolt is IUseBoltOrientationEfficiency)
			{
				nAppNode = rTree.AddNodeToRoot("Force Application and Orientation", eRFCPropertyTreeFilters.FILTER_STANDARD);
			}
			else
			{
				nAppNode = rTree.AddNodeToRoot("Force Application", eRFCPropertyTreeFilters.FILTER_STANDARD);
			}
			
			// add child nodes to the active application node
			rTree.AddNodeAsChild(nAppNode, "ActiveApplication", eRFCPropertyTreeFilters.FILTER_STANDARD);

			if (showBoltEfficiency)
			{
				rTree.AddSubTreeAsChild(nAppNode, (bolt as IUseBoltOrientationEfficiency).boltOrientationEfficiency.buildTree(proj));

            }

			// The bolt's own general tree is added at root level, not under the application node,
			// and is given the current ActiveApplication value.
			rTree.AddSubTreeToRoot(bolt.buildGeneralTree(proj, ActiveApplication));
			return rTree;
		}

		public RFCPropertyTree buildDesignFactorTree(IStagedProject proj)
		{
			RFCPropertyTree tree = new RFCPropertyTree(this);
			// Only bolts implementing IDesignFactors produce any nodes; otherwise an empty tree
			// rooted at this object is returned.
			var b = GetBoltByType(BoltType) as IDesignFactors;

			if (b != null)
			{
				// show the design factor applied for the current standard
				// these filters are added because the base ISupport AddDesignFactorsToTree automatically 
				// adds the design factor controls of the design standard
				tree.AddNodeToRoot("DesignFactorApplied", eRFCPropertyTreeFilters.FILTER_DESIGN_FACTORS);
				// The two nodes use opposite filters, so a given filter context picks either the
				// dialog node or the overlay node.
				tree.AddNodeToRoot("DesignFactorAppliedOverlay", new RFCPropertyNotFilter(eRFCPropertyTreeFilters.FILTER_DESIGN_FACTORS));
                tree.AddSubTreeToRoot(b.GetDesignFactorTree());
			}

			return tree;
		}

		public override RFCPropertyTree buildTree(IStagedProject proj)
		{
			RFCPropertyTree tree = new RFCPropertyTree(this);
			tree.AddNodeToRoot("Name", eRFCPropertyTreeFilters.FILTER_READ_ONLY);
			tree.AddNodeToRoot("Colour", new RFCPropertyFilter(eRFCPropertyTreeFilters.FILTER_ACTIVE, eRFCPropertyTreeFilters.FILTER_READ_ONLY));
			tree.AddNodeToRoot("BoltType", eRFCPropertyTreeFilters.FILTER_ACTIVE);
			// Section order is the identity nodes, then the general tree, then pullout/stripping
			// and design factors only when the bolt implements those interfaces; a SplitSet gets
			// both of these.
			tree.AddSubTreeToRoot(buildGeneralTree(proj));

			Bolt bolt = GetBoltByType(BoltType);
			IPulloutStripping ibolt = bolt as IPulloutStripping;
			if (ibolt != null)
			{
				tree.AddSubTreeToRoot(ibolt.GetPulloutStrippingTree());
			}
			if (bolt is IDesignFactors)
			{
				tree.AddSubTreeToRoot(buildDesignFactorTree(proj));
			}

			return tree;
		}

		public static PropertyData addBoltHandler(PropertyData other)
		{
			// A null other short-circuits both null-conditional chains, so the new object is built
			// with a null project and restoreDefaults receives null units.
			BlockJointBoltData ret = new BlockJointBoltData(other?.StagedProject);
			ret.restoreDefaults(other?.StagedProject.GetUnits());
			return ret;
		}
		#endregion // ISupport Implementation

		/// <summary>
		/// Variation of the design factor control that's applied in the dialog window.
		/// </summary>
		[DisplayProperty("Design factors applied to this support", "DesignFactorApplied")]
		public string DesignFactorApplied
		{
			get
			{
				// ?? binds tighter than ?:, so a missing provider, settings object or standard
				// settings counts as false and yields "None"; the standard's name is returned only
				// when DesignStandardInUse is true.
				return (StagedProject as IAnalysisSettingsProvider)?.analysisSettings?.designStandardSettings?.DesignStandardInUse ?? false
					? (StagedProject as IAnalysisSettingsProvider).analysisSettings.designStandardSettings.SelectedDesignStandard.Name
					: "None";
			}
		}

		/// <summary>
		/// Variation of the design factor control applied that's to the dynamic tree overlay
		/// That way, when the design standard is changed, the dynamic tree will regenerate and cause this overlay's
		/// value to update.
		/// </summary>
		[DisplayProperty("Design factors applied", "DesignFactorAppliedOverlay")]
		public string DesignFactorAppliedOverlay => DesignFactorApplied;
	}
}
