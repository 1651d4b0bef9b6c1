/*
 * The job settings of a serial-sectioning run: slice counters, cut depth and feed position, slice
 * thickness and cutting speed, alignment triggers, the debris check, and the parameters of the
 * surface-analysis area. The constructor sets the defaults that are not zero or false.
 */
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;

namespace Plugin.SEM.Model.Project
{
    public class VsJobSettings : BindableBase, IVsJobSettings
    {
        public VsJobSettings()
        {
            SliceThickness = 50e-9;
            CuttingVelocity = 1e-3;
            MSlices = 10;
            NMinutes = 30;
            // Starts with a dwell time of 1e-6 and one frame, the same defaults as
            // DebrisAnalysisSettings.
            SurfaceAnalysisAreaParameters = new SurfaceAnalysisAreaParameters { DwellTime = 1e-6, FrameCount = 1 };
        }

        /// <summary>
        /// Nullable, so no value is also a valid state.
        /// </summary>
        public int? NumberOfSlicesToPerform { get => Get<int?>(); set => Set(value); }

        public int CurrentSliceInSBFIJob { get => Get<int>(); set => Set(value); }

        public int UserNumberOfSlicesPerformed { get => Get<int>(); set => Set(value); }

        public int TotalNumberOfSlicesPerformed { get => Get<int>(); set => Set(value); }

        public double UserDepthOfCuts { get => Get<double>(); set => Set(value); }

        public double FeedLastCuttingPosition { get => Get<double>(); set => Set(value); }

        public double SliceThickness { get => Get<double>(); set => Set(value); }

        public double CuttingVelocity { get => Get<double>(); set => Set(value); }

        public bool AlignAfterMSlices { get => Get<bool>(); set => Set(value); }

        /// <summary>
        /// Read with the AlignAfterMSlices flag. The default is 10.
        /// </summary>
        public int MSlices { get => Get<int>(); set => Set(value); }

        public bool AlignAfterNMinutes { get => Get<bool>(); set => Set(value); }

        /// <summary>
        /// Read with the AlignAfterNMinutes flag. The default is 30.
        /// </summary>
        public int NMinutes { get => Get<int>(); set => Set(value); }

        public bool CheckDebrisAfterCut { get => Get<bool>(); set => Set(value); }

        public bool IsProcessingSuspended { get => Get<bool>(); set => Set(value); }

        /// <summary>
        /// Can be replaced as a whole.
        /// </summary>
        public ISurfaceAnalysisAreaParameters SurfaceAnalysisAreaParameters { get => Get<ISurfaceAnalysisAreaParameters>(); set => Set(value); }
    }
}
