using System.ComponentModel;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// How an acquisition is taken at its energy levels, and how many frames each level integrates.
    /// </summary>
    public interface ISemMeaSettingsCheckable : INotifyPropertyChanged
    {
        int ReferenceNumberOfFrames { get; set; }

        int NumberOfUsedEnergyLevels { get; set; }

        /// <summary>The frames of each used energy level, separated by commas: "1, 2, 4".</summary>
        string NumberOfFramesString { get; set; }

        bool UseNumberOfFrames { get; set; }
    }
}
