// Replacement for the maker's microscope abstraction layer: a device's on/off value as the device reports it.
using System;

namespace Rendario.Applications.SAL.OptionalDevices
{
    public interface IBoolParameter
    {
        bool ActualValue { get; }

        event EventHandler<EventArgs<bool>> ActualValueChanged;
    }
}
