// Replacement for the maker's microscope abstraction layer: what a detector collects.
namespace Rendario.Applications.SAL
{
    public enum DetectorMode
    {
        Image,
        TeamExtended,
    }
}
