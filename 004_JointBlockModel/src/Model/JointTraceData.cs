/*
 * Keeps the list of trace indices that a joint trace property uses in one stage, and moves that
 * list to and from XML. toXML writes a count followed by a child element that holds one numbered
 * entry per index, and fromXML reads that same layout back. copyProperties gives this instance its
 * own copy of another instance's list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RFC;

namespace JointBlock_Model.Model
{
    public class JointTraceData : PropertyData
    {
        public const string FILELABEL = "Joint Trace Data";
        public const string JOINT_TRACE_PROP_NAME = "Joint Trace Property";
        public List<int> TraceIndicesInStage { get; private set; } = new List<int>();

        /// <summary>
        /// Constructor for joint trace property data
        /// </summary>
        /// <param name="project">Stage project</param>
        /// <param name="traceIndicesInStage">List of trace indices in staged project</param>
        public JointTraceData(IStagedProject project, List<int> traceIndicesInStage) : base(JOINT_TRACE_PROP_NAME, project)
        {
            this.FileLabel = FILELABEL;
            this.Name = JOINT_TRACE_PROP_NAME;
            // The caller's list is stored as-is, not copied, so later edits to that list by the
            // caller also show up here.
            this.TraceIndicesInStage = traceIndicesInStage;
        }

        /// <summary>
        /// Legacy path
        /// </summary>
        /// <param name="project">Stage project</param>
        public JointTraceData(IStagedProject project) : base(JOINT_TRACE_PROP_NAME, project)
        {
            // This constructor leaves the index list empty and does not set Name; fromXML is
            // expected to fill the list.
            this.FileLabel = FILELABEL;
        }

        /// <summary>
        /// Copies the other list into a new list, so later edits to one do not show in the other.
        /// </summary>
        public override void copyProperties(PropertyData other)
        {
            JointTraceData jointTraceData = other as JointTraceData;

            // If other is not a JointTraceData, the current indices stay as they are.
            if(jointTraceData != null)
            {
                TraceIndicesInStage = new List<int>(jointTraceData.TraceIndicesInStage);
            }
        }

        public override void fromXML(XObjectElement xJointTraceData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xJointTraceData, xDoc);

            int numberOfJointTraces = xJointTraceData.Item("numJointTraceEntities", 0);
            XObjectElement xJointTraceDataElement = xJointTraceData.ObjectElement("jointTraceDataElements");

            // The list is cleared first so that loading twice replaces the indices instead of
            // appending to them.
            TraceIndicesInStage.Clear();

            for(int i = 0; i < numberOfJointTraces; i++)
            {
                // Entry keys are numbered from 1, so a count of 3 reads jointTraceEntity1 through
                // jointTraceEntity3.
                int traceIndex = xJointTraceDataElement.Item("jointTraceEntity" + (i + 1).ToString(), -1);
                TraceIndicesInStage.Add(traceIndex);
            }
        }

        public override XObjectElement toXML(XObjectElement xJointTraceData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xJointTraceData, xDoc);

            // The count is written so that fromXML knows how many numbered entries to read.
            xJointTraceData.Item("numJointTraceEntities", TraceIndicesInStage.Count);

            XObjectElement xJointTraceDataElement = new XObjectElement("jointTraceDataElements", typeof(int), xDoc);

            // Numbering starts at 1 to match fromXML, so the indices [4, 7] are written as
            // jointTraceEntity1=4 and jointTraceEntity2=7.
            int traceIndex = 1; 
            foreach (var index in TraceIndicesInStage)
            {
                xJointTraceDataElement.Item("jointTraceEntity" + traceIndex++.ToString(), index);
            }

            xJointTraceData.Add(xJointTraceDataElement);
            return xJointTraceData;
        }
    }
}
