/*
 * Checks two behaviours: dividing a closed box mesh by a cutting surface splits it only when the
 * surface crosses the whole box, and a backup-guarded archive save leaves the earlier contents
 * when it fails. The divide test builds its cutter with Square and measures pieces with the shared
 * Volume. The save test writes to a fresh temporary zip and removes it and any backup afterwards.
 */
using System;
using System.IO;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC.IO;
using Xunit;
using static Tests.Framework.MeshFixtures;

namespace Tests.Framework
{
    public class DivideAndArchiveTests
    {
        /// <summary>
        /// A two-triangle square in the plane x = const, spanning y0..y1 and z0..z1, used as the
        /// cutting surface.
        /// </summary>
        static Mesh Square(double x, double y0, double y1, double z0, double z1) =>
            new Mesh(new[] { new Point3D(x, y0, z0), new Point3D(x, y1, z0), new Point3D(x, y1, z1), new Point3D(x, y0, z1) },
                new[] { new IndexTriangle(0, 1, 2), new IndexTriangle(0, 2, 3) });

        [Fact]
        public void APlaneThroughTheBoxDividesItInTwoAndOneEndingInsideLeavesItWhole()
        {
            var box = Box(0, 0, 0, 2, 1, 1);
            // The square at x = 1 reaches from -1 to 2 in y and z, past the box's 0..1 range, so
            // it cuts the 2×1×1 box into two pieces of volume 1.
            var halves = CM2Util.Boolean.Divide(box, new[] { Square(1, -1, 2, -1, 2) });
            Assert.Equal(2, halves.Count);
            Assert.All(halves, h => Assert.Equal(1.0, Volume(h), 6));

            // This square stops at z = 0.5, inside the box, so the box comes back as one piece of
            // volume 2.
            var whole = CM2Util.Boolean.Divide(box, new[] { Square(1, -1, 2, -1, 0.5) });
            Assert.Single(whole);
            Assert.Equal(2.0, Volume(whole[0]), 6);
        }

        [Fact]
        public void ASaveThatFailsLeavesTheFileAsItWasAndOneThatWorksLeavesNoBackup()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip");
            try
            {
                Archiver.save_transaction_with_backup(path, a => a.serialize("project", s => s.WriteByte(1)));
                Assert.Throws<ArchiverWriteException>(() => Archiver.save_transaction_with_backup(path, a =>
                {
                    a.serialize("project", s => s.WriteByte(2));
                    throw new IOException("disk full");
                }));
                // Reading 1, not 2, shows the failed save left the first save's data in place.
                using (var a = Archiver.open_at(path, false))
                using (var s = a.deserialize("project"))
                    Assert.Equal(1, s.ReadByte());
                Assert.False(File.Exists(path + ".bak"));
            }
            finally
            {
                // File.Delete does not throw for a missing file, so this cleanup works however far
                // the test got.
                File.Delete(path);
                File.Delete(path + ".bak");
            }
        }
    }
}
