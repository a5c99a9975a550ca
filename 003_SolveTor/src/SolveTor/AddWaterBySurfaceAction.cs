/*
 * Adds a water surface, defined by an existing surface node, as an undoable operation in the
 * graph. The first Do creates the property data, an optional construction copy of the parent's
 * geometry, and the water operation node, and keeps them in fields. Later Do calls re-add those
 * same objects, and Undo removes them. On success the parent surface is hidden, and so is the
 * construction copy if there is one.
 */
using RFC;
using devDept.Eyeshot.Entities;
using JointBlock_Model;
using devDept.Geometry;

namespace SolveTor
{
    public class AddWaterBySurfaceAction : RFC.UndoableAction
    {
        private SolveTorProject _proj;
        private GeometryNode _parentSurface;
        /// <summary>
        /// When true, the parent is temporary. A construction-geometry copy of its CleanEntity is
        /// then added to GeomGraph and used as the water operation's parent.
        /// </summary>
        private bool _isParentTempGeometry;
        private WaterSurfaceData _waterProperty;
        /// <summary>
        /// Null until the first Do. Do uses it to decide whether to build the objects or re-add
        /// them.
        /// </summary>
        private WaterSurfaceOperationNode _newWaterOperation;
        private PrimitiveGeomNode _newGeometry;

        public AddWaterBySurfaceAction(SolveTorProject p, WaterSurfaceData water_property, GeometryNode parent, bool isParentTempGeometry) : base("Add Water By Surface")
        {
            _proj = p;
            _parentSurface = parent;
            _isParentTempGeometry = isParentTempGeometry;
            _waterProperty = water_property;
            _newWaterOperation = null;
            _newGeometry = null;

            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
            Affects.Add(CAD3DProject.AFFECTS_MATERIAL_OVERLAY, true);
        }

        public override bool Do()
        {
            bool simulationAdded = true;
            string log = "";
            if (_newWaterOperation == null)
            {
                if (_isParentTempGeometry)
                {
                    _newGeometry = _proj.GeomGraph.addPrimitive(null, _parentSurface.CleanEntity, "Construction Geometry", CAD3DGraph.CONSTRUCTION_ROLE, null, false, false);
                }

                _proj.AddPropertyData(_waterProperty);
                _newWaterOperation = _proj.AlroRioGraph.addWaterSurface(_isParentTempGeometry ? _newGeometry : _parentSurface, _waterProperty, _isParentTempGeometry, ref log);
                // On the first run, success depends only on whether addWaterSurface returned a
                // node. That call writes its own message into log.
                simulationAdded = _newWaterOperation != null;
            }
            else
            {
                if (_isParentTempGeometry && _newGeometry != null)
                {
                    _proj.GeomGraph.addExistingNode(_newGeometry);
                }
                // Each step overwrites simulationAdded, so the return value reflects the re-add of
                // the operation. log keeps the message of the latest failure.
                simulationAdded = _proj.AddPropertyData(_waterProperty);
                if (!simulationAdded)
                {
                    log = "Unable to add water property";
                }
                simulationAdded = _proj.AlroRioGraph.addExistingNode(_newWaterOperation);
                if (!simulationAdded)
                {
                    log = "Unable to add water operation";
                }
            }
            if (simulationAdded)
            {
                // Hiding is done through IsVisibleOverride, and only once the operation is in the
                // graph.
                _parentSurface.IsVisibleOverride = false;
                if (_newGeometry != null)
                {
                    _newGeometry.IsVisibleOverride = false;
                }
            }
            this.Log = log;
            return simulationAdded;
        }

        public override bool Undo()
        {
            this.Log = "";
            // The steps run in reverse order of Do and do not stop on failure. Each overwrites the
            // result, so the return value is that of the last step performed, and Log holds the
            // latest failure message.
            bool simulationAdded = _proj.AlroRioGraph.removeSubTreeFromGraph(_newWaterOperation);
            if (simulationAdded)
            {
                // Only the parent is shown again here; the construction copy is removed below.
                _parentSurface.IsVisibleOverride = true;
            }
            else
            {
                this.Log = "Failed to remove " + _newWaterOperation.Name;
            }
            simulationAdded = _proj.RemovePropertyData(_waterProperty);
            if (!simulationAdded)
            {
                this.Log = "Failed to remove property data";
            }
            if (_isParentTempGeometry && _newGeometry != null)
            {
                simulationAdded = _proj.GeomGraph.removeSubTreeFromGraph(_newGeometry);
                if (!simulationAdded)
                {
                    this.Log = "Failed to remove property data";
                }
            }
            return simulationAdded;
        }
    }
}
