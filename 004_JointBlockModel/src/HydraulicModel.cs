/*
 * Abstract base for hydraulic models attached to a material: it keeps a name, the MaterialData,
 * and an air entry pressure with a flag for whether it is used. Subclasses must supply clone and
 * restoreDefaults and can extend the XML and unit conversion methods, which here handle only the
 * base values. The base copyFrom copies nothing, so an override has to copy whatever the subclass
 * needs.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using RFC;

namespace JointBlock_Model
{
    public abstract class HydraulicModel : RFC.PropertyChangedRaiser, RFC.IXMLConvertible
    {
       
        public HydraulicModel(string name, MaterialData m) {
            _name = name;
            material = m;
        }
        /// <summary>
        /// Each subclass returns its own copy; the base offers no shared implementation.
        /// </summary>
        public abstract HydraulicModel clone();

        protected MaterialData material;
        public virtual void copyFrom(HydraulicModel temp)
        {
            
        }
    
        /// <summary>
        /// Convert to Xml object
        /// </summary>
        /// <param name="xGWModel">XElemnt to serialize to</param>
        /// <param name="xDoc">The xml document </param>
        /// <returns>returns the XML element </returns>
        public virtual XObjectElement toXML(XObjectElement xGWModel, XDocumentWithMetadata xDoc)
        {
            // fromXML reads these same three names back.
            xGWModel.Item("HydraulicModelName", _name);
            xGWModel.Item("UseAirEntryPressure", _useAirEntryPressure);
            xGWModel.Item("AirEntryPressure", _airEntryPressure);
            return xGWModel;
        }

        /// <summary>
        /// Convert from XML object
        /// </summary>
        /// <param name="xGWModel">The XElement</param>
        /// <param name="xDoc">The XMLdocument</param>
        public virtual void fromXML(XObjectElement xGWModel, XDocumentWithMetadata xDoc)
        {
            // Writes straight to the fields, so loading raises no change events.
            _name = xGWModel.Item("HydraulicModelName", _name);

            _useAirEntryPressure = xGWModel.Item("UseAirEntryPressure", _useAirEntryPressure);
            _airEntryPressure = xGWModel.Item("AirEntryPressure", _airEntryPressure);
        }
        
        public virtual void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Goes through the AirEntryPressure property, so a converted value that differs raises
            // a change event; the value is converted whether or not UseAirEntryPressure is set.
            AirEntryPressure = Units.SpecialConversions(_airEntryPressure, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
        }


        /// <summary>
        /// The setter raises no change event.
        /// </summary>
        public virtual string Name
        {
            get { return _name; }
            set { _name = value; }
        }


        public abstract void restoreDefaults(Units units);

        #region Virtual
        /// <summary>
        /// Both properties raise an extended change with old and new value, only on a real change.
        /// </summary>
        public virtual bool UseAirEntryPressure
        {
            get { return _useAirEntryPressure; }
            set
            {
                if (_useAirEntryPressure != value) {
                    var oldValue = _useAirEntryPressure;
                    _useAirEntryPressure = value; RaisePropertyChanged("UseAirEntryPressure", oldValue, value);
                }
            }
        }
        public virtual double AirEntryPressure
        {
            get { return _airEntryPressure; }
            set
            {
                if (_airEntryPressure != value) {
                    var oldValue = _airEntryPressure;
                    _airEntryPressure = value; RaisePropertyChanged("AirEntryPressure", oldValue, value);
                }
            }
        }
        #endregion
        private string _name;
        private bool _useAirEntryPressure;
        private double _airEntryPressure;
    }
}
