using System.Collections.Generic;
using devDept.Geometry;
using RFC.IO;

namespace RFC
{
    /// <summary>Writes a list of points into an object of a serial hierarchical document: the count, then x, y, z of each.</summary>
    public static class RFCEntityFactoryWriter
    {
        public static void CreateXElementForVertices(IList<Point3D> vertices, SerialHierarchicalObjectElement obj)
        {
            obj.Write(vertices.Count);
            foreach (Point3D p in vertices)
            {
                obj.Write(p.X);
                obj.Write(p.Y);
                obj.Write(p.Z);
            }
        }
    }

    /// <summary>Reads what RFCEntityFactoryWriter wrote.</summary>
    public static class RFCEntityFactoryReader
    {
        public static void LoadPointList(List<Point3D> vertices, SerialHierarchicalObjectElement obj, SerialHierarchicalDocumentWithMetadata doc)
        {
            int n = obj.ReadInt32();
            for (int i = 0; i < n; i++)
                vertices.Add(new Point3D(obj.ReadDouble(), obj.ReadDouble(), obj.ReadDouble()));
        }
    }

    /// <summary>
    /// Keeps the textures of a project (images on properties and nodes, and how they are mapped) in its file.
    /// The models of this program carry no textures (no property or node holds an image), so there is nothing
    /// to write or read; the entries stay empty.
    /// </summary>
    public static class TexturesSaveLoad
    {
        public static void SaveTextures(Archiver archive, Project project) { }
        public static void LoadTextures(Archiver archive, Project project) { }
        public static void SaveNodeTexutreMappingModels(Archiver archive, Project project) { }
        public static void LoadNodeTextureMaqppingModels(Archiver archive, Project project) { }
        public static void SaveNodeAppliedTextures(Archiver archive, Project project) { }
        public static void LoadNodeAppliedTextures(Archiver archive, Project project) { }
    }

    public static class StageExtensions
    {
        /// <summary>The stage's name as shown in lists (its index in the project is not part of it).</summary>
        public static string GetFullName(this Stage stage, Units units, bool includeTime) => stage.Name;
    }
}
