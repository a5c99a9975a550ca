/*
 * Holds the settings for probabilistic analysis: whether it is on, the number of samples, and the
 * sampling method for samples and for synthetic joints. Each setting raises a change event through
 * its property only when its value differs. The settings are shown in a property tree in a fixed
 * order and are saved and loaded under their own names. New instances start from restore_defaults,
 * and copies take all four values from another instance through copyFrom.
 */
using RFC;

namespace JointBlock_Model
{
    public class StatisticsSettings : PropertyChangedRaiser, IXMLConvertible, IRFCProperty
    {

        public StatisticsSettings()
        {
            restore_defaults();
        }

        public StatisticsSettings(StatisticsSettings other)
        {
            // copyFrom sets all four settings, so the copy matches other without running
            // restore_defaults first.
            copyFrom(other);
        }

        // ======================================================
        public virtual void copyFrom(StatisticsSettings other)
        {
            // Values are assigned through the properties, so each one that differs from the
            // current value raises its change event.
            samplingMethod = other.samplingMethod;
            is_probabilistic = other.is_probabilistic;
            num_samples = other.num_samples;
            syntheticJointsSamplingMethod = other.syntheticJointsSamplingMethod;
        }

        // ======================================================
        public virtual RFCPropertyTree buildTree(IStagedProject proj)
        {
            // do not show the root node
            RFCPropertyTree proptree = new RFCPropertyTree(this);

            // register the child nodes
            proptree.AddNodeToRoot("is_probabilistic");
            // Registration order sets the display order: is_probabilistic, samplingMethod,
            // num_samples, syntheticJointsSamplingMethod.
            proptree.AddNodeToRoot("samplingMethod");
            proptree.AddNodeToRoot("num_samples");
            proptree.AddNodeToRoot("syntheticJointsSamplingMethod");

            return proptree;
        }

        /// <summary>
        /// The sampling method used in generating statistics samples
        /// </summary>
        public enum SamplingMethod
        {
            [DescriptionWithFileLabel("Monte-Carlo", "MonteCarlo")]
            MONTE_CARLO,
            [DescriptionWithFileLabel("Latin-Hypercube", "LatinHypercube")]
            LATIN_HYPERCUBE,
        };

        // ======================================================
        public void restore_defaults()
        {
            // Both sampling methods default to Latin-Hypercube, with the analysis off and 1000
            // samples.
            samplingMethod = SamplingMethod.LATIN_HYPERCUBE;
            // These two fields are written directly, so no change event is raised for them, while
            // the two method properties raise one if their value changes.
            _is_probabilistic = false;
            _num_samples = 1000;
            syntheticJointsSamplingMethod = SamplingMethod.LATIN_HYPERCUBE;
        }

        // ======================================================
        // Probabilistic:
        private bool _is_probabilistic;
        [DisplayProperty("Probabilistic Analysis", "is_probabilistic")]
        public bool is_probabilistic { get { return _is_probabilistic; } set { if (value != _is_probabilistic) { _is_probabilistic = value; RaisePropertyChanged("is_probabilistic"); } } }

        // =======================================================
        // Probabilistic - num samples:
        private int _num_samples;
        /// <summary>
        /// The range "[0, 10000]" is attached to the display attribute; the setter stores whatever
        /// int it is given.
        /// </summary>
        [DisplayProperty("Number of Samples", "[0, 10000]", Unit.UnitType.DIMENSIONLESS, "num_samples")]
        public int num_samples { get { return _num_samples; } set { if (value != _num_samples) { _num_samples = value; RaisePropertyChanged("num_samples"); } } }

        // =======================================================
        // Probabilistic - sampling distribution settings:
        private SamplingMethod _samplingMethod;
        [DisplayProperty("Sampling Method", "samplingMethod")]
        [ComboProperty(typeof(SamplingMethod))]
        public SamplingMethod samplingMethod { get { return _samplingMethod; } set { if (value != _samplingMethod) { _samplingMethod = value; RaisePropertyChanged("samplingMethod"); } } }

        // =======================================================
        // Probabilistic - sampling method for synthetic joints
        private SamplingMethod _syntheticJointsSamplingMethod;
        [DisplayProperty("Synthetic Joints Sampling Method", "syntheticJointsSamplingMethod")]
        [ComboProperty(typeof(SamplingMethod))]
        public SamplingMethod syntheticJointsSamplingMethod { get { return _syntheticJointsSamplingMethod; } set { if (value != _syntheticJointsSamplingMethod) { _syntheticJointsSamplingMethod = value; RaisePropertyChanged("syntheticJointsSamplingMethod"); } } }

        // ======================================================
        // File I/O
        public void fromXML(XObjectElement xStatsSettings, XDocumentWithMetadata xDoc)
        {
            // undefined if xStatisticsSettings is null
            if (xStatsSettings == null) { return; }
            // get the values
            samplingMethod = xStatsSettings.Item<SamplingMethod>("samplingMethod", samplingMethod);
            // Each read falls back to the current value when its element is missing; the bool and
            // the count go straight to their fields and so raise no change event.
            _is_probabilistic = xStatsSettings.Item("is_probabilistic", _is_probabilistic);
            _num_samples = xStatsSettings.Item("num_samples", _num_samples);
            // The sampling methods are read with the typed Item<SamplingMethod> call and assigned
            // through their properties.
            syntheticJointsSamplingMethod = xStatsSettings.Item<SamplingMethod>("syntheticJointsSamplingMethod", syntheticJointsSamplingMethod);
        }

        public XObjectElement toXML(XObjectElement xStatsSettings, XDocumentWithMetadata xDoc)
        {
            // elements to add:
            xStatsSettings.Item("is_probabilistic", _is_probabilistic);
            xStatsSettings.Item("num_samples", _num_samples);
            // All four values are written under the same names fromXML reads.
            xStatsSettings.Item("samplingMethod", samplingMethod);
            xStatsSettings.Item("syntheticJointsSamplingMethod", syntheticJointsSamplingMethod);

            // return the param
            return xStatsSettings;
        }
    }
}
