// Stand-in for the microscope's microtome: installed on a VolumeScope, ready for block-face jobs once the
// caller says so.
using System;
using System.Collections.Generic;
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

        /// <summary>The knife's stroke, in meters.</summary>
        private const double KnifeStroke = 4e-3;

        public IEnumerable<double> GetCuttingVelocities()
        {
            return new[] { 0.1e-3, 0.3e-3, 1e-3, 3e-3 };
        }

        /// <summary>The feed rises by the thickness and the knife crosses the block and comes back.</summary>
        public double Cut(double sliceThickness, double cuttingVelocity)
        {
            var microtome = microscope.OptionalDevices.Slicer;
            microtome.Feed.MoveTo(microtome.Feed.Position.Value + sliceThickness);
            microtome.Knife.MoveTo(KnifeStroke);
            microtome.Knife.MoveTo(0);
            return microtome.Feed.Position.Value;
        }

        public bool IsSlicerReadyForSBFI(out string reason)
        {
            reason = !microscope.IsVolumeScope ? "No microtome is installed." : !microscope.IsConnected ? "Microscope offline." : !ready ? "The microtome is not ready." : null;
            return reason == null;
        }
    }
}
