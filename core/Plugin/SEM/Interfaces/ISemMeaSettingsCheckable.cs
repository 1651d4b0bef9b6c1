using System;
using System.Collections.Generic;
using System.ComponentModel;
using Plugin.SEM.Model.Project;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// How an acquisition is taken at its energy levels, and how many frames each level integrates.
    /// </summary>
    public interface ISemMeaSettingsCheckable : ISemMeaSettings, ISemMeaSettingsNoExtDep, INotifyPropertyChanged
    {
        int ReferenceNumberOfFrames { get; set; }

        ISemMeaEnergyLevel ReferenceEnergyLevel { get; }

        IList<ISemMeaEnergyLevel> EnergyLevels { get; }

        /// <summary>Whether each level, by index, is used.</summary>
        IList<bool> UsedEnergyPositions { get; }

        /// <summary>Uses the level or not; raises UsedEnergyPositions and UsedEnergyLevels.</summary>
        void SetMeaEnergyUseFlag(int index, bool used);

        int NumberOfUsedEnergyLevels { get; }

        /// <summary>The landing energy of the first level, in volts; the others lie OpticalSpacing deeper each.</summary>
        double StartingEnergy { get; set; }

        Material Material { get; set; }

        /// <summary>The tile set whose levels this one takes; empty when it keeps its own.</summary>
        Guid ReferencedTileLayerGuid { get; }

        /// <summary>Whether the acquisition applies the levels' aligned optics.</summary>
        bool ApplyAlignments { get; set; }

        /// <summary>Takes the levels of that tile set, and keeps the own ones in memory.</summary>
        void SwitchMeaSettingsToUseOtherTileLayer(Guid tileLayerGuid);

        /// <summary>Keeps own levels again: those in memory, if any.</summary>
        void SwitchMeaSettingsToCustom();

        /// <summary>Forgets the own levels kept in memory.</summary>
        void ClearMemory();

        void CopyFrom(ISemMeaSettingsCheckable source);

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
