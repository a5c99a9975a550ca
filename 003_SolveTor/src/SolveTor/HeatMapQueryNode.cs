/*
 * Builds a result-role node whose clean entity is one mesh shell around the model's geology and
 * excavation volumes. refreshHeatMap gets the shell from constructShell, which filters the graph's
 * external volume leaves by role and by the material applied in the first stage. It then unions
 * their meshes and reduces the union to a single mesh. The shell is enlarged slightly before being
 * passed to setCleanEntity and updateOriginalEntityFromClean.
 */
using System.Collections.Generic;
using System.Linq;
using static CM2Util.Boolean;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using RFC;

namespace SolveTor
{
    public class HeatMapQueryNode : RFC.QueryNode
    {
        public const string NodeFileLabel = "HeatMapNode";

        #region Constructors

        /// <summary>
        /// Builds the shell at once from the graph; the entity-based constructor below does not,
        /// and keeps the supplied entities as they are.
        /// </summary>
        public HeatMapQueryNode(string uid, string name, RFC.LabelModel label, RFC.CAD3DGraph graph, bool initializeLater) :
            base(uid, name, null, label, graph, 0, false, initializeLater)
        {
            Role = RFC.CAD3DGraph.RESULT_ROLE;
            FileLabel = NodeFileLabel;

            refreshHeatMap();
        }

        public HeatMapQueryNode(string uid, string name, devDept.Eyeshot.Entities.Entity originalEnt,
            devDept.Eyeshot.Entities.Entity cleanEnt, RFC.CAD3DGraph graph, bool initializeLater) 
            : base(uid, name, originalEnt, cleanEnt, graph, 0, false, initializeLater)
        {
            Role = RFC.CAD3DGraph.RESULT_ROLE;
            FileLabel = NodeFileLabel;
        }

        #endregion

        #region Entity Creation

        /// <summary>
        /// Returns early with nothing changed when no shell can be built; any exception inside the
        /// try is caught and dropped.
        /// </summary>
        protected void refreshHeatMap()
        {
            var mesh = constructShell(GeomGraph);
            if (mesh == null)
            {
                return;
            }

            try
            {
                mesh.Regen(0);
                var average = EntityOperators.CustomVector.Average(mesh.Vertices);
                var min = mesh.Vertices.Min(x => x.Z);
                var averagePoint = new Point3D(average.X, average.Y, min);
                // Scales by 1% about a point at the mesh's average X and Y and its lowest Z, so
                // the bottom keeps its height while the rest grows: with a minimum Z of 0, a
                // vertex at Z 10 moves to 10.1.
                mesh.Scale(averagePoint, 1.01);
                setCleanEntity(mesh, true, true);

                updateOriginalEntityFromClean(false);
            }
            catch (System.Exception)
            {
            }
        }

        protected static Mesh constructShell(IEnumerable<Mesh> selectedEnts)
        {
            //union will return a list of meshes
            var mesh = CM2Util.Boolean.Conformal.Union(selectedEnts, false);

            // A null or empty union yields null, a single piece is returned unchanged, and only
            // several pieces are merged.
            if (mesh == null || !mesh.Any())
            {
                return null;
            }
            else if (mesh.Count == 1)
            {
                return mesh.First();
            }

            return EntityOperators.MeshUtility.CombineMesh(mesh);
        }

        protected static Mesh constructShell(RFC.CAD3DGraph graph)
        {
            // Only the first stage's applied material is checked; a graph with no stages yields no
            // shell.
            var stages = graph?.StagedProject?.Stages;
            if (stages == null || !stages.Any())
            {
                return null;
            }

            var stage = stages[0];

            var geoNodes = graph.getExternalVolumeLeaves();

            // Keeps Geology or excavation-role nodes that have a property for that stage whose
            // name is not "No Material".
            var meshMasses = geoNodes?
                .Where(gn => ((gn.Role == "Geology") || (gn.Role == RFC.CAD3DGraph.EXCAVATION_ROLE)) &&
                gn.AppliedProperties != null && gn.AppliedProperties.TryGetValue(stage, out var prop) &&
                prop?.Name != "No Material");

            // OfType drops nodes whose mesh chain ends in null or in something that is not a Mesh.
            var meshes = meshMasses.Select(gn => gn?.Sub?.Mesh?.Input)
                .OfType<Mesh>();

            return constructShell(meshes);
        }

        public override void IntersectWithMesh()
        {
            //this node doesn't participate in intersection with mesh calculations
        }

        #endregion
    }
}
