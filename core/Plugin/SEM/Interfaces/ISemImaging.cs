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
    }
}
