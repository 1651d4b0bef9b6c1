// Replacement for the maker's microscope abstraction layer: the kinds of detector.
namespace Rendario.Applications.SAL
{
    public enum DetectorType
    {
        ETD,
        TLD,
        HDBSDZero,
        ICE,
        MixedSESSE,
    }
}
