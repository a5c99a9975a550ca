using RFC;

using System.Collections.Generic;
using System.Linq;
using JointBlock_Model;
using JointBlock_UI.ViewModel;


namespace JointBlock_UI.CommandEvents
{
    // Reusable 'Define Property' action for running joint blocks

    public class DefinePropertiesAction : UndoableAction
    {

        /// <summary>
        /// Replaces every library property of one exact runtime type with a supplied set;
        /// subclasses are not matched because the comparison uses GetType.
        /// </summary>
        private readonly CAD3DProject _proj;
        private readonly IEnumerable<PropertyData> _newProps;
        private List<PropertyData> _oldProps;
        private readonly System.Type _propType;

        public DefinePropertiesAction(CAD3DProject proj, IEnumerable<PropertyData> newProps, string propName, System.Type propType)
            : base("Define Properties")
        {
            Name = "Define " + propName;
            _proj = proj;
            // Copied into a list so later changes to the caller's sequence do not alter redo.
            _newProps = new List<PropertyData>(newProps);
            _oldProps = null;
            _propType = propType;

            // Only joint definitions feed joint generation, so only they mark joint meshes and
            // traces as affected.
            bool affects_jgen = (propType == typeof(SyntheticJointData) || propType == typeof(MeasuredJointData))
                ? true : false;

            Affects.Add("Results", true);
            Affects.Add(JointBlock_Model.Model.JointAffects.AFFECTS_JOINT_MESH_COMPUTATIONS, affects_jgen);
            Affects.Add(JointBlock_Model.Model.JointAffects.AFFECTS_JOINT_TRACES, affects_jgen);
        }



        /// <summary>
        /// Executes the define properties command.
        /// </summary>
        public override bool Do()
        {
            // Store copy of props to be overridden.
            if (_oldProps is null)
            {
                // Captured on the first Do only, so a redo after undo keeps the state from before
                // the first run rather than the state after undo.
                var allProps = _proj.PropertyLibrary.Where(m => m.GetType() == _propType);

                _oldProps = new List<PropertyData>(allProps.Count());
                // Clones are stored because the library entries themselves are updated in place
                // afterwards.
                foreach (PropertyData p in allProps) _oldProps.Add((PropertyData)p.Clone());
            }

            return updateProjectPropertiesWith(_newProps);
        }

        /// <summary>
        /// Undoes a define properties command.
        /// </summary>
        public override bool Undo()
        {
            return updateProjectPropertiesWith(_oldProps);
        }


        /// <summary>
        /// Entries of the target type whose ID is absent from Props are removed; every entry of
        /// Props is then updated or added, and view order follows Props.
        /// </summary>
        private bool updateProjectPropertiesWith(IEnumerable<PropertyData> Props)
        {
            List<PropertyData> propsToBeRemoved = new List<PropertyData>();
            //  Find the properties that will be obsolete after the define property action is done and do later
            foreach (var testProp in _proj.PropertyLibrary)
            {
                if (testProp.GetType() == _propType)
                {
                    if (testProp != null)
                    {
                        if (!Props.Any(m => m.ID == testProp.ID))
                        {
                            propsToBeRemoved.Add(testProp);
                        }
                    }
                }
            }

            // Lazy query; it is enumerated while entries are removed below, so it sees the library
            // as it stands at each step.
            var joints = _proj.PropertyLibrary.Where(x => x is SyntheticJointData).Cast<SyntheticJointData>();
            // Null when Props holds no JointData; that null is passed on for each removed joint
            // property.
            JointData matetrialData = Props.FirstOrDefault(x => x is JointData) as JointData;

            // Remove prop
            foreach (PropertyData p in propsToBeRemoved)
            {


                if (p is JointData jointData)
                {
                    //there is only one matrialData in the Props, it is used by all synthetic joints
                    SyntheticJointData.CheckAndFixJointPropertyForSyntheticJoints(jointData, matetrialData, joints);
                }
                //when we need to delete a derived material because of property change, do not delete it. Unfortunately right now we have no way to fix it. but at least, the correct joint traces can still be recovered
                else if (p is MaterialData mtlData)
                {
                    // Derived materials are skipped, so they stay in the library even when absent
                    // from Props.
                    if (mtlData.isDerivedMaterial) continue;
                }

                _proj.RemovePropertyData(p);
            }

            // Update / Add prop
            foreach (PropertyData p in Props)
            {
                _proj.UpdatePropertyData(p);
            }
            _proj.UpdatePropertyDataViewOrder(Props);

            return true;
        }
    }
}
