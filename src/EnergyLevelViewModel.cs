/*
 * Drives one row of an energy-level table for SEM acquisition. It shows the level's formatted
 * depth and landing energy, a single alignment state worked out from its OpticalSettingsViewModel
 * and the tile layer, and a per-row "use" flag that lives on the parent collection. The ToSEM and
 * FromSEM commands pass the row's ISemMeaEnergyLevel up to the parent. The constructor subscribes
 * to the job director, the parent and the optical settings view model, and those events, along
 * with calls to OnModelChanged, turn into property-change notifications. OnDispose removes every
 * subscription and disposes the owned optical settings view model.
 */
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Shared.Formating;
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Shared;
using Maps.Common.PerseusBase;
using Maps.LoggingService;
using Maps.Plugins.DataTypes;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Logging;
using Maps.Plugins.ViewModels;
using Plugin.SEM.Infrastructure;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;
using System;
using System.ComponentModel;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    public class EnergyLevelViewModel : DisposableBinadbleBase, INotifyPropertyChanged, ILayerDependant, ICollectionItem
    {
        private readonly ISemMeaSettingsCheckable semMeaSettings;
        private readonly ITileLayer tileLayer;
        /// <summary>
        /// Position of this row in the parent's energy-level list. It keys the parent's use flags
        /// and is compared with ReferenceEnergyIndex to find the reference energy.
        /// </summary>
        private readonly int energyLevelIndex;
        private readonly EnergyLevelsViewModel parent;
        private readonly IJobDirector jobDirector;
        /// <summary>
        /// Holds the last job state seen from jobDirector, so ManualAlignmentEnabled does not have
        /// to query the director on each read.
        /// </summary>
        private bool someJobIsRunning;

        public IMapsCommand ToSEMCommand { get; }
        public IMapsCommand FromSEMCommand { get; }
        public OpticalSettingsViewModel OpticalSettingsViewModel { get; private set; }

        public EnergyLevelViewModel(ISemMeaSettingsCheckable semMeaSettings, ISemMeaEnergyLevel semMeaEnergyLevel, int energyLevelIndex, ITileLayer tileLayer,
            DataStorageSettings dataStorage, IJobDirector jobDirector, EnergyLevelsViewModel parent)
        {
            this.semMeaSettings = semMeaSettings;
            this.SemMeaEnergyLevel = semMeaEnergyLevel;
            this.energyLevelIndex = energyLevelIndex;
            this.tileLayer = tileLayer;
            this.parent = parent;
            this.jobDirector = jobDirector;

            // This row creates and owns its optical settings view model, and OnDispose disposes
            // it.
            OpticalSettingsViewModel = new OpticalSettingsViewModel(semMeaSettings, semMeaEnergyLevel, energyLevelIndex, tileLayer, dataStorage);

            ToSEMCommand = new MapsCommand(ToSemExecute, ToSemCanExecute, nameof(ToSEMCommand), false);
            FromSEMCommand = new MapsCommand(FromSemExecute, FromSemCanExecute, nameof(FromSEMCommand), false);

            // Must run after OpticalSettingsViewModel is assigned, because SetSubscription hooks
            // that object's PropertyChanged.
            SetSubscription(true);
        }

        private void SetSubscription(bool state)
        {
            if (state)
            {
                jobDirector.StateChanged += JobDirector_StateChanged;
                // Calls the handler once by hand so SomeJobIsRunning matches the director's
                // current state. The event only reports later changes.
                JobDirector_StateChanged(this, EventArgs.Empty);

                parent.PropertyChanged += Parent_PropertyChanged;
                OpticalSettingsViewModel.PropertyChanged += OpticalSettingsViewModel_PropertyChanged;
            }
            else
            {
                // Every handler added above is removed here. Without this, the longer-lived parent
                // and job director would keep this row reachable through their event lists.
                jobDirector.StateChanged -= JobDirector_StateChanged;

                parent.PropertyChanged -= Parent_PropertyChanged;
                OpticalSettingsViewModel.PropertyChanged -= OpticalSettingsViewModel_PropertyChanged;
            }
        }

        private void JobDirector_StateChanged(object sender, EventArgs e)
        {
            // A state not listed here leaves SomeJobIsRunning unchanged. ManualAlignmentEnabled is
            // still notified below.
            switch (jobDirector.State)
            {
                case JobState.Idle:
                case JobState.Finished:
                    SomeJobIsRunning = false;
                    break;

                case JobState.Initializing:
                case JobState.Started:
                case JobState.Interrupting:
                    SomeJobIsRunning = true;
                    break;
            }

            // ManualAlignmentEnabled is computed from SomeJobIsRunning, and the SomeJobIsRunning
            // setter only announces its own name, so the dependent property is raised here.
            OnPropertyChanged(nameof(ManualAlignmentEnabled));
        }


        private void OpticalSettingsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Any of the five source flags can change which derived flag wins the precedence
                // chain, so all six derived flags are re-announced together.
                case nameof(OpticalSettingsViewModel.IsAligningUnknown):
                case nameof(OpticalSettingsViewModel.IsAligningSuccessful):
                case nameof(OpticalSettingsViewModel.IsAligningWarning):
                case nameof(OpticalSettingsViewModel.IsAligningError):
                case nameof(OpticalSettingsViewModel.IsAlignedManually):
                    RefreshAligningStatus();
                    break;
            }
        }

        private void Parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Connection state feeds both commands' CanExecute and the use-checkbox
                // editability.
                case nameof(EnergyLevelsViewModel.MicroscopeIsConnected):
                    ToSEMCommand.RaiseCanExecuteChanged();
                    FromSEMCommand.RaiseCanExecuteChanged();

                    OnPropertyChanged(nameof(CanChangeUseSelection));
                    break;
                case nameof(EnergyLevelsViewModel.TileLayer):
                    OnPropertyChanged(nameof(CanChangeUseSelection));
                    break;
            }
        }

        public string Depth => Formatter.ValueToString(SemMeaEnergyLevel.Depth.RawValue, Formats.SliceDepthAndThicknessUnit, Formats.SliceDepthFormat);

        /// <summary>
        /// For example, if this row's index equals semMeaSettings.ReferenceEnergyIndex, the
        /// formatted voltage gets " (ref.)" on the end.
        /// </summary>
        public string HV => Formatter.ValueToString(SemMeaEnergyLevel.BeamHighVoltage.RawValue, Formats.LandingEnergyUnit, Formats.LandingEnergyFormat) +
                            (IsReferenceEnergy ? " (ref.)" : "");

        /// <summary>
        /// The five flags form a precedence chain: IsAligning, then Error, then Warning, then
        /// Successful, then Unknown. Each flag is forced false when any higher one is true, so at
        /// most one of them is true. If the optical model reports both Successful and Warning, only
        /// IsAligningWarning is true.
        /// </summary>
        public bool IsAligningUnknown => OpticalSettingsViewModel.IsAligningUnknown && !IsAligningSuccessful && !IsAligningWarning && !IsAligningError && !IsAligning;

        public bool IsAligningSuccessful => OpticalSettingsViewModel.IsAligningSuccessful && !IsAligningWarning && !IsAligningError && !IsAligning;

        public bool IsAligningWarning => OpticalSettingsViewModel.IsAligningWarning && !IsAligningError && !IsAligning;

        public bool IsAligningError => OpticalSettingsViewModel.IsAligningError && !IsAligning;

        /// <summary>
        /// In progress means FromSEM applies to this voltage, the layer has no acquired tiles, the
        /// layer lacks the StartsAnalysis permission, and there is no manual alignment.
        /// </summary>
        public bool IsAligning => IsFromSEMVisible && !tileLayer.HasAcquiredTiles && !tileLayer.Permissions.HasFlag(LayerPermission.StartsAnalysis) && !IsAlignedManually;

        public bool IsAlignedManually => OpticalSettingsViewModel.IsAlignedManually;

        public string Status
        {
            get
            {
                // Checks run in a fixed order. Manual alignment is tested before success, so a
                // manually aligned row that also reports success shows "Aligned manually".
                if (IsAligning)
                    return "Alignment is in progress";
                if (IsAligningError)
                    return "Alignment failed";
                if (IsAligningWarning)
                    return "Aligned with errors. Check the result";
                if (IsAlignedManually)
                    return "Aligned manually";
                if (IsAligningSuccessful)
                    return "Successfully aligned";

                return "Not aligned";
            }
        }

        public bool? Use
        {
            // The flag is stored on the parent by index, not in this row. It is nullable, so the
            // parent can return an undetermined state.
            get => parent.GetUseFlag(energyLevelIndex);
            set => parent.SetUseFlag(energyLevelIndex, value);
        }

        public bool CanChangeUseSelection
        {
            get
            {
                bool microscopeIsConnected = parent.MicroscopeIsConnected;
                // The layer is editable only if it exists, has the StartsAnalysis permission and
                // has no acquired tiles yet.
                bool layerIsEditable = parent.TileLayer != null && parent.TileLayer.Permissions.HasFlag(LayerPermission.StartsAnalysis) && !parent.TileLayer.HasAcquiredTiles;
                // The reference energy's checkbox is locked unless the settings are custom.
                bool energyIsSelectable = semMeaSettings.IsCustom || !IsReferenceEnergy;
                return microscopeIsConnected && layerIsEditable && energyIsSelectable;
            }
        }

        public int GetEnergyLevelIndex()
        {
            return energyLevelIndex;
        }

        public void OnModelChanged(string propertyName)
        {
            // Turns model property names into UI notifications. Only the name string is compared,
            // so nameof on a member gives just the member name, such as "Permissions".
            switch (propertyName)
            {
                case nameof(tileLayer.HasAcquiredTiles):
                    OnPropertyChanged(nameof(CanChangeUseSelection));
                    RefreshAligningStatus();
                    break;
                case nameof(semMeaSettings.UsedEnergyLevels):
                    OnPropertyChanged(nameof(Use));
                    break;
                case nameof(tileLayer.Permissions):
                    OnPropertyChanged(nameof(CanChangeUseSelection));
                    RefreshAligningStatus();
                    break;
                // The "(ref.)" suffix in HV and the use checkbox depend on the reference index.
                case nameof(semMeaSettings.ReferenceEnergyIndex):
                    OnPropertyChanged(nameof(HV));
                    OnPropertyChanged(nameof(CanChangeUseSelection));
                    break;
            }
        }

        public ISemMeaEnergyLevel SemMeaEnergyLevel { get; set; }

        /// <summary>
        /// Manual alignment needs a bound energy level and no job in the Initializing, Started or
        /// Interrupting states.
        /// </summary>
        public bool ManualAlignmentEnabled => SemMeaEnergyLevel != null && !SomeJobIsRunning;

        /// <summary>
        /// The highVoltage argument is not used. Callers use this as a prompt to re-check the tool
        /// voltage, and IsFromSEMVisible reads it again from the parent.
        /// </summary>
        public void RefreshFromSemAvailability(double highVoltage)
        {
            FromSEMCommand.RaiseCanExecuteChanged();
            OnPropertyChanged(nameof(IsFromSEMVisible));
            RefreshAligningStatus();
        }

        /// <summary>
        /// Announces all six alignment flags. Status is not part of this list.
        /// </summary>
        private void RefreshAligningStatus()
        {
            OnPropertyChanged(nameof(IsAligningUnknown));
            OnPropertyChanged(nameof(IsAligningSuccessful));
            OnPropertyChanged(nameof(IsAligningWarning));
            OnPropertyChanged(nameof(IsAligningError));
            OnPropertyChanged(nameof(IsAligning));
            OnPropertyChanged(nameof(IsAlignedManually));
        }

        public bool IsFromSEMVisible
        {
            get
            {
                if (this.SemMeaEnergyLevel == null || semMeaSettings == null)
                {
                    return false;
                }

                // Visible only when this level's beam voltage matches the tool, as the parent
                // judges it, and the parent is set up for custom aligning.
                return parent.IsHighVoltageSameAsOnTool(this.SemMeaEnergyLevel.BeamHighVoltage.RawValue) && parent.IsConfiguredForCustomAligning();
            }
        }

        public bool SomeJobIsRunning
        {
            get => someJobIsRunning;
            set
            {
                // Notifies only on a real change, so repeated events reporting the same state do
                // not trigger redundant UI updates.
                if (value != someJobIsRunning)
                {
                    someJobIsRunning = value;
                    OnPropertyChanged(nameof(SomeJobIsRunning));
                }
            }
        }

        private bool IsReferenceEnergy => energyLevelIndex == semMeaSettings.ReferenceEnergyIndex;

        private bool FromSemCanExecute()
        {
            // FromSEM also needs the voltage match, while ToSEM below only needs a connection.
            return IsFromSEMVisible && parent.MicroscopeIsConnected;
        }

        private bool ToSemCanExecute()
        {
            return parent.MicroscopeIsConnected;
        }

        private void ToSemExecute(object parameter)
        {
            Log.Trace(this, "[energytable] ToSEM");

            // The parent carries out the transfer. This row only passes its own energy level.
            parent.ToSemExecute(SemMeaEnergyLevel);
        }

        private void FromSemExecute(object parameter)
        {
            Log.Trace(this, "[energytable] FromSEM");

            parent.FromSemExecute(SemMeaEnergyLevel);
        }

        protected override void OnDispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribes before disposing the optical view model, so its PropertyChanged
                // cannot reach this row after teardown.
                SetSubscription(false);
                OpticalSettingsViewModel?.Dispose();
            }

            base.OnDispose(disposing);
        }

        public string GetUserFriendlyName()
        {
            // The friendly name is the formatted voltage, with the reference suffix when it
            // applies.
            return HV;
        }

        public string GetCurrentLayerName()
        {
            // Returns null when there is no tile layer.
            return tileLayer?.DisplayName;
        }
    }
}
