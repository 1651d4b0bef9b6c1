/*
 * Backs an editable table of the energy levels in the selected layer's multi-energy acquisition
 * settings. It mirrors the model levels as child view-models and keeps a selection that survives
 * reloads by matching high voltage. It also exposes commands that edit the stack or drive the
 * microscope. Model change notifications, job engine state, connection, high-voltage and XTUI
 * availability changes all end in dispatcher-queued rebuilds of the children or refreshes of
 * command states. Microscope send and read operations run on a worker task between stopping and
 * restarting imaging. They report through a progress dialog whose content is shared in a field,
 * and close it in a continuation on the caller's synchronization context.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

using Rendario.Common.Metadata;
using Rendario.Common.Quantities;
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Rendario.Applications.Perseus.Plugin.SEM.MEA;
using Plugin.SEM.Model.Project;
using Maps.Common.PerseusBase;
using Maps.LoggingService;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.Services.Layers.DataCache;
using Plugin.SEM.Infrastructure;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.DataStructures;
using Plugin.SEM.Interfaces.EventArgs;
using Plugin.SEM.Interfaces.Enums;

using Maps.Plugins.Interfaces.Services.DialogFactoryService;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog.Contents;
using Maps.Plugins.ViewModels;
using Maps.Plugins.DataTypes;
using System.Threading.Tasks;
using Maps.Common.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog;
using Plugin.SEM.Datastructures.Enums;
using Rendario.Applications.Perseus.Plugin.SEM.XTUIInteroperability;
using Rendario.Applications.SAL;
using System.Collections.Generic;
using System.IO;
using Plugin.SEM.Manager;
using Perseus.Base.Types;
using System.Diagnostics;

using Maps.Common.Extensions;
using Autofunctions.Enums;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    /// <summary>
    /// The view-model of the energy levels.
    /// </summary>
    public class EnergyLevelsViewModel : SelectionBase
    {
        /// <summary>
        /// Reads and writes beam, imaging, energy and optical settings on the microscope; used by
        /// the send and read paths and by CheckConditions.
        /// </summary>
        private readonly IAcquisitionManager acquisitionManager;
        /// <summary>
        /// Supplies the microscope manager, job factory and queue, active-job state and data
        /// storage settings; the constructor tolerates null, but many members dereference it
        /// without a check.
        /// </summary>
        private readonly JobTools jobtools;
        /// <summary>
        /// Its active template is the source for resetting the stack and for setting the reference
        /// energy again after a use flag changes.
        /// </summary>
        private readonly ITileSetTemplatesService templateService;
        private readonly IDialogService dialogService;

        private readonly ISemJobEngineAdapter semJobEngine;
        private readonly IXtuiParametersSynchronizer xtuiParameterSynchronizer;
        private readonly IJobDirector jobDirector;

        private EnergyLevelViewModel selectedEnergyLevel;
        /// <summary>
        /// Model level of the last non-null selection; a null selection keeps it, so a reload can
        /// reselect the level with the same high voltage, and only a change of the level count
        /// clears it.
        /// </summary>
        private ISemMeaEnergyLevel lastSelectedEnergy;

        /// <summary>
        /// Content of the progress dialog most recently opened by a microscope operation; each new
        /// dialog replaces it, and Job_ProgressChanged writes job progress into it.
        /// </summary>
        private IProgressContentViewModel dialogContent;

        /// <summary>
        /// The command that sets the current energy of the microscope as the reference energy of this measurement.
        /// </summary>
        public IMapsCommand SetCurrentReferenceEnergyCommand { get; }

        /// <summary>
        /// The command that will cause the microscope to go to a specific quad and perform an autofocus and autostig,
        /// and then record the aligning function results with respect to the reference energy.
        /// </summary>
        public IMapsCommand AlignEnergyCommand { get; }

        /// <summary>
        /// Copies the selected level's optics to every other level; enabled under the same rule as
        /// stack editing.
        /// </summary>
        public IMapsCommand CopyOpticalSettingsToOthersCommand { get; }
        /// <summary>
        /// Opens the layer's aligning-images folder; enabled only while that folder exists.
        /// </summary>
        public IMapsCommand ViewAligningImagesCommand { get; }
        /// <summary>
        /// Restores starting energy, spacing, level count and reference index from the active
        /// template.
        /// </summary>
        public IMapsCommand ResetEnergyStackCommand { get; }

        /// <summary>
        /// Creates a new instance of <see cref="EnergyLevelsViewModel"/>.
        /// </summary>
        /// <param name="selectionService"></param>
        /// <param name="layersManagerService"></param>
        /// <param name="layerDataCache"></param>
        public EnergyLevelsViewModel(
                    ISelectionService selectionService,
                    ILayersManagerService layersManagerService,
                    ILayerDataCache<SemAcquisitionParameters> layerDataCache
                    , IAcquisitionManager acquisitionManager,
                    JobTools jobtools,
                    IDialogService dialogService,
                    IDispatcherService dispatcher,
                    ISemJobEngineAdapter semJobEngine,
                    IXtuiParametersSynchronizer xtuiParameterSynchronizer,
                    ITileSetTemplatesService templateService,
                    IJobDirector jobDirector) :
            base(selectionService, layersManagerService, layerDataCache, jobtools?.MicroscopeManager, dispatcher)
        {
            this.acquisitionManager = acquisitionManager;
            this.jobtools = jobtools;
            this.dialogService = dialogService;
            this.semJobEngine = semJobEngine;
            this.xtuiParameterSynchronizer = xtuiParameterSynchronizer;
            this.templateService = templateService;
            this.jobDirector = jobDirector;

            // Created before the event hookups below, because their handlers iterate this
            // collection.
            EnergyLevelViewModels = new ObservableCollection<EnergyLevelViewModel>();
            // Each command takes a CanExecute predicate; this class raises CanExecuteChanged
            // through RefreshCommandsExecutability and, for the align command, the selection
            // setter.
            SetCurrentReferenceEnergyCommand = new MapsCommand(SetCurrentReferenceEnergyExecute, SetCurrentReferenceEnergyCanExecute, "SetCurrentReferenceEnergyCommand", false);
            AlignEnergyCommand = new MapsCommand(AlignEnergyExecute, AlignEnergyCanExecute, "AlignEnergyCommand", false);
            CopyOpticalSettingsToOthersCommand = new MapsCommand(CopyOpticalSettingsToOthersExecute, CopyOpticalSettingsToOthersCanExecute, "CopyOpticalSettingsToOthersCommand", false);
            ViewAligningImagesCommand = new MapsCommand(ViewAligningImages_Execute, ViewAligningImages_CanExecute, "ViewAligningImagesCommand", false);
            ResetEnergyStackCommand = new MapsCommand(ResetEnergyStack_Execute, ResetEnergyStack_CanExecute, "ResetEnergyStackCommand", false);

            // Each subscription below is skipped when its source is null, so the view-model can be
            // built without every service.
            if (this.xtuiParameterSynchronizer != null)
            {
                this.xtuiParameterSynchronizer.AvailabilityChanged += XTUI_ParameterSynchronizer_AvailabilityChanged;
            }

            if (semJobEngine != null)
            {
                (semJobEngine as IJobEngine).StateChanged += EnergyLevelsViewModel_StateChanged;
            }

            if (jobtools != null && jobtools.MicroscopeManager != null)
            {
                jobtools.MicroscopeManager.HighVoltageChanges += MicroscopeManager_HighVoltageChanges;
            }

            // Registers with the base class for events from the object exposed as MeaSettings,
            // whose property names OnModelChanged handles.
            base.RegisterForEventsFrom<ISemMeaSettingsCheckable>("MeaSettings");
            // This global flag is part of AlignEnergyCanExecute, so its changes must refresh
            // command states.
            PublicStates.S.AligningOfSingleEnergyIsRunning.ValueChanged += AligningOfSingleEnergyIsRunning_ValueChanged;
        }

        private void AligningOfSingleEnergyIsRunning_ValueChanged()
        {
            this.RefreshCommandsExecutability();
        }

        private void MicroscopeManager_HighVoltageChanges(object sender, BeamPropertyChangedEventArgs<Voltage> e)
        {
            // Changes to the children are queued to the dispatcher, as everywhere else in this
            // class; each child gets the new voltage value to update its availability.
            dispatcherService.BeginInvoke(() =>
            {
                foreach (EnergyLevelViewModel item in EnergyLevelViewModels)
                {
                    item.RefreshFromSemAvailability(e.Data.Value);
                }
            });
        }

        private void XTUI_ParameterSynchronizer_AvailabilityChanged(object sender, EventArgs e)
        {
            this.RefreshCommandsExecutability();
        }
        private void EnergyLevelsViewModel_StateChanged(object sender, EventArgs e)
        {
            this.RefreshCommandsExecutability();
        }
        /// <summary>
        /// Null whenever no acquisition parameters are selected, so callers check it before
        /// touching levels.
        /// </summary>
        private ISemMeaSettingsCheckable SemMeaSettings
        {
            get
            {
                return SemAcquisitionParameters?.MeaSettings;
            }
        }
        /// <summary>
        /// Full rebuild: disposes and clears the children, reloads them when MEA settings exist,
        /// and notifies the collection and the three visibility properties. With no parameters the
        /// list stays empty and only command states are refreshed.
        /// </summary>
        private void ReadFromModel()
        {
            this.dispatcherService.BeginInvoke(() =>
            {
                ClearEnergyLevelViewModels();
                EnergyLevelViewModels.Clear();
                if (SemAcquisitionParameters != null)
                {
                    // ReloadEnergyLevels queues its own dispatcher action, so the children are
                    // added in a separate callback, not inside this one.
                    if (SemMeaSettings != null)
                        ReloadEnergyLevels();
                    OnPropertyChanged("EnergyLevelViewModels");
                    OnPropertyChanged("UseColumnIsVisible");
                    OnPropertyChanged("DepthColumnIsVisible");
                    OnPropertyChanged("IsVisible");
                }
                RefreshCommandsExecutability();
            });
        }
        /// <summary>
        /// Builds one child per model level, passing its position as the index, then restores the
        /// selection. For example, a previous 10 kV selection is found again after a spacing change
        /// if the new stack still holds a 10 kV level; if none matches, nothing is selected.
        /// </summary>
        private void ReloadEnergyLevels()
        {
            dispatcherService.BeginInvoke(() =>
            {
                ClearEnergyLevelViewModels();
                 if (SemMeaSettings != null)
                {
                    int i = 0;
                    foreach (ISemMeaEnergyLevel item in SemMeaSettings.EnergyLevels)
                    {
                        EnergyLevelViewModels.Add(new EnergyLevelViewModel(
                            SemMeaSettings,
                            item, i, TileLayer,
                            jobtools?.DataStorageSettings,
                            this.jobDirector,
                            this));
                        ++i;
                    }
                    // A single-level stack selects its only level and returns, skipping the
                    // voltage match.
                    if (SemAcquisitionParameters.MeaSettings.NumberOfEnergyLevels == 1)
                    {
                        SelectedEnergyLevel = EnergyLevelViewModels.FirstOrDefault(); return;
                    }
                    if (lastSelectedEnergy != null)
                    {
                        SelectedEnergyLevel = EnergyLevelViewModels.FirstOrDefault(e => e.SemMeaEnergyLevel.BeamHighVoltage == lastSelectedEnergy.BeamHighVoltage);
                    }
                    else
                        SelectedEnergyLevel = null;
                }
            });
        }
        /// <summary>
        /// Changes the bound collection, so it runs only inside dispatched actions, as both callers
        /// do; each child is disposed before the list is cleared.
        /// </summary>
        private void ClearEnergyLevelViewModels()
        {
            foreach (EnergyLevelViewModel item in EnergyLevelViewModels)
            {
                item.Dispose();
            }
            EnergyLevelViewModels.Clear();
        }
        /// <summary>
        /// Picks the update per model property: settings that reshape the stack rebuild everything,
        /// a changed level list only reloads the children, and acquired tiles only affect command
        /// states.
        /// </summary>
        protected override void OnModelChanged(string propertyName)
        {
            base.OnModelChanged(propertyName);
            switch (propertyName)
            {
                case "SemAcquisitionParameters":
                case "CurrentJobType":
                case "OpticalSpacing":
                case "StartingEnergy":
                case "ReferencedTileLayerGuid":
                    ReadFromModel(); break;
                case "NumberOfEnergyLevels":
                    // Clearing the last selection first means a rebuild after a level-count change
                    // selects nothing unless the new stack has exactly one level.
                    lastSelectedEnergy = null;
                    ReadFromModel(); break;
                case "EnergyLevels":
                    ReloadEnergyLevels(); break;
                case "HasAcquiredTiles":
                    RefreshCommandsExecutability();
                    break;
                default:
                    break;
            }

            // Every property name, handled or not, is also forwarded to the children that exist
            // when this queued action runs.
            dispatcherService.BeginInvoke(() =>
            {
                foreach (EnergyLevelViewModel item in EnergyLevelViewModels)
                {
                    item.OnModelChanged(propertyName);
                }
            });
        }
        private void RefreshCommandsExecutability()
        {
            // Queued to the dispatcher, which lets worker threads such as the one in
            // FromSemExecute call this method.
            dispatcherService.BeginInvoke(() =>
            {
                this.SetCurrentReferenceEnergyCommand.RaiseCanExecuteChanged();
                this.AlignEnergyCommand.RaiseCanExecuteChanged();
                this.CopyOpticalSettingsToOthersCommand.RaiseCanExecuteChanged();
                this.ViewAligningImagesCommand.RaiseCanExecuteChanged();
                this.ResetEnergyStackCommand.RaiseCanExecuteChanged();
            });
        }

        #region Properties
        /// <summary>
        /// The view-models of energy settings in MEA.
        /// </summary>
        public ObservableCollection<EnergyLevelViewModel> EnergyLevelViewModels { get; private set; }
        /// <summary>
        /// Gets or sets the currently selected energy level.
        /// </summary>
        public EnergyLevelViewModel SelectedEnergyLevel
        {
            get
            {
                return this.selectedEnergyLevel;
            }
            set
            {
                // Only AlignEnergyCommand depends on the selection, so only it is refreshed;
                // assigning null leaves lastSelectedEnergy as it was.
                if (this.selectedEnergyLevel != value)
                {
                    this.selectedEnergyLevel = value;
                    if (SelectedEnergyLevel != null)
                        lastSelectedEnergy = SelectedEnergyLevel.SemMeaEnergyLevel;
                    OnPropertyChanged("SelectedEnergyLevel");
                    this.AlignEnergyCommand.RaiseCanExecuteChanged();
                }
            }
        }
        /// <summary>
        /// Built from a fresh default AbsoluteOpticalSettings on every read.
        /// </summary>
        public string EnergyToolTipText => new AbsoluteOpticalSettings().MakeInfo();
        #endregion

        /// <summary>
        /// Connection state feeds the command predicates and the two derived properties, so all of
        /// them are refreshed and notified.
        /// </summary>
        protected override void OnMicroscopeIsConnected(bool isConnected)
        {
            base.OnMicroscopeIsConnected(isConnected);
            RefreshCommandsExecutability();
            OnPropertyChanged(nameof(IsEnergyStackModificationEnabled));
            OnPropertyChanged(nameof(CanRunAJob));
            OnPropertyChanged(nameof(IsEnergyStackModificationEnabled));
        }

        #region Commands

        private bool AlignEnergyCanExecute()
        {
            // Needs a connected microscope, an editable stack, no single-energy aligning already
            // running, and a selected level marked as used; no selection yields false through the
            // null-conditional.
            return this.MicroscopeIsConnected && (this.IsEnergyStackModificationEnabled) && !PublicStates.S.AligningOfSingleEnergyIsRunning.V && this.SelectedEnergyLevel?.Use == true;
        }
        /// <summary>
        /// Relies on CanExecute for a non-null selection. The tileset is prepared with true as the
        /// third argument, where the illustration-image path passes false for the current position;
        /// the enqueued job is not awaited.
        /// </summary>
        private void AlignEnergyExecute(object parameter)
        {
            Log.Trace(this, "[Button] Align single energy");
            AlignEnergyJobParameters jobParams = new AlignEnergyJobParameters(TileLayer.Guid)
            {
                Tileset = Translator.PrepareInternalTilesetObjectForAligningEnergies(TileLayer, SemAcquisitionParameters, true),
                //Tileset.MEASettings.EnergyLevels are used when loading aligning results to construct TAI file.
                Autofunctions = SemAcquisitionParameters.AutofunctionsDefinitions.ToSafeList(),
                EnergyIndex = this.SelectedEnergyLevel.GetEnergyLevelIndex()
            };
            this.jobtools.EnqueueAndStartSingleJob(jobParams);
        }
        private bool SetCurrentReferenceEnergyCanExecute()
        {
            return this.MicroscopeIsConnected && this.IsEnergyStackModificationEnabled;
        }
        /// <summary>
        /// Makes the selected level the reference and turns its use flag on, so a reference set
        /// here is also a used level.
        /// </summary>
        private void SetCurrentReferenceEnergyExecute(object parameter)
        {
            if (this.SelectedEnergyLevel != null && SemMeaSettings != null)
            {
                SemMeaSettings.ReferenceEnergyIndex = this.SelectedEnergyLevel.GetEnergyLevelIndex();
                SemMeaSettings.SetMeaEnergyUseFlag(SemMeaSettings.ReferenceEnergyIndex, true);
            }
        }

        /// <summary>
        /// Public entry point; always takes the non-blocking path with its progress dialog.
        /// </summary>
        public void SetCurrentEnergyToSem()
        {
            SetCurrentEnergyToSemNonBlocking();
        }
        /// <summary>
        /// Sends only basic energy settings for the selected level, passing null optics, whereas
        /// ToSemExecute also sends the optics; returns silently when disconnected, with no
        /// selection, or with no MEA settings.
        /// </summary>
        private void SetEnergyOnlyToMicroscopeExecuteBlocking()
        {
            if (!MicroscopeIsConnected || SelectedEnergyLevel == null || SemMeaSettings == null)
                return;

            acquisitionManager.SetBasicEnergySettings(SemAcquisitionParameters.BeamType, SelectedEnergyLevel.SemMeaEnergyLevel, null);
        }
        /// <summary>
        /// Must be called on a thread with a synchronization context, because
        /// TaskScheduler.FromCurrentSynchronizationContext throws without one; does nothing while
        /// any job is active.
        /// </summary>
        private void SetCurrentEnergyToSemNonBlocking()
        {
            if (!MicroscopeIsConnected || jobtools.IsSomeJobActive) return;
            IProgressDialogViewModel<IProgressContentViewModel> settingEnergyDialog =
                MapsServices.GetService<IDialogFactoryService>().CreateProgressDialog("Setting Energy To Microscope", "Setting Energy To Microscope");
            settingEnergyDialog.IsCancelVisible = false;
            settingEnergyDialog.ShowDialog();
            dialogContent = settingEnergyDialog.Content;
            settingEnergyDialog.Content.UpdateProgress(10);
            // Progress reads 10 before the worker starts, 45 after imaging stops, 90 after the
            // energy is set and 100 in the continuation.
            Task.Run(() =>
            {
                // stop-start acquisition because:
                // - imaging settings are going to be modified
                // - and XTUI recalculates the drawing area -> if you want to acquire, 
                //   you must stop and apply settings and start again afterwards
                bool wasImagingRunning = jobtools.MicroscopeManager.Imaging.StopAcquiring(SemAcquisitionParameters.BeamType);
                settingEnergyDialog.Content.UpdateProgress(45);
                SetEnergyOnlyToMicroscopeExecuteBlocking();
                settingEnergyDialog.Content.UpdateProgress(90);
                if (wasImagingRunning)
                    jobtools.MicroscopeManager.Imaging.StartAcquiring(SemAcquisitionParameters.BeamType);
            }).ContinueWith(t =>
            {
                // Runs after success or an exception alike; an exception ends the worker before
                // the imaging restart, but the dialog is still closed here.
                if (t.IsFaulted)
                {
                    Log.Error(this, "Error Setting Energy To Microscope", t.Exception);
                    dialogService.ShowMessage(
                        "Error",
                        "Unable to set Energy To Microscope.",
                        ButtonPreset.OK,
                        DialogIcon.Error);
                }
                settingEnergyDialog.Content.UpdateProgress(100);
                settingEnergyDialog.Close();
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
        /// <summary>
        /// Sends one level fully: beam settings, the level's image acquisition settings, basic
        /// energy settings, and optics at the reference quad, then runs an illustration-image job
        /// with position correction and no saved image. Unlike the energy-only path, it does not
        /// check for an active job.
        /// </summary>
        public void ToSemExecute(ISemMeaEnergyLevel semMeaEnergyLevel)
        {
            if (!MicroscopeIsConnected) return;

            IProgressDialogViewModel<IProgressContentViewModel> applyColumnSettingsDialog =
                MapsServices.GetService<IDialogFactoryService>().CreateProgressDialog("Applying Column Settings", "Applying Column Settings");
            applyColumnSettingsDialog.IsCancelVisible = false;
            this.dialogContent = applyColumnSettingsDialog.Content;
            applyColumnSettingsDialog.ShowDialog();
            applyColumnSettingsDialog.Content.UpdateProgress(10);

            Task.Run(() =>
            {
                bool wasImagingRunning = jobtools.MicroscopeManager.Imaging.StopAcquiring(
                    SemAcquisitionParameters.BeamType);

                // Optics become absolute settings using the layer's scan rotation in degrees; the
                // same object goes to both the basic-settings and optical-settings calls.
                AbsoluteOpticalSettings opticalSettings = semMeaEnergyLevel.SemMeaEnergyLevelOptics
                    .CreateOpticalSettingsFromISemMeaEnergyLevelSettingParameters(
                    TileLayer.ScanRotation.ToBaseType().Degrees, true);

                // The stopwatch is never reset, so each logged time is cumulative since the first
                // setting call, not that step's own duration.
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                acquisitionManager.SetSemBeamSettings(SemAcquisitionParameters);
                Log.Info(this, $"Scan settings: {stopwatch.Elapsed}");
                applyColumnSettingsDialog.Content.UpdateProgress(25);
                acquisitionManager.SetSemImageAcquisitionSettings(SemAcquisitionParameters, TileLayer, semMeaEnergyLevel);
                Log.Info(this, $"Scan settings: {stopwatch.Elapsed}");
                applyColumnSettingsDialog.Content.UpdateProgress(35);
                acquisitionManager.SetBasicEnergySettings(SemAcquisitionParameters.BeamType, semMeaEnergyLevel, opticalSettings);
                Log.Info(this, $"Basic settings: {stopwatch.Elapsed}");
                applyColumnSettingsDialog.Content.UpdateProgress(55);

                acquisitionManager.SetSemEnergyLevelOpticalSettings(opticalSettings, SemAcquisitionParameters.BeamType,
                    SemAcquisitionParameters.VsAcquisitionParameters.ReferenceQuad.QuadIndex);
                Log.Info(this, $"Optical settings: {stopwatch.Elapsed}");
                applyColumnSettingsDialog.Content.UpdateProgress(70);
                // The parameters turn SendEnergySettings off, since the energy was applied above;
                // Process runs synchronously on this worker thread.
                ReadIllustrationImageJobParameters jobParameters = Create_JobParameters_ReadIllustrationImage(doPositionCorrection: true, saveImage: false);
                jobtools.JobsFactory.CreateJobFromParameters(jobParameters, jobtools).Process();
                applyColumnSettingsDialog.Content.UpdateProgress(95);
                if (wasImagingRunning)
                {
                    jobtools.MicroscopeManager.Imaging.StartAcquiring(SemAcquisitionParameters.BeamType);
                }
            }).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    Log.Error(this, "Error sending settings to SEM", t.Exception);
                    dialogService.ShowMessage(
                        "Error",
                        "Unable to set microscope parameters.",
                        ButtonPreset.OK,
                        DialogIcon.Error);
                }
                applyColumnSettingsDialog.Content.UpdateProgress(100);
                applyColumnSettingsDialog.Close();
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
        /// <summary>
        /// Null gives an empty string; below 1000 the raw value is printed as is, e.g. 500 gives
        /// "500 V", otherwise it is scaled by 1e-3 to three decimals, e.g. 5000 gives "5.000 kV".
        /// </summary>
        private string FormatHighVoltage(Rendario.Types.Volt HV)
        {
            if (HV == null)
                return "";
            double val = HV.RawValue;
            if (val < 1000)
                return $"{val} V";
            else
                return $"{val*1e-3:0.000} kV";
        }
        /// <summary>
        /// Compares the selected level and the expected acquisition parameters against what the
        /// microscope reports. A voltage mismatch is an error, while a beam-mode or detector-type
        /// mismatch is a warning; both lists are always created, even when empty.
        /// </summary>
        private bool CheckConditions(ISemMeaEnergyLevel semMeaEnergyLevel, BeamType beamType, ISemMeaEnergyLevel newEnergyLevelSettings, out IList<string> warnings, out IList<string> errors)
        {
            errors = new List<string>();
            warnings = new List<string>();

            ISemAcquisitionParameters actual = acquisitionManager.GetSemImageAcquisitionSettings(beamType, TileLayer);
            // The message calls the level read from the microscope the current setting and the
            // argument level the selected one.
            if (!Utils.AreVoltagesTheSame(semMeaEnergyLevel.BeamHighVoltage.RawValue, newEnergyLevelSettings.BeamHighVoltage.RawValue))
            {
                string errorMessage = $"Current microscope settings corresponds to energy level {FormatHighVoltage(newEnergyLevelSettings.BeamHighVoltage)}, but you have selected energy level {FormatHighVoltage(semMeaEnergyLevel.BeamHighVoltage)}.";
                errorMessage += $"\nNote: You can set proper microscope settings by double clicking the energy levels table.";
                errors.Add(errorMessage);
            }
            // Beam mode is compared only when the expected parameters define one or ask to use it.
            if (SemAcquisitionParameters.VsAcquisitionParameters.BeamMode != null
                || SemAcquisitionParameters.VsAcquisitionParameters.UseBeamMode)
            {
                if (actual.VsAcquisitionParameters.BeamMode != SemAcquisitionParameters.VsAcquisitionParameters.BeamMode)
                {
                    warnings.Add("Optical Use Case (beam mode) differs from the expected one.");
                }
            }
            Rendario.Applications.SAL.Detector actualDetector = actual.VsAcquisitionParameters.ReferenceQuad.Detector;
            Rendario.Applications.SAL.Detector expectedDetector = SemAcquisitionParameters.VsAcquisitionParameters.ReferenceQuad.Detector;
            // When either detector is missing, the check is skipped rather than warned about.
            if (actualDetector != null && expectedDetector != null && actualDetector.DetType != expectedDetector.DetType)
            {
                warnings.Add("Current detector differs from the expected one.");
            }
            // True only with no errors and no warnings, so a single warning already sends the
            // caller to its confirmation path.
            return errors.Count == 0 && warnings.Count == 0;
        }

        /// <summary>
        /// Reads the microscope's settings at the reference quad into the given level after
        /// checking them against it. It then records and saves an illustration image, whose level
        /// index comes from SelectedEnergyLevel, not from the argument.
        /// </summary>
        public void FromSemExecute(ISemMeaEnergyLevel SemMeaEnergyLevel)
        {
            if (!MicroscopeIsConnected) return;
            IProgressDialogViewModel<IProgressContentViewModel> readColumnSettingsDialog =
                MapsServices.GetService<IDialogFactoryService>().CreateProgressDialog("Reading Column Settings", "Reading Column Settings");
            readColumnSettingsDialog.IsCancelVisible = false;
            this.dialogContent = readColumnSettingsDialog.Content;
            readColumnSettingsDialog.ShowDialog();
            Task.Run(() =>
            {
                // stop-start acquisition because:
                // - imaging settings are going to be modified
                // - and XTUI recalculates the drawing area -> if you want to acquire, 
                //   you must stop and apply settings and start again afterwards
                bool wasImagingRunning = jobtools.MicroscopeManager.Imaging.StopAcquiring(SemAcquisitionParameters.BeamType);

                // The reading position is the center of tile 0,0 with the layer's scan rotation.
                AcquisitionPosition acqPos = new AcquisitionPosition(SemAcquisitionParameters.Tile00Center.X, SemAcquisitionParameters.Tile00Center.Y, TileLayer.ScanRotation.ToBaseType().Degrees);
                
                ISemMeaEnergyLevel levelReadFromSem = acquisitionManager.GetSemEnergyLevelSettings(
                    SemAcquisitionParameters.BeamType,
                    SemAcquisitionParameters.VsAcquisitionParameters.ReferenceQuad.QuadIndex,
                    acqPos);

                // Runs on the worker thread started by Task.Run. An error shows a message and
                // returns, and so does a warning the user declines. Either way the optics are not
                // copied and the illustration job does not run; imaging is restarted when it was
                // stopped above.
                if (!CheckConditions(SemMeaEnergyLevel, SemAcquisitionParameters.BeamType, levelReadFromSem, out IList<string> warnings, out IList<string> errors))
                {
                    if (errors.Count > 0)
                    {
                        dialogService.ShowMessage("Error while reading from microscope", string.Join("\n", errors), ButtonPreset.OK, DialogIcon.Error);
                        if (wasImagingRunning)
                            jobtools.MicroscopeManager.Imaging.StartAcquiring(SemAcquisitionParameters.BeamType);
                        return;
                    }
                    else if (warnings.Count > 0)
                    {
                        if (dialogService.ShowMessage("Warning", string.Join("\n", warnings) + "\n\nDo you want to proceed?",
                            ButtonPreset.YesNo, DialogIcon.Warning) != Result.Yes)
                        {
                            if (wasImagingRunning)
                                jobtools.MicroscopeManager.Imaging.StartAcquiring(SemAcquisitionParameters.BeamType);
                            return;
                        }
                    }
                }

                // Voltage is not copied: reaching here means CheckConditions reported no error, so
                // the voltages already matched; only optics, beam current and frame count are
                // taken over.
                SemMeaEnergyLevel.SemMeaEnergyLevelOptics.CopyFrom(levelReadFromSem.SemMeaEnergyLevelOptics);
                SetAfResultsToManual(SemMeaEnergyLevel.SemMeaAligningResults);
                SemMeaEnergyLevel.BeamCurrent.RawValue = levelReadFromSem.BeamCurrent.RawValue;
                SemMeaEnergyLevel.NumberOfFrames = levelReadFromSem.NumberOfFrames;

                // Saves the image and skips position correction, the reverse of the job run by
                // ToSemExecute.
                ReadIllustrationImageJobParameters jobParameters = Create_JobParameters_ReadIllustrationImage(doPositionCorrection: false, saveImage: true);
                Job job = jobtools.JobsFactory.CreateJobFromParameters(jobParameters, jobtools);
                // Job progress reaches the dialog through dialogContent while the job runs; the
                // handler is removed only when Process returns normally.
                job.ProgressChanged += Job_ProgressChanged;
                job.Process();
                job.ProgressChanged -= Job_ProgressChanged;
                if (wasImagingRunning)
                    jobtools.MicroscopeManager.Imaging.StartAcquiring(SemAcquisitionParameters.BeamType);
                // RefreshCommandsExecutability queues itself to the dispatcher, which is why it
                // can be called from this worker thread.
                RefreshCommandsExecutability();
            }).ContinueWith(t =>
            {
                // Reached after an exception or a normal return, including the early returns
                // above; the dialog is closed in both cases.
                if (t.IsFaulted)
                {
                    Log.Error(this, "Error reading settings from SEM", t.Exception);
                    dialogService.ShowMessage(
                        "Error",
                        "Cannot read settings from microscope.",
                        ButtonPreset.OK,
                        DialogIcon.Error);
                }
                readColumnSettingsDialog.Content.UpdateProgress(100);
                readColumnSettingsDialog.Close();
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Replaces the dictionary's contents in place, so the owning energy level sees one manual
        /// result for each entry of AutofunctionsHelper.availableSbfiAFs.
        /// </summary>
        private void SetAfResultsToManual(Dictionary<AutoFunctionInfo, AutofunctionResult> results)
        {
            // set all aligning results to manual instead of reading it
            // because aligning results may be not well aligned (e.g badly set microscope)
            results.Clear();
            foreach (AutoFunctionInfo item in AutofunctionsHelper.availableSbfiAFs)
            {
                results.Add(item, AutofunctionResult.manual);
            }
        }

        /// <summary>
        /// The sender is ignored; progress goes to whichever progress dialog content was stored
        /// last.
        /// </summary>
        private void Job_ProgressChanged(object sender, double e)
        {
            if(dialogContent != null)
                dialogContent.UpdateProgress(e);
        }

        #endregion

        #region Commands executability

        /// <summary>
        /// False when disconnected; otherwise true if the SEM beam voltage is within 10 of hv,
        /// strictly, e.g. 5000 against 5009 is true and against 5010 is false.
        /// </summary>
        public bool IsHighVoltageSameAsOnTool(double hv)
        {
            if (!MicroscopeIsConnected)
                return false;

            return Math.Abs(jobtools.MicroscopeManager.GetBeamHighVoltage(BeamType.SEM)-hv) < 10;
        }

        public bool IsConfiguredForCustomAligning()
        {
            // Null parameters give false; MeaSettings itself is dereferenced without a check.
            return SemAcquisitionParameters != null
                                && SemAcquisitionParameters.MeaSettings.IsCustom;
        }

        /// <summary>
        /// Null for an empty stack; otherwise UsedEnergyPositions is indexed directly, so the index
        /// must be in range and SemAcquisitionParameters must be set.
        /// </summary>
        public bool? GetUseFlag(int energyLevelIndex)
        {
            if (SemAcquisitionParameters.MeaSettings.NumberOfEnergyLevels > 0)
                return SemAcquisitionParameters.MeaSettings.UsedEnergyPositions[energyLevelIndex];
            else
                return null;
        }

        /// <summary>
        /// -1 means no MEA settings; it is never a valid level index.
        /// </summary>
        public int GetReferenceEnergyIndex()
        {
            if (SemMeaSettings != null)
                return SemMeaSettings.ReferenceEnergyIndex;

            return -1;
        }

        /// <summary>
        /// Ignored when disconnected or when value is null. The reference index is set through
        /// EnergyHelper only after the flag changes, so it sees the updated set of used levels.
        /// </summary>
        public void SetUseFlag(int energyLevelIndex, bool? value)
        {
            if (!MicroscopeIsConnected)
                return;

            if (value != null)
            {
                SemAcquisitionParameters.MeaSettings.SetMeaEnergyUseFlag(energyLevelIndex, value.Value);

                EnergyHelper.SetReferenceEnergyIndex(templateService.ActivateTemplate, SemMeaSettings);
            }
        }

        public Visibility UseColumnIsVisible
        {
            get
            {
                return Visibility.Visible;
            }
        }
        /// <summary>
        /// Collapsed when there are no MEA settings or at most one level, e.g. 1 level is collapsed
        /// and 3 are visible.
        /// </summary>
        public Visibility DepthColumnIsVisible
        {
            get
            {
                if ((SemMeaSettings?.NumberOfEnergyLevels ?? 0) <= 1)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }
        public bool IsVisible
        {
            get
            {
                // With parameters present, MeaSettings is dereferenced without a check; true when
                // at least one level exists.
                return SemAcquisitionParameters != null && SemMeaSettings.NumberOfEnergyLevels > 0;
            }
        }
        private bool CanRunAJob
        {
            // Connected and no job running; notified together with the other derived state when
            // the connection changes.
            get { return this.MicroscopeIsConnected && !this.jobtools.IsSomeJobActive; }
        }

        private bool CopyOpticalSettingsToOthersCanExecute()
        {
            // Same rule as stack editing; a missing selection is handled in Execute, not here.
            return IsEnergyStackModificationEnabled;
        }
        /// <summary>
        /// The selected level is skipped by reference comparison and every other level takes its
        /// optics, after which the layer's stored alignment plugin data is removed. Exceptions are
        /// logged and swallowed, and copies made before a failure stay in place.
        /// </summary>
        private void CopyOpticalSettingsToOthersExecute(object parameter)
        {
            if (SelectedEnergyLevel == null || SemAcquisitionParameters == null)
                return;
            try
            {
                Log.Trace(this, "[Context Menu] CopyOpticalSettingsToOthersCommand");
                int selectedEnergyIndex = SelectedEnergyLevel.GetEnergyLevelIndex();
                // The selection is mapped back to the model level by index, so the index must fit
                // the current list; ElementAt throws otherwise, and the catch logs it.
                ISemMeaEnergyLevel selectedEnergy = SemAcquisitionParameters.MeaSettings.EnergyLevels.ElementAt(selectedEnergyIndex);
                foreach (var item in SemAcquisitionParameters.MeaSettings.EnergyLevels)
                {
                    if (selectedEnergy != item)
                        item.SemMeaEnergyLevelOptics.CopyFrom(selectedEnergy.SemMeaEnergyLevelOptics);
                }
                jobtools.DataStorageSettings.RemoveAlignmentPluginData(TileLayer);
            }
            catch (Exception ex)
            {
                Log.Error(this, nameof(CopyOpticalSettingsToOthersExecute), ex);
            }
        }

        /// <summary>
        /// True only when connected, the layer has no acquired tiles and the MEA settings are
        /// custom; a null layer counts as having acquired tiles and null parameters as not custom,
        /// so both give false.
        /// </summary>
        public bool IsEnergyStackModificationEnabled
        {
            get
            {
                if (MicroscopeIsConnected)
                    return !(TileLayer?.HasAcquiredTiles ?? true) && (SemAcquisitionParameters?.MeaSettings.IsCustom ?? false);
                else
                    return false;
            }
        }

        #region ReadFromSem
        /// <summary>
        /// Builds the parameters for one illustration image of the selected level, with the energy
        /// corrections taken from all MEA levels and the layer's scan rotation.
        /// </summary>
        private ReadIllustrationImageJobParameters Create_JobParameters_ReadIllustrationImage(bool doPositionCorrection, bool saveImage)
        {
            // LogIfNull only logs and execution continues, so a null value here surfaces as an
            // exception at its next use.
            LogIfNull(TileLayer, nameof(TileLayer));
            LogIfNull(SemAcquisitionParameters, nameof(SemAcquisitionParameters));
            ReadIllustrationImageJobParameters illustrationParams = new ReadIllustrationImageJobParameters(TileLayer.Guid)
            {
                Tileset = Translator.PrepareInternalTilesetObjectForAligningEnergies(TileLayer, SemAcquisitionParameters, isCurrentPositionRequired: false)
            };
            LogIfNull(illustrationParams.Tileset, nameof(illustrationParams.Tileset));
            LogIfNull(illustrationParams.Tileset.EnergySettings, nameof(illustrationParams.Tileset.EnergySettings));
            LogIfNull(TileLayer.ScanRotation, nameof(TileLayer.ScanRotation));
            LogIfNull(SemAcquisitionParameters.MeaSettings, nameof(SemAcquisitionParameters.MeaSettings));
            LogIfNull(SemAcquisitionParameters.MeaSettings.EnergyLevels, nameof(SemAcquisitionParameters.MeaSettings.EnergyLevels));

            illustrationParams.Tileset.EnergySettings.ExtractCorrectionsFromMeaSettings(TileLayer.ScanRotation.ToBaseType().Degrees, SemAcquisitionParameters.MeaSettings.EnergyLevels, true);

            LogIfNull(SemAcquisitionParameters.AutofunctionsDefinitions, nameof(SemAcquisitionParameters.AutofunctionsDefinitions));
            illustrationParams.Autofunctions = SemAcquisitionParameters.AutofunctionsDefinitions.ToSafeList();
            illustrationParams.DoPositionCorrection = doPositionCorrection;
            illustrationParams.SaveFinalImage = saveImage;
            // The job does not send energy settings; both callers set or read them on the
            // microscope before it runs.
            illustrationParams.SendEnergySettings = false;

            ISemMeaEnergyLevel selectedEnergyLevel = SelectedEnergyLevel.SemMeaEnergyLevel;
            List<ISemMeaEnergyLevel> energyLevels = SemAcquisitionParameters.MeaSettings.EnergyLevels.ToList();
            // IndexOf finds the selected model level in the current list; -1 means it is not
            // there, and that becomes an InvalidOperationException that lists the levels.
            int levelIndex = energyLevels.IndexOf(SelectedEnergyLevel.SemMeaEnergyLevel);
            if (selectedEnergyLevel == null || levelIndex == -1)
                throw new InvalidOperationException($"Cannot create job parameters. Index of selected level = {levelIndex}, Selected level = {selectedEnergyLevel?.ToString() ?? "null"}, Used energies = {string.Join(", ", energyLevels?.Select(e => e?.ToString() ?? "null") ?? null)}");

            LogIfNull(illustrationParams.ListOfEnergyIndexesToCreateIllustrationImages, nameof(illustrationParams.ListOfEnergyIndexesToCreateIllustrationImages));
            // Adds the selected level's index to the list of levels that get illustration images.
            illustrationParams.ListOfEnergyIndexesToCreateIllustrationImages.Add(levelIndex);
            return illustrationParams;
        }

        private void LogIfNull(object obj, string name)
        {
            if (obj == null)
                Log.Error(this, $"{name} is null");
        }
        #endregion

        private bool ViewAligningImages_CanExecute()
        {
            // Queries the file system each time it is evaluated; enabled only while the layer's
            // aligning subfolder exists.
            return TileLayer != null && jobtools != null 
                && Directory.Exists(jobtools.DataStorageSettings.GetTilesetSubDirPath(TileLayer, TilesetSubDirs.MonteCarlo_Aligning, VsVersion.Current));
        }
        private void ViewAligningImages_Execute(object parameter)
        {
            Log.Trace(this, "[Context menu] View Aligning Images");
            string aligningFolder = jobtools.DataStorageSettings.GetTilesetSubDirPath(TileLayer, TilesetSubDirs.MonteCarlo_Aligning, VsVersion.Current);
            // Checked again because the folder can disappear after the command was enabled;
            // Process.Start is handed the folder path.
            if (Directory.Exists(aligningFolder))
            {
                Process.Start(aligningFolder);
            }
        }

        private bool ResetEnergyStack_CanExecute()
        {
            // Needs a connected microscope, a layer that carries the LockLayer permission, and no
            // acquired tiles.
            if (!MicroscopeIsConnected || TileLayer == null)
                return false;
            return TileLayer.Permissions.HasFlag(LayerPermission.LockLayer) && !TileLayer.HasAcquiredTiles;
        }
        private void ResetEnergyStack_Execute(object parameter)
        {
            // The active template's plugin parameters are used as the source; the cast result is
            // not checked for null.
            SemAcquisitionParameters templateSemParams = templateService.ActivateTemplate.PluginParametersObject as SemAcquisitionParameters;

            SemAcquisitionParameters.MeaSettings.StartingEnergy = templateSemParams.MeaSettings.StartingEnergy;
            SemAcquisitionParameters.MeaSettings.OpticalSpacing = templateSemParams.MeaSettings.OpticalSpacing;
            SemAcquisitionParameters.MeaSettings.NumberOfEnergyLevels = templateSemParams.MeaSettings.NumberOfEnergyLevels;
            // The reference index is assigned last, after the level count it has to index into.
            SemAcquisitionParameters.MeaSettings.ReferenceEnergyIndex = templateSemParams.MeaSettings.ReferenceEnergyIndex;
        }

        #endregion
    }
}
