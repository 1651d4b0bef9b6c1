// Replacement for the maker's microscope abstraction layer: the electron column's beam modes.
namespace Rendario.Applications.SAL
{
    public enum BeamMode
    {
        Standard,
        Acceleration,
        AdaptiveBeamTracking,
        SEM,
        Operational,
    }
}
