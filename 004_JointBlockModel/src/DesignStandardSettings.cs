/*
 * Keeps the project's list of design standards and which one is selected. The list starts from the
 * built-in defaults. Saving writes only the editable, user-defined standards, together with the
 * selected standard's GUID. Loading appends the saved standards to whatever the list already
 * holds, building each one as the class its stored type label calls for. It then re-selects the
 * saved GUID, or the first entry if that GUID is gone. Selection goes through the
 * SelectedDesignStandard setter, which keeps the saved GUID and the change notifications in step.
 */
using RFC;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DesignStandards;

namespace JointBlock_Model
{
    public class DesignStandardSettings : PropertyChangedRaiser, IXMLConvertible, IRFCProperty
    {
        private const int NUM_DEFAULT_DESIGNS = 7;

        /// <summary>
        /// Holds the GUID of the selected standard, which is written to XML and used by fromXML to
        /// find the selection again. It changes only when a non-null standard is selected, so
        /// assigning null keeps the previous GUID.
        /// </summary>
        private string _selectedDesignStandardID;

        private DesignStandards.DesignStandard _selectedDesignStandard;
        public DesignStandards.DesignStandard SelectedDesignStandard
        {
            get { return _selectedDesignStandard; }
            // Every assignment raises a change notification. Only a non-null value also updates
            // the stored GUID and notifies the two dependent properties.
            set
            {
                _selectedDesignStandard = value;
                RaisePropertyChanged("SelectedDesignStandard");
                if (value != null)
                {
                    _selectedDesignStandardID = _selectedDesignStandard?.GUID;
                    RaisePropertyChanged("EnableViewEditPartialFactors");
                    RaisePropertyChanged("DesignStandards");
                }
            }
        }

        [DisplayProperty("Selected Design Standard", "SelectedDesignStandardName")]
        public string SelectedDesignStandardName
        {
            get { return SelectedDesignStandard?.Name; }
        }

        public bool EnableViewEditPartialFactors
        {
            // Reads the field directly, so a standard must be selected. The result is true for an
            // editable standard or for any type other than NONE.
            get { return (_selectedDesignStandard.editable || (_selectedDesignStandard.DesignType != DesignStandardType.NONE)); }
        }

        public ObservableCollection<DesignStandards.DesignStandard> DesignStandards { get; set; }

        public bool DesignStandardInUse
        {
            // Type NONE counts as no standard in use.
            get { return (SelectedDesignStandard.DesignType != DesignStandardType.NONE); }
        }
        public DesignStandardSettings()
        {
            // Seeds the list with the built-in defaults and selects the first one, which also
            // records its GUID.
            DesignStandards = new ObservableCollection<DesignStandards.DesignStandard>(global::DesignStandards.ManageDesignStandards.CreateDefaultDesignStandards());

            SelectedDesignStandard = DesignStandards[0];
        }
        public DesignStandardSettings(DesignStandardSettings other)
        {
            copyFrom(other);
        }

        public virtual void copyFrom(DesignStandardSettings other)
        {
            // The collection is new, but it holds the same standard objects as the other settings,
            // so edits to a standard are seen by both.
            DesignStandards = new ObservableCollection<DesignStandards.DesignStandard>(other.DesignStandards);
            // Assigned through the setter so the GUID and notifications follow the copied
            // selection.
            SelectedDesignStandard = other.SelectedDesignStandard;
        }

        public void restore_defaults()
        {
            // Only editable entries are removed, so the non-editable defaults remain. At least one
            // must remain, because index 0 is selected afterwards.
            List<DesignStandards.DesignStandard> userDefinedList = this.DesignStandards.Where(x => x.editable).ToList();
            if (userDefinedList != null && userDefinedList.Count > 0)
            {
                DesignStandards.RemoveRange(userDefinedList);
            }
            SelectedDesignStandard = this.DesignStandards[0];
        }

        public void fromXML(XObjectElement xDesignStandardSettings, XDocumentWithMetadata xDoc)
        {
            if (xDesignStandardSettings == null)
                return;

            // A missing count reads as 0 and loads no standards. A missing GUID keeps the current
            // value.
            int nDesignStandards = xDesignStandardSettings.Item("NumDesignStandards", 0);
            _selectedDesignStandardID = xDesignStandardSettings.Item("_selectedDesignStandardID", _selectedDesignStandardID);

            List<DesignStandardType> designTypes = new List<DesignStandardType>();
            // The type labels are read first, as flat DesignType0 to DesignTypeN-1 items, so each
            // child element below can be built as the right class.
            for (int i = 0; i < nDesignStandards; ++i)
            {
                string type_label = xDesignStandardSettings.Item(string.Format("{0}{1}", "DesignType", i), string.Empty);
                DesignStandardType type_id = (DesignStandardType)EnumViewConverter.GetEnumValueFromFileLabel(typeof(DesignStandardType), type_label);
                designTypes.Add(type_id);
            }

            int counter = 0;
            XObjectElement xDesignStandards = xDesignStandardSettings.ObjectElement("DesignStandards");
            if (xDesignStandards != null)
            {
                foreach (XObjectElement xDesignStandard in xDesignStandards.ObjectElements())
                {
                    DesignStandards.DesignStandard standard = new DesignStandards.DesignStandard();
                    // The counter pairs the i-th Standard child with the i-th type label, so
                    // children must appear in the order toXML wrote them. They must also not
                    // outnumber NumDesignStandards.
                    switch (designTypes[counter])
                    {
                        case DesignStandardType.EUROCODE1:
                        case DesignStandardType.EUROCODE2:
                        case DesignStandardType.EUROCODE3:
                        case DesignStandardType.EUROCODE4:
                        case DesignStandardType.EUROCODE6:
                            standard = new EurocodeDesignStandard();
                            standard.fromXML(xDesignStandard, xDoc);
                            break;
                        case DesignStandardType.JTC1:
                        case DesignStandardType.BS8081:
                        case DesignStandardType.BS8008:
                            standard = new BSDesignStandard();
                            standard.fromXML(xDesignStandard, xDoc);
                            break;
                        case DesignStandardType.NONE:
                            standard.fromXML(xDesignStandard, xDoc);
                            break;
                        // An unlisted type keeps a fresh base standard without reading the
                        // element, yet it is still added below.
                        default:
                            break;
                    }
                    // Set after fromXML, so the stored label decides the type whatever the element
                    // itself held.
                    standard.DesignType = designTypes[counter];
                    // Appends to the existing list, so the defaults from the constructor stay
                    // ahead of the loaded standards.
                    DesignStandards.Add(standard);
                    counter++;
                }
            }

            // Falls back to the first entry when the saved GUID is not found. First requires the
            // list to be non-empty.
            var selectedDesignStandards = DesignStandards.Where(i => i.GUID == _selectedDesignStandardID).ToList();
            if (selectedDesignStandards != null && selectedDesignStandards.Any())
            {
                SelectedDesignStandard = selectedDesignStandards.First(); //note: setter with extra work so must call it
            }
            else
            {
                SelectedDesignStandard = DesignStandards.First(); // note: setter with extra work so must call it
            }
        }

        public XObjectElement toXML(XObjectElement xDesignStandardSettings, XDocumentWithMetadata xDoc)
        {
            // Non-editable defaults are not saved. They come back from the constructor, and
            // loading appends the editable ones after them.
            List<DesignStandard> userDefinedDesignList = this.DesignStandards.Where(i => i.editable).ToList();
            xDesignStandardSettings.Item("NumDesignStandards", userDefinedDesignList.Count);
            xDesignStandardSettings.Item("_selectedDesignStandardID", _selectedDesignStandardID);
            for (int i = 0; i < userDefinedDesignList.Count; ++i)
            {
                // The labels are written in the same order as the Standard elements below, which
                // is the pairing fromXML relies on.
                xDesignStandardSettings.Item(string.Format("{0}{1}", "DesignType", i), EnumViewConverter.GetEnumFileLabel(userDefinedDesignList[i].DesignType));
            }

            XObjectElement xDesignStandards = new XObjectElement("DesignStandards", typeof(List<DesignStandard>));
            foreach (var standard in userDefinedDesignList)
            {
                // Each standard is written under an element tagged with its class, matching the
                // class fromXML builds for that type.
                switch(standard.DesignType)
                {
                    case DesignStandardType.EUROCODE1:
                    case DesignStandardType.EUROCODE2:
                    case DesignStandardType.EUROCODE3:
                    case DesignStandardType.EUROCODE4:
                    case DesignStandardType.EUROCODE6:
                        xDesignStandards.Add(standard.toXML(new XObjectElement("Standard", typeof(EurocodeDesignStandard)), xDoc));
                        break;
                    case DesignStandardType.JTC1:
                    case DesignStandardType.BS8081:
                    case DesignStandardType.BS8008:
                        xDesignStandards.Add(standard.toXML(new XObjectElement("Standard", typeof(BSDesignStandard)), xDoc));
                        break;
                    case DesignStandardType.NONE:
                        xDesignStandards.Add(standard.toXML(new XObjectElement("Standard", typeof(DesignStandard)), xDoc));
                        break;
                }
            }

            xDesignStandardSettings.Add(xDesignStandards);
            return xDesignStandardSettings;
        }

        public RFCPropertyTree buildTree(IStagedProject proj)
        {
            // The tree shows only the selected standard's name.
            RFCPropertyTree ret = new RFCPropertyTree(this);
            ret.AddNodeToRoot("SelectedDesignStandardName");
            return ret;
        }
    }
}
