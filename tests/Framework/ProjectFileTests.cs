using System.IO;
using System.Linq;
using JointBlock_Model;
using RFC;
using Xunit;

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
    }
}
