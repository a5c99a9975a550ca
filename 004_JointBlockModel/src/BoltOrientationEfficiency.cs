/*
 * Holds a bolt's orientation-efficiency flag and its method choice, with defaulting, copying, XML
 * read/write and a property tree for the UI. Bolts that implement IUseBoltOrientationEfficiency
 * own one instance and delegate to it. After construction or restoreDefaults, the efficiency is
 * enabled and uses the cosine method.
 */
using System.Linq;
using RFC;

namespace JointBlock_Model
{
	/// <summary>
	/// Container for bolt orientation efficiency related parameters and methods.
	/// </summary>
	public class BoltOrientationEfficiency : PropertyChangedRaiser, IRFCProperty
	{
		#region CONSTANTS
		public enum eBoltOrientationEfficiencyType
		{
			/// <summary>
			/// Each member carries a display text and, as its second argument, a separate label
			/// used when saved.
			/// </summary>
			[DescriptionWithFileLabel("Cosine Tension/Shear", "CosineTensionShear")]
			COSINE_TENSIONSHEAR,
			[DescriptionWithFileLabel("Linear Tension/Shear", "LinearTensionShear")]
			LINEAR_TENSIONSHEAR,
		};
		#endregion // CONSTANTS


		/// <summary>
		/// Overrides the false field initializer of the flag, so a new instance starts enabled with
		/// the cosine method, the same state restoreDefaults produces.
		/// </summary>
		public BoltOrientationEfficiency()
		{
			useBoltOrientationEfficiency = true;
			boltOrientationEfficiency = eBoltOrientationEfficiencyType.COSINE_TENSIONSHEAR;
		}

		/// <summary>
		/// Restore everything to their default values.
		/// </summary>
		public void restoreDefaults()
		{
			useBoltOrientationEfficiency = true;
			boltOrientationEfficiency = eBoltOrientationEfficiencyType.COSINE_TENSIONSHEAR;
		}

		/// <summary>
		/// Copies all values from `other` to this.
		/// </summary>
		/// <param name="other">
		/// The object this instance will copy our values from.
		/// Precondition:other must not by null
		/// </param>
		public void copyFrom(BoltOrientationEfficiency other)
		{
			// A null other throws NullReferenceException on this first access, hence the stated
			// precondition.
			useBoltOrientationEfficiency = other.useBoltOrientationEfficiency;
			boltOrientationEfficiency = other.boltOrientationEfficiency;
		}


		/// <summary>
		/// fromXML pulls this BoltOrientationEfficiency from an XObjectElement
		/// </summary>
		public void fromXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
		{
			// Each key is read with the current value passed as its fallback, and the keys match
			// toXML's exactly, so renaming one would stop existing saved values from being found.
			useBoltOrientationEfficiency = xBoltType.Item<bool>("useBoltOrientationEfficiency", useBoltOrientationEfficiency);
			boltOrientationEfficiency = xBoltType.Item<eBoltOrientationEfficiencyType>("boltOrientationEfficiency", boltOrientationEfficiency);
		}
		/// <summary>
		/// toXML Outputs data the the XObjectElement
		/// </summary>
		public XObjectElement toXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
		{
			xBoltType.Item<bool>("useBoltOrientationEfficiency", useBoltOrientationEfficiency);
			xBoltType.Item<eBoltOrientationEfficiencyType>("boltOrientationEfficiency", boltOrientationEfficiency);
			return xBoltType;
		}

		public RFCPropertyTree buildTree(IStagedProject proj)
		{
			RFCPropertyTree tree = new RFCPropertyTree(this);
			tree.AddNodeToRoot("useBoltOrientationEfficiency", eRFCPropertyTreeFilters.FILTER_STANDARD);
			// The method combo appears only while the flag is on, so toggling the flag changes the
			// tree's shape.
			if (useBoltOrientationEfficiency)
				tree.AddNodeToRoot("boltOrientationEfficiency", eRFCPropertyTreeFilters.FILTER_STANDARD);
			return tree;
		}

		bool _useBoltOrientationEfficiency = false;
		[DisplayProperty("Use Bolt Orientation Efficiency", "useBoltOrientationEfficiency")]
		[SearchableProperty(isSearchable: true, isDisplayedByDefault: true)]
		[ResettingProperty]
		public bool useBoltOrientationEfficiency
		{
			get { return _useBoltOrientationEfficiency; }
			// Unlike most setters in these files, this one raises PropertyChanged on every
			// assignment, even when the value is unchanged; the enum setter below does the same.
			set
			{
				_useBoltOrientationEfficiency = value;
				RaisePropertyChanged("useBoltOrientationEfficiency");
			}
		}

		eBoltOrientationEfficiencyType _boltOrientationEfficiency;
		[DisplayProperty("Bolt Orientation Efficiency", "boltOrientationEfficiency")]
		[SearchableProperty(isSearchable: true, isDisplayedByDefault: true)]
		[ComboProperty(typeof(eBoltOrientationEfficiencyType))]
		public eBoltOrientationEfficiencyType boltOrientationEfficiency
		{
			get { return _boltOrientationEfficiency; }
			set
			{
				_boltOrientationEfficiency = value;
				RaisePropertyChanged("boltOrientationEfficiency");
			}
		}
	}
}
