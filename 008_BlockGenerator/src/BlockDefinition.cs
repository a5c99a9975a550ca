/*
 * Holds the data for one computed block: its ID, its sub-volumes, joint and free face meshes keyed
 * by face ID, a map from vertex to face IDs, and an error code. Everything is set in the
 * constructor behind protected setters, except Error, which is a public field that can be changed
 * later. The string constants tag face meshes by result type.
 */
using BlockEngineGeometry;
using devDept.Geometry;
using EntityOperators;
using EntityOperators.Map;
using RFC;
using System.Collections.Generic;
using System.Linq;

namespace BlockGenerator
{
    public class BlockDefinition : IBlock<Subvolume, MaterialMesh>, IVolumeCollection<Subvolume>, IMeshFaceCollection<MaterialMesh>, IVertexCollection
    {
        public BlockDefinition(string blockID,
            List<Subvolume> subvolumes,
            KeyedList<string, MaterialMesh> jointFaceID2Meshes,
            KeyedList<string, MaterialMesh> freeFaceID2Meshes,
            KeyedHashset<Point3D, string> vertices2FaceIDs,
            eError error = eError.ErrorBlockNone)
        {
            BlockID = blockID;
            Subvolumes = subvolumes;
            JointFaceID2Meshes = jointFaceID2Meshes;
            FreeFaceID2Meshes = freeFaceID2Meshes;
            Vertices = vertices2FaceIDs;
            Error = error;
        }

        //identity
        public string BlockID { get; protected set; }

        //derived / cached topology
        public List<Subvolume> Subvolumes { get; protected set; }
        /// <summary>
        /// One face ID can hold several meshes.
        /// </summary>
        public KeyedList<string, MaterialMesh> JointFaceID2Meshes { get; protected set; }
        public KeyedList<string, MaterialMesh> FreeFaceID2Meshes { get; protected set; }
        /// <summary>
        /// Each vertex position maps to the set of face IDs that meet at it.
        /// </summary>
        public KeyedHashset<Point3D, string> Vertices { get; protected set; }
        
        //Results
        public const string RESULTS_DAYLIGHT_FACE = "EXCAVATION_FACE";
        /// <summary>
        /// The daylight tag above is "EXCAVATION_FACE" and this underground one differs from it, so
        /// compare against the constants, not against the names.
        /// </summary>
        public const string RESULTS_EXCAVATION_FACE = "EXCAVATION_UNDERGROUND_FACE";
        public const string RESULTS_INFILL_FACE = "INFILL_FACE";
        public const string RESULTS_MATERIAL_FACE = "MATERIAL_FACE";

        //Get from outside constructor
        public eError Error;

        //Error handling
        public enum eError
        {
            /// <summary>
            /// Each value carries a display text and a file label. ErrorBlockNone is the
            /// constructor's default.
            /// </summary>
            [DescriptionWithFileLabel("None", "ErrorBlockNone")]
            ErrorBlockNone,

            [DescriptionWithFileLabel("Sub Volume is Zero or Negative", "ErrorBlockSubvolumeZeroOrNegative")]
            ErrorBlockSubvolumeZeroOrNegative,

            [DescriptionWithFileLabel("No Vertex Joint Coincidence", "ErrorBlockNoVertexJointCoincidence")]
            ErrorBlockNoVertexJointCoincidence,

            [DescriptionWithFileLabel("Could Not Map Block Face", "ErrorBlockMapFace")]
            ErrorBlockMapFace,

            [DescriptionWithFileLabel("Could Not Map Block Vertex", "ErrorBlockMapVertex")]
            ErrorBlockMapVertex
        }
    }
}
