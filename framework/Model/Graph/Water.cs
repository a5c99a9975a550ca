/*
 * Holds the water data of the model: water surfaces, surfaces built from water levels at
 * locations, and sets of pore water pressure points, together with the graph nodes that place
 * water surfaces in the model. WaterSurfaceData stores its kind as a role string and shows it in
 * the property window as a checkbox. Its FormatGroups and ParseGroups turn point lists into text
 * and back, for the by-location levels and for the pressure points. Each property class
 * deep-copies its lists in Clone and copyProperties and writes them to XML as one "p" element per
 * point. WaterSurfaceOperationNode.perform builds a water surface node from a copy of its first
 * geometry parent's entity.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Media;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace RFC
{
    /// <summary>A water surface: a water table or a piezometric surface (role_sub_type); the borehole water table is one too.</summary>
    public class WaterSurfaceData : PropertyData
    {
        public const string FILE_LABEL = "Water Surface";

        /// <summary>
        /// Goes through the protected constructor, so a new surface gets the default colour and
        /// this class's file label.
        /// </summary>
        public WaterSurfaceData() : this(FILE_LABEL) { }

        /// <summary>
        /// Subclasses pass their own file label here and still get the default colour.
        /// </summary>
        protected WaterSurfaceData(string propertyType) : base(propertyType, null)
        {
            Colour = getDefaultColor();
        }

        /// <summary>
        /// this() sets the default colour first, and the colour given here then replaces it.
        /// </summary>
        public WaterSurfaceData(string name, Color colour, string roleSubType) : this()
        {
            Name = name;
            Colour = colour;
            role_sub_type = roleSubType;
        }

        /// <summary>
        /// The copy takes the other's ID as well as its values, so both objects carry the same
        /// property ID.
        /// </summary>
        public WaterSurfaceData(WaterSurfaceData other) : this()
        {
            ID = other.ID;
            copyFrom(other);
        }

        /// <summary>CAD3DGraph.WATERTABLE_ROLE or PIEZOSURFACE_ROLE.</summary>
        public string role_sub_type { get; set; } = CAD3DGraph.WATERTABLE_ROLE;
        /// <summary>True for the water table the boreholes give.</summary>
        public bool is_borehole_setting { get; set; }

        /// <summary>The property window's choice of role_sub_type: a piezometric surface, else a water table.</summary>
        [DisplayProperty("Piezometric Surface", "is_piezometric")]
        public bool is_piezometric
        {
            // Any role string other than PIEZOSURFACE_ROLE reads as a water table, including a
            // string the program does not know.
            get => role_sub_type == CAD3DGraph.PIEZOSURFACE_ROLE;
            // Clearing the box writes WATERTABLE_ROLE, so the role always ends up as one of these
            // two values.
            set => role_sub_type = value ? CAD3DGraph.PIEZOSURFACE_ROLE : CAD3DGraph.WATERTABLE_ROLE;
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = base.buildTree(proj);
            // The name given by nameof must match the key in the DisplayProperty attribute for the
            // window to bind the checkbox.
            tree.AddNodeToRoot(nameof(is_piezometric));
            return tree;
        }

        /// <summary>Groups of numbers as the property window shows a list of points: "a, b, c; a, b, c".</summary>
        internal static string FormatGroups(IEnumerable<double[]> groups) =>
            string.Join("; ", groups.Select(g => string.Join(", ", g.Select(v => v.ToString("G6", CultureInfo.InvariantCulture)))));

        /// <summary>The groups of n numbers of such a text (numbers parted by commas or spaces).</summary>
        internal static List<double[]> ParseGroups(string text, int n) =>
            (text ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(g => g.Split(new[] { ',', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray())
                .Where(g => g.Length == n).ToList();

        public static Color getDefaultColor() => Colors.LightSkyBlue;

        public override void copyProperties(PropertyData other)
        {
            // The borehole flag is copied along with the role, and a property that is not a water
            // surface changes nothing.
            if (other is WaterSurfaceData w)
            {
                role_sub_type = w.role_sub_type;
                is_borehole_setting = w.is_borehole_setting;
            }
        }

        public override object Clone()
        {
            // A shallow copy is enough here because both fields are a string and a bool;
            // subclasses that hold lists override this.
            return MemberwiseClone();
        }

        public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xData, xDoc);
            role_sub_type = xData.Item("role_sub_type", role_sub_type);
            is_borehole_setting = xData.Item("is_borehole_setting", is_borehole_setting);
        }

        public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xData, xDoc);
            xData.Item("role_sub_type", role_sub_type);
            xData.Item("is_borehole_setting", is_borehole_setting);
            return xData;
        }
    }

    /// <summary>A water surface made from water levels given at locations.</summary>
    public partial class WaterSurfaceByLocationData : WaterSurfaceData
    {
        public const string FILE_LABEL_BY_LOCATION = "Water Table Surface By Location";

        /// <summary>
        /// Uses its own file label, so it is saved and loaded as a different property type from a
        /// plain water surface.
        /// </summary>
        public WaterSurfaceByLocationData() : base(FILE_LABEL_BY_LOCATION) { }

        /// <summary>The locations and the water level at each.</summary>
        public List<Point3D> locations { get; set; } = new List<Point3D>();

        /// <summary>The locations in the property window: "x, y, level" each.</summary>
        [DisplayProperty("Locations (x, y, level; ...)", "LocationsText")]
        public string LocationsText
        {
            // Each value is shown with six significant digits, so a level of 1234.5678 appears as
            // 1234.57 and saving the text back stores the rounded value.
            get => FormatGroups(locations.Select(p => new[] { p.X, p.Y, p.Z }));
            // The setter replaces the whole list: "1, 2, 3; 4 5; 6 7 8" keeps the points (1,2,3)
            // and (6,7,8) and drops the group "4 5" because it has two numbers, not three. Null
            // text gives an empty list, and a word that is not an invariant-culture number makes
            // double.Parse throw.
            set => locations = ParseGroups(value, 3).Select(g => new Point3D(g[0], g[1], g[2])).ToList();
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = base.buildTree(proj);
            tree.AddNodeToRoot(nameof(LocationsText));
            tree.AddNodeToRoot(nameof(extend_to_model));
            return tree;
        }

        public override void copyProperties(PropertyData other)
        {
            // The base copies the role and the borehole flag first; each point is then cloned so
            // the two properties never share point objects.
            base.copyProperties(other);
            if (other is WaterSurfaceByLocationData w)
            {
                locations = w.locations.Select(p => (Point3D)p.Clone()).ToList();
                extend_to_model = w.extend_to_model;
            }
        }

        public override object Clone()
        {
            var c = (WaterSurfaceByLocationData)MemberwiseClone();
            // MemberwiseClone would leave the clone sharing this object's list, so the list is
            // replaced with copies of the points.
            c.locations = locations.Select(p => (Point3D)p.Clone()).ToList();
            return c;
        }

        public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xData, xDoc);
            // If there is no locations element, ReadPoints gives an empty list rather than null.
            locations = ReadPoints(xData.ObjectElement("locations"));
            extend_to_model = xData.Item("extend_to_model", extend_to_model);
        }

        public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xData, xDoc);
            // WritePoints adds one "p" element with x, y and z for each location, which is the
            // form ReadPoints reads.
            xData.Add(WritePoints(new XObjectElement("locations", typeof(List<Point3D>)), locations));
            xData.Item("extend_to_model", extend_to_model);
            return xData;
        }

        internal static List<Point3D> ReadPoints(XObjectElement x) =>
            x?.ObjectElements("p").Select(p => new Point3D(p.Item("x", 0.0), p.Item("y", 0.0), p.Item("z", 0.0))).ToList() ?? new List<Point3D>();

        internal static XObjectElement WritePoints(XObjectElement x, IEnumerable<Point3D> points)
        {
            foreach (Point3D pt in points)
            {
                var p = new XObjectElement("p", typeof(Point3D));
                p.Item("x", pt.X);
                p.Item("y", pt.Y);
                p.Item("z", pt.Z);
                x.Add(p);
            }
            return x;
        }
    }

    /// <summary>A point where the pore water pressure is given.</summary>
    public class InterpolationPoint
    {
        public InterpolationPoint(Point3D point, double value)
        {
            this.point = point;
            this.value = value;
        }

        public Point3D point { get; set; }
        public double value { get; set; }
    }

    /// <summary>Pore water pressures given at points, interpolated between them.</summary>
    public class PWPPointSetData : PropertyData
    {
        public const string FILE_LABEL = "PWP Point Set";

        public PWPPointSetData() : base(FILE_LABEL, null)
        {
            // The default colour, which sets this property apart from the LightSkyBlue used for
            // water surfaces.
            Colour = Colors.SteelBlue;
        }

        public List<InterpolationPoint> points { get; set; } = new List<InterpolationPoint>();
        /// <summary>Water ponded on the selected surfaces is applied too.</summary>
        public bool ApplyPondedWater { get; set; }

        /// <summary>The points in the property window: "x, y, z, pressure" each.</summary>
        [DisplayProperty("Points (x, y, z, pressure; ...)", "PointsText")]
        public string PointsText
        {
            get => WaterSurfaceData.FormatGroups(points.Select(p => new[] { p.point.X, p.point.Y, p.point.Z, p.value }));
            // Groups need four numbers: "0, 0, 10, 50" becomes a point at (0, 0, 10) with a
            // pressure of 50, and groups of any other length are dropped.
            set => points = WaterSurfaceData.ParseGroups(value, 4).Select(g => new InterpolationPoint(new Point3D(g[0], g[1], g[2]), g[3])).ToList();
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = base.buildTree(proj);
            tree.AddNodeToRoot(nameof(PointsText));
            return tree;
        }

        public override void copyProperties(PropertyData other)
        {
            if (other is PWPPointSetData d)
            {
                // New InterpolationPoint objects are made, so changing a pressure in one list does
                // not change it in the other.
                points = d.points.Select(p => new InterpolationPoint(p.point, p.value)).ToList();
                ApplyPondedWater = d.ApplyPondedWater;
            }
        }

        /// <summary>The points' pressures into newUnit.</summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Only the pressures are converted; the point coordinates are left as they are.
            foreach (InterpolationPoint p in points)
                p.value = Units.SpecialConversions(p.value, oldUnit, newUnit, Unit.UnitType.PRESSURE);
        }

        public override object Clone()
        {
            var c = (PWPPointSetData)MemberwiseClone();
            c.points = points.Select(p => new InterpolationPoint(p.point, p.value)).ToList();
            return c;
        }

        public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xData, xDoc);
            ApplyPondedWater = xData.Item("ApplyPondedWater", ApplyPondedWater);
            // A missing points element gives an empty list, so points is never null after a load.
            points = xData.ObjectElement("points")?.ObjectElements("p")
                .Select(p => new InterpolationPoint(new Point3D(p.Item("x", 0.0), p.Item("y", 0.0), p.Item("z", 0.0)), p.Item("v", 0.0))).ToList()
                ?? new List<InterpolationPoint>();
        }

        public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xData, xDoc);
            xData.Item("ApplyPondedWater", ApplyPondedWater);
            var xPoints = new XObjectElement("points", typeof(List<InterpolationPoint>));
            foreach (var ip in points)
            {
                var p = new XObjectElement("p", typeof(InterpolationPoint));
                p.Item("x", ip.point.X);
                p.Item("y", ip.point.Y);
                p.Item("z", ip.point.Z);
                // The pressure is written under "v", the key that fromXML reads it back from.
                p.Item("v", ip.value);
                xPoints.Add(p);
            }
            xData.Add(xPoints);
            return xData;
        }
    }

    /// <summary>Makes a water surface node from its parent surface.</summary>
    public partial class WaterSurfaceOperationNode : OperationNode
    {
        public WaterSurfaceOperationNode(string uid, string name, CAD3DGraph graph, WaterSurfaceData waterProperty)
            : base(uid, name, graph)
        {
            WaterProperty = waterProperty;
            Role = CAD3DGraph.OPERATION_ROLE;
        }

        public WaterSurfaceData WaterProperty { get; set; }

        /// <summary>The water surface: a copy of the parent's entity carrying the water property in every stage.</summary>
        public override bool perform()
        {
            // Only the first parent that is a GeometryNode is used. Without such a parent, or if
            // it has no clean entity, the method returns false and the existing children stay as
            // they are.
            var parent = Parents.OfType<GeometryNode>().FirstOrDefault();
            if (parent?.CleanEntity == null)
                return false;
            // Removing the old children first means that running the operation again replaces the
            // surface rather than adding a second one.
            clearChildren();
            // The entity is cloned, so the surface never shares its entity with the parent. Each
            // run makes a new GUID, so the surface's uid changes every time perform is called.
            var surface = new WaterSurfaceGeometryNode(System.Guid.NewGuid().ToString(), Name, null, (Entity)parent.CleanEntity.Clone(), GeomGraph);
            surface.ApplyPropertyForAllStages(WaterProperty);
            // The link is set in both directions: the child points to this operation, and the
            // operation lists the child.
            surface.addParent(this);
            addChild(surface);
            return true;
        }
    }

    /// <summary>A water surface in the model.</summary>
    public partial class WaterSurfaceGeometryNode : GeometryNode
    {
        public WaterSurfaceGeometryNode(string uid, string name, Entity original, Entity clean, CAD3DGraph graph)
            : base(uid, name, original, clean, graph, true, false)
        {
            Role = CAD3DGraph.WATERSURFACE_ROLE;
        }
    }

    /// <summary>A water surface made from the levels of a WaterSurfaceByLocationData.</summary>
    public partial class WaterSurfaceByLocationNode : GeometryNode
    {
        public WaterSurfaceByLocationNode(string uid, string name, Entity clean, CAD3DGraph graph, WaterSurfaceByLocationData property)
            : base(uid, name, null, clean, graph, false, false)
        {
            Role = CAD3DGraph.WATERSURFACE_ROLE;
            // The by-location property applies in every stage as soon as the node is built.
            ApplyPropertyForAllStages(property);
        }

        /// <summary>The water surface property in force in the first stage.</summary>
        public PropertyData current_property => AppliedProperties[GeomGraph.StagedProject.Stages.FirstOrDefault() ?? Stage.BEFORE_FIRST];
    }
}
