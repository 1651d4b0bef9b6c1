// Replacement for the maker's microscope abstraction layer: the state of a microtome's axis.
namespace Rendario.Applications.SAL.OptionalDevices
{
    public enum SlicerAxisState
    {
        NotAvailable,
        Unknown,
        Moving,
        Ready,
    }
}
