using System.Linq;   //needed for method FromXML
using System.ComponentModel;
using System.Collections.Generic; // IEnumerable
using RFC;

namespace JointBlock_Model
{
    /// <summary>
    /// This class defines the Model data that will store the stage factor data for materials as they 
    /// stage through a model.  
    /// </summary>

    public class MaterialStageFactors : StageableValues
    {
        // backing variables
        private PhreaticCondition _phreaticCondition = null;

        #region Properties


        [DisplayName("GW : Water Condition")]
        public PhreaticCondition PhreaticCondition
        {
            get { return _phreaticCondition; }
            // Compares by Equals on the incoming value, so assigning null throws; a change only
            // raises a notification when Equals reports a difference.
            set { if (!value.Equals(_phreaticCondition)) { _phreaticCondition = value; RaisePropertyChanged("PhreaticCondition"); } }
        }

        #endregion



        public MaterialStageFactors(PhreaticCondition pc)
        {
            // restoreDefault already builds a default condition; the next line then replaces it
            // with the caller's value or another fresh default.
            restoreDefault();

            // A null argument gets a fresh default condition, so _phreaticCondition is never null
            // after construction and fromXML and fromOtherProject can call into it directly.
            _phreaticCondition = pc == null ? new PhreaticCondition() : pc;
        }



        /// <summary>
        /// makes a  deep copy of objects using current parameter values
        /// in this class.
        /// </summary>
        public MaterialStageFactors clone()
        {
            MaterialStageFactors obj = new MaterialStageFactors(null);
            obj._stage = this._stage;
            // The condition is copied into the clone's own PhreaticCondition object, so the clone
            // and this instance do not share it.
            obj._phreaticCondition.copyFrom(this._phreaticCondition);
            return obj;
        }




        public void restoreDefault()
        {
            _stage = Stage.BEFORE_FIRST;
            _phreaticCondition = new PhreaticCondition();
        }

        /// <summary>
        /// Copy Stage Factors from another model
        /// </summary>
        /// <param name="otherStageFactorValues"></param>
        /// <param name="newstage"></param>
        public void fromOtherProject(MaterialStageFactors otherStageFactorValues, Stage newstage)
        {
            //use the current stages of this model, not the others
            _stage = newstage;

            //copy over stage factors
            _phreaticCondition.copyFrom(otherStageFactorValues._phreaticCondition);
        }

        public override void fromXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            // The saved stage is only an ID; it is resolved through the document's ArbitraryData
            // map, and an unknown or missing ID falls back to BEFORE_FIRST.
            string stageID = xStageFactors.Item("Stage", "");
            if (xDoc.ArbitraryData.ContainsKey(stageID))
                _stage = xDoc.ArbitraryData[stageID] as Stage;
            else
                _stage = Stage.BEFORE_FIRST;

            // The existing condition is filled in place, so the instance made by the constructor
            // is reused rather than replaced.
            _phreaticCondition.fromXML(xStageFactors.ObjectElement("PhreaticCondition"), xDoc);
        }


        public override XObjectElement toXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            // The stage is written by UID so fromXML can look it up again in the document's
            // ArbitraryData.
            xStageFactors.Item("Stage", Stage.UID);
            xStageFactors.Add(_phreaticCondition.toXML(new XObjectElement("PhreaticCondition", _phreaticCondition.GetType()), xDoc));

            return xStageFactors;
        }

    }
}
