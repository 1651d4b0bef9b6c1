using System.ComponentModel;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// A project's serial block-face job: what is cut and how, what has been cut, and when the stack is aligned.
    /// Lengths are in meters, velocities in meters a second.
    /// </summary>
    public interface IVsJobSettings : ISemProject, INotifyPropertyChanged
    {
        int CurrentSliceInSBFIJob { get; set; }

        /// <summary>The cuts and their depth since the user last set them to zero.</summary>
        int UserNumberOfSlicesPerformed { get; set; }

        /// <summary>The slices cut in the project, which no user resets.</summary>
        int TotalNumberOfSlicesPerformed { get; set; }

        double UserDepthOfCuts { get; set; }

        /// <summary>Where the feed stood at the last cut.</summary>
        double FeedLastCuttingPosition { get; set; }

        double SliceThickness { get; set; }

        double CuttingVelocity { get; set; }

        bool AlignAfterMSlices { get; set; }

        int MSlices { get; set; }

        bool AlignAfterNMinutes { get; set; }

        int NMinutes { get; set; }

        bool CheckDebrisAfterCut { get; set; }

        bool IsProcessingSuspended { get; set; }

        /// <summary>The area that is imaged after a cut to find debris; null until one is made.</summary>
        ISurfaceAnalysisAreaParameters SurfaceAnalysisAreaParameters { get; set; }
    }
}
