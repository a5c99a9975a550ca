/*
 * Extends SeismicLoading for the joint block model with an advanced-analysis flag and a choice of
 * seismic orientation: sliding direction, trend/plunge or vector. The copy constructor and
 * copyFrom bring these fields over from another JointBlockSeismicLoading, and restoreDefaults
 * resets them. toXML and fromXML round-trip the coefficient, orientation type, Orientation object
 * and flag, with SEISMIC_LOADING metadata deciding whether the base data is read. Setting
 * SeismicType keeps the Orientation's direction type in step for the trend/plunge and vector
 * choices.
 */
using RFC;

namespace JointBlock_Model
{
    public class JointBlockSeismicLoading : SeismicLoading, IStageFactorContainer<SeismicLoadingStageFactors>
    {
        #region Constructor
        public JointBlockSeismicLoading(IStagedProject project)
            : base(project) { }

        public JointBlockSeismicLoading(SeismicLoading other)
                    : base(other)
        {
            // copyFrom runs after the base copy so that the joint-block fields are also taken when
            // other is a JointBlockSeismicLoading.
            copyFrom(other);
        }
        #endregion

        #region Public Methods

        public override void copyFrom(SeismicLoading other)
        {
            // Base fields are always copied; the early return below only skips the fields this
            // class adds.
            base.copyFrom(other);

            if (other == null || !(other is JointBlockSeismicLoading))
            {
                return;
            }

            JointBlockSeismicLoading o = other as JointBlockSeismicLoading;
            this._advancedSeismicAnalysis = o.AdvancedSeismicAnalysis;
            _advancedSeismicAnalysis = o._advancedSeismicAnalysis;
            this._seismicType = o._seismicType;
        }

        public override void restoreDefaults(Units units)
        {
            base.restoreDefaults(units);

            // Defaults are sliding direction with advanced analysis turned off.
            this._seismicType = SeismicOrientationType.SLIDING_DIRECTION;
            this._advancedSeismicAnalysis = false;
        }

        public override void fromXML(XObjectElement xSeismicLoading, XDocumentWithMetadata xDoc)
        {
            if (xSeismicLoading == null)
                return;

            // Base data is read only when the document carries the SEISMIC_LOADING metadata that
            // toXML writes; the fields below are read either way.
            if (xDoc.Metadata.ContainsKey("SEISMIC_LOADING"))
            {
                base.fromXML(xSeismicLoading, xDoc);
            }

            // The current value is the default, so a missing entry keeps it.
            this._seismicCoefficient = xSeismicLoading.Item("SeismicCoefficient", _seismicCoefficient);
            // Defaulting to the current type's file label means a missing SeismicType entry leaves
            // the orientation type unchanged.
            string seismicTypeStr = xSeismicLoading.Item("SeismicType", EnumViewConverter.GetEnumFileLabel(this._seismicType));
            this._seismicType = (SeismicOrientationType)EnumViewConverter.GetEnumValueFromFileLabel(typeof(SeismicOrientationType), seismicTypeStr);
            this.Orientation.fromXML(xSeismicLoading.ObjectElement("Orientation"), xDoc);
            this._advancedSeismicAnalysis = xSeismicLoading.Item("AdvancedSeismicAnalysis", _advancedSeismicAnalysis);
        }


        public override XObjectElement toXML(XObjectElement xSeismicLoading, XDocumentWithMetadata xDoc)
        {
            // Writes the metadata key that fromXML looks for before it reads the base data.
            xDoc.Metadata.Add("SEISMIC_LOADING", "1.0.0");
            base.toXML(xSeismicLoading, xDoc);

            xSeismicLoading.Item("SeismicCoefficient", _seismicCoefficient);
            xSeismicLoading.Item("SeismicType", EnumViewConverter.GetEnumFileLabel(this._seismicType));
            xSeismicLoading.Add(this.Orientation.toXML(new XObjectElement("Orientation", this.Orientation.GetType()), xDoc));
            xSeismicLoading.Item("AdvancedSeismicAnalysis", _advancedSeismicAnalysis);

            return xSeismicLoading;
        }

        #endregion

        #region Mutator/Accessor methods

        public bool AdvancedSeismicAnalysis
        {
            get { return _advancedSeismicAnalysis; }
            set
            {
                _advancedSeismicAnalysis = value;
                RaisePropertyChanged("AdvancedSeismicAnalysis");
            }
        }

        #endregion Mutator Methods

        #region Public Enumerations

        /// <summary>
        /// Seismic orientation
        /// </summary>
        /// <remarks>Do not change the order since data files may have been generated with previous versions of the software</remarks>
        public enum SeismicOrientationType
        {
            /// <summary>
            /// The second string is the file label that toXML writes and fromXML matches, so
            /// changing it changes how saved files map back to the enum.
            /// </summary>
            [DescriptionWithFileLabel("Sliding Direction", "SlidingDirection")]
            SLIDING_DIRECTION = 0,
            [DescriptionWithFileLabel("Trend/Plunge", "TrendPlunge")]
            TREND_PLUNGE = 1,
            [DescriptionWithFileLabel("Vector", "Vector")]
            VECTOR = 2
        };
        #endregion

        #region Accessor / Mutator
        public SeismicOrientationType SeismicType
        {
            get { return this._seismicType; }
            set
            {
                // Nothing happens when the value is unchanged; otherwise the notification carries
                // both the old and the new type.
                if (this._seismicType != value)
                {
                    SeismicOrientationType prevSeismicType = this._seismicType;
                    this._seismicType = value;
                    RaisePropertyChanged("SeismicType", prevSeismicType, value);

                    // Choosing sliding direction leaves Orientation.DirectionType as it was; only
                    // trend/plunge and vector switch it.
                    if (this._seismicType == SeismicOrientationType.TREND_PLUNGE)
                    {
                        this.Orientation.DirectionType = LinearDirectionType.TrendPlunge;
                    }
                    else if (this._seismicType == SeismicOrientationType.VECTOR)
                    {
                        this.Orientation.DirectionType = LinearDirectionType.CUSTOM_VECTOR;
                    }
                }
            }
        }
        #endregion
        #region Private Fields


        private bool _advancedSeismicAnalysis;
        private SeismicOrientationType _seismicType;
        #endregion

        /// <summary>
        /// Left empty on purpose, because stage removal elsewhere cleans up the seismic stage
        /// factor lists.
        /// </summary>
        public override void OnPreviewStagesChange(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            /* nothing to do, stages would be removed elsewhere, causing SeismicLoadingStageFactors lists to be cleaned up */
        }

        /// <summary>
        /// The explicit interface member returns the class's own StageFactors dictionary.
        /// </summary>
        RFC.StageFactors.StageDictionary<SeismicLoadingStageFactors> IStageFactorContainer<SeismicLoadingStageFactors>.StageFactors { get { return this.StageFactors; } }

    }
}
