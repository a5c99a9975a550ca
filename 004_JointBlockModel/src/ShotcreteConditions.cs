/*
 * A load condition that refers by ID to a shotcrete property in the project's property library and
 * shows that property's colour and name. Setting ShotcretePropertyID refreshes a cached library
 * lookup. The ShotcreteProperty getter fills that cache lazily when it is empty, and
 * ShotcretePropertyName and Colour read through it. Copying and XML saving carry only the ID, and
 * the referenced property is found again from it.
 */
using RFC;
using System.Linq;
using System.Windows.Media;
using static JointBlock_Model.SupportPressureConditions;

namespace JointBlock_Model
{
    public class ShotcreteConditions : JointBlockLoadConditionsBase
    {
        public const string SHOTCRETE_CONDITIONS_FILE_LABEL = "Shotcrete Conditions Property";

        public ShotcreteConditions(IStagedProject project)
            : base(project)

        {
            Colour = Colors.Green;
            FileLabel = SHOTCRETE_CONDITIONS_FILE_LABEL;

        }
        public ShotcreteConditions(ShotcreteConditions other, IStagedProject project)
            : base(other, project)
        {
            FileLabel = SHOTCRETE_CONDITIONS_FILE_LABEL;
        }
        // ================================

        // =======================================
        // the shotcrete property ID that is the key to our property in the library
        private string _ShotcretePropertyID;
        public string ShotcretePropertyID
        {
            get { return _ShotcretePropertyID; }
            set
            {
                var temp = _ShotcretePropertyID;
                _ShotcretePropertyID = value;

                // The lookup is redone only when the ID actually changes; assigning the same ID
                // again keeps the cached object.
                if(value != temp)
                {
                    setCachedShotcreteProperty();
                }
            }
        }
        private void setCachedShotcreteProperty()
        {
            IPropertyProject iproj = StagedProject as IPropertyProject;
            // If the project does not offer a property library, the cache is left as it was and no
            // change event is raised.
            if (iproj != null)
            {
                // Set the cached shotcrete property.
                if (!string.IsNullOrEmpty(ShotcretePropertyID))
                { 
                    // With an ID, the first ShotcreteData carrying that ID is taken, or null if
                    // none matches; with a null or empty ID, the first ShotcreteData in the
                    // library is used.
                    cachedShotcreteProperty = iproj.PropertyLibrary.Where(x => x is ShotcreteData
                                                                      && x.ID == ShotcretePropertyID).FirstOrDefault() as ShotcreteData; 
                }
                else
                { cachedShotcreteProperty = iproj.PropertyLibrary.Where(x => x is ShotcreteData).FirstOrDefault() as ShotcreteData; }
                RaisePropertyChanged("ShotcreteProperty");
            }        
        }
        // the last set shotcrete property 
        private ShotcreteData cachedShotcreteProperty { get; set; } = null;
        // =================================
        [DisplayProperty("Shotcrete Property", "ShotcreteProperty")]
        public ShotcreteData ShotcreteProperty
        {
            get
            {
                // A null cache, including one left by a failed lookup, triggers a new lookup on
                // every read until one succeeds.
                if (cachedShotcreteProperty == null)
                {
                    setCachedShotcreteProperty();
                }

                return cachedShotcreteProperty;
            }
        }
        // ================================
        [DisplayProperty("Shotcrete Property", "ShotcretePropertyName")]
        public string ShotcretePropertyName { get { return ShotcreteProperty?.Name; } }
        // ================================

        public override void copyProperties(PropertyData other)
        {
            ShotcreteConditions otherSCC = other as ShotcreteConditions;
            if (otherSCC != null)
            {
                // Setting the ID through the property also refreshes the cached shotcrete object
                // before the base copies its own values.
                ShotcretePropertyID = otherSCC.ShotcretePropertyID;
            }
            base.copyProperties(other);
        }

        // Display the shotcrete color in our list view.
        [DisplayProperty("Colour","Colour")]
        public override System.Windows.Media.Color Colour
        { 
            get 
            {
                // The setter ignores assigned values, so the colour shown is the referenced
                // property's when one is found and otherwise the base colour.
                if(ShotcreteProperty != null)
                    return ShotcreteProperty.Colour;
                return base.Colour;
            }
            set {}
        }


        // =======================================
        public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xData, xDoc);
            xData.Item("ShotcretePropertyID", ShotcretePropertyID);
            return xData;
        }

        public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xData, xDoc);
            // The current ID is the fallback, so a missing element keeps it, and a changed ID
            // triggers a new library lookup.
            ShotcretePropertyID = xData.Item("ShotcretePropertyID", ShotcretePropertyID);
        }
    }
}
