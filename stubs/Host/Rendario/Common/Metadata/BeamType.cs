// Replacement for the maker's metadata library: the beams and cameras an image can come from.
namespace Rendario.Common.Metadata
{
    public enum BeamType
    {
        Electron,
        Ion,
        NavCam,
        External,
        Sem,
        MultiBeam,
    }
}
