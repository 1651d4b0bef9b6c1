// Stand-in for the microscope's user interface (XT UI) link, available while the microscope is connected: it keeps
// the slicing status that the plug-in shows there, the column presets stored there and the user guidance it shows.
using System;
using System.Linq;
using Plugin.SEM.Interfaces;
using Rendario.Applications.Perseus.Plugin.SEM.XTUIInteroperability;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    public class XtuiParametersSynchronizer : IXtuiParametersSynchronizer
    {
        private readonly ISemProjectHelper projectHelper;
        private readonly ISemMicroscopeManager microscope;

        public XtuiParametersSynchronizer(ISemProjectHelper projectHelper, ISemMicroscopeManager microscope)
        {
            this.projectHelper = projectHelper;
            this.microscope = microscope;
            microscope.IsConnectedChanged += (sender, e) => AvailabilityChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The slices and their depth, in meters, as the XT UI shows them.</summary>
        public (int Slices, double Depth) SampleSlicingStatus { get; private set; }

        /// <summary>The column presets stored in the XT UI.</summary>
        public PresetsGroup ColumnPresets { get; } = new PresetsGroup();

        public event EventHandler AvailabilityChanged;

        public void Update_SampleSlicingStatus()
        {
            var settings = projectHelper.SemProjectSettings.VsJobSettings;
            SampleSlicingStatus = (settings.UserNumberOfSlicesPerformed, settings.UserDepthOfCuts);
        }

        public bool IsAvailable()
        {
            return microscope.IsConnected;
        }

        public PresetsGroup GetColumnPresets(string beamMode, string beamType)
        {
            return new PresetsGroup { Items = ColumnPresets.Presets.Values.Where(preset => preset.UseCaseName == beamMode && preset.BeamType == beamType).ToArray() };
        }

        public void SetColumnPreset(ColumnPreset preset)
        {
            ColumnPresets.AddOrModifyPreset(preset);
        }

        /// <summary>The user guidance that the XT UI shows, and its page.</summary>
        public (string Workflow, string Page) UserGuidance { get; private set; }

        public void ShowUserGuidance(string workflowName, string page)
        {
            UserGuidance = (workflowName, page);
        }
    }
}
