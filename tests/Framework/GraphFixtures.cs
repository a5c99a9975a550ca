using System.IO;
using RFC;
using RFC.IO;
using Xunit;

namespace Tests.Framework
{
    /// <summary>A property that loads under Mono (004's property classes don't): it overrides nothing.</summary>
    class TestProperty : PropertyData
    {
        public TestProperty(string name = "Test") : base("Property", null) { Name = name; }
    }

    /// <summary>A plain graph (the program's own graph can't load under Mono) that can also add a node straight to its node list, as 003's graph does.</summary>
    class PlainGraph : CAD3DGraph
    {
        public PlainGraph(IStagedProject project) : base(project) { }

        public void AddToNodes(CAD3DNode node) => NodesWritable.Add(node);
    }

    /// <summary>A project over a plain graph, with the stages named.</summary>
    class GraphProject : CAD3DProject
    {
        public GraphProject(params string[] stages) : base("model.proj", true, new ImmediateLongActionHandler(), "Model")
        {
            _geomGraph = new PlainGraph(this);
            foreach (string name in stages)
                addStage(new Stage(name));
        }

        public override FunctionLibrary GetFunctionLibrary() => null;
    }

    static class GraphFixtures
    {
        /// <summary>
        /// Saves a graph as a project save does (the writer's graph file and geometry database into an archive), then
        /// reads it back with the reader, as an open does.
        /// </summary>
        public static void SaveAndRead(NodeWriter writer, NodeReader reader)
        {
            string path = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid() + ".zip");
            try
            {
                Archiver.save_transaction_with_backup(path, archive =>
                {
                    string graphFile = Path.GetTempFileName();
                    writer.SaveGeometryNodes(graphFile);
                    writer.save_geometries_in_database(archive.database);
                    archive.create_file_from_file("geometry", graphFile);
                    File.Delete(graphFile);
                });
                using (var archive = Archiver.open_at(path, false))
                using (var stream = archive.deserialize("geometry"))
                {
                    reader.geometry_database = archive.database;
                    Assert.True(reader.ReadGeometryNodes(stream, out string error, false), error);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
