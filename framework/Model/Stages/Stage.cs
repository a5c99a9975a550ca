using System;

namespace RFC
{
    /// <summary>One construction stage of a staged project. BEFORE_FIRST and AFTER_LAST stand outside every project's list.</summary>
    public partial class Stage : PropertyChangedRaiser, IXMLConvertible
    {
        public static readonly Stage BEFORE_FIRST = new Stage("Before First Stage", "BEFORE_FIRST");
        public static readonly Stage AFTER_LAST = new Stage("After Last Stage", "AFTER_LAST");

        private string _name;

        public Stage(string name) : this(name, Guid.NewGuid().ToString()) { }

        public Stage(string name, string uid)
        {
            _name = name;
            UID = uid;
        }

        public string UID { get; private set; }

        public string Name
        {
            get { return _name; }
            set { if (_name != value) { string old = _name; _name = value; RaisePropertyChanged("Name", old, value); } }
        }

        public override string ToString() => Name;

        public void fromXML(XObjectElement xStage, XDocumentWithMetadata xDoc)
        {
            Name = xStage.Item("Name", Name);
            UID = xStage.Item("UID", UID);
            // What is read after the stages (stage factors, start stages) finds them by UID here.
            xDoc.ArbitraryData[UID] = this;
        }

        public XObjectElement toXML(XObjectElement xStage, XDocumentWithMetadata xDoc)
        {
            xStage.Item("Name", Name);
            xStage.Item("UID", UID);
            return xStage;
        }
    }

    /// <summary>Default names for new stages.</summary>
    public static class StageNamingSystem
    {
        /// <summary>"Stage n" for a stage inserted at the index: n = index + 1, or the next number no existing stage is named with.</summary>
        public static string GetDefaultNameForStageInsertion(int index, System.Collections.Generic.IList<Stage> stages)
        {
            int n = index + 1;
            while (System.Linq.Enumerable.Any(stages, s => s.Name == "Stage " + n))
                n++;
            return "Stage " + n;
        }
    }
}
