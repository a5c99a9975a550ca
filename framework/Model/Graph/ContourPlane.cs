using devDept.Geometry;

namespace RFC
{
    /// <summary>The plane a contour plot is drawn on: a point on it and its normal.</summary>
    public class ContourPlaneNodeData
    {
        public ContourPlaneNodeData(Point3D origin, Vector3D normal)
        {
            Origin = origin;
            Normal = normal;
        }

        /// <summary>Reads what ToSerialObject wrote.</summary>
        public ContourPlaneNodeData(SerialHierarchicalObjectElement obj, SerialHierarchicalDocumentWithMetadata doc)
        {
            Origin = new Point3D(obj.ReadDouble(), obj.ReadDouble(), obj.ReadDouble());
            Normal = new Vector3D(obj.ReadDouble(), obj.ReadDouble(), obj.ReadDouble());
        }

        public Point3D Origin { get; }
        public Vector3D Normal { get; }

        public void ToSerialObject(SerialHierarchicalObjectElement obj, SerialHierarchicalDocumentWithMetadata doc)
        {
            obj.Write(Origin.X);
            obj.Write(Origin.Y);
            obj.Write(Origin.Z);
            obj.Write(Normal.X);
            obj.Write(Normal.Y);
            obj.Write(Normal.Z);
        }
    }

    /// <summary>A plane through the model on which results are contoured; its geometry is the plane's section of the model's bounding box.</summary>
    public class ContourPlaneNode : PlaneQueryNode
    {
        public ContourPlaneNode(string name, CAD3DGraph graph, ContourPlaneNodeData data)
            : base(new Plane(data.Origin, data.Normal), System.Guid.NewGuid().ToString(), name, null, graph, 0, false)
        {
            PlaneData = data;
            Role = CAD3DGraph.VISUALIZATION_ROLE;
            IntersectWithBoundingVolume(false);
        }

        public ContourPlaneNodeData PlaneData { get; }
    }
}
