/*
 * Keeps load-condition data for the joint block model on top of LoadConditions, adding a load
 * action value that copyProperties carries between instances. Magnitude picks the value for a
 * point from the selected load kind (uniform, magnitude versus position, or elevation) and scales
 * it by the stage's factor when stage factors are on. toXML and fromXML write and read the same
 * named entries, and toXML stamps LOADING_CONDITIONS version metadata that fromXML checks before
 * it reads any stage factors. The stage factor dictionary is exposed through
 * IStageFactorContainer, and buildTree lists a few properties for display.
 */
using System;
using System.Collections.Generic;
using RFC;
using devDept.Geometry;

namespace JointBlock_Model
{
    /// <summary>
    /// This class defines load condition properties specific to the joint block model
    /// </summary>
    /// <remarks>If no description is provided, please assume property set fire from default user interface form</remarks>
    public abstract class JointBlockLoadConditionsBase : LoadConditions, IStageFactorContainer<LoadStageFactors>, IRFCProperty
    {
        #region Constructors

        public JointBlockLoadConditionsBase(IStagedProject project, string name, LoadConditions.LoadAttachmentType attachment)
            : base(project, name, attachment) { }

        public JointBlockLoadConditionsBase(IStagedProject project)
            : base(project) { }

        public JointBlockLoadConditionsBase(LoadConditions other, IStagedProject project)
            : base(other, project) { }

        #endregion

        #region Public Methods


        /// <summary>
        /// The base copy runs first, so an object of another LoadConditions type still gets the
        /// base fields; only _loadAction is added when other is a JointBlockLoadConditionsBase.
        /// </summary>
        public override void copyProperties(PropertyData other)
        {
            base.copyProperties(other);
            if (other == null || !(other is JointBlockLoadConditionsBase))
            {
                return;
            }

            JointBlockLoadConditionsBase o = other as JointBlockLoadConditionsBase;
            _loadAction = o._loadAction;
        }

        /// <summary>
        /// The value comes from whichever load kind LoadTypeIndex selects; any other load type
        /// gives 0.
        /// </summary>
        public override double Magnitude(Stage s, Point3D location, Point3D ref_location)
        {
            double mag = 0.0;
            if (this.LoadTypeIndex == LoadType.UNIFORM)
            {
                mag = this.UniformLoad.Magnitude;
            }
            else if (this.LoadTypeIndex == LoadType.MAGNITUDE_VS_POSITION)
            {
                // For point-based loads the lookup is by exact Point3D key, so a location that is
                // not listed gives 0 rather than an interpolated value.
                IDictionary<Point3D, LoadPoint> dict = this.NonUniformLoad.PointsLookup;
                if (dict.ContainsKey(location))
                {
                    mag = dict[location].Magnitude;
                }
            }
            else if (this.LoadTypeIndex == LoadType.ELEVATION)
            {
                // ElevationLoad is treated as a NonUniformLoad so that it uses the same point
                // lookup as the magnitude-versus-position case.
                IDictionary<Point3D, LoadPoint> dict = ((NonUniformLoad)this.ElevationLoad).PointsLookup;
                if (dict.ContainsKey(location))
                {
                    mag = dict[location].Magnitude;
                }
            }

            // Stage scaling is applied last, so a uniform load of 10 with a stage MagnitudeFactor
            // of 0.5 returns 5, and with ApplyStageFactors off it returns 10.
            return this.ApplyStageFactors ? StageFactors[s].MagnitudeFactor * mag : mag;
        }

        public LoadConditions.eLoadAction LoadAction
        {
            get
            {
                return _loadAction;
            }

            set
            {
                // The notification is raised on every set, even when the value does not change.
                _loadAction = value;
                this.RaisePropertyChanged("LoadAction");
            }
        }

        public override XObjectElement toXML(XObjectElement xLoadData, XDocumentWithMetadata xDoc)
        {
            // This version entry is what fromXML tests before it reads ApplyStageFactors and the
            // stage factor list.
            xDoc.addVersionMetadata("LOADING_CONDITIONS", 1.0, "F3");
            base.toXML(xLoadData, xDoc);
            // Enum fields are written as their integer values, so fromXML casts them back from
            // int.
            xLoadData.Item("LoadTypeIndex", (int)_loadTypeIndex);
            xLoadData.Item("LoadAttachmentType", (int)_loadAttachment);
            xLoadData.Add(this.UniformLoad.toXML(new XObjectElement("UniformLoad", this.UniformLoad.GetType()), xDoc));
            xLoadData.Add(this.NonUniformLoad.toXML(new XObjectElement("NonUniformLoad", this.NonUniformLoad.GetType()), xDoc));
            xLoadData.Add(this.ElevationLoad.toXML(new XObjectElement("ElevationLoad", this.ElevationLoad.GetType()), xDoc));
            xLoadData.Item("OrientationType", (int)_orientationType);
            xLoadData.Item("FlipOrientation", _flipOrientation);
            xLoadData.Item("VectorX", this.VectorX);
            xLoadData.Item("VectorY", this.VectorY);
            xLoadData.Item("VectorZ", this.VectorZ);
            xLoadData.Item("Trend", this.Trend);
            xLoadData.Item("Plunge", this.Plunge);
            // LoadAction is stored as its file label text rather than an int, and fromXML maps the
            // label back with GetEnumValueFromFileLabel.
            xLoadData.Item("LoadAction", EnumViewConverter.GetEnumFileLabel(this.LoadAction));
            xLoadData.Item("ApplyStageFactors", this.ApplyStageFactors);
            xLoadData.Item("LoadStageFactorsCount", this.StageFactors.Count);
            XObjectElement xLoadStageFactors = new XObjectElement("LoadStageFactors", typeof(Dictionary<Stage, LoadStageFactors>));
            // Children are named LoadStageFactor1, LoadStageFactor2 and so on in OrderedValues
            // order; fromXML reads every child whatever its name and keys each one by its own
            // Stage.
            int i = 1;
            foreach (LoadStageFactors sL in this.StageFactors.OrderedValues())
            {
                xLoadStageFactors.Add(sL.toXML(new XObjectElement("LoadStageFactor" + (i++).ToString(), sL.GetType()), xDoc));
            }
            xLoadData.Add(xLoadStageFactors);
            return xLoadData;
        }

        public override void fromXML(XObjectElement xLoadData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xLoadData, xDoc);
            // Every Item read passes the current field as its default, so an entry missing from
            // the file leaves that field as it was.
            _loadTypeIndex = (LoadType)xLoadData.Item("LoadTypeIndex", (int)_loadTypeIndex);
            _loadAttachment = (LoadConditions.LoadAttachmentType)xLoadData.Item("LoadAttachmentType", (int)_loadAttachment);
            this.UniformLoad.fromXML(xLoadData.ObjectElement("UniformLoad"), xDoc);
            this.NonUniformLoad.fromXML(xLoadData.ObjectElement("NonUniformLoad"), xDoc);
            this.ElevationLoad.fromXML(xLoadData.ObjectElement("ElevationLoad"), xDoc);
            this._orientationType = (LoadConditions.LoadOrientationType)xLoadData.Item("OrientationType", (int)_orientationType);
            this._flipOrientation = xLoadData.Item("FlipOrientation", _flipOrientation);
            this._vectorX = xLoadData.Item("VectorX", _vectorX);
            this._vectorY = xLoadData.Item("VectorY", _vectorY);
            this._vectorZ = xLoadData.Item("VectorZ", _vectorZ);
            this._trend = xLoadData.Item("Trend", _trend);
            this._plunge = xLoadData.Item("Plunge", _plunge);
            string loadActionStr = xLoadData.Item("LoadAction", string.Empty);
            this._loadAction = (LoadConditions.eLoadAction)EnumViewConverter.GetEnumValueFromFileLabel(typeof(LoadConditions.eLoadAction), loadActionStr);
            // Files without version 1.0 or later keep the current stage factors and
            // ApplyStageFactors untouched.
            if (xDoc.getVersionMetadata("LOADING_CONDITIONS") >= 1.0)
            {
                _applyStageFactors = xLoadData.Item("ApplyStageFactors", _applyStageFactors);
                // The dictionary is cleared first so that after loading it holds only the factors
                // found in the file.
                this.StageFactors.Clear();
                int _stageFactorsCount = xLoadData.Item("LoadStageFactorsCount", 0);
                XObjectElement xLoadStageFactors = xLoadData.ObjectElement("LoadStageFactors");
                if (xLoadStageFactors != null)
                {
                    foreach (XObjectElement x in xLoadStageFactors.ObjectElements())
                    {
                        LoadStageFactors sL = new LoadStageFactors();
                        sL.fromXML(x, xDoc);
                        this.StageFactors.Add(sL.Stage, sL);
                    }
                }
            }
        }


        /// <summary>
        /// Left empty on purpose, because the stage factor lists are cleaned up when the stages
        /// themselves are removed.
        /// </summary>
        public override void OnPreviewStagesChange(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            /* nothing to do, stages would be removed elsewhere, causing LoadStageFactor lists to be cleaned up */
        }

        #endregion

        #region Private Variables
        /// <summary>
        /// Load action
        /// </summary>
        LoadConditions.eLoadAction _loadAction;
        #endregion

        #region Interface Implementations

        /// <summary>
        /// build a tree of available properties for PropertyGridIndependentModel2 to display
        /// </summary>
        /// <param name="proj"></param>
        /// <returns>The property tree</returns>
        public virtual RFCPropertyTree buildTree(IStagedProject proj)
        {
            // The tree shows the colour with an icon filter and the load type and attachment in
            // bold at the root.
            RFCPropertyTree tree = new RFCPropertyTree(this);

            tree.AddNodeToRoot("Colour", eRFCPropertyTreeFilters.ICON);
            tree.AddNodeToRoot("LoadTypeIndex", eRFCPropertyTreeFilters.BOLD);
            tree.AddNodeToRoot("LoadAttachment", eRFCPropertyTreeFilters.BOLD);

            return tree;
        }

        #endregion

        #region IStageFactorContainer<LoadStageFactors> Members

        /// <summary>
        /// The explicit interface member returns the same StageFactors dictionary the class uses
        /// everywhere else.
        /// </summary>
        RFC.StageFactors.StageDictionary<LoadStageFactors> IStageFactorContainer<LoadStageFactors>.StageFactors { get { return this.StageFactors; } }

        #endregion
    }
}
