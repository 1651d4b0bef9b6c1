// Replacement for the maker's microscope abstraction layer: a beam mode with its name.
namespace Rendario.Applications.SAL
{
    public interface IBeamModeDescription
    {
        string Description { get; }

        BeamMode Mode { get; }
    }
}
