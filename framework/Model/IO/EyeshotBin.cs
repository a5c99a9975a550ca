/*
 * Stores an array of Eyeshot entities in a serial hierarchical object element and reads them back
 * in the same order. The writer puts down the entity count, then for each entity a kind tag and
 * its vertices, and for a mesh also its triangle indices. The reader reads the same fields in the
 * same order, so the two switch statements must change together. An entity of another kind is
 * written as "None" with no data and read back as null, which keeps the list as long as the count.
 */
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace RFC
{
    /// <summary>
    /// Writes entities into an object of a serial hierarchical document: their count, then for each its kind
    /// ("Mesh", "LinearPath" or "Point") and its vertices (x, y, z), and for a mesh its triangles (three vertex indices).
    /// Entities of other kinds are written as "None" with no data.
    /// </summary>
    public class EyeshotBinWriter
    {
        private readonly SerialHierarchicalObjectElement _obj;

        public EyeshotBinWriter(SerialHierarchicalDocumentWithMetadata doc, SerialHierarchicalObjectElement obj, Project project = null)
        {
            _obj = obj;
        }

        public void WriteElements(Entity[] entities)
        {
            // The count lets the reader size its list and loop exactly n times; every entity, of
            // any kind, writes one tag, so the count stays true.
            _obj.Write(entities.Length);
            foreach (Entity e in entities)
            {
                switch (e)
                {
                    case Mesh m:
                        _obj.Write("Mesh");
                        WritePoints(m.Vertices);
                        // The triangle count comes before the indices; two triangles, for example,
                        // add one count and six ints after the vertex block.
                        _obj.Write(m.Triangles.Length);
                        foreach (IndexTriangle t in m.Triangles)
                        {
                            _obj.Write(t.V1);
                            _obj.Write(t.V2);
                            _obj.Write(t.V3);
                        }
                        break;
                    case LinearPath lp:
                        _obj.Write("LinearPath");
                        WritePoints(lp.Vertices);
                        break;
                    case Point pt:
                        _obj.Write("Point");
                        // A point is wrapped as a one-element vertex list so it shares the vertex
                        // format; the reader takes element 0.
                        WritePoints(new[] { pt.Position });
                        break;
                    default:
                        _obj.Write("None");
                        break;
                }
            }
        }

        private void WritePoints(IList<Point3D> points) => RFCEntityFactoryWriter.CreateXElementForVertices(points, _obj);
    }

    /// <summary>Reads the entities an EyeshotBinWriter wrote (null in place of an entity of another kind).</summary>
    public class EyeshotBinReader
    {
        private readonly SerialHierarchicalObjectElement _obj;

        public EyeshotBinReader(SerialHierarchicalDocumentWithMetadata doc, SerialHierarchicalObjectElement obj)
        {
            _obj = obj;
        }

        public List<Entity> LoadElements()
        {
            int n = _obj.ReadInt32();
            var entities = new List<Entity>(n);
            for (int i = 0; i < n; i++)
            {
                switch (_obj.ReadString())
                {
                    case "Mesh":
                        var vertices = ReadPoints();
                        int nt = _obj.ReadInt32();
                        var triangles = new IndexTriangle[nt];
                        for (int k = 0; k < nt; k++)
                            triangles[k] = new IndexTriangle(_obj.ReadInt32(), _obj.ReadInt32(), _obj.ReadInt32());
                        entities.Add(new Mesh(vertices, triangles));
                        break;
                    case "LinearPath":
                        entities.Add(new LinearPath(ReadPoints()));
                        break;
                    case "Point":
                        entities.Add(new Point(ReadPoints()[0]));
                        break;
                    default:
                        entities.Add(null);
                        break;
                }
            }
            return entities;
        }

        private List<Point3D> ReadPoints()
        {
            var points = new List<Point3D>();
            // Reads the vertex block that WritePoints produced through RFCEntityFactoryWriter,
            // adding the points to the new list.
            RFCEntityFactoryReader.LoadPointList(points, _obj, null);
            return points;
        }
    }
}
