/*
 * Saves block-generation results to a file and loads them back through a hierarchical serial
 * document that also stores a version number. Each public entry point opens the file, creates the
 * document and its root element through a header method, runs the section writers or readers in
 * one fixed order, and then finishes the save or load before the stream is closed. Writers and
 * readers come in matching pairs. Each reader must pull values in exactly the order its writer
 * pushed them, so the two sides have to be changed together. Readers check the stored version
 * against 1.0 and FileVersion to read layouts written by older files, and set the availability
 * flags as they go.
 */
#region Using Directives

using Alphaleonis.Win32.Filesystem;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using devDept.Geometry;
using EntityOperators.Map;
using RFC;
using JointGenerator;

#endregion

namespace BlockGenerator.IO
{
    /// <summary>
    /// Holds per-call state in fields: the document and root element built by the header methods,
    /// and the result object being written or filled. One instance should therefore not run two
    /// saves or loads at the same time.
    /// </summary>
    public class BlockGeneratorFileIO
    {
        #region Data Members

        /// <summary>
        /// The result object that every section writer reads from, or that every section reader
        /// fills in. The public entry points set it before any section method runs.
        /// </summary>
        private BlockEngineResults _engineResults;
        /// <summary>
        /// Used only by the combined-blocks file pair, WriteCombinedBlocksResults and
        /// ReadCombinedBlocksResults. It is kept apart from _engineResults.
        /// </summary>
        private List<MegaBlockDefinition> _megablockDefs;
        /// <summary>
        /// Stored in each new file's metadata. Readers compare the stored value with 1.0 and with
        /// this constant to pick a layout. Raising it changes which branch of those checks files
        /// written with the old value take.
        /// </summary>
        private const double FileVersion = 1.001;
        /// <summary>
        /// Replaced by WriteResultsHeader or ReadResultsHeader at the start of every save or load.
        /// The endSave and endLoad calls and the version checks all use the current instance.
        /// </summary>
        protected SerialHierarchicalDocumentWithMetadata ShDoc;
        /// <summary>
        /// The root element returned by beginSave or beginLoad. Every top-level section is written
        /// as a child of it and looked up from it.
        /// </summary>
        protected SerialHierarchicalObjectElement ShRootObject;

        /// <summary>
        /// Metadata key under which the version number is written and later read back by
        /// getVersionMetadata.
        /// </summary>
        private const string VersionLabel = "BLOCKGENERATOR_RESULT_VERSION";
        /// <summary>
        /// Top-level labels are matched by exact text when reading. Changing any of them makes
        /// existing files' sections appear missing, so their readers would leave the results unset.
        /// </summary>
        private const string FileRootLabel = "BLOCKGENERATOR_RESULTS_ROOT";
        private const string FileJointsLabel = "BLOCKGENERATOR_RESULTS_JOINTS";
        private const string FileBlocksLabel = "BLOCKGENERATOR_RESULTS_BLOCKS";
        private const string FileMegablocksLabel = "BLOCKGENERATOR_RESULTS_MEGABLOCKS";
        private const string FileCombinedblocksLabel = "BLOCKGENERATOR_RESULTS_COMBINEDBLOCKS";
        private const string FileSocketedSlopeLabel = "BLOCKGENERATOR_RESULTS_SOCKETED_SLOPE";
        private const string FileSocketedExcavationLabel = "BLOCKGENERATOR_RESULTS_SOCKETED_EXCAVATION";

        /// <summary>
        /// Per-item labels get the item's zero-based index appended, for example "jointinfo0" and
        /// "jointinfo1". Readers rebuild the same names from their loop counter.
        /// </summary>
        private const string FileJointInfoLabel = "jointinfo";
        private const string FileBlockInfoLabel = "blockinfo";
        private const string FileBlockSubvolumeLabel = "subvolumeinfo";
        private const string FileBlockJointMeshLabel = "jointmeshinfo";
        private const string FileBlockExcavationMeshLabel = "excavationmeshinfo";
        private const string FileBlockVertexLabel = "vertexinfo";
        private const string FileMegablockInfoLabel = "megablockinfo";
        private const string FileMegablockBlockIDsMergedLabel = "blockmergeinfo";
        private const string FileMegablockJointIDsRemovedLabel = "jointremoveinfo";
        #endregion

        #region Constructors

        /// <summary>
        /// MegablocksAvailable and CombinedblocksAvailable are not set here and keep their default
        /// of false until a read sets them.
        /// </summary>
        public BlockGeneratorFileIO()
        {
            JointsAvailable = false;
            BlocksAvailable = false;
            SocketedSlopeAvailable = false;
            SocketedExcavationAvailable = false;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The flags are only ever set by the read methods. They reflect the most recent load on
        /// this instance and are never reset by a write.
        /// </summary>
        public bool JointsAvailable { get; private set; }
        public bool BlocksAvailable { get; private set; }
        public bool MegablocksAvailable { get; private set; }
        public bool CombinedblocksAvailable { get; private set; }
        public bool SocketedSlopeAvailable { get; private set; }
        public bool SocketedExcavationAvailable { get; private set; }


        /// <summary>
        /// Writes every section of blockEngineResults in the order header, joints, blocks,
        /// megablocks, socketed slope, socketed excavation. ReadResults depends on this same order.
        /// </summary>
        public void WriteResults(string filePath, BlockEngineResults blockEngineResults)
        {
            _engineResults = blockEngineResults;

            try
            {
                // FileMode.Create overwrites any existing file, so an exception part-way through
                // can leave a truncated file behind.
                using (Stream stream = Alphaleonis.Win32.Filesystem.File.Open(filePath, FileMode.Create))
                {
                    WriteResultsHeader(stream);
                    WriteJointInfos(stream);
                    WriteBlockDefinitions(stream);
                    WriteMegaBlockDefinitions(stream);
                    WriteSocketedSlope(stream);
                    WriteSocketedExcavation(stream);
                    // Finishes the document while the stream is still open. It must come after
                    // every section writer and before the using block disposes the stream.
                    ShDoc.endSave(false);
                }
            }
            catch (Exception e)
            {
                // The exception is shown to the user and then swallowed. The method returns
                // normally, so callers cannot tell that the save failed.
                MessageBox.Show("Could not save block results to:\n" + filePath +
                                "\n\nError: " + e.Message,
                    "Save Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Builds a new BlockEngineResults and fills it section by section. It returns that object,
        /// or null if any step throws.
        /// </summary>
        public BlockEngineResults ReadResults(string filePath)
        {
            // A fresh object per call, so sections missing from the file leave their properties at
            // whatever default a new BlockEngineResults has.
            _engineResults = new BlockEngineResults();

            try
            {
                using (Stream stream = Alphaleonis.Win32.Filesystem.File.Open(filePath, FileMode.Open))
                {
                    // The same order as WriteResults. Each reader expects the root element to hold
                    // the section its writer placed at that point.
                    ReadResultsHeader(stream);
                    ReadJointInfos(stream);
                    ReadBlockDefinitions(stream);
                    ReadMegaBlockDefinitions(stream);
                    ReadSocketedFreeSlope(stream);
                    ReadSocketedExcavation(stream);
                    ShDoc.endLoad(false);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Could not load block results from:\n" + filePath +
                                "\n\nError: " + e.Message,
                    "Load Error", MessageBoxButton.OK, MessageBoxImage.Error);
                // On failure the partly filled results are dropped. Flags set by sections that
                // were read before the exception keep their new values.
                return null;
            }

            return _engineResults;
        }

        /// <summary>
        /// Writes a file that holds only the header and the combined-blocks section. It has none of
        /// the joint, block or socketed sections of a full results file.
        /// </summary>
        public void WriteCombinedBlocksResults(string filePath, List<MegaBlockDefinition> megablockDefs)
        {
            _megablockDefs = megablockDefs;

            try
            {
                using (Stream stream = Alphaleonis.Win32.Filesystem.File.Open(filePath, FileMode.Create))
                {
                    WriteResultsHeader(stream);
                    // The only data section in this file type. ReadCombinedBlocksResults reads
                    // back the same single section.
                    WriteCombinedBlockDefinitions(stream);
                    ShDoc.endSave(false);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Could not save combined blocks results to:\n" + filePath +
                                "\n\nError: " + e.Message,
                    "Save Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Returns the combined-block list. If the file has no combined-blocks section, it returns
        /// an empty list rather than null. It returns null only when an exception was caught.
        /// </summary>
        public List<MegaBlockDefinition> ReadCombinedBlocksResults(string filePath)
        {
            // Starts empty, so a file without the section still yields a non-null list.
            _megablockDefs = new List<MegaBlockDefinition>();

            try
            {
                using (Stream stream = Alphaleonis.Win32.Filesystem.File.Open(filePath, FileMode.Open))
                {
                    ReadResultsHeader(stream);
                    ReadCombinedBlockDefinitions(stream);
                    ShDoc.endLoad(false);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Could not load combined blocks results from:\n" + filePath +
                                "\n\nError: " + e.Message,
                    "Load Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }

            return _megablockDefs;
        }
        #endregion
       #region Private Methods - I/O
        /// <summary>
        /// Starts a new document for saving and records the version metadata before beginSave. This
        /// lets every file written here carry FileVersion.
        /// </summary>
        private void WriteResultsHeader(Stream stream)
        {
            ShDoc = new SerialHierarchicalDocumentWithMetadata();
            // "F3" is the standard three-decimal fixed-point format, enough to keep 1.001 apart
            // from 1.0 when the value is stored as text.
            ShDoc.addVersionMetadata(VersionLabel, FileVersion, "F3");

            string guid;
            // The GUID returned by beginSave is not used anywhere in this class.
            ShRootObject = ShDoc.beginSave(stream, FileRootLabel, out guid);
        }

        /// <summary>
        /// Starts a new document for loading from the stream. The version metadata read here is
        /// what the later getVersionMetadata checks see.
        /// </summary>
        private void ReadResultsHeader(Stream stream)
        {
            ShDoc = new SerialHierarchicalDocumentWithMetadata();

            string guid;
            // The root label must match the one used by WriteResultsHeader. The GUID output is
            // discarded.
            ShRootObject = ShDoc.beginLoad(stream, FileRootLabel, out guid);
        }

        /// <summary>
        /// Writes X, Y and Z as three bare doubles in the caller's element, with no child element
        /// of their own. ReadPoint3D must therefore be called at exactly the same position in the
        /// stream.
        /// </summary>
        private static void WritePoint3D(Point3D pt, SerialHierarchicalObjectElement node)
        {
            node.Write(pt.X);
            node.Write(pt.Y);
            node.Write(pt.Z);
        }

        /// <summary>
        /// Reads three doubles in X, Y, Z order from the current position of the given element,
        /// mirroring WritePoint3D.
        /// </summary>
        private static Point3D ReadPoint3D(SerialHierarchicalObjectElement node)
        {
            var pt = new Point3D();
            pt.X = node.ReadDouble();
            pt.Y = node.ReadDouble();
            pt.Z = node.ReadDouble();

            return pt;
        }
        /// <summary>
        /// Writes a "Mesh" child holding two grandchildren. "IndexTriangle" holds a triangle count
        /// followed by three vertex indices per triangle. "Point3D" holds a vertex count followed
        /// by the coordinates of each vertex.
        /// </summary>
        private void WriteMesh(devDept.Eyeshot.Entities.Mesh mesh, SerialHierarchicalObjectElement node)
        {
            var meshNode = node.beginWriteNewObject("Mesh");

            var indexTriangleNode = meshNode.beginWriteNewObject("IndexTriangle");
            // The count comes first so the reader can size its list and know how many index
            // triples follow. For example, 2 triangles gives 1 count plus 6 ints.
            indexTriangleNode.Write(mesh.Triangles.Count());
            for (int i = 0; i < mesh.Triangles.Count(); i++)
            {
                indexTriangleNode.Write(mesh.Triangles[i].V1);
                indexTriangleNode.Write(mesh.Triangles[i].V2);
                indexTriangleNode.Write(mesh.Triangles[i].V3);
            }

            // Closes the IndexTriangle child before the Point3D child is opened. Each
            // beginWriteNewObject here is matched by endWriteNewObject on the same parent element.
            meshNode.endWriteNewObject();

            var vertNode = meshNode.beginWriteNewObject("Point3D");
            vertNode.Write(mesh.Vertices.Count());
            for (int i = 0; i < mesh.Vertices.Count(); i++)
            {
                WritePoint3D(mesh.Vertices[i], vertNode);
            }
            meshNode.endWriteNewObject();

            // Closes the Mesh element itself, returning writing to the caller's element.
            node.endWriteNewObject();
        }
        /// <summary>
        /// Rebuilds a Mesh from the layout written by WriteMesh. It returns null if the Mesh
        /// element is absent or if either the triangle or the vertex child is missing.
        /// </summary>
        private devDept.Eyeshot.Entities.Mesh ReadMesh(SerialHierarchicalObjectElement node)
        {
            var meshNode = node.ReadObjectElement("Mesh");

            List<IndexTriangle> triangles = null;

            var indexTriangleNode = meshNode.ReadObjectElement("IndexTriangle");
            if (indexTriangleNode != null)
            {
                int numTriangles = indexTriangleNode.ReadInt32();
                // The stored count sets the list capacity and the loop bound. Exactly numTriangles
                // index triples are consumed.
                triangles = new List<IndexTriangle>(numTriangles);
                for (int i = 0; i < numTriangles; i++)
                {
                    int facet0 = indexTriangleNode.ReadInt32();
                    int facet1 = indexTriangleNode.ReadInt32();
                    int facet2 = indexTriangleNode.ReadInt32();
                    triangles.Add(new IndexTriangle(facet0, facet1, facet2));
                }
            }

            List<Point3D> vertices = null;

            var vertNode = meshNode.ReadObjectElement("Point3D");
            if (vertNode != null)
            {
                int numVertices = vertNode.ReadInt32();
                vertices = new List<Point3D>(numVertices);
                for (int j = 0; j < numVertices; j++)
                {
                    var vert = ReadPoint3D(vertNode);
                    vertices.Add(vert);
                }
            }
            // A mesh is only created when both parts were found. A file with triangles but no
            // vertex block yields null rather than a partial mesh.
            if (triangles != null && vertices != null)
            {
                devDept.Eyeshot.Entities.Mesh mesh = new devDept.Eyeshot.Entities.Mesh(vertices, triangles);
                return mesh;
            }

            return null;
        }
        /// <summary>
        /// Writes the joints section: a count, then one child per joint named with its index. A
        /// null JointInfos list is written as a count of 0.
        /// </summary>
        private void WriteJointInfos(Stream stream)
        {
            var jointsNode = ShRootObject.beginWriteNewObject(FileJointsLabel);
            // Writing 0 for a null list means a reader sees an empty section. It then produces an
            // empty list rather than null.
            jointsNode.Write(_engineResults.JointInfos == null ? 0 : _engineResults.JointInfos.Count());
            if (_engineResults.JointInfos != null)
            {
                int i = 0;
                foreach (JointInfo jointInfo in _engineResults.JointInfos)
                {
                    // The index suffix is the joint's position in enumeration order. The reader
                    // must find the same names, so the count and the names have to stay in step.
                    var jointNode = jointsNode.beginWriteNewObject(string.Format("{0}{1}", FileJointInfoLabel, i));
                    WriteJointInfo(jointInfo, jointNode);
                    jointsNode.endWriteNewObject();
                    i++;
                }
            }
            // Closes the joints section opened on ShRootObject.
            ShRootObject.endWriteNewObject();
        }


        /// <summary>
        /// Reads the joints section back into _engineResults.JointInfos. If the section is absent,
        /// the property is left as set by the new BlockEngineResults.
        /// </summary>
        private void ReadJointInfos(Stream stream)
        {
            var jointsNode = ShRootObject.ReadObjectElement(FileJointsLabel);
            if (jointsNode != null)
            {
                int numJointInfos = jointsNode.ReadInt32();
                var jointInfos = new List<JointInfo>(numJointInfos);
                for (int i = 0; i < numJointInfos; i++)
                {
                    // Looks up "jointinfo" plus i, for example "jointinfo0" for the first joint,
                    // matching the names WriteJointInfos produced.
                    var jointInfoNode = jointsNode.ReadObjectElement(string.Format("{0}{1}", FileJointInfoLabel, i));
                    // A missing child is skipped rather than added as null, so the list can end up
                    // shorter than the stored count.
                    if (jointInfoNode != null)
                    {
                        JointInfo jointInfo = ReadJointInfo(jointInfoNode);
                        jointInfos.Add(jointInfo);
                    }
                }
                _engineResults.JointInfos = jointInfos;
            }

            // True only when at least one joint was read. An empty or missing section leaves
            // JointsAvailable false.
            JointsAvailable = (_engineResults.JointInfos != null && _engineResults.JointInfos.Any());
        }

        /// <summary>
        /// Writes the joint's ID, its type enum, a Mesh child and a PlaneEquation child, in that
        /// order. A null joint writes nothing into its element.
        /// </summary>
        public void WriteJointInfo(JointInfo jointInfo, SerialHierarchicalObjectElement node)
        {
            if (jointInfo == null)
            {
                return;
            }

            node.Write(jointInfo.JointID);
            node.WriteEnum(jointInfo.JointType);

            WriteMesh(jointInfo.Mesh, node);
            WritePlaneEquation(jointInfo.PlaneEq, node);
        }

        /// <summary>
        /// Object-initializer members are evaluated in the order written, which keeps the reads in
        /// the same order as WriteJointInfo: ID, type, mesh, plane.
        /// </summary>
        public JointInfo ReadJointInfo(SerialHierarchicalObjectElement node)
        {
            return new JointInfo
            {
                JointID = node.ReadString(),
                JointType = node.ReadEnum<JointDefinition.eJointType>(),
                Mesh = ReadMesh(node),
                PlaneEq = ReadPlaneEquation(node)
            };
        }
        /// <summary>
        /// The plane's X, Y, Z and D values go into their own "PlaneEquation" child, which is
        /// closed on the same parent element that opened it.
        /// </summary>
        private static void WritePlaneEquation(PlaneEquation planeEq, SerialHierarchicalObjectElement node)
        {
            var planeNode = node.beginWriteNewObject("PlaneEquation");
            planeNode.Write(planeEq.X);
            planeNode.Write(planeEq.Y);
            planeNode.Write(planeEq.Z);
            planeNode.Write(planeEq.D);
            node.endWriteNewObject();
        }

        /// <summary>
        /// Returns null when the joint has no PlaneEquation child. Otherwise it reads the four
        /// doubles in the same X, Y, Z, D order.
        /// </summary>
        private static PlaneEquation ReadPlaneEquation(SerialHierarchicalObjectElement node)
        {
            var planeNode = node.ReadObjectElement("PlaneEquation");
            if (planeNode != null)
            {
                var planeEq = new PlaneEquation();
                planeEq.X = planeNode.ReadDouble();
                planeEq.Y = planeNode.ReadDouble();
                planeEq.Z = planeNode.ReadDouble();
                planeEq.D = planeNode.ReadDouble();
                return planeEq;
            }
            return null;
        }

        /// <summary>
        /// Writes the BlocksComputed flag before the block count. The reader reads a boolean first
        /// and then the int, so these two lines must keep their order.
        /// </summary>
        private void WriteBlockDefinitions(Stream stream)
        {
            var blocksNode = ShRootObject.beginWriteNewObject(FileBlocksLabel);
            blocksNode.Write(_engineResults.BlocksComputed);
            // A null BlockDefs list is stored as a count of 0, with no child elements.
            blocksNode.Write(_engineResults.BlockDefs == null ? 0 : _engineResults.BlockDefs.Count());
            if (_engineResults.BlockDefs != null)
            {
                int i = 0;
                foreach (var blockDef in _engineResults.BlockDefs)
                {
                    // Each block goes into its own child, "blockinfo" plus its index, so a block's
                    // nested sections cannot spill into the next one.
                    var blockNode = blocksNode.beginWriteNewObject(string.Format("{0}{1}", FileBlockInfoLabel, i));
                    WriteBlockDefinition(blockDef, blockNode);
                    blocksNode.endWriteNewObject();
                    i++;
                }
            }
            ShRootObject.endWriteNewObject();
        }

        /// <summary>
        /// Reads BlocksComputed and the block list from the blocks section. Definitions that
        /// ReadBlockDefinition rejects are left out.
        /// </summary>
        private void ReadBlockDefinitions(Stream stream)
        {
            var blocksNode = ShRootObject.ReadObjectElement(FileBlocksLabel);
            if (blocksNode != null)
            {
                // The flag is read before the count, mirroring WriteBlockDefinitions.
                _engineResults.BlocksComputed = blocksNode.ReadBoolean();
                int numBlocks = blocksNode.ReadInt32();
                var blockDefs = new List<BlockDefinition>(numBlocks);
                for (int i = 0; i < numBlocks; i++)
                {
                    var blockNode = blocksNode.ReadObjectElement(string.Format("{0}{1}", FileBlockInfoLabel, i));
                    if (blockNode != null)
                    {
                        var blockDef = ReadBlockDefinition(blockNode);
                        // ReadBlockDefinition returns null for older-format blocks whose stored
                        // plane flags are set, so such blocks are dropped here.
                        if (blockDef != null)
                        {
                            blockDefs.Add(blockDef);
                        }
                    }
                }
                _engineResults.BlockDefs = blockDefs;
            }

            // Unlike the joint and megablock flags, this is true whenever the section was read,
            // even if it held zero blocks.
            BlocksAvailable = (_engineResults.BlockDefs != null);
        }
        /// <summary>
        /// Writes a child holding a count, then for each subvolume its material ID, its volume and
        /// the three centroid doubles, all inline with no per-subvolume element.
        /// </summary>
        private static void WriteSubvolumes(List<Subvolume> subvols, SerialHierarchicalObjectElement node)
        {
            var subvolsNode = node.beginWriteNewObject(FileBlockSubvolumeLabel);
            // A null list is written as count 0, and the reader then returns an empty list.
            subvolsNode.Write(subvols != null ? subvols.Count : 0);

            if (subvols != null)
            {
                for (int j = 0; j < subvols.Count; j++)
                {
                    subvolsNode.Write(subvols[j].MaterialID);
                    subvolsNode.Write(subvols[j].Volume);
                    WritePoint3D(subvols[j].Centroid, subvolsNode);
                }
            }

            node.endWriteNewObject();
        }

        /// <summary>
        /// Returns null if the subvolume child is missing. Otherwise it returns a list with exactly
        /// the stored number of subvolumes.
        /// </summary>
        private List<Subvolume> ReadSubvolumes(SerialHierarchicalObjectElement node)
        {
            var subvolsNode = node.ReadObjectElement(FileBlockSubvolumeLabel);
            if (subvolsNode != null)
            {
                int numSubvols = subvolsNode.ReadInt32();
                var subvols = new List<Subvolume>();
                for (int j = 0; j < numSubvols; j++)
                {
                    string materialID = subvolsNode.ReadString();
                    double subVolume = subvolsNode.ReadDouble();
                    Point3D centroid = null;
                    // Files from version 1.0 have no centroid after each volume. There the
                    // centroid stays null and is not read, so the next subvolume's material ID is
                    // not consumed as coordinates. Any version above 1.0, such as FileVersion
                    // 1.001, includes it.
                    if (ShDoc.getVersionMetadata(VersionLabel) > 1.0)
                    {
                        centroid = ReadPoint3D(subvolsNode);
                    }
                    var subvol = new Subvolume(materialID, subVolume, centroid);
                    subvols.Add(subvol);
                }
                return subvols;
            }
            return null;
        }

        /// <summary>
        /// Wraps the mesh in a "MaterialMesh" child holding mesh ID, material ID and the nested
        /// Mesh. A null material mesh still produces the child, but leaves it empty.
        /// </summary>
        private void WriteMaterialMesh(MaterialMesh matMesh, SerialHierarchicalObjectElement node)
        {
            var mNode = node.beginWriteNewObject("MaterialMesh");
            if (matMesh != null)
            {
                mNode.Write(matMesh.MeshID);
                mNode.Write(matMesh.MaterialID);
                WriteMesh(matMesh.Mesh, mNode);
            }
            node.endWriteNewObject();
        }

        /// <summary>
        /// Returns null if the MaterialMesh child is missing. The mesh ID is only present in files
        /// above version 1.0, so older files produce a material mesh with a null ID.
        /// </summary>
        private MaterialMesh ReadMaterialMesh(SerialHierarchicalObjectElement node)
        {
            var mNode = node.ReadObjectElement("MaterialMesh");
            if (mNode != null)
            {
                string id = null;
                if (ShDoc.getVersionMetadata(VersionLabel) > 1.0)
                {
                    id = mNode.ReadString();
                }
                string materialID = mNode.ReadString();
                var mesh = ReadMesh(mNode);
                // The nested Mesh may itself come back null when its triangle or vertex block is
                // missing.
                return new MaterialMesh(id, materialID, mesh);
            }
            return null;
        }

        /// <summary>
        /// Layout: the number of keys, then for each key a child named by its index ("0", "1", …)
        /// holding the key string, the number of material meshes under that key, and each
        /// MaterialMesh.
        /// </summary>
        private void WriteJointMeshes(KeyedList<string, MaterialMesh> jointFaceID2Meshes, SerialHierarchicalObjectElement node)
        {
            var jointMeshesNode = node.beginWriteNewObject(FileBlockJointMeshLabel);
            jointMeshesNode.Write(jointFaceID2Meshes == null ? 0 : jointFaceID2Meshes.Count);
            // The loop bound repeats the null test so that a null map writes only the 0 count and
            // never dereferences the map.
            for (int i = 0; i < (jointFaceID2Meshes != null ? jointFaceID2Meshes.Count : 0); i++)
            {
                var jointFaceNode = jointMeshesNode.beginWriteNewObject(i.ToString());
                jointFaceNode.Write(jointFaceID2Meshes.ElementAt(i).Key);
                jointFaceNode.Write(jointFaceID2Meshes.ElementAt(i).Value.Count);

                for (int j = 0; j < jointFaceID2Meshes.ElementAt(i).Value.Count; j++)
                {
                    var matMesh = jointFaceID2Meshes.ElementAt(i).Value.ElementAt(j);
                    WriteMaterialMesh(matMesh, jointFaceNode);
                }

                jointMeshesNode.endWriteNewObject();
            }

            node.endWriteNewObject();
        }

        /// <summary>
        /// Returns null if the joint-mesh child is missing. Otherwise it rebuilds the key-to-meshes
        /// map from the per-index children.
        /// </summary>
        private KeyedList<string, MaterialMesh> ReadJointMeshes(SerialHierarchicalObjectElement node)
        {
            var jointMeshesNode = node.ReadObjectElement(FileBlockJointMeshLabel);
            if (jointMeshesNode != null)
            {
                int numJointFaces = jointMeshesNode.ReadInt32();
                // The stored key count is passed to the constructor. The loop bound is that same
                // count, and keys are read back from children "0" up to count minus 1.
                var jointFaceID2Meshes = new KeyedList<string, MaterialMesh>(numJointFaces);
                for (int i = 0; i < numJointFaces; i++)
                {
                    var jointFaceNode = jointMeshesNode.ReadObjectElement(i.ToString());
                    if (jointFaceNode != null)
                    {
                        string jointFaceID = jointFaceNode.ReadString();
                        int numMeshes = jointFaceNode.ReadInt32();

                        for (int j = 0; j < numMeshes; j++)
                        {
                            var matMesh = ReadMaterialMesh(jointFaceNode);
                            // Every mesh read for this child is added under the same face ID. For
                            // example, a key stored with 3 meshes produces three Add calls with
                            // that key.
                            jointFaceID2Meshes.Add(jointFaceID, matMesh);
                        }
                    }
                }
                return jointFaceID2Meshes;
            }
            return null;
        }

        /// <summary>
        /// Same layout as WriteJointMeshes, but stored under the excavation-mesh label so the
        /// reader can find it separately.
        /// </summary>
        private void WriteFreeSurfaceMeshes(KeyedList<string, MaterialMesh> freeFaceID2Meshes, SerialHierarchicalObjectElement node)
        {
            var freeMeshesNode = node.beginWriteNewObject(FileBlockExcavationMeshLabel);
            freeMeshesNode.Write(freeFaceID2Meshes == null ? 0 : freeFaceID2Meshes.Count);
            for (int i = 0; i < (freeFaceID2Meshes != null ? freeFaceID2Meshes.Count : 0); i++)
            {
                var freeFaceNode = freeMeshesNode.beginWriteNewObject(i.ToString());
                freeFaceNode.Write(freeFaceID2Meshes.ElementAt(i).Key);
                freeFaceNode.Write(freeFaceID2Meshes.ElementAt(i).Value.Count);

                for (int j = 0; j < freeFaceID2Meshes.ElementAt(i).Value.Count; j++)
                {
                    var matMesh = freeFaceID2Meshes.ElementAt(i).Value.ElementAt(j);
                    WriteMaterialMesh(matMesh, freeFaceNode);
                }

                freeMeshesNode.endWriteNewObject();
            }

            node.endWriteNewObject();
        }

        /// <summary>
        /// Reads free-surface meshes in one of two layouts, chosen by the file version.
        /// </summary>
        private KeyedList<string, MaterialMesh> ReadFreeSurfaceMeshes(SerialHierarchicalObjectElement node)
        {
            var freeMeshesNode = node.ReadObjectElement(FileBlockExcavationMeshLabel);
            if (freeMeshesNode != null)
            {
                // Files written at FileVersion (1.001) or later use the per-face layout shared
                // with joint meshes. For a 1.0 file this test fails and the older layout below is
                // read instead.
                if (ShDoc.getVersionMetadata(VersionLabel) >= FileVersion)
                {
                    int numFreeFaces = freeMeshesNode.ReadInt32();
                    var freeFaceID2Meshes = new KeyedList<string, MaterialMesh>(numFreeFaces);
                    for (int i = 0; i < numFreeFaces; i++)
                    {
                        var freeFaceNode = freeMeshesNode.ReadObjectElement(i.ToString());
                        if (freeFaceNode != null)
                        {
                            string freeFaceID = freeFaceNode.ReadString();
                            int numMeshes = freeFaceNode.ReadInt32();

                            for (int j = 0; j < numMeshes; j++)
                            {
                                var matMesh = ReadMaterialMesh(freeFaceNode);
                                freeFaceID2Meshes.Add(freeFaceID, matMesh);
                            }
                        }
                    }
                    return freeFaceID2Meshes;
                }

                // Older layout: a count followed by that many MaterialMesh children directly under
                // the excavation element, with no face IDs and no per-index children.
                int oldFaceCnt = freeMeshesNode.ReadInt32();
                var excavationFaceMeshes = new KeyedList<string, MaterialMesh>();
                for (int j = 0; j < oldFaceCnt; j++)
                {
                    var matMesh = ReadMaterialMesh(freeMeshesNode);
                    // Since older files carry no face IDs, every mesh is grouped under the single
                    // key "EXCAVATION_FACE".
                    excavationFaceMeshes.Add("EXCAVATION_FACE", matMesh);
                }
                return excavationFaceMeshes;
            }
            return null;
        }

        /// <summary>
        /// Writes a child holding the vertex count, then one child per vertex named by its index.
        /// </summary>
        private void WriteVertices(KeyedHashset<Point3D, string> vertices, SerialHierarchicalObjectElement node)
        {
            var vertexesNode = node.beginWriteNewObject(FileBlockVertexLabel);
            vertexesNode.Write(vertices != null ? vertices.Count : 0);
            if (vertices != null)
            {
                for (int i = 0; i < vertices.Count; i++)
                {
                    var vertexNode = vertexesNode.beginWriteNewObject(i.ToString());
                    // The point's coordinates come first in the vertex child. ReadVertices reads
                    // the point before the face-ID count.
                    WritePoint3D(vertices.ElementAt(i).Key, vertexNode);

                    // After the point comes the number of face IDs that share this vertex, then
                    // the IDs themselves.
                    vertexNode.Write(vertices.ElementAt(i).Value.Count);
                    for (int j = 0; j < vertices.ElementAt(i).Value.Count; j++)
                    {
                        string faceID = vertices.ElementAt(i).Value.ElementAt(j);
                        vertexNode.Write(faceID);
                    }
                    vertexesNode.endWriteNewObject();
                }
            }

            node.endWriteNewObject();
        }

        /// <summary>
        /// Returns null if the vertex child is missing. Otherwise it rebuilds the point-to-face-IDs
        /// set from the per-index children.
        /// </summary>
        private KeyedHashset<Point3D, string> ReadVertices(SerialHierarchicalObjectElement node)
        {
            var vertexesNode = node.ReadObjectElement(FileBlockVertexLabel);
            if (vertexesNode != null)
            {
                int numVerts = vertexesNode.ReadInt32();
                var vertices = new KeyedHashset<Point3D, string>(numVerts);
                for (int i = 0; i < numVerts; i++)
                {
                    var vertexNode = vertexesNode.ReadObjectElement(i.ToString());
                    // A missing vertex child is skipped, so that index adds no entries.
                    if (vertexNode != null)
                    {
                        var vert = ReadPoint3D(vertexNode);

                        int numFaceIDs = vertexNode.ReadInt32();
                        for (int j = 0; j < numFaceIDs; j++)
                        {
                            string faceID = vertexNode.ReadString();
                            // Each face ID is added under the same point key, rebuilding the
                            // point-to-face-IDs set.
                            vertices.Add(vert, faceID);
                        }
                    }
                }
                return vertices;
            }
            return null;
        }

        /// <summary>
        /// Field order is ID, subvolumes, joint meshes, free-surface meshes, vertices, error enum.
        /// ReadBlockDefinition reads them back in that order. A null definition writes nothing.
        /// </summary>
        private void WriteBlockDefinition(BlockDefinition blockDef, SerialHierarchicalObjectElement node)
        {
            if (blockDef == null)
            {
                return;
            }

            node.Write(blockDef.BlockID);

            WriteSubvolumes(blockDef.Subvolumes, node);
            WriteJointMeshes(blockDef.JointFaceID2Meshes, node);
            WriteFreeSurfaceMeshes(blockDef.FreeFaceID2Meshes, node);

            // MegaBlockDefinition also goes through this method, so any change to the order here
            // also changes the megablock layout.
            WriteVertices(blockDef.Vertices, node);

            // In current files the error enum follows the vertices directly. Older files had three
            // booleans in between, which ReadBlockDefinition handles.
            node.WriteEnum(blockDef.Error);
        }

        /// <summary>
        /// Reads the fields in WriteBlockDefinition order. It returns null for a null element, or
        /// for an older-format block whose stored plane flags are set.
        /// </summary>
        private BlockDefinition ReadBlockDefinition(SerialHierarchicalObjectElement node)
        {
            if (node == null)
            {
                return null;
            }

            // The ID is read as a bare string at the start of the element, before any of the
            // nested children.
            string id = node.ReadString();
            var subvols = ReadSubvolumes(node);
            var jointFaceID2Meshes = ReadJointMeshes(node);

            var freeFaceID2Meshes = ReadFreeSurfaceMeshes(node);

            var vertices = ReadVertices(node);

            bool freeFaceMeshIsAPlane = false;
            bool supportMeshIsAPlane = false;

            // Files below FileVersion store three booleans before the error enum. The first is
            // read and discarded only to advance past it. For a 1.001 file this block is skipped
            // and both flags stay false.
            if (ShDoc.getVersionMetadata(VersionLabel) < FileVersion)
            {
                node.ReadBoolean();
                freeFaceMeshIsAPlane = node.ReadBoolean();
                supportMeshIsAPlane = node.ReadBoolean();
            }

            var error = node.ReadEnum<BlockDefinition.eError>();
            // The definition is built only when neither old plane flag was set. Newer files always
            // pass this test because the flags stay false.
            if (!freeFaceMeshIsAPlane && !supportMeshIsAPlane)
            {
                return new BlockDefinition(id, subvols, jointFaceID2Meshes, freeFaceID2Meshes, vertices, error);
            }
            return null;
        }

        /// <summary>
        /// Same shape as the blocks section: the MegablocksComputed flag, a count, then one
        /// "megablockinfo" plus index child per megablock.
        /// </summary>
        private void WriteMegaBlockDefinitions(Stream stream)
        {
            var megablocksNode = ShRootObject.beginWriteNewObject(FileMegablocksLabel);
            megablocksNode.Write(_engineResults.MegablocksComputed);
            // A null MegablockDefs list is written as a count of 0.
            megablocksNode.Write(_engineResults.MegablockDefs != null ? _engineResults.MegablockDefs.Count() : 0);
            if (_engineResults.MegablockDefs != null)
            {
                int i = 0;
                foreach (var megablockDef in _engineResults.MegablockDefs)
                {
                    var megablockNode = megablocksNode.beginWriteNewObject(string.Format("{0}{1}", FileMegablockInfoLabel, i));
                    WriteMegaBlockDefinition(megablockDef, megablockNode);
                    megablocksNode.endWriteNewObject();

                    i++;
                }
            }
            ShRootObject.endWriteNewObject();
        }

        /// <summary>
        /// Reads MegablocksComputed and the megablock list. If the section is absent, both are left
        /// as set by the new BlockEngineResults.
        /// </summary>
        private void ReadMegaBlockDefinitions(Stream stream)
        {
            var megablocksNode = ShRootObject.ReadObjectElement(FileMegablocksLabel);
            if (megablocksNode != null)
            {
                _engineResults.MegablocksComputed = megablocksNode.ReadBoolean();
                int numMegaBlocks = megablocksNode.ReadInt32();
                var megablockDefs = new List<MegaBlockDefinition>(numMegaBlocks);
                for (int i = 0; i < numMegaBlocks; i++)
                {
                    var megablockNode = megablocksNode.ReadObjectElement(string.Format("{0}{1}", FileMegablockInfoLabel, i));
                    if (megablockNode != null)
                    {
                        var megablockDef = ReadMegaBlockDefinition(megablockNode);
                        // ReadMegaBlockDefinition always builds a new object, so nothing is
                        // filtered out here the way null blocks are filtered in
                        // ReadBlockDefinitions.
                        megablockDefs.Add(megablockDef);
                    }
                }
                _engineResults.MegablockDefs = megablockDefs;
            }

            // True only when at least one megablock was read.
            MegablocksAvailable = (_engineResults.MegablockDefs != null && _engineResults.MegablockDefs.Any());
        }

        /// <summary>
        /// Uses the megablock per-item layout and child names, but with no computed flag before the
        /// count. The two sections are therefore not interchangeable when read.
        /// </summary>
        private void WriteCombinedBlockDefinitions(Stream stream)
        {
            var combinedblocksNode = ShRootObject.beginWriteNewObject(FileCombinedblocksLabel);
            combinedblocksNode.Write(_megablockDefs != null ? _megablockDefs.Count() : 0);
            if (_megablockDefs != null)
            {
                int i = 0;
                foreach (var megablockDef in _megablockDefs)
                {
                    var megablockNode = combinedblocksNode.beginWriteNewObject(string.Format("{0}{1}", FileMegablockInfoLabel, i));
                    WriteMegaBlockDefinition(megablockDef, megablockNode);
                    combinedblocksNode.endWriteNewObject();

                    i++;
                }
            }
            ShRootObject.endWriteNewObject();
        }

        /// <summary>
        /// Fills _megablockDefs from the combined-blocks section. If the section is absent, the
        /// list created by ReadCombinedBlocksResults is kept.
        /// </summary>
        private void ReadCombinedBlockDefinitions(Stream stream)
        {
            var combinedblocksNode = ShRootObject.ReadObjectElement(FileCombinedblocksLabel);
            if (combinedblocksNode != null)
            {
                int numMegaBlocks = combinedblocksNode.ReadInt32();
                var megablockDefs = new List<MegaBlockDefinition>(numMegaBlocks);
                for (int i = 0; i < numMegaBlocks; i++)
                {
                    var megablockNode = combinedblocksNode.ReadObjectElement(string.Format("{0}{1}", FileMegablockInfoLabel, i));
                    if (megablockNode != null)
                    {
                        var megablockDef = ReadMegaBlockDefinition(megablockNode);
                        megablockDefs.Add(megablockDef);
                    }
                }
                _megablockDefs = megablockDefs;
            }

            // True only when at least one combined block was read.
            CombinedblocksAvailable = (_megablockDefs != null && _megablockDefs.Any());
        }

        /// <summary>
        /// Writes the block fields inline in the element, followed by two children: the merged
        /// block IDs, and the removed mesh IDs per joint face.
        /// </summary>
        private void WriteMegaBlockDefinition(MegaBlockDefinition megablockDef, SerialHierarchicalObjectElement node)
        {
            if (megablockDef == null)
            {
                return;
            }

            // A megablock is written through its block-definition part first.
            // ReadMegaBlockDefinition reads that part with ReadBlockDefinition before looking for
            // the two children.
            WriteBlockDefinition(megablockDef, node);

            var blockIdsNode = node.beginWriteNewObject(FileMegablockBlockIDsMergedLabel);

            // The merged-ID list becomes a count followed by each ID string. A null list is
            // written as a count of 0.
            blockIdsNode.Write(megablockDef.BlockIDsMerged != null ? megablockDef.BlockIDsMerged.Count : 0);
            if (megablockDef.BlockIDsMerged != null)
            {
                for (int i = 0; i < megablockDef.BlockIDsMerged.Count; i++)
                {
                    blockIdsNode.Write(megablockDef.BlockIDsMerged[i]);
                }
            }

            node.endWriteNewObject();

            // Layout: the number of joint faces, then one child per face named by its index,
            // holding the face ID, the number of removed mesh IDs and each ID.
            var jointIdsNode = node.beginWriteNewObject(FileMegablockJointIDsRemovedLabel);

            jointIdsNode.Write(megablockDef.JointFaceID2MeshIDsRemoved != null ? megablockDef.JointFaceID2MeshIDsRemoved.Count : 0);
            if (megablockDef.JointFaceID2MeshIDsRemoved != null)
            {
                int i = 0;
                foreach (KeyValuePair<string, List<string>> kvp in megablockDef.JointFaceID2MeshIDsRemoved)
                {
                    var jointFaceNode = jointIdsNode.beginWriteNewObject(i.ToString());
                    jointFaceNode.Write(kvp.Key);
                    jointFaceNode.Write(kvp.Value.Count);
                    foreach (string s in kvp.Value)
                    {
                        jointFaceNode.Write(s);
                    }
                    jointIdsNode.endWriteNewObject();
                    i++;
                }
            }

            node.endWriteNewObject();
        }

        /// <summary>
        /// Rebuilds a megablock from its block part plus the two ID children. Either ID collection
        /// stays null when its child is missing.
        /// </summary>
        private MegaBlockDefinition ReadMegaBlockDefinition(SerialHierarchicalObjectElement node)
        {
            // This applies the same version handling as ordinary blocks, so the block part can
            // come back null for an older file with plane flags set.
            var blockDef = ReadBlockDefinition(node);

            var blockIdsNode = node.ReadObjectElement(FileMegablockBlockIDsMergedLabel);
            List<string> blockIDsMerged = null;
            if (blockIdsNode != null)
            {
                int numBlockIDs = blockIdsNode.ReadInt32();
                blockIDsMerged = new List<string>(numBlockIDs);
                for (int i = 0; i < numBlockIDs; i++)
                {
                    string id = blockIdsNode.ReadString();
                    blockIDsMerged.Add(id);
                }
            }

            var jointIdsNode = node.ReadObjectElement(FileMegablockJointIDsRemovedLabel);
            KeyedList<string, string> megablockJointFaceID2MeshIDsRemoved = null;
            if (jointIdsNode != null)
            {
                int numJointFaces = jointIdsNode.ReadInt32();
                megablockJointFaceID2MeshIDsRemoved = new KeyedList<string, string>(numJointFaces);
                for (int i = 0; i < numJointFaces; i++)
                {
                    // Children are looked up as "0", "1", … to match the index names
                    // WriteMegaBlockDefinition gave each joint face.
                    var jointFaceNode = jointIdsNode.ReadObjectElement(i.ToString());
                    string jointFaceID = jointFaceNode.ReadString();
                    int numMeshesIDsRemoved = jointFaceNode.ReadInt32();
                    for (int j = 0; j < numMeshesIDsRemoved; j++)
                    {
                        string meshIDRemoved = jointFaceNode.ReadString();
                        // Each removed mesh ID is added under its face ID. A face stored with 2
                        // IDs produces two entries under the same key.
                        megablockJointFaceID2MeshIDsRemoved.Add(jointFaceID, meshIDRemoved);
                    }
                }
            }

            return new MegaBlockDefinition(blockDef, blockIDsMerged, megablockJointFaceID2MeshIDsRemoved);
        }

        /// <summary>
        /// Writes a count and then each MaterialMesh one after another inside the section, without
        /// per-index names. The reader relies only on the count and the order.
        /// </summary>
        private void WriteSocketedSlope(Stream stream)
        {
            var meshListNode = ShRootObject.beginWriteNewObject(FileSocketedSlopeLabel);
            meshListNode.Write(_engineResults.SlopeSocketedMatMeshes == null ? 0 : _engineResults.SlopeSocketedMatMeshes.Count());

            if (_engineResults.SlopeSocketedMatMeshes != null)
            {
                foreach (MaterialMesh mMesh in _engineResults.SlopeSocketedMatMeshes)
                {
                    WriteMaterialMesh(mMesh, meshListNode);
                }
            }

            ShRootObject.endWriteNewObject();
        }

        /// <summary>
        /// Reads the count and then that many MaterialMesh children in order into
        /// SlopeSocketedMatMeshes.
        /// </summary>
        private void ReadSocketedFreeSlope(Stream stream)
        {
            var meshListNode = ShRootObject.ReadObjectElement(FileSocketedSlopeLabel);
            if (meshListNode != null)
            {
                int numMeshes = meshListNode.ReadInt32();
                var meshes = new List<MaterialMesh>(numMeshes);
                for (int i = 0; i < numMeshes; i++)
                {
                    // A mesh that reads back as null is still added, so the list length always
                    // equals the stored count.
                    var mesh = ReadMaterialMesh(meshListNode);
                    meshes.Add(mesh);
                }
                _engineResults.SlopeSocketedMatMeshes = meshes;
            }

            // True only when at least one slope mesh was read.
            SocketedSlopeAvailable = (_engineResults.SlopeSocketedMatMeshes != null && _engineResults.SlopeSocketedMatMeshes.Any());
        }

        /// <summary>
        /// Same layout as WriteSocketedSlope, under the socketed-excavation label.
        /// </summary>
        private void WriteSocketedExcavation(Stream stream)
        {
            var meshListNode = ShRootObject.beginWriteNewObject(FileSocketedExcavationLabel);
            meshListNode.Write(_engineResults.ExcavationSocketedMatMeshes == null ? 0 : _engineResults.ExcavationSocketedMatMeshes.Count());

            if (_engineResults.ExcavationSocketedMatMeshes != null)
            {
                foreach (MaterialMesh mMesh in _engineResults.ExcavationSocketedMatMeshes)
                {
                    WriteMaterialMesh(mMesh, meshListNode);
                }
            }

            ShRootObject.endWriteNewObject();
        }

        /// <summary>
        /// The excavation section is only looked for in files at FileVersion or later.
        /// </summary>
        private void ReadSocketedExcavation(Stream stream)
        {
            // For a file below FileVersion this whole block is skipped.
            // SocketedExcavationAvailable then keeps whatever value it had before this call.
            if (ShDoc.getVersionMetadata(VersionLabel) >= FileVersion)
            {
                var meshListNode = ShRootObject.ReadObjectElement(FileSocketedExcavationLabel);
                if (meshListNode != null)
                {

                    int numMeshes = meshListNode.ReadInt32();
                    var meshes = new List<MaterialMesh>(numMeshes);
                    for (int i = 0; i < numMeshes; i++)
                    {
                        var mesh = ReadMaterialMesh(meshListNode);
                        meshes.Add(mesh);
                    }
                    // The stored count decides the list length, and null meshes are kept in place,
                    // as in the slope reader.
                    _engineResults.ExcavationSocketedMatMeshes = meshes;
                }

                // True only when at least one excavation mesh was read from a file at FileVersion
                // or later.
                SocketedExcavationAvailable = (_engineResults.ExcavationSocketedMatMeshes != null && _engineResults.ExcavationSocketedMatMeshes.Any());
            }
        }
        #endregion
    }
}
