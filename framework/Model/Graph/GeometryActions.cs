/*
 * Declares one abstract base for each kind of geometry edit. Each adds nothing to UndoableAction
 * but a protected constructor that hands the action's name on, so only the type tells the kinds
 * apart. Each class derives straight from UndoableAction and none derives from another, so a type
 * test for one kind never matches another.
 */
namespace RFC
{
    // The CAD editor's geometry actions. Graphs set what each one affects (CAD3DGraph.SetAffectsFlagsForCommonActions)
    // by its kind; the editor commands that make them subclass these.
    public abstract class SetExternalAction : UndoableAction { protected SetExternalAction(string name) : base(name) { } }
    /// <summary>
    /// The constructor is protected, so only subclasses can be made; the name goes to
    /// UndoableAction's constructor, as "Divide Volumes" does for PartitionExternalAction.
    /// </summary>
    public abstract class AddToExternalAction : UndoableAction { protected AddToExternalAction(string name) : base(name) { } }
    public abstract class ExternalProcessingAction : UndoableAction { protected ExternalProcessingAction(string name) : base(name) { } }
    /// <summary>
    /// PartitionExternalAction, which adds the divide-all operation, derives from UndoableAction
    /// directly and not from any class here, so a test for this type never matches it.
    /// </summary>
    public abstract class UnPartitionExternalAction : UndoableAction { protected UnPartitionExternalAction(string name) : base(name) { } }
    public abstract class ImportGeometryActionBase : UndoableAction { protected ImportGeometryActionBase(string name) : base(name) { } }
    /// <summary>
    /// ExtrudeGeomAction and ExtrudeEditGeomAction are unrelated types, so a check for one leaves
    /// out the other; the same holds for the sweep, segment and transform pairs further down.
    /// </summary>
    public abstract class ExtrudeGeomAction : UndoableAction { protected ExtrudeGeomAction(string name) : base(name) { } }
    public abstract class AddGeomCopyAction : UndoableAction { protected AddGeomCopyAction(string name) : base(name) { } }
    public abstract class LoftGeomAction : UndoableAction { protected LoftGeomAction(string name) : base(name) { } }
    public abstract class SectionGeomByPlanesAction : UndoableAction { protected SectionGeomByPlanesAction(string name) : base(name) { } }
    public abstract class ReverseCurveGeomAction : UndoableAction { protected ReverseCurveGeomAction(string name) : base(name) { } }
    public abstract class ExtractBoundingCurveGeomAction : UndoableAction { protected ExtractBoundingCurveGeomAction(string name) : base(name) { } }
    public abstract class UnionGeomAction : UndoableAction { protected UnionGeomAction(string name) : base(name) { } }
    public abstract class DifferenceGeomAction : UndoableAction { protected DifferenceGeomAction(string name) : base(name) { } }
    public abstract class IntersectGeomAction : UndoableAction { protected IntersectGeomAction(string name) : base(name) { } }
    public abstract class SplitGeomAction : UndoableAction { protected SplitGeomAction(string name) : base(name) { } }
    public abstract class TransformGeomAction : UndoableAction { protected TransformGeomAction(string name) : base(name) { } }
    public abstract class CreatePolygonsFromPolylinesAction : UndoableAction { protected CreatePolygonsFromPolylinesAction(string name) : base(name) { } }
    public abstract class CopyMultipleGeomAction : UndoableAction { protected CopyMultipleGeomAction(string name) : base(name) { } }
    public abstract class RevolveGeomAction : UndoableAction { protected RevolveGeomAction(string name) : base(name) { } }
    public abstract class EditPrimitiveGeomAction : UndoableAction { protected EditPrimitiveGeomAction(string name) : base(name) { } }
    /// <summary>
    /// An edit of an extrusion is its own kind, not a subtype of ExtrudeGeomAction.
    /// </summary>
    public abstract class ExtrudeEditGeomAction : UndoableAction { protected ExtrudeEditGeomAction(string name) : base(name) { } }
    public abstract class SweepEditGeomAction : UndoableAction { protected SweepEditGeomAction(string name) : base(name) { } }
    public abstract class SegmentEditGeomAction : UndoableAction { protected SegmentEditGeomAction(string name) : base(name) { } }
    public abstract class EditTransformGeomAction : UndoableAction { protected EditTransformGeomAction(string name) : base(name) { } }
    public abstract class SweepGeomAction : UndoableAction { protected SweepGeomAction(string name) : base(name) { } }
    public abstract class AddAnnotationAction : UndoableAction { protected AddAnnotationAction(string name) : base(name) { } }
    public abstract class SegmentGeomAction : UndoableAction { protected SegmentGeomAction(string name) : base(name) { } }
    /// <summary>
    /// A remesh is told apart from a merge or a split only by which of these bases its subclass
    /// names.
    /// </summary>
    public abstract class RemeshGeomAction : UndoableAction { protected RemeshGeomAction(string name) : base(name) { } }
    public abstract class MergeGeomAction : UndoableAction { protected MergeGeomAction(string name) : base(name) { } }
    public abstract class CreateVolumeAction : UndoableAction { protected CreateVolumeAction(string name) : base(name) { } }
    public abstract class SplitSurfaceAction : UndoableAction { protected SplitSurfaceAction(string name) : base(name) { } }
    public abstract class FastCollapseVolumeAction : UndoableAction { protected FastCollapseVolumeAction(string name) : base(name) { } }
    /// <summary>
    /// It adds no fields, as none of these classes does, so a subclass keeps whatever its Do and
    /// Undo need itself, beside what UndoableAction holds, such as Affects.
    /// </summary>
    public abstract class ExternalGraphSimplificationAction : UndoableAction { protected ExternalGraphSimplificationAction(string name) : base(name) { } }
}
