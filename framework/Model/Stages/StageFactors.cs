/*
 * Holds values that take effect from a stage on, each object carrying its stage, which is
 * BEFORE_FIRST until set. On save the stage is written by its UID; on load stageFromXML looks that
 * UID up in the document's ArbitraryData, where Stage.fromXML registers each stage, so stages have
 * to be read before these values. Each value kind reads its stage first and then its own number,
 * and raises a property change only when a value differs.
 */
namespace RFC
{
    /// <summary>Values that hold from a stage on; the stage is saved by UID and found again through the document's ArbitraryData.</summary>
    public abstract partial class StageableValues : PropertyChangedRaiser, IXMLConvertible
    {
        protected Stage _stage = Stage.BEFORE_FIRST;

        public Stage Stage
        {
            get { return _stage; }
            set { if (_stage != value) { Stage old = _stage; _stage = value; RaisePropertyChanged("Stage", old, value); } }
        }

        /// <summary>Whether the row is selected in an editor's list.</summary>
        public bool IsSelected { get; set; }

        protected void stageFromXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            string stageID = x.Item("Stage", "");
            // A missing entry or a UID that maps to no stage gives BEFORE_FIRST, so the values
            // then hold from the start; the field is set directly, so loading raises no Stage
            // change.
            _stage = xDoc.ArbitraryData.TryGetValue(stageID, out object s) && s is Stage stage ? stage : Stage.BEFORE_FIRST;
        }

        public abstract void fromXML(XObjectElement x, XDocumentWithMetadata xDoc);
        public abstract XObjectElement toXML(XObjectElement x, XDocumentWithMetadata xDoc);
    }

    /// <summary>A property whose values change by stage.</summary>
    public interface IStageFactorContainer<T> where T : StageableValues
    {
        StageFactors.StageDictionary<T> StageFactors { get; }
    }

    /// <summary>From its stage on, a load's magnitude is multiplied by MagnitudeFactor.</summary>
    public class LoadStageFactors : StageableValues
    {
        /// <summary>
        /// 1.0 leaves the load's magnitude as it is until a factor is set.
        /// </summary>
        private double _magnitudeFactor = 1.0;

        public double MagnitudeFactor
        {
            get { return _magnitudeFactor; }
            set { if (_magnitudeFactor != value) { double old = _magnitudeFactor; _magnitudeFactor = value; RaisePropertyChanged("MagnitudeFactor", old, value); } }
        }

        public override void fromXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            stageFromXML(x, xDoc);
            // The current value is the default, so a missing item keeps 1.0 or whatever was set
            // before.
            MagnitudeFactor = x.Item("MagnitudeFactor", MagnitudeFactor);
        }

        public override XObjectElement toXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            // Only the UID is saved; the stage's name comes back with the stage itself.
            x.Item("Stage", Stage.UID);
            x.Item("MagnitudeFactor", MagnitudeFactor);
            return x;
        }
    }

    /// <summary>From its stage on, the seismic coefficient is SeismicCoefficient.</summary>
    public class SeismicLoadingStageFactors : StageableValues
    {
        private double _seismicCoefficient;

        public double SeismicCoefficient
        {
            get { return _seismicCoefficient; }
            set { if (_seismicCoefficient != value) { double old = _seismicCoefficient; _seismicCoefficient = value; RaisePropertyChanged("SeismicCoefficient", old, value); } }
        }

        public override void fromXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            stageFromXML(x, xDoc);
            SeismicCoefficient = x.Item("SeismicCoefficient", SeismicCoefficient);
        }

        public override XObjectElement toXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            x.Item("Stage", Stage.UID);
            x.Item("SeismicCoefficient", SeismicCoefficient);
            return x;
        }
    }
}
