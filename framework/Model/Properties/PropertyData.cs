using System;
using System.Windows.Media;

namespace RFC
{
    /// <summary>A property the user can edit and edit in a tree of its displayed members.</summary>
    public interface IRFCProperty
    {
        RFCPropertyTree buildTree(IStagedProject proj);
    }

    /// <summary>
    /// A named, coloured property kept in the project's library and applied to geometry by ID.
    /// The colour is held as a packed ARGB value so that the class loads where WPF is absent.
    /// </summary>
    public abstract partial class PropertyData : PropertyChangedRaiser, IRFCProperty, IXMLConvertible, IUnitConvertable, ICloneable
    {
        private string _name = "";
        private uint _argb = 0xFF000000;

        protected PropertyData(string propertyType, IStagedProject project)
        {
            ID = Guid.NewGuid().ToString();
            PropertyType = propertyType;
            FileLabel = propertyType;
            StagedProject = project;
        }

        protected PropertyData(string name, Color colour, string propertyType, IStagedProject project) : this(propertyType, project)
        {
            _name = name;
            Colour = colour;
        }

        /// <summary>A copy (the same ID: the property dialogs and their undo edit copies and match them by ID).</summary>
        protected PropertyData(PropertyData other, IStagedProject project) : this(other.PropertyType, project)
        {
            ID = other.ID;
            _name = other._name;
            _argb = other._argb;
            FileLabel = other.FileLabel;
        }

        public string ID { get; set; }
        public string PropertyType { get; set; }
        public string FileLabel { get; set; }
        public IStagedProject StagedProject { get; set; }

        public string Name
        {
            get { return _name; }
            set { if (_name != value) { string old = _name; _name = value; RaisePropertyChanged("Name", old, value); } }
        }

        public uint ARGB
        {
            get { return _argb; }
            set { if (_argb != value) { uint old = _argb; _argb = value; RaisePropertyChanged("Colour", old, value); } }
        }

        public virtual Color Colour
        {
            get { return Color.FromArgb((byte)(_argb >> 24), (byte)(_argb >> 16), (byte)(_argb >> 8), (byte)_argb); }
            set { ARGB = ((uint)value.A << 24) | ((uint)value.R << 16) | ((uint)value.G << 8) | value.B; }
        }

        public virtual Color DefaultColour(int mod) => Colors.Gray;

        public virtual string getPackURIForTextureImage() => null;

        /// <summary>Copies the ID, name, colour and the subclass values of another property (a copy made through it is the same property).</summary>
        public virtual void copyFrom(PropertyData other)
        {
            ID = other.ID;
            Name = other.Name;
            ARGB = other.ARGB;
            copyProperties(other);
        }

        public virtual void copyProperties(PropertyData other) { }

        /// <summary>A shallow copy; subclasses give a copy of their own values.</summary>
        public virtual object Clone() => MemberwiseClone();

        public virtual RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            tree.AddNodeToRoot("Name");
            tree.AddNodeToRoot("Colour");
            return tree;
        }

        public virtual void ConvertToUnit(Units oldUnit, Units newUnit) { }

        /// <summary>Messages on what is wrong with the property at the active stage; none when it is valid.</summary>
        public virtual System.Collections.Generic.List<string> validate(Stage activeStage, ValidationInfoProvider validationInfoProvider) => new System.Collections.Generic.List<string>();

        public virtual void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            ID = xData.Item("ID", ID);
            Name = xData.Item("Name", Name);
            ARGB = xData.Item("Colour", ARGB);
            FileLabel = xData.Item("FileLabel", FileLabel);
        }

        public virtual XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            xData.Item("ID", ID);
            xData.Item("Name", Name);
            xData.Item("Colour", ARGB);
            xData.Item("FileLabel", FileLabel);
            return xData;
        }

        public override string ToString() => Name;
    }
}
