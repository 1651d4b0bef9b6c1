// Stand-in for the microscope's microtome as its device layer reports it: the feed and knife axes and the
// encoders' switch. An axis moves when the slicer cuts, and raises its events.
using System;
using Rendario.Applications.SAL.OptionalDevices;
using Rendario.Common.Quantities;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    public class Microtome : ISlicer
    {
        private readonly SemMicroscopeManager microscope;

        public Microtome(SemMicroscopeManager microscope)
        {
            this.microscope = microscope;
        }

        public bool IsAvailable => microscope.IsVolumeScope;

        public Axis Feed { get; } = new Axis();

        public Axis Knife { get; } = new Axis();

        ISlicerAxis ISlicer.Feed => Feed;

        ISlicerAxis ISlicer.Knife => Knife;

        public Encoders IsEnabled { get; } = new Encoders();

        IBoolParameter ISlicer.IsEnabled => IsEnabled;

        public class Axis : ISlicerAxis
        {
            public Length Position { get; private set; } = new Length(0);

            public SlicerAxisState State { get; private set; } = SlicerAxisState.Ready;

            public event EventHandler<EventArgs<Length>> PositionChanged;

            public event EventHandler<EventArgs<SlicerAxisState>> StateChanged;

            public void MoveTo(double meters)
            {
                SetState(SlicerAxisState.Moving);
                Position = new Length(meters);
                PositionChanged?.Invoke(this, new EventArgs<Length>(Position));
                SetState(SlicerAxisState.Ready);
            }

            public void SetState(SlicerAxisState state)
            {
                State = state;
                StateChanged?.Invoke(this, new EventArgs<SlicerAxisState>(state));
            }
        }

        public class Encoders : IBoolParameter
        {
            public bool ActualValue { get; private set; } = true;

            public event EventHandler<EventArgs<bool>> ActualValueChanged;

            public void Set(bool value)
            {
                ActualValue = value;
                ActualValueChanged?.Invoke(this, new EventArgs<bool>(value));
            }
        }
    }
}
