/*
 * Tests the navigation camera flow of the SEM plugin against the Started fixture: a grab into a
 * quadrant, its import into the host's layers, and placing a saved snapshot through
 * SemParametersSynchronizer. The constructor gives every test a fresh fixture and manager, so
 * events, layers and microscope state don't carry over between tests. The manager imports through
 * a synchronizer bound to the same host layer collection that the assertions read.
 */
using System;
using System.IO;
using System.Linq;
using Maps.Host;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Rendario.Common.Metadata;
using Rendario.Imaging.IO;
using Xunit;

namespace Tests
{
    public class NavCamTests
    {
        private readonly Started started = new Started();
        /// <summary>
        /// Built in the constructor over the fixture's microscope. It imports into the fixture's
        /// host layers.
        /// </summary>
        private readonly SemNavCamManager navCam;

        public NavCamTests()
        {
            started.Microscope.IsConnected = true;
            navCam = new SemNavCamManager(started.Microscope, new SemParametersSynchronizer(started.Host.Layers));
        }

        [Fact]
        public void AGrabbedNavCamImageIsImportedIntoTheProject()
        {
            // The chamber is vented first. The second test shows that a grab fails when it isn't.
            started.Microscope.Imaging.ChamberVented = true;
            // Both handlers append to one string, so the final assertion checks the order as well
            // as that each event fired once.
            var events = "";
            navCam.NavCamImportBegin += (s, e) => events += "begin ";
            navCam.NavCamImportEnd += (s, e) => events += "end";

            // Wait blocks until the grab task ends. The import then reads the image grabbed into
            // the same quadrant, 4.
            navCam.GrabNavCamImageAsync(4).Wait();
            navCam.ImportNavCamImageFromQuad(4);

            // Single fails unless the import added exactly one layer.
            var layer = (ImageLayer)started.Host.Layers.Layers.Single();
            Assert.Equal("NavCam snapshot", layer.Name);
            // Width and height are compared to nine decimal places. A field of 0.05 by 0.0375 is a
            // 4:3 field.
            Assert.Equal(0.05, layer.Fov.Width, 9);
            Assert.Equal(0.0375, layer.Fov.Height, 9);
            Assert.Equal("begin end", events);
        }

        [Fact]
        public void TheNavCamGrabsOnlyIntoAVentedChamberAndImportsOnlyItsOwnImages()
        {
            // Nothing vents the chamber here, so the fixture's default state is not fit for the
            // camera.
            Assert.False(started.Microscope.Imaging.ProperStateForNavCam());
            // The grab's failure comes back through Wait, which wraps the task's exception in an
            // AggregateException.
            Assert.Throws<AggregateException>(() => navCam.GrabNavCamImageAsync(3).Wait());
            var ended = false;
            navCam.NavCamImportEnd += (s, e) => ended = true;

            // Quadrant 1 holds no grabbed image, so the import throws. The end event is still
            // raised, and no layer is added.
            Assert.Throws<NoNavCamImageAvailableException>(() => navCam.ImportNavCamImageFromQuad(1));
            Assert.True(ended);
            Assert.Empty(started.Host.Layers.Layers);
        }

        [Fact]
        public void ASnapshotIsPlacedAtItsPositionWithItsFieldAndRotation()
        {
            // A unique temporary TIFF path keeps repeated runs from sharing a file.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".tif");
            // The image is disposed once saved, and the synchronizer then works from the file path
            // alone.
            using (var image = started.Microscope.Imaging.CopyImageFromXTUI(BeamType.Electron, 1))
            {
                AdornedImageIO.Save(path, image);
            }
            var synchronizer = new SemParametersSynchronizer(started.Host.Layers);

            // The snapshot goes in centred at (1e-3, -2e-3) with a horizontal field of 90e-6 and
            // 30 degrees of rotation. The remaining position parts are null.
            var fov = synchronizer.SendSnapshotToMaps(path, BeamType.Electron, new Position(new Length(1e-3), new Length(-2e-3), null, null, null, null), new Length(90e-6), new Angle(30), 5000);

            // The height follows the image's shape: 90e-6 × 512 / 768 = 60e-6, and the 768 × 512
            // pixel count is checked below. All values are compared with the Close tolerance.
            Assert.Equal(new[] { 1e-3, -2e-3, 90e-6, 60e-6, 30 }, new[] { fov.CenterX, fov.CenterY, fov.Width, fov.Height, fov.RotationDegrees }, new Close());
            // The new layer points at the saved file path.
            Assert.Equal(path, ((ImageLayer)started.Host.Layers.Layers.Single()).ImagePath);
            Assert.Equal(768 * 512, AdornedImageIO.Load(path).Pixels.Length);
            File.Delete(path);
        }

        /// <summary>
        /// Compares doubles within an absolute tolerance of 1e-12, so that computed field values
        /// match their expected literals.
        /// </summary>
        private class Close : System.Collections.Generic.IEqualityComparer<double>
        {
            public bool Equals(double x, double y) => Math.Abs(x - y) < 1e-12;

            /// <summary>
            /// Every value hashes the same, which leaves equality entirely to the tolerance check
            /// in Equals.
            /// </summary>
            public int GetHashCode(double value) => 0;
        }
    }
}
