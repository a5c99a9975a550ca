using System.IO;
using System.Linq;
using devDept.Eyeshot.Entities;
using JointBlock_Model;
using JointBlock_Model.Model;
using RFC;
using RFC.IO;
using SolveTor;
using Xunit;
using static Tests.Framework.MeshFixtures;

namespace Tests.Framework
{
    public class ProjectFileTests
    {
        /// <summary>Writes the element into a project document and gives the root element read back from it.</summary>
        static XObjectElement WrittenAndRead(XObjectElement element)
        {
            var stream = new MemoryStream();
            new XDocumentWithMetadata().Save(stream, element);
            stream.Position = 0;
            return new XDocumentWithMetadata().Load(stream, out _);
        }

        /// <summary>The joint water-pressure method, written by its file label, comes back as the same member.</summary>
        [Fact]
        public void AnEnumWrittenByItsFileLabelIsReadBack()
        {
            var settings = new GroundwaterSettings(new Units()) { jointWaterPressureMethod = GroundwaterSettings.JointWaterPressureMethod.WATER_SURFACES };
            var xDoc = new XDocumentWithMetadata();
            var element = WrittenAndRead(settings.toXML(new XObjectElement("GroundwaterSettings", typeof(GroundwaterSettings)), xDoc));

            var read = new GroundwaterSettings(new Units());
            read.fromXML(element, xDoc);
            Assert.Equal(GroundwaterSettings.JointWaterPressureMethod.WATER_SURFACES, read.jointWaterPressureMethod);
        }

        /// <summary>Bytes kept as an item (the measured joints' spreadsheet) are written and read back.</summary>
        [Fact]
        public void BytesWrittenAsAnItemAreReadBack()
        {
            byte[] spreadsheet = { 80, 75, 3, 4, 0, 255 };
            var element = new XObjectElement("MeasuredJointData", null);
            element.Item("savedSpreadsheetData", spreadsheet);

            Assert.Equal(spreadsheet, WrittenAndRead(element).Item<byte[]>("savedSpreadsheetData", null));
        }

        /// <summary>
        /// A volume and a joint surface, saved as the program saves a project's graph (003's node writer into the
        /// archive) and read by 003's node reader into another project, come back as the same kinds with their meshes.
        /// </summary>
        [Fact]
        public void AGraphWithAVolumeAndAJointSurfaceIsSavedAndReadBack()
        {
            var source = new GraphProject("Stage 1");
            source.GeomGraph.addPrimitive(null, Box(0, 0, 0, 2, 1, 1), "Rock", CAD3DGraph.GEOLOGY_ROLE, null, false, false);
            source.GeomGraph.addExistingNode(new JointSurfaceGeometryNode("joint", "Joint", Box(0, 0, 0.4, 2, 1, 0.6), source.GeomGraph, false));

            var target = new GraphProject("Stage 1");
            GraphFixtures.SaveAndRead(new SolveTorNodeWriter(source), new SolveTorNodeReader(target));

            var rock = Assert.IsType<PrimitiveGeomNode>(target.GeomGraph.Nodes.Single(n => n.Name == "Rock"));
            var joint = Assert.IsType<JointSurfaceGeometryNode>(target.GeomGraph.Nodes.Single(n => n.Name == "Joint"));
            Assert.Equal(CAD3DGraph.GEOLOGY_ROLE, rock.Role);
            Assert.Equal(12, ((Mesh)rock.CleanEntity).Triangles.Length);
            Assert.Equal(12, ((Mesh)joint.CleanEntity).Triangles.Length);
        }
    }
}
