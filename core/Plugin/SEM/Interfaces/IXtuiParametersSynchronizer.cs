using System;
using Rendario.Applications.Perseus.Plugin.SEM.XTUIInteroperability;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// Keeps the microscope's user interface (XT UI) in step with the plug-in.
    /// </summary>
    public interface IXtuiParametersSynchronizer
    {
        /// <summary>Shows the project's slicing counters in the XT UI.</summary>
        void Update_SampleSlicingStatus();

        /// <summary>Raised when the XT UI comes or goes.</summary>
        event EventHandler AvailabilityChanged;

        bool IsAvailable();

        /// <summary>The XT UI's column presets of the beam mode and beam, by their names.</summary>
        PresetsGroup GetColumnPresets(string beamMode, string beamType);

        /// <summary>Stores the preset in the XT UI under its name.</summary>
        void SetColumnPreset(ColumnPreset preset);

        /// <summary>Opens the XT UI's user guidance at the page.</summary>
        void ShowUserGuidance(string workflowName, string page);
    }
}
