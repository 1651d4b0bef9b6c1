using System;
using System.Threading;
using Plugin.SEM.Infrastructure;
using Plugin.SEM.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.SEM.MEA
{
    /// <summary>
    /// One run of the serial block-face job: it cuts slice after slice until the project's number of slices is
    /// reached or it is asked to stop, and counts the slices and their depth in the project's settings.
    /// </summary>
    public class SbfiJob
    {
        private readonly IVsJobSettings settings;
        private readonly ISemSlicer slicer;
        private readonly IXtuiParametersSynchronizer xtui;

        public SbfiJob(IVsJobSettings settings, ISemSlicer slicer, IXtuiParametersSynchronizer xtui)
        {
            this.settings = settings;
            this.slicer = slicer;
            this.xtui = xtui;
        }

        /// <summary>Raised after each cut.</summary>
        public event EventHandler SliceCut;

        /// <summary>Cuts on the calling thread; a stop type other than None ends the run before the next cut.</summary>
        public void Run(Func<StopType> stopType, CancellationToken cancellation)
        {
            while (stopType() == StopType.None && !cancellation.IsCancellationRequested
                && settings.CurrentSliceInSBFIJob < settings.NumberOfSlicesToPerform.GetValueOrDefault())
            {
                settings.FeedLastCuttingPosition = slicer.Cut(settings.SliceThickness, settings.CuttingVelocity);
                settings.CurrentSliceInSBFIJob++;
                settings.UserNumberOfSlicesPerformed++;
                settings.TotalNumberOfSlicesPerformed++;
                settings.UserDepthOfCuts += settings.SliceThickness;
                xtui.Update_SampleSlicingStatus();
                SliceCut?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
