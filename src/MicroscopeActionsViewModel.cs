/*
 * Offers two commands, NavCam import and snapshot, and keeps each command's availability in step
 * with the microscope connection, the system lock, the acquisition job director and the open
 * project. Change events from those sources are sent through the dispatcher into UpdateState,
 * which makes both commands re-query their CanExecute methods. A snapshot builds job parameters
 * from the preview settings plus live beam values and preempts the job director. A NavCam import
 * may first ask where the camera is mounted, then lets the user pick a quad image, and shows a
 * progress dialog between the manager's begin and end import events.
 */
using System;
using System.Linq;
using System.Windows;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Rendario.Applications.Perseus.Plugin.SEM.MEA.Jobs;
using Rendario.Applications.Perseus.Plugin.SEM.XTUIInteroperability;
using Rendario.Applications.Perseus.Plugin.SEM.XTUIInteroperability.CustomReadableTypes;
using Rendario.Types;
using Maps.Common.Extensions;
using Maps.Common.PerseusBase;
using Maps.Common.Services;
using Maps.LoggingService;
using Maps.Plugin.SEM.API;
using Maps.Plugins.DataTypes;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Implementation.Extensions;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.Interfaces.Services.DialogFactoryService;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.CustomContentDialog;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog.Contents;
using Maps.Plugins.ViewModels;
using Plugin.SEM.Datastructures;
using Plugin.SEM.Datastructures.Microscope;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    public class MicroscopeActionsViewModel : BindableBase
    {
        #region Fields (with dependency injection)

        /// <summary>
        /// Can be null; the constructor and both CanExecute methods check for this before using it.
        /// </summary>
        protected readonly ISemMicroscopeManager microscopeManager;
        /// <summary>
        /// Can be null; CanImportNavCam then returns false, and ImportNavCam throws
        /// NotSupportedException, which its general catch reports.
        /// </summary>
        protected readonly SemNavCamManager navCamManager;
        protected readonly IAcquisitionJobDirector acquisitionJobDirector;
        protected readonly Maps.Licensing.Interfaces.ILicenseService licenseService;
        protected readonly IDialogService dialogService;
        protected readonly ISystemLockService systemLockService;
        protected readonly IDispatcherService dispatcherService;
        protected readonly ISemSettingsService settingsService;
        protected readonly IApplicationService applicationService;

        #endregion

        #region Fields

        /// <summary>
        /// Set by the import-begin handler and closed and cleared by the import-end handler; it is
        /// null whenever no import dialog is open.
        /// </summary>
        private IProgressDialogViewModel<IProgressContentViewModel> workingDialog;

        #endregion

        /// <summary>
        /// The locator must supply the job director, lock, dispatcher and application services,
        /// because they are used without null checks. The commands are built before the
        /// subscriptions and before UpdateState, since UpdateState dereferences them.
        /// </summary>
        public MicroscopeActionsViewModel(IServiceLocator services, ISemMicroscopeManager microscopeManager, SemNavCamManager navCamManager, ISemSettingsService settingsService)
        {
            this.settingsService = settingsService;
            acquisitionJobDirector = services.GetService<IAcquisitionJobDirector>();
            licenseService = services.GetService<Maps.Licensing.Interfaces.ILicenseService>();
            dialogService = services.GetService<IDialogService>();
            systemLockService = services.GetService<ISystemLockService>();
            dispatcherService = services.GetService<IDispatcherService>();
            applicationService = services.GetService<IApplicationService>();

            this.microscopeManager = microscopeManager;
            this.navCamManager = navCamManager;

            ImportNavCamCommand = new MapsCommand(_ => ImportNavCam(), CanImportNavCam, "ImportNavCamCommand");
            SnapshotCommand = new MapsCommand(_ => Snapshot(), CanSnapshot, "SnapshotCommand");

            if (microscopeManager != null)
            {
                microscopeManager.IsConnectedChanged += EventHandlerUpdateState;
            }
            systemLockService.IsLockedChanged += EventHandlerUpdateState;
            acquisitionJobDirector.StateChanged += EventHandlerUpdateState;
            acquisitionJobDirector.QueuedJobsChanged += EventHandlerUpdateState;

            // Sets the initial CanExecute state without waiting for a first change event.
            UpdateState();
        }

        #region Private Methods
        /// <summary>
        /// Exceptions are logged and swallowed, so a failing CanExecute refresh never reaches the
        /// dispatcher callback that invoked it.
        /// </summary>
        protected virtual void UpdateState()
        {
            try
            {
                ImportNavCamCommand.RaiseCanExecuteChanged();
                SnapshotCommand.RaiseCanExecuteChanged();
            }
            catch (Exception ex)
            {
                Log.Error(this, "Error updating viewModel state", ex);
            }
        }

        /// <summary>
        /// The checks short-circuit, so the job director is asked only after the cheaper
        /// connection, lock and manager checks pass. A fresh NavcamJobParameters is passed only to
        /// ask whether such a job could be queued, and any exception counts as not executable.
        /// </summary>
        private bool CanImportNavCam()
        {
            try
            {
                return microscopeManager != null && microscopeManager.IsConnected
                       && !systemLockService.IsLocked
                       && navCamManager != null
                       && acquisitionJobDirector.CanPreemptJob()
                       && acquisitionJobDirector.CanQueueJob(new NavcamJobParameters());
            }
            catch (Exception ex)
            {
                Log.Error(this, "Error updating viewModel state", ex);
                return false;
            }
        }

        /// <summary>
        /// Unlike NavCam import, this also needs the director to be Idle and a project to be open.
        /// It does not need the NavCam manager.
        /// </summary>
        private bool CanSnapshot()
        {
            try
            {
                return microscopeManager != null && microscopeManager.IsConnected
                       && !systemLockService.IsLocked
                       && acquisitionJobDirector.State == JobState.Idle
                       && acquisitionJobDirector.CanPreemptJob()
                       && acquisitionJobDirector.CanQueueJob(new SnapshotJobParameters())
                       && applicationService.CurrentProject != null;
            }
            catch (Exception ex)
            {
                Log.Error(this, "Error updating viewModel state", ex);
                return false;
            }
        }
        #endregion

        #region MicroscopeManager event Handler

        /// <summary>
        /// Shared by all four subscriptions. BeginInvoke queues the refresh asynchronously, so the
        /// event source does not wait for the command refresh.
        /// </summary>
        private void EventHandlerUpdateState(object sender, EventArgs e)
        {
            dispatcherService.BeginInvoke(new Action(() => UpdateState()));
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Removes itself first, so the handler runs once per import. AcquireOrImportNavCamImage
        /// subscribes it again for each import without stacking duplicates. The dialog hides its
        /// cancel button.
        /// </summary>
        private void navCamManager_NavCamImportBegin(object sender, EventArgs e)
        {
            navCamManager.NavCamImportBegin -= navCamManager_NavCamImportBegin;

            //create a dialog
            workingDialog = MapsServices.GetService<IDialogFactoryService>().CreateProgressDialog("Please wait",
                "Importing NavCam image ...");
            workingDialog.IsCancelVisible = false;
            workingDialog.ShowDialog();
        }

        /// <summary>
        /// Also one-shot. The close runs synchronously on the dispatcher, and the null check covers
        /// an end event that arrives with no open dialog.
        /// </summary>
        private void navCamManager_NavCamImportEnd(object sender, EventArgs e)
        {
            navCamManager.NavCamImportEnd -= navCamManager_NavCamImportEnd;

            //close the working dialog if needed
            dispatcherService.Invoke(new Action(() =>
            {
                if (workingDialog != null)
                {
                    workingDialog.Close();
                    workingDialog = null;
                }
            }));
        }

        #endregion

        #region Command Implementations

        /// <summary>
        /// First throws if no preview entry matches the current beam type; the catch logs this and
        /// shows a message. The matching entry is changed in place, because its Hfw is overwritten
        /// with the live value.
        /// </summary>
        private void Snapshot()
        {
            try
            {
                //use the preview settings (except the image height which we get from the scan resolution)
                var settings = settingsService.Settings.PreviewSettings.First(x => x.BeamType == microscopeManager.CurrentBeamType);

                settings.Hfw = microscopeManager.GetHfw(settings.BeamType).ToRendarioType();
                var resolution = microscopeManager.Acquisition.GetScanResolution(settings.BeamType);
                // Keeps the scan's aspect ratio. The 1.0 factor forces floating division, because
                // integer division would give 0 for any wider-than-tall scan. For example, with
                // Hfw 100 µm and a resolution of 1536×1024, height = 100 × 1024/1536 ≈ 66.7 µm.
                Rendario.Types.Length height = settings.Hfw * (resolution.Height * 1.0 / resolution.Width);

                var parameters = Translator.CreateSnapshotJobParameters(settings, null, height);

                // Passes the job to the director through PreemptJob rather than adding it behind
                // queued jobs.
                acquisitionJobDirector.PreemptJob(parameters);
            }
            catch (Exception ex)
            {
                Log.Error(this, "Error Grabbing Snapshot", ex);
                dialogService.ShowMessage("Error", "Cannot grab snapshot");
            }
        }

        /// <summary>
        /// Any exception from the mount question, the selection dialog or the import ends up in one
        /// of the two catches below, which log it and show a message.
        /// </summary>
        private void ImportNavCam()
        {
            //Create navcam image
            try
            {
                if (navCamManager == null)
                {
                    throw new NotSupportedException("NavCam not supported.");
                }

                // if NavCamIsExternal null, is new microscope, ask user
                if (settingsService.Settings.Instrument.NavCamIsExternal == null)
                {
                    // so we can grab the installation configuration
                    var answer = dialogService.ShowMessage("Nav-Cam Installed", "Is the Nav-Cam mounted on the chamber door?\n\nClick 'No' if the Nav-Cam is mounted in the standard position.", ButtonPreset.YesNo, DialogIcon.Question);

                    // if the user presses esc to ignore, and then attempts to import navcam, we ask again
                    if (answer == Result.Yes || answer == Result.No)
                    {
                        // user pressed button
                        settingsService.Settings.Instrument.NavCamIsExternal = (answer == Result.Yes);
                    }
                }

                // This runs even when the mount question was dismissed and NavCamIsExternal is
                // still null.
                AcquireOrImportNavCamImage();
            }
            catch (NoNavCamImageAvailableException ex)
            {
                // This catch must stay before the general catch, because the general one would
                // otherwise take this exception and show the less specific message.
                Log.Error(this, "Could not import the selected NavCam image.", ex);
                dialogService.ShowMessage("Error", "Could not import the selected NavCam image.");

            }
            catch (Exception ex)
            {
                Log.Error(this, "Error Grabbing NavCam image", ex);
                dialogService.ShowMessage("Error", "Importing NavCam failed");
            }
        }

        /// <summary>
        /// The quad selection is read after ShowCustomContentDialog returns.
        /// </summary>
        private void AcquireOrImportNavCamImage()
        {
            var selectQuadNavCamImageViewModel = new SelectQuadNavCamImageViewModel(navCamManager, microscopeManager, settingsService, dialogService);

            // have user select a navcam image
            dialogService.ShowCustomContentDialog<SelectQuadNavCamImageViewModel>("Select a NavCam image", selectQuadNavCamImageViewModel);

            var quad = selectQuadNavCamImageViewModel.SelectedQuadNumber;

            // Runs whether or not a quad was chosen, before any import starts.
            selectQuadNavCamImageViewModel.CleanupImages();

            // A quad number of zero or below means nothing was chosen, so no handlers are attached
            // and no import starts.
            if (quad > 0)
            {
                // hookup event so we can display busy icon while navcam image is being imported
                navCamManager.NavCamImportBegin += navCamManager_NavCamImportBegin;
                navCamManager.NavCamImportEnd += navCamManager_NavCamImportEnd;
                
                // Both handlers are attached before this call, so the begin event cannot fire
                // before anyone is listening.
                navCamManager.ImportNavCamImageFromQuad(quad);
            }
        }
        #endregion

        #region Commands

        /// <summary>
        /// Built in the constructor from ImportNavCam and CanImportNavCam.
        /// </summary>
        public IMapsCommand ImportNavCamCommand { get; }

        /// <summary>
        /// Built in the constructor from Snapshot and CanSnapshot.
        /// </summary>
        public IMapsCommand SnapshotCommand { get; }
        #endregion

    }
}
