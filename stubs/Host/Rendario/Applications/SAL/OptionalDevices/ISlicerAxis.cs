// Replacement for the maker's microscope abstraction layer: one axis of the microtome: the feed or the knife.
using System;
using Rendario.Common.Quantities;

namespace Rendario.Applications.SAL.OptionalDevices
{
    public interface ISlicerAxis
    {
        Length Position { get; }

        SlicerAxisState State { get; }

        event EventHandler<EventArgs<Length>> PositionChanged;

        event EventHandler<EventArgs<SlicerAxisState>> StateChanged;
    }
}
