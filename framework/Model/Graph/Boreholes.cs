using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace RFC
{
    /// <summary>A borehole: its collar, depth, and the water level measured in it.</summary>
    public class BoreholeData : PropertyData
    {
        public const string FILE_LABEL = "Borehole Property";

        public BoreholeData() : base(FILE_LABEL, null)
        {
            Colour = Colors.SaddleBrown;
        }

        public Point3D Collar { get; set; } = new Point3D();
        public double Depth { get; set; }
        public double WaterDepth { get; set; }
        /// <summary>The water table the boreholes' water levels make.</summary>
        public WaterSurfaceData water_settings { get; set; }

        public override void copyProperties(PropertyData other)
        {
            if (other is BoreholeData b)
            {
                Collar = (Point3D)b.Collar.Clone();
                Depth = b.Depth;
                WaterDepth = b.WaterDepth;
                water_settings = b.water_settings;
            }
        }

        public override object Clone()
        {
            var c = (BoreholeData)MemberwiseClone();
            c.Collar = (Point3D)Collar.Clone();
            return c;
        }

        public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xData, xDoc);
            Collar = new Point3D(xData.Item("X", Collar.X), xData.Item("Y", Collar.Y), xData.Item("Z", Collar.Z));
            Depth = xData.Item("Depth", Depth);
            WaterDepth = xData.Item("WaterDepth", WaterDepth);
        }

        public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xData, xDoc);
            xData.Item("X", Collar.X);
            xData.Item("Y", Collar.Y);
            xData.Item("Z", Collar.Z);
            xData.Item("Depth", Depth);
            xData.Item("WaterDepth", WaterDepth);
            return xData;
        }
    }

    /// <summary>How boreholes are drawn and whether their water levels make a water table.</summary>
    public partial class BoreholeSettings : PropertyChangedRaiser, IXMLConvertible
    {
        public bool UseWaterLevels { get; set; } = true;

        public void fromXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            UseWaterLevels = x.Item("UseWaterLevels", UseWaterLevels);
        }

        public XObjectElement toXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            x.Item("UseWaterLevels", UseWaterLevels);
            return x;
        }
    }

    /// <summary>A borehole in the model: a line from its collar down its depth (cut at the external volume when bounded).</summary>
    public class BoreholeNode : GeometryNode
    {
        public BoreholeNode(string uid, BoreholeData data, BoreholeContainer container, bool initializeLater)
            : base(uid, data?.Name ?? "Borehole", null, Line(data), container.Graph, false, initializeLater)
        {
            Container = container;
            Role = CAD3DGraph.BOREHOLE_ROLE;
        }

        public BoreholeContainer Container { get; }

        private static Entity Line(BoreholeData data) =>
            data == null ? null : new LinearPath(new[] { data.Collar, new Point3D(data.Collar.X, data.Collar.Y, data.Collar.Z - data.Depth) });
    }

    /// <summary>A surface made from boreholes (e.g. their water levels).</summary>
    public class BoreholeSurfaceNode : GeometryNode
    {
        public BoreholeSurfaceNode(string uid, string name, Entity surface, CAD3DGraph graph) : base(uid, name, surface, graph, true, false)
        {
            Role = CAD3DGraph.BOREHOLE_SURFACE_ROLE;
        }
    }

    /// <summary>Applies the boreholes to the volumes below which it hangs (the external volume).</summary>
    public class BoreholeApplicationNode : OperationNode
    {
        public BoreholeApplicationNode(string uid, string name, List<GeometryNode> parents, BoreholeContainer container)
            : base(uid, name, container.Graph)
        {
            BoreholeContainer = container;
            Role = CAD3DGraph.OPERATION_ROLE;
            foreach (var p in parents)
                addParent(p);
        }

        public BoreholeContainer BoreholeContainer { get; }
    }

    /// <summary>The boreholes of a graph, their settings, and the application node tying them to the external volume.</summary>
    public class BoreholeContainer
    {
        public BoreholeContainer(CAD3DGraph graph)
        {
            Graph = graph;
        }

        public CAD3DGraph Graph { get; }
        public BoreholeSettings BoreholeSettings { get; } = new BoreholeSettings();
        public BoreholeApplicationNode ApplicationNode { get; private set; }

        public List<BoreholeNode> getBoreholeNodes() => Graph.Nodes.OfType<BoreholeNode>().ToList();

        /// <summary>
        /// Bounds the boreholes by the volume: the application node there was is taken out (original), and with
        /// add and a volume a new one is hung below the volume (created). A null volume leaves them unbounded.
        /// </summary>
        public void setBoundingVolume(GeometryNode volume, out BoreholeApplicationNode original, out BoreholeApplicationNode created, bool add = false)
        {
            original = ApplicationNode;
            created = null;
            if (original != null)
            {
                Graph.removeSubTreeFromGraph(original);
                ApplicationNode = null;
            }
            if (volume != null && add)
            {
                created = new BoreholeApplicationNode(System.Guid.NewGuid().ToString(), "Boreholes", new List<GeometryNode> { volume }, this);
                volume.attachOperation(created);
                ApplicationNode = created;
            }
        }
    }

    public partial class CAD3DGraph
    {
        /// <summary>The water table the boreholes' water levels make.</summary>
        public WaterSurfaceData borehole_water_settings { get; set; }
    }
}
