// Stand-in for the microscope's microtome: installed on a VolumeScope, ready for block-face jobs once the
// caller says so.
using System;
using Plugin.SEM.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    public class SemSlicer : ISemSlicer
    {
        private readonly SemMicroscopeManager microscope;
        private bool ready;

        public SemSlicer(SemMicroscopeManager microscope)
        {
            this.microscope = microscope;
        }

        public bool Ready
        {
            get => ready;
            set
            {
                ready = value;
                ReadyForSBFIChanged?.Invoke(this, value);
            }
        }

        public event EventHandler<bool> ReadyForSBFIChanged;

        public bool IsSlicerReadyForSBFI(out string reason)
        {
            reason = !microscope.IsVolumeScope ? "No microtome is installed." : !microscope.IsConnected ? "Microscope offline." : !ready ? "The microtome is not ready." : null;
            return reason == null;
        }
    }
}
