// Replacement for the maker's microscope abstraction layer: the microtome, with its feed and knife axes.
namespace Rendario.Applications.SAL.OptionalDevices
{
    public interface ISlicer
    {
        bool IsAvailable { get; }

        ISlicerAxis Feed { get; }

        ISlicerAxis Knife { get; }

        /// <summary>Whether the axes' encoders are on.</summary>
        IBoolParameter IsEnabled { get; }
    }
}
