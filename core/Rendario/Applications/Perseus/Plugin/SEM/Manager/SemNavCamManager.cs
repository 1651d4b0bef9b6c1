/*
 * Copies the nav-cam image in a display to a temporary TIFF, then hands it to the parameters
 * synchronizer for import at the current stage position. Begin and End events bracket the copy,
 * and End is raised even when it fails. Grabbing a new image runs on a worker task.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Maps.Common.Extensions;
using Plugin.SEM.Interfaces;
using Rendario.Common.Metadata;
using Rendario.Imaging.IO;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    /// <summary>
    /// Brings nav-cam images into the project, and has the nav-cam take new ones into a display.
    /// </summary>
    public class SemNavCamManager
    {
        private readonly ISemMicroscopeManager microscopeManager;
        private readonly ISemParametersSynchronizer parametersSynchronizer;

        public SemNavCamManager(ISemMicroscopeManager microscopeManager, ISemParametersSynchronizer parametersSynchronizer)
        {
            this.microscopeManager = microscopeManager;
            this.parametersSynchronizer = parametersSynchronizer;
        }

        public event EventHandler NavCamImportBegin;

        public event EventHandler NavCamImportEnd;

        public void ImportNavCamImageFromQuad(int display)
        {
            // Begin comes before any failure, and the finally makes End follow it on every path,
            // including the exception below.
            NavCamImportBegin?.Invoke(this, EventArgs.Empty);
            try
            {
                using (var image = microscopeManager.Imaging.CopyImageFromXTUI(BeamType.NavCam, display))
                {
                    // A null image inside using is allowed; the null case is turned into this
                    // exception.
                    if (image == null)
                    {
                        throw new NoNavCamImageAvailableException(display);
                    }
                    var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".tif");
                    AdornedImageIO.Save(path, image);
                    // The X extent of the full scan field becomes the field width. Rotation and
                    // high voltage are passed as null, so the import uses rotation 0.
                    var field = image.Metadata.Optics.FullScanFieldOfView.Value.X.ToBaseType();
                    parametersSynchronizer.SendSnapshotToMaps(path, BeamType.NavCam, microscopeManager.CurrentStagePosition, field, null, null);
                }
            }
            finally
            {
                NavCamImportEnd?.Invoke(this, EventArgs.Empty);
            }
        }

        public Task GrabNavCamImageAsync(int display)
        {
            return Task.Run(() => microscopeManager.Imaging.GrabNavCamImage(display));
        }
    }
}
