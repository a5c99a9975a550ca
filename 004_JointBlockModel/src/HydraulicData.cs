/*
 * Holds the water conditions tied to one material: a single phreatic condition and a list of
 * user-defined PWP conditions, with the MaterialData stored alongside. The constructor and
 * restoreDefaults create a fresh phreatic condition, and restoreDefaults also replaces the list.
 * toXML writes the phreatic condition, a count and a container of UDPWP elements, and fromXML uses
 * that count to size the list before filling it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using RFC;

namespace JointBlock_Model
{
    public class HydraulicData : RFC.PropertyChangedRaiser, RFC.IXMLConvertible
    {
        public HydraulicData(MaterialData m)
        {
            initialize();
            _material = m;

            _phreatic = new PhreaticCondition();
        }

        /// <summary>
        /// Assigns references, so both objects then share the same UserDefinedPWP list and a change
        /// to it through either is seen by both. The fields are set directly, so no change event is
        /// raised.
        /// </summary>
        public void copyFrom(HydraulicData other)
        {
            _material = other._material;
            _phreatic = other.Phreatic;
            _userDefinedPWP = other.UserDefinedPWP;

        }

        private void initialize()
        {

        }

        /// <summary>
        /// The units argument is not read; both fields get new, empty values.
        /// </summary>
        public void restoreDefaults(Units units)
        {
            _phreatic = new PhreaticCondition();
            _userDefinedPWP = new List<PhreaticCondition>();
        }

        /// <summary>
        /// Convert to Xml object
        /// </summary>
        /// <param name="xGWData">XElemnt to serialize to</param>
        /// <param name="xDoc">The xml document </param>
        /// <returns>returns the XML element </returns>
        public XObjectElement toXML(XObjectElement xGWData, XDocumentWithMetadata xDoc)
        {
            xGWData.Add(_phreatic.toXML(new XObjectElement("PhreaticCondition", _phreatic.GetType()), xDoc));
            // The count is written ahead of the container so fromXML can size the list before
            // reading its children.
            xGWData.Item("UserDefinedPWPCount", _userDefinedPWP.Count());

            var xUDLs = new XObjectElement("UserDefinedPWP", typeof(List<PhreaticCondition>));
            foreach (var ud in _userDefinedPWP)
            {
                xUDLs.Add(ud.toXML(new XObjectElement("UDPWP", ud.GetType()), xDoc));
            }
            xGWData.Add(xUDLs);

            return xGWData;
        }


        /// <summary>
        /// Convert from XML object
        /// </summary>
        /// <param name="xGWData">The XElement</param>
        /// <param name="xDoc">The XMLdocument</param>
        public void fromXML(XObjectElement xGWData, XDocumentWithMetadata xDoc)
        {
            // read in phreatic condition
            var xPhreatic = xGWData.ObjectElement("PhreaticCondition");
            // Reads into the existing _phreatic object instead of creating a new one.
            _phreatic.fromXML(xPhreatic, xDoc);

            //read in userpwps
            int userDefinedCount = xGWData.Item("UserDefinedPWPCount", _userDefinedPWP != null ? _userDefinedPWP.Count() : 0);
            int nLoadsAppended = 0;

            var xUDLs = xGWData.ObjectElement("UserDefinedPWP");
            // When the UserDefinedPWP container is absent the list is left as it was; otherwise it
            // is emptied and refilled.
            if (xUDLs != null)
            {
                if (_userDefinedPWP == null)
                {
                    _userDefinedPWP = new List<PhreaticCondition>();
                }
                else
                {
                    _userDefinedPWP.Clear();
                }

                // allocate space
                for (int i = 0; i < userDefinedCount; i++)
                {
                    // Pre-fills the list with blank entries, e.g. a count of 3 gives three new
                    // conditions, which the loop below then reads into by position.
                    _userDefinedPWP.Add(new PhreaticCondition());
                }

                var xudwps = xUDLs.ObjectElements();
                foreach (var xudwp in xudwps)
                {
                    // Children are matched to entries in document order; with fewer children than
                    // the count, the remaining entries stay blank.
                    _userDefinedPWP[nLoadsAppended].fromXML(xudwp, xDoc);
                    nLoadsAppended++;
                }
            }
        }


        /// <summary>
        /// Nothing held here carries units, so nothing is converted.
        /// </summary>
        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {

        }

        public PhreaticCondition Phreatic
        {
            get
            {
                return _phreatic;
            }
            set
            {
                // Raises an extended change carrying the old and new value, only when a different
                // object is assigned.
                if (_phreatic != value)
                {
                    var oldValue = _phreatic;
                    _phreatic = value;
                    RaisePropertyChanged("Phreatic", oldValue, value);
                }
            }
        }

        public List<PhreaticCondition> UserDefinedPWP
        {
            get { return _userDefinedPWP; }
            // Assigns without raising a change event.
            set
            {
                _userDefinedPWP = value;
            }
        }



        private MaterialData _material;

        private PhreaticCondition _phreatic;

        private List<PhreaticCondition> _userDefinedPWP = new List<PhreaticCondition>();
    }
}
