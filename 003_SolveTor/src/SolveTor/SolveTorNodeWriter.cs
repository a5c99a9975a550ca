/*
 * Serializes every node of the project's geometry graph into a hierarchical object document.
 * WriteHeader writes the root label and version metadata. WriteBody walks the graph's Nodes list
 * on the GUI thread, opens one child object per node, and hands it to WriteNode. WriteNode first
 * lets the base writer try, then dispatches on the node's runtime type to a Create method that
 * writes that type's fields into _shCurrentNodeObject, which is set only while one node's object
 * is open. Each writer emits values in a fixed order, often a count followed by that many items,
 * so a reader must consume them in the same order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.IO;
using devDept.Geometry;
using RFC;
using CSharpFunctionalExtensions;
using devDept.Eyeshot.Entities;
using JointBlock_Model;
using JointBlock_Model.Model;

namespace SolveTor
{
    public class SolveTorNodeWriter : NodeWriter
    {
        public const string ALRORIO_GRAPH_FILE_VERSION_LABEL = "ALRORIO_GRAPH_FILE_VERSION";
        public const double ALRORIO_GRAPH_FILE_VERSION = 1.0;

        /// <summary>
        /// Name of the root object, passed to the base header writer in WriteHeader.
        /// </summary>
        public const string ALRORIO_GRAPH_FILE_ROOT_LABEL = "ALRORIO_GRAPH";
        public SolveTorNodeWriter(Project project_) : base(project_)
        {
            // Records how many graph nodes exist when the writer is created.
            numGeomNodes = project.GeomGraph.Nodes.Count;
        }
        protected override void WriteHeader(Stream geometry_stream)
        {
            // The root object is written first, then the SolveTor file version is recorded as
            // document metadata with "F3" as its number format.
            base.WriteHeaderWithRootLabel(geometry_stream, ALRORIO_GRAPH_FILE_ROOT_LABEL);
            _shDoc.addVersionMetadata(PersisterConstants.SOLVETOR_FILE_VERSION_LABEL, PersisterConstants.SOLVETOR_FILE_VERSION, "F3");
        }
        /// <summary>
        /// Writes one node's type-specific data into the currently open object. Because is also
        /// matches derived types, the first matching branch wins, so a type must be tested before
        /// any type it derives from; otherwise the node goes to a less specific writer and its
        /// extra fields are lost. Only a null node returns false. A node that no branch matches
        /// still returns true.
        /// </summary>
        protected override bool WriteNode(string nodeType, CAD3DNode node)
        {
            //Could also check nodeType, but might as well just let it be overdetermined
            if (base.WriteNode(nodeType, node))
                return true;

            //Important to set all possible node types, otherwise the CAD3DNode version will be used which will lose derived information
            if (node is BoreholeApplicationNode)
                base.CreateBoreholeApplicationNode(node as BoreholeApplicationNode);

            else if (node is BoreholeNode)
                base.CreateBoreholeNode(node as BoreholeNode);

            else if (node is ContourPlaneNode) 
                CreateContourPlaneNode(node as ContourPlaneNode);

            else if (node is MeasuredJointsNode)
                CreateMeasuredJointsNode(node as MeasuredJointsNode);

            else if (node is MeasuredJointsTrimNode)
                CreateMeasuredJointsTrimNode(node as MeasuredJointsTrimNode);

            else if (node is SyntheticJointsNode)
                CreateSyntheticJointsNode(node as SyntheticJointsNode);

            else if (node is SyntheticJointsTrimNode)
                CreateSyntheticJointsTrimNode(node as SyntheticJointsTrimNode);

            else if (node is JointTraceOperationNode)
                CreateJointTraceOperationNode(node as JointTraceOperationNode);

            else if (node is JointTraceNode)
                CreateJointTraceNode(node as JointTraceNode);

            else if (node is ResultsNode)
                CreateResultsNode(node as ResultsNode);

            else if (node is LoadOperationNode)  //Needs to be before SlopeLimitOperationNode
                CreateLoadOperationNode(node as LoadOperationNode);

            else if (node is LoadGeometryNode)   //Needs to be before SlopeLimitOperationNode
                CreateLoadGeometryNode(node as LoadGeometryNode);

            else if (node is SupportPressureOperationNode) 
                CreateSupportPressureOperationNode(node as SupportPressureOperationNode);

            else if (node is SupportPressureGeometryNode) 
                CreateSupportPressureGeometryNode(node as SupportPressureGeometryNode);

            else if (node is ShotcreteOperationNode) 
                CreateShotcreteOperationNode(node as ShotcreteOperationNode);

            else if (node is ShotcreteGeometryNode) 
                CreateShotcreteGeometryNode(node as ShotcreteGeometryNode);

            else if (node is SlopeLimitOperationNode)
            {
                SlopeLimitOperationNode n = node as SlopeLimitOperationNode;
                CreateSlopeLimitOperationNode(n);
            }
            else if (node is SlopeLimitAreaNode)
            {
                // The area, entity, non-projection and Z-limit surface nodes all share
                // CreateSlopeLimitGeometryNode, and they are tested before the plain
                // SlopeLimitGeometryNode branch.
                SlopeLimitAreaNode n = node as SlopeLimitAreaNode;
                CreateSlopeLimitGeometryNode(n);
            }
            else if (node is SlopeLimitEntityNode)
            {
                SlopeLimitEntityNode n = node as SlopeLimitEntityNode;
                CreateSlopeLimitGeometryNode(n);
            }
            else if (node is SlopeLimitNonProjectionSurfaceNode)
            {
                SlopeLimitNonProjectionSurfaceNode n = node as SlopeLimitNonProjectionSurfaceNode;
                CreateSlopeLimitGeometryNode(n);
            }
            else if (node is SlopeLimitZLimitSurfaceNode)
            {
                SlopeLimitZLimitSurfaceNode n = node as SlopeLimitZLimitSurfaceNode;
                CreateSlopeLimitGeometryNode(n);
            }
            else if (node is SlopeLimitGeometryNode)
            {
                SlopeLimitGeometryNode n = node as SlopeLimitGeometryNode;
                CreateSlopeLimitGeometryNode(n);
            }
            else if (node is BoltOperationNode)
            {
                JointBlockBoltOperationNode n = node as JointBlockBoltOperationNode;
                CreateBoltOperationNode(n);
            }
            else if (node is BoltGeometryNode)
            {
                JointBlockBoltGeometryNode n = node as JointBlockBoltGeometryNode;
                CreateBoltGeometryNode(n);
            }
            else if (node is JointSurfaceOperationNode)
                CreateJointSurfaceOperationNode(node as JointSurfaceOperationNode);

            else if (node is JointSurfaceGeometryNode)
                CreateJointSurfaceGeometryNode(node as JointSurfaceGeometryNode);

            else if (node is JointsTrimOperationNode)
                CreateJointTrimOperationNode(node as JointsTrimOperationNode);

            else if (node is JointSurfaceTrimGeometryNode)
                CreateJointSurfaceTrimGeometryNode(node as JointSurfaceTrimGeometryNode);

            else if (node is PWPPointSetNode)
            {
                PWPPointSetNode n = node as PWPPointSetNode;
                CreatePWPPointSetNode(n);
            }
            if (node == null) return false;
            return true;
        }

        /// <summary>
        /// Runs as a background worker's DoWork handler and returns at once if the sender is not an
        /// RFCBackgroundWorker. The whole loop is marshalled to the GUI thread so the graph trees
        /// are not changed while they are walked. KeepAlive is called on the handler twice for each
        /// node.
        /// </summary>
        protected override void WriteBody(object sender, DoWorkEventArgs e)
        {
            RFCBackgroundWorker bw = sender as RFCBackgroundWorker;
            Stopwatch sw = new Stopwatch();
            sw.Restart();
            if (bw == null)
                return;
            //Need to over a GUI functional for Trees to protect recursion changing!
            bw.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                for (int i = 0; i < project.GeomGraph.Nodes.Count; i++)
                {
                    CAD3DNode node = project.GeomGraph.Nodes[i];
                    // The object name defaults to the node's runtime type name. A non-empty
                    // FileLabel overrides it, so a reader sees the FileLabel whenever one is set.
                    string nodeType = node.GetType().ToString();
                    if (node.FileLabel != "")
                        nodeType = node.FileLabel;
                    // Opens the node's object and exposes it through _shCurrentNodeObject for the
                    // Create writers. It is cleared and the object closed right after, so no
                    // writer may keep a reference to it.
                    _shCurrentNodeObject = _shRootObject.beginWriteNewObject(nodeType);
                    WriteNode(nodeType, node);
                    bw.LongActionHandler.KeepAlive();
                    _shCurrentNodeObject = null;
                    _shRootObject.endWriteNewObject();
                    if (bw != null)
                    {
                        // Progress is reported at most about every 100 ms, as the share of nodes
                        // already passed, floored at 1. For example, i = 25 of 200 gives (int)(100
                        // * 0.125) = 12, and i = 0 gives max(1, 0) = 1.
                        if (sw.ElapsedMilliseconds > 100)
                        {
                            int progressPercentage = Math.Max(1, (int)(100.0 * ((double)i / (double)project.GeomGraph.Nodes.Count)));
                            bw.ReportProgress(progressPercentage);
                            sw.Restart();
                        }
                    }
                    bw.LongActionHandler.KeepAlive();
                }
                if (bw != null)
                {
                    // After the loop, 100 percent and a true result mark the write as complete.
                    bw.ReportProgress(100);
                    bw.Result = true;
                }
            }));
        }

        #region adjacent node writer methods
        /// <summary>
        /// Writes the common geometry data, then the outline vertices, the results material, the
        /// sample location as an int, and the sample count.
        /// </summary>
        private void CreatePolylineQueryNode(PolylineQueryNode n)
        {
            base.CreateCommonGeometryNodeData(n);
            RFCEntityFactoryWriter.CreateXElementForVertices(n.Outline, _shCurrentNodeObject);
            _shCurrentNodeObject.Write(n.ResultsMaterial);
            _shCurrentNodeObject.Write((int)n.SampleGenerationLocation);
            _shCurrentNodeObject.Write(n.NumSamples);
        }

        protected void CreateMeasuredJointsNode(MeasuredJointsNode n)
        {
            base.CreateCommonGeometryNodeData(n);
        }

        /// <summary>
        /// Writes the common geometry data, then two count-prefixed child objects. The first holds
        /// the external trim volume IDs. The second holds the child-to-parent joint ID map as
        /// key/value pairs; for a map {5→2, 7→2} it writes 2, then each pair, such as 5, 2, 7, 2.
        /// </summary>
        protected void CreateMeasuredJointsTrimNode(MeasuredJointsTrimNode n)
        {
            base.CreateCommonGeometryNodeData(n);

            //create a node for the list of volumes to trim with
            SerialHierarchicalObjectElement externalVolumeIDsNode = _shCurrentNodeObject.beginWriteNewObject("EXTERNAL_TRIM_VOLUME_IDS");
            externalVolumeIDsNode.Write(n.trimExternalVolumeIDs.Count);

            foreach (string externalVolID in n.trimExternalVolumeIDs)
                externalVolumeIDsNode.Write(externalVolID);

            // endWriteNewObject on the parent closes the child object that was opened from it.
            _shCurrentNodeObject.endWriteNewObject();


            SerialHierarchicalObjectElement childToParentMap = _shCurrentNodeObject.beginWriteNewObject("CHILD_TO_PARENT_JOINT_ID");
            childToParentMap.Write(n.childToParentJointID.Count);
            foreach (KeyValuePair<int, int> childToParentPair in n.childToParentJointID)
            {
                childToParentMap.Write(childToParentPair.Key);
                childToParentMap.Write(childToParentPair.Value);
            }

            _shCurrentNodeObject.endWriteNewObject();
        }


        protected void CreateSyntheticJointsNode(SyntheticJointsNode n)
        {
            base.CreateCommonGeometryNodeData(n);

            // The synthetic parameters serialize themselves into a child object named Synthetic
            // Joint Data.
            SerialHierarchicalObjectElement syntheticRoot = _shCurrentNodeObject.beginWriteNewObject("Synthetic Joint Data");
            n.syntheticJointParameters.toSerialObject(syntheticRoot, _shDoc);
            _shCurrentNodeObject.endWriteNewObject();
        }

        /// <summary>
        /// Uses the same layout as CreateMeasuredJointsTrimNode: common data, then the trim volume
        /// IDs, then the child-to-parent joint map.
        /// </summary>
        protected void CreateSyntheticJointsTrimNode(SyntheticJointsTrimNode n)
        {
            base.CreateCommonGeometryNodeData(n);

            //create a node for the list of volumes to trim with
            SerialHierarchicalObjectElement externalVolumeIDsNode = _shCurrentNodeObject.beginWriteNewObject("EXTERNAL_TRIM_VOLUME_IDS");
            externalVolumeIDsNode.Write(n.trimExternalVolumeIDs.Count);

            foreach (string externalVolID in n.trimExternalVolumeIDs)
                externalVolumeIDsNode.Write(externalVolID);

            _shCurrentNodeObject.endWriteNewObject();


            SerialHierarchicalObjectElement childToParentMap = _shCurrentNodeObject.beginWriteNewObject("CHILD_TO_PARENT_JOINT_ID");
            childToParentMap.Write(n.childToParentJointID.Count);
            foreach (KeyValuePair<int, int> childToParentPair in n.childToParentJointID)
            {
                childToParentMap.Write(childToParentPair.Key);
                childToParentMap.Write(childToParentPair.Value);
            }

            _shCurrentNodeObject.endWriteNewObject();
        }

        
        protected void CreateJointTraceNode(JointTraceNode n)
        {
            base.CreateCommonGeometryNodeData(n);
        }

        /// <summary>
        /// Operation nodes write CreateCommonNodeData, not the geometry variant used by geometry
        /// nodes.
        /// </summary>
        protected void CreateJointTraceOperationNode(JointTraceOperationNode n)
        {
            base.CreateCommonNodeData(n);
        }
        protected void CreateResultsNode(ResultsNode n)
        {
            base.CreateCommonGeometryNodeData(n);
        }
        protected void CreateContourPlaneNode(ContourPlaneNode n)
        {
            base.CreateCommonGeometryNodeData(n);
            // Plane data goes into its own child object after the common geometry data.
            SerialHierarchicalObjectElement ele = _shCurrentNodeObject.beginWriteNewObject("ContourPlaneNodeData");
            n.PlaneData.ToSerialObject(ele, _shDoc);
            _shCurrentNodeObject.endWriteNewObject();
        }

        /// <summary>
        /// Writes the slope limit property's ID rather than the property itself, followed by
        /// IsParentDeletable. A reader must read the ID and the flag in this order.
        /// </summary>
        protected void CreateSlopeLimitOperationNode(SlopeLimitOperationNode n)
        {
            base.CreateCommonNodeData(n);
            _shCurrentNodeObject.Write(n.slopeLimitProperty.ID);
            _shCurrentNodeObject.Write(n.IsParentDeletable);
        }
        protected void CreateSlopeLimitGeometryNode(SlopeLimitGeometryNode n)
        {
            base.CreateCommonGeometryNodeData(n);
        }
        protected void CreateJointSurfaceOperationNode(JointSurfaceOperationNode n)
        {
            // Only the joint property's ID follows the common node data.
            base.CreateCommonNodeData(n);
            _shCurrentNodeObject.Write(n.JointProperty.ID);
        }
        protected void CreateJointSurfaceGeometryNode(JointSurfaceGeometryNode n)
        {
            base.CreateCommonGeometryNodeData(n);
        }
        /// <summary>
        /// Like the joint trim writers above, but with only the external trim volume ID list and no
        /// child-to-parent map.
        /// </summary>
        protected void CreateJointSurfaceTrimGeometryNode(JointSurfaceTrimGeometryNode n)
        {
            base.CreateCommonGeometryNodeData(n);

            //create a node for the list of volumes to trim with
            SerialHierarchicalObjectElement externalVolumeIDsNode = _shCurrentNodeObject.beginWriteNewObject("EXTERNAL_TRIM_VOLUME_IDS");
            externalVolumeIDsNode.Write(n.trimExternalVolumeIDs.Count);

            foreach (string externalVolID in n.trimExternalVolumeIDs)
                externalVolumeIDsNode.Write(externalVolID);

            _shCurrentNodeObject.endWriteNewObject();
        }

        protected void CreateJointTrimOperationNode(JointsTrimOperationNode n)
        {
            base.CreateCommonNodeData(n);
        }

        protected void CreateBoltOperationNode(JointBlockBoltOperationNode n)
        {
            // Records bolt version 1.001 in the document metadata each time a bolt operation is
            // written. The bolt application properties are written before the property-applicator
            // data.
            _shDoc.addVersionMetadata("RFC_BOLT_VERSION_LABEL", 1.001, "F3");
            n.BoltAppProps.toSerialObject(_shCurrentNodeObject, _shDoc);
            base.CreatePropertyApplicatorNode(n);
            // A single bolt has no wizard parameters (that is how it is told from a pattern), so
            // none are written for it.
            n.bc_application_parameters?.Write(_shCurrentNodeObject);
        }

        /// <summary>
        /// Writes the start points and the end points as two separate count-prefixed lists, passing
        /// each point to the document's pointToBinary. It then writes the count-prefixed
        /// BoltIndexToPieceIndex list.
        /// </summary>
        protected void CreateBoltGeometryNode(JointBlockBoltGeometryNode n)
        {
            base.CreateBoundaryApplicationGeometryNode(n);
            Dictionary<string, object> props = new Dictionary<string, object>();

            _shCurrentNodeObject.Write(n.StartLocations.Count);
            foreach (Point3D pt in n.StartLocations)
                _shDoc.pointToBinary(pt);


            _shCurrentNodeObject.Write(n.EndLocations.Count);
            foreach (Point3D pt in n.EndLocations)
                _shDoc.pointToBinary(pt);

            //write the map of BoltIndex to index into the starts and stops of bolt pieces
            _shCurrentNodeObject.Write(n.BoltIndexToPieceIndex.Count);
            foreach (int pieceIndex in n.BoltIndexToPieceIndex)
                _shCurrentNodeObject.Write(pieceIndex);
        }

        protected void CreatePWPPointSetNode(PWPPointSetNode n)
        {
            base.CreateCommonGeometryNodeData(n);
        }

        protected void CreateSupportPressureOperationNode(SupportPressureOperationNode n)
        {
            // A null bc_application_parameters is replaced on the node itself with defaults in
            // trim-through-graph-ancestors mode. Writing therefore changes the node, and a later
            // write reuses those defaults. Unlike for bolts, the parameters are always written.
            _shDoc.addVersionMetadata(PersisterConstants.SOLVETOR_SUPPORT_PRESSURE_VERSION_LABEL, PersisterConstants.SOLVETOR_SUPPORT_PRESSURE_VERSION, "F3");
            base.CreatePropertyApplicatorNode(n);
            if (n.bc_application_parameters == null)
            {
                n.bc_application_parameters = new BCApplicationWizardParameters();
                n.bc_application_parameters.mode = BCGeometryApplicationMode.GEOMETRY_BC_APPLICATION_MODE__TRIM_THROUGH_GRAPH_ANCESTORS;
            }
            n.bc_application_parameters.Write(_shCurrentNodeObject);
        }

        protected void CreateSupportPressureGeometryNode(SupportPressureGeometryNode n)
        {
            base.CreateBoundaryApplicationGeometryNode(n);
        }

        protected void CreateShotcreteOperationNode(ShotcreteOperationNode n)
        {
            // Same steps as the support pressure writer, but with shotcrete version metadata.
            _shDoc.addVersionMetadata(PersisterConstants.SOLVETOR_SHOTCRETE_VERSION_LABEL, PersisterConstants.SOLVETOR_SHOTCRETE_VERSION, "F3");
            base.CreatePropertyApplicatorNode(n);
            if (n.bc_application_parameters == null)
            {
                n.bc_application_parameters = new BCApplicationWizardParameters();
                n.bc_application_parameters.mode = BCGeometryApplicationMode.GEOMETRY_BC_APPLICATION_MODE__TRIM_THROUGH_GRAPH_ANCESTORS;
            }
            n.bc_application_parameters.Write(_shCurrentNodeObject);
        }

        protected void CreateShotcreteGeometryNode(ShotcreteGeometryNode n)
        {
            base.CreateBoundaryApplicationGeometryNode(n);
        }

        #endregion

        #region write derived Eyeshot entities + geometry
        /// <summary>
        /// Writes a Mesh child under node that holds two objects. IndexTriangle holds the triangle
        /// count, then V1, V2, V3 for each triangle; Point3D holds the vertex count, then X, Y, Z
        /// for each vertex. One triangle over three vertices writes 1 and three indices, then 3 and
        /// nine coordinates. Each begin on meshNode is matched by meshNode.endWriteNewObject, and
        /// node.endWriteNewObject closes Mesh.
        /// </summary>
        private void WriteMesh(devDept.Eyeshot.Entities.Mesh mesh, SerialHierarchicalObjectElement node)
        {
            SerialHierarchicalObjectElement meshNode = node.beginWriteNewObject("Mesh");
            SerialHierarchicalObjectElement trianglesNode = meshNode.beginWriteNewObject("IndexTriangle");
            //Write triangles
            trianglesNode.Write(mesh.Triangles.Count());
            for (int i = 0; i < mesh.Triangles.Count(); i++)
            {
                trianglesNode.Write(mesh.Triangles[i].V1);
                trianglesNode.Write(mesh.Triangles[i].V2);
                trianglesNode.Write(mesh.Triangles[i].V3);
            }
            meshNode.endWriteNewObject();
            SerialHierarchicalObjectElement verticesNode = meshNode.beginWriteNewObject("Point3D");

            //Write vertices
            verticesNode.Write(mesh.Vertices.Count());
            for (int i = 0; i < mesh.Vertices.Count(); i++)
                WritePoint3D(mesh.Vertices[i], verticesNode);
            meshNode.endWriteNewObject();

            node.endWriteNewObject();
        }

        /// <summary>
        /// A point is stored as three consecutive values in X, Y, Z order.
        /// </summary>
        private static void WritePoint3D(Point3D pt, SerialHierarchicalObjectElement node)
        {
            node.Write(pt.X);
            node.Write(pt.Y);
            node.Write(pt.Z);
        }
        #endregion
    }
}
