using devDept.Geometry;

namespace RFC
{
    /// <summary>The parameters a geometry node was made from, saved with the node in the project file.</summary>
    public abstract class PrimitiveParameters : PropertyChangedRaiser
    {
        protected PrimitiveParameters(string name)
        {
            ParamName = name;
        }

        public string ParamName { get; }

        public abstract SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc);
        public abstract void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc);

        /// <summary>Moves points kept in model coordinates when the graph's global offset changes.</summary>
        public abstract void handleGraphGlobalOffsetChanged(Vector3D oldValue, Vector3D newValue);

        /// <summary>Reads the parameters from the older binary project files.</summary>
        public abstract void FromSerial(System.IO.BinaryReader reader, double version);
    }
}
