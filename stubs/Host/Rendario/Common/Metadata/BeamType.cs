// Replacement for the maker's metadata library: the beams and cameras an image can come from.
namespace Rendario.Common.Metadata
{
    public enum BeamType
    {
        // Declared before Electron so that the electron beam's name stays "Electron".
        SEM = 0,
        Electron = 0,
        Ion,
        NavCam,
        External,
        Sem,
        MultiBeam,
    }
}
