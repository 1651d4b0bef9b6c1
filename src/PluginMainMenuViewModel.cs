using System;
using System.Diagnostics;
using System.IO;

using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.SEM.Infrastructure;
using Rendario.Applications.Perseus.Plugin.SEM.Interoperability;
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Rendario.Applications.Perseus.Plugin.SEM.Manager.HtmlReporting;
using Rendario.Applications.Perseus.Plugin.SEM.MEA.Datacontainers;
using Rendario.Applications.Perseus.Plugin.SEM.Model.Entities;
using Rendario.Applications.Perseus.Plugin.SEM.Model.Project;
using Rendario.Applications.Perseus.Plugin.SEM.XTUIInteroperability;

using Rendario.Common.Metadata;

using Rendario.Imaging;
using Rendario.Imaging.IO;

using Maps.Common.Extensions;
using Maps.Common.PerseusBase;
using Maps.Common.CommonLib.WPF;
using Maps.LoggingService;

using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.Interfaces.Services.PluginDescriptors;
using Maps.Plugins.ViewModels;

using Plugin.SEM.Interfaces;
namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    public class PluginMainMenuViewModel :
        MicroscopeActionsViewModel
    {
        private readonly IServiceLocator serviceFactory;
        private readonly IPluginDescriptor pluginDescriptor;
        private readonly HtmlReportManager htmlReportManager;
        private readonly HtmlOfflineData htmlOfflineData;

        private readonly ISemParametersSynchronizer parametersSynchronizer;

        private readonly IJobDirector jobDirector;

        private readonly ISemMicroscopeManager semMicroscope;

        public PluginMainMenuViewModel(
            IServiceLocator serviceFactory,
            IJobDirector jobDirector,
            ISemSettingsService semAppSettingsService,
            ISemMicroscopeManager microscopeManager,
            SemNavCamManager navCamManager,
            IPluginDescriptor pluginDescriptor,
            HtmlReportManager htmlReportManager,
            HtmlOfflineData htmlOfflineData,
            ISemParametersSynchronizer parametersSynchronizer):
            base(
                serviceFactory,
                microscopeManager,
                navCamManager,
                semAppSettingsService)
        {
            this.serviceFactory = serviceFactory;
            this.pluginDescriptor = pluginDescriptor;
            this.semMicroscope = microscopeManager;
            this.htmlReportManager = htmlReportManager;
            this.htmlOfflineData = htmlOfflineData;
            this.parametersSynchronizer = parametersSynchronizer;
            this.jobDirector = jobDirector;

            this.CanGetImageFromXTUI = applicationService.CurrentProject != null;

            SetSamplePlaneCommand = new MapsCommand(
                _ =>
                {
                    ToggleSamplePlane();
                }, nameof(SetSamplePlaneCommand));

            RestoreSamplePlaneCommand = new MapsCommand(
                param =>
                {
                    RestoreSamplePlane();
                }, nameof(RestoreSamplePlaneCommand));

            ShowProjectHTMLBrowserCommand = new MapsCommand(
                _ =>
                {
                    this.ShowProjectHTMLBrowserExecute();
                }, nameof(ShowProjectHTMLBrowserCommand));

            ShowProjectHTMLReportCommand = new MapsCommand(
                _ =>
                {
                    this.ShowProjectHTMLReportExecute();
                }, nameof(ShowProjectHTMLReportCommand));

            VolumeScopeManualCommand = new MapsCommand(
                _ =>
                {
                    this.ShowVolumeScopeManualExecute();
                }, nameof(VolumeScopeManualCommand));

            this.GetImageFromXTUICommand = new MapsCommand(param =>
            {
                this.GetImageFromXTUI(param);
            }, () =>
            {
                return true;
            },
            nameof(GetImageFromXTUICommand)
            );

            Initialize();

            this.CanSetSamplePlane = microscopeManager.IsConnected;
        }

        private void Initialize()
        {
            applicationService.CurrentProjectChanged += (sender, args) =>
            {
                this.CanGetImageFromXTUI = applicationService.CurrentProject != null;
            };

            this.semMicroscope.IsConnectedChanged += this.SemMicroscopeManager_IsConnectedChanged;

            this.semMicroscope.Stage.SamplePlaneChanged +=
                this.SemStage_SamplePlaneChanged;

            this.semMicroscope.Stage.CanRestoreSamplePlaneChanged +=
                this.SemStage_CanRestoreSamplePlaneChanged;

            this.semMicroscope.Stage.CurrentMechanicalPositionChanged +=
                this.SemStage_CurrentMechanicalPositionChanged;

            this.jobDirector.CurrentJobChanged += this.JobDirector_CurrentJobChanged;
            this.jobDirector.StateChanged += this.JobDirector_StateChanged;
        }

        private void JobDirector_StateChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("AreVolumeScopeMenuItemsVisible");
        }

        private void JobDirector_CurrentJobChanged(object sender, CurrentJobChangedEventArgs e)
        {
            OnPropertyChanged("AreVolumeScopeMenuItemsVisible");
        }

        private void SemStage_CanRestoreSamplePlaneChanged(
            object sender, EventArgs<bool> e)
        {
            this.OnPropertyChanged("CanRestoreSamplePlane");
        }

        private void SemStage_CurrentMechanicalPositionChanged(
            object sender, StagePositionChangedEventArgs e)
        {
            this.OnPropertyChanged("SamplePlaneTilt");
        }

        private void SemStage_SamplePlaneChanged(object sender,
            SamplePlaneChangedEventArgs e)
        {
            this.OnPropertyChanged("IsSamplePlaneSet");
            this.OnPropertyChanged("SamplePlaneTilt");
        }

        private void SemMicroscopeManager_IsConnectedChanged(object sender,
            EventArgs e)
        {
            dispatcherService.BeginInvoke(() =>
            {
                UpdateState();
            });

            this.OnPropertyChanged("SamplePlaneTilt");
            this.OnPropertyChanged("AreVolumeScopeMenuItemsVisible");
        }

        public bool CanChangeBeamMode
        {
            get
            {
                return this.settingsService.Settings.Instrument.CanChangeBeamMode;
            }
            set
            {
                if (this.settingsService.Settings.Instrument.CanChangeBeamMode != value)
                {
                    this.settingsService.Settings.Instrument.CanChangeBeamMode = value;
                    this.OnPropertyChanged("CanChangeBeamMode");
                }
            }
        }
            
        public bool StopAfterFailedRegistration
        {
            get
            {
                return this.settingsService.Settings.Stabilization.StopAfterFailedRegistration;
            }
            set
            {
                if (this.settingsService.Settings.Stabilization.StopAfterFailedRegistration != value)
                {
                    this.settingsService.Settings.Stabilization.StopAfterFailedRegistration = value;
                    this.OnPropertyChanged("StopAfterFailedRegistration");
                }
            }
        }

        public bool StopAfterFailedRegistrationIsVisible
        {
            get
            {
                return this.semMicroscope != null && this.semMicroscope.IsVolumeScope;
            }
        }

        public bool PreferScanRotationForCreate
        {
            get
            {
                return this.settingsService.Settings.PreferScanRotationForCreate;
            }
            set
            {
                if (this.settingsService.Settings.PreferScanRotationForCreate != value)
                {
                    this.settingsService.Settings.PreferScanRotationForCreate = value;
                    this.OnPropertyChanged("PreferScanRotationForCreate");
                }
            }
        }

        public bool CanGetImageFromXTUI
        {
            get { return Get("CanGetImageFromXTUI"); }
            set { Set(value, "CanGetImageFromXTUI"); }
        }

        public bool IsSamplePlaneSet
        {
            get
            {
                return microscopeManager.Stage.IsSamplePlaneSet;
            }
            set
            {
                if (microscopeManager.Stage.IsSamplePlaneSet != value)
                {
                    if(value)
                    {
                        this.microscopeManager.Stage.SetSamplePlane();
                    }
                    else
                    {
                        this.microscopeManager.Stage.UnsetSamplePlane();
                    }
                    OnPropertyChanged("IsSamplePlaneSet");
                }
            }
        }
        
        public Angle SamplePlaneTilt
        {
            get
            {
                if (!microscopeManager.IsConnected)
                {
                    return new Angle();
                }

                if (microscopeManager.Stage.IsSamplePlaneSet)
                    return microscopeManager.Stage.SamplePlaneTilt;

                return microscopeManager.Stage.CurrentMechanicalPosition.AT.Value;
            }
        }

        public IMapsCommand GetImageFromXTUICommand { get; }

        private void GetImageFromXTUI(object param)
        {
            try
            {
                var dialogService = this.serviceFactory.GetService<IDialogService>();

                var vm = new SelectQuadImageViewModel(this.microscopeManager,
                    dialogService);

                dialogService.ShowCustomContentDialog<SelectQuadImageViewModel>(
                    "SelectQuadImageView.Title", vm);

                var quadImageNumber = vm.SelectedQuadNumber;

                vm.CleanupImages();

                if (quadImageNumber > 0)
                {
                    using (var img = this.microscopeManager.Imaging.CopyImageFromXTUI(
                       microscopeManager.CurrentBeamType, quadImageNumber))
                    {
                        if (img != null)
                        {
                            var path = Path.Combine(Path.GetTempPath(),
                                Path.GetRandomFileName() + ".tif");

                            AdornedImageIO.Save(path, img);

                            Position pos;
                            Angle? stageRotation;
                            double? hv;
                            Length hfw;
                            FovRectangle fov;
                            IViewerService viewer;

                            if(img.Metadata != null && img.Metadata.StageSettings != null)
                            { 
                                var stage = img.Metadata.StageSettings.StagePosition;
                                var posUnTilted = new Position(
                                    stage.X.ToBaseType(),
                                    stage.Y.ToBaseType(),
                                    stage.Z.ToBaseType(),
                                    stage.Rotation.ToBaseType(),
                                    null, null);

                                pos = this.microscopeManager.Stage
                                        .MechanicalToStage(posUnTilted);
                            }
                            else
                            {
                                pos = this.microscopeManager
                                    .CurrentStagePosition;
                            }

                            stageRotation = img.Metadata?.ScanSettings?.ScanRotation?.ToBaseType();
                            hv = img.Metadata?.Optics?.AccelerationVoltage.Value;
                            hfw = this.microscopeManager.Hfw;

                            if(img.Metadata?.Optics?.FullScanFieldOfView.HasValue == true)
                            { 
                                hfw = (img.Metadata?.Optics?.FullScanFieldOfView.Value.X.ToBaseType())
                                                                      .Value;
                            }

                            if(!stageRotation.HasValue)
                            { 
                                stageRotation = this.microscopeManager.ScanRotationAngle;
                            }

                            fov = this.parametersSynchronizer.SendSnapshotToMaps(
                                path, this.microscopeManager.CurrentBeamType,
                                pos, hfw, stageRotation, hv);

                            viewer = this.serviceFactory.GetService<IViewerService>();

                            if(quadImageNumber > 0)
                            {
                                var targetVm = new ImageImportCenteringViewModel(
                                    viewer.ContainsFully(fov) ? 
                                     CenteringOption.Center : 
                                     CenteringOption.CenterAndZoom);

                                dialogService.ShowCustomContentDialog<ImageImportCenteringViewModel>(
                                    "Select option", targetVm);

                                var option = targetVm.Option;

                                if(option == CenteringOption.Center)
                                {
                                    viewer.CenterOn(fov, false);
                                }
                                else if(option == CenteringOption.CenterAndZoom)
                                {
                                    viewer.CenterAndZoomOn(fov, false);
                                }
                            }
                            else if(viewer.ContainsFully(fov) == false)
                            {
                                if(dialogService.ShowMessage("Question",
                                    "Imported image is not fully visible. " +
                                    "Do you want to center viewer on it?",
                                    Maps.Plugins.Interfaces.Services.DialogFactoryService
                                    .Dialogs.MessageDialog.ButtonPreset.YesNo,
                                    Maps.Plugins.Interfaces.Services.DialogFactoryService
                                    .Dialogs.MessageDialog.DialogIcon.Information)
                                    == Maps.Plugins.Interfaces.Services.DialogFactoryService
                                    .Dialogs.MessageDialog.Result.Yes)
                                { 
                                    viewer.CenterOn(fov, false);
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Error(this, "Exception thrown while trying to get an image from XTUI.", 
                    ex, "GetImageFromXTUI");

                throw new Exception("Error occurred trying to grab image" + 
                    " from XTUI: \n" + ex.Message, ex);
            }
        }

        public IMapsCommand SetSamplePlaneCommand { get; }

        public bool CanSetSamplePlane
        {
            get { return Get("CanSetSamplePlane"); }
            set { Set(value, "CanSetSamplePlane"); }
        }

        public IMapsCommand RestoreSamplePlaneCommand { get; }

        public bool CanRestoreSamplePlane
        {
            get
            {
                return this.microscopeManager.Stage.CanRestoreSamplePlane;
            }
        }

        private void ToggleSamplePlane()
        {
            if(IsSamplePlaneSet)
            {
                this.microscopeManager.Stage.UnsetSamplePlane();
            }
            else
            {
                if(this.dialogService.ShowMessage(
                    "Cryo.SetSampleTiltDialog.Title",
                    MessageDialog.ButtonPreset.YesNo,
                    MessageDialog.DialogIcon.Information,
                    "Cryo.SetSampleTiltDialog.Prompt",
                    this.SamplePlaneTilt)
                    == MessageDialog.Result.Yes)
                {
                    this.microscopeManager.Stage.SetSamplePlane();
                }
            }
            OnPropertyChanged("IsSamplePlaneSet");
        }

        private void RestoreSamplePlane()
        {
            if(this.dialogService.ShowMessage(
                "Cryo.RestoreSampleTiltDialog.Title",
                "Cryo.RestoreSampleTiltDialog.Prompt",
                MessageDialog.ButtonPreset.YesNo,
                MessageDialog.DialogIcon.Information)
                == MessageDialog.Result.Yes)
            {
                this.microscopeManager.Stage.RestoreSamplePlane();
            }
        }

        protected override void UpdateState()
        {
            base.UpdateState();

            this.CanGetImageFromXTUI = (applicationService
                    .CurrentProject != null && 
                    !this.systemLockService.IsLocked);

            this.CanSetSamplePlane = this.microscopeManager.IsConnected;
        }

        #region HTML Report Display
        // HTML report display...
        public IMapsCommand ShowProjectHTMLReportCommand { get; }

        private void ShowProjectHTMLReportExecute()
        {
            Log.Trace(this, "MENU item: Project HTML Report...");
            try
            {
                // Get the index HTML file for this project...
                if (htmlReportManager == null)
                    return;
                string destFile = htmlReportManager.GetPathToHtmlReportFile();
                // If it exists, open it...
                if (File.Exists(destFile))
                {
                    Log.Trace(this, "   opening Image Data HTML browser page: " + destFile);
                    Process.Start(destFile);   // default browser (should open the file)
                }
            }
            catch (Exception ex)
            {
                Log.Error(this, "Cannot open the project report", ex);
            }
        }
        #endregion
        #region HTML Browser Display
        // HTML browser display...
        public IMapsCommand ShowProjectHTMLBrowserCommand { get; }

        private void ShowProjectHTMLBrowserExecute()
        {
            Log.Trace(this, "MENU item: Image Data HTML browser...");
            try
            {
                if (htmlOfflineData == null)
                    return;

                htmlOfflineData.RefreshHTMLOfflineData();
                var file = htmlOfflineData.GetPathForHTMLDataBrowser();

                if (File.Exists(file))
                {
                    Log.Trace(this, "   opening Image Data HTML browser page: " + file);

                    Process.Start(file);   // default browser (should open the file)
                }
            }
            catch (Exception ex)
            {
                Log.Error(this, "Cannot open the image data browser", ex);
            }
        }
        #endregion

        #region VolumeScope Manual Display
        public IMapsCommand VolumeScopeManualCommand { get; }

        private void ShowVolumeScopeManualExecute()
        {
            try
            {
                if (htmlOfflineData == null)
                    return;

                htmlOfflineData.RefreshHTMLOfflineData();
                string file = Path.Combine(
                    Environment.CurrentDirectory, 
                    "Documentation", 
                    "PDFs", 
                    "Volumescope User Guide.pdf");

                if (File.Exists(file))
                {
                    Process.Start(file);   
                }
            }
            catch (Exception ex)
            {
                Log.Error(this, "Cannot open the VolumeScope manual", ex);
            }
        }

        public bool AreVolumeScopeMenuItemsVisible
        {
            get
            {
                return this.microscopeManager != null && microscopeManager.IsVolumeScope;
            }
        }
        #endregion
        /// <summary>
        /// Used for running Debug specific UI commands. This is used as the bound value to
        /// the UI.
        /// </summary>
        public bool IsInDebug
        {
            get
            {
#if DEBUG
                return true;
#else
                return false;
#endif
            }
        }
    }
}
