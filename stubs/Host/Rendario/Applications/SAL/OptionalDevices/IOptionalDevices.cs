// Replacement for the maker's microscope abstraction layer: the devices that a microscope may have.
namespace Rendario.Applications.SAL.OptionalDevices
{
    public interface IOptionalDevices
    {
        ISlicer Slicer { get; }
    }
}
