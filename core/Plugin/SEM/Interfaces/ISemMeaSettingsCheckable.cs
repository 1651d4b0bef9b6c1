using System.Collections.Generic;
using System.ComponentModel;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// How an acquisition is taken at its energy levels, and how many frames each level integrates.
    /// </summary>
    public interface ISemMeaSettingsCheckable : INotifyPropertyChanged
    {
        int ReferenceNumberOfFrames { get; set; }

        int NumberOfEnergyLevels { get; set; }

        /// <summary>The index of the level whose settings the others follow; -1 for none.</summary>
        int ReferenceEnergyIndex { get; set; }

        ISemMeaEnergyLevel ReferenceEnergyLevel { get; }

        IList<ISemMeaEnergyLevel> EnergyLevels { get; }

        IEnumerable<ISemMeaEnergyLevel> UsedEnergyLevels { get; }

        int NumberOfUsedEnergyLevels { get; }

        /// <summary>Whether the tile set keeps levels of its own rather than another tile set's.</summary>
        bool IsCustom { get; }

        bool SomeOpticalSettingHasValues();

        /// <summary>Gives every level the current, in amperes.</summary>
        void PropagateBeamCurrentToEnergyStack(double beamCurrent);

        /// <summary>The frames of each used energy level, separated by commas: "1, 2, 4".</summary>
        string NumberOfFramesString { get; set; }

        bool UseNumberOfFrames { get; set; }

        /// <summary>The depth between the levels' optical slices, in meters.</summary>
        double OpticalSpacing { get; set; }
    }
}
