/*
 * Pairs a material id string with a strength object and writes both to and from XML. The
 * constructors either leave the strength unset, clone it from given values, or copy another
 * instance together with a clone of its strength. toXML records the strength's class name, and
 * fromXML uses that name to choose which strength class to create, falling back to Mohr-Coulomb,
 * before filling it from the nested element.
 */
using RFC;

namespace JointBlock_Model
{
    public class MaterialDependentShearStrength
    {

        #region Constructors
        public MaterialDependentShearStrength(string MaterialDataID_)
        {
            this.MaterialDataID = MaterialDataID_;
        }

        public MaterialDependentShearStrength(Units units, string MaterialDataID_, in strength initValues)
        {
            this.MaterialDataID = MaterialDataID_;
            // A null initValues leaves jointStrengthProperties null.
            if (initValues == null) return;
            // The values are cloned so that later edits to initValues do not reach this instance.
            this.jointStrengthProperties = initValues.internal_clone();
        }

        public MaterialDependentShearStrength(MaterialDependentShearStrength other)
        {
            this.MaterialDataID = other.MaterialDataID;
            // The null-conditional keeps a null strength null; other itself must not be null.
            this.jointStrengthProperties = other.jointStrengthProperties?.internal_clone();
        }



        #endregion

        #region Public Properties
        /// <summary>
        /// Returns or sets the FK from MRST to the ID property of MaterialProperties class.
        /// </summary>
        public string MaterialDataID { get; set; }

        /// <summary>
        /// Returns or sets the MSR data for shear strength.
        /// </summary>
        public strength jointStrengthProperties { get; set; }
        #endregion

        #region Public methods

        /// <summary>
        /// Builds an instance of this class from an xml dta
        /// </summary>
        /// <param name="xData">XML data node</param>
        /// <param name="xDoc">Xml document</param>
        public void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            // The current id is the default, so a missing entry keeps it.
            this.MaterialDataID = xData.Item("MaterialDataID", MaterialDataID);
            string matStrengthTypeLabel = xData.Item("MatStrengthType", string.Empty);

            // Labels are compared with class names through nameof, which matches the
            // GetType().Name that toXML writes; for example "BartonBandisStrength" creates a
            // BartonBandisStrength.
            switch (matStrengthTypeLabel)
            {
                case nameof(MohrCoulombStrength):
                    {
                        this.jointStrengthProperties = new MohrCoulombStrength();
                        break;
                    }
                case nameof(HoekBrownStrength):
                    {
                        this.jointStrengthProperties = new HoekBrownStrength();
                        break;
                    }
                case nameof(GeneralizedHoekBrownStrength):
                    {
                        this.jointStrengthProperties = new GeneralizedHoekBrownStrength();
                        break;
                    }
                case nameof(PowerCurveStrength):
                    {
                        this.jointStrengthProperties = new PowerCurveStrength();
                        break;
                    }
                case nameof(BartonBandisStrength):
                    {
                        this.jointStrengthProperties = new BartonBandisStrength();
                        break;
                    }
                // A missing or unrecognised label, including a strength subclass not listed above,
                // is read back as Mohr-Coulomb.
                default:
                    {
                        jointStrengthProperties = new MohrCoulombStrength();
                        break;
                    }
            }

            XObjectElement xShearStrength = xData.ObjectElement("jointStrengthProperties");

            // Without a nested element, the newly created strength keeps its constructor values.
            if (xShearStrength != null)
            {
                this.jointStrengthProperties.fromXML(xShearStrength, xDoc);
            }
        }


        /// <summary>
        /// Write object to serialized collection
        /// </summary>
        /// <param name="xData">Parent data node</param>
        /// <param name="xDoc">Xml document</param>
        /// <returns>The xml data node populated</returns>
        public XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            xData.Item("MaterialDataID", this.MaterialDataID);
            // jointStrengthProperties must be set before calling toXML, since GetType on a null
            // value throws.
            xData.Item("MatStrengthType", this.jointStrengthProperties.GetType().Name);
            xData.Add(this.jointStrengthProperties.toXML(new XObjectElement("jointStrengthProperties", typeof(strength)), xDoc));

            return xData;
        }

        #endregion
    }
}
