using System.Collections.Generic;
using Maps.Plugins.Interfaces;
using Plugin.SEM.Interfaces.Enums;
using Rendario.Applications.SAL;
using Rendario.Common.Metadata;
using Rendario.Imaging;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// The microscope's user interface with its four displays (quads), and its nav-cam.
    /// </summary>
    public interface ISemImaging
    {
        AdornedImage CopyImageFromXTUI(BeamType beamType, int display);

        bool ProperStateForNavCam();

        void GrabNavCamImage(int display);

        /// <summary>The detectors that the quad may acquire with, with the beam.</summary>
        IEnumerable<Detector> GetAvailableDetectors(BeamType beamType, JobType jobType, int quadIndex);

        /// <summary>The detector that the quad's display shows the beam with, or null.</summary>
        Detector GetDetectorSettings(BeamType beamType, int quadIndex);

        /// <summary>Whether lines of that many pixels (X) may be interlaced at that dwell, in seconds.</summary>
        bool CanApplyScanInterlacing(Pair<int> size, double dwellTime);

        /// <summary>Stops the beam's live scan; whether it was scanning.</summary>
        bool StopAcquiring(BeamType beamType);

        void StartAcquiring(BeamType beamType);
    }
}
