/*
 * Two view models and a set of helpers that back an SEM plugin's user interface.
 * ProcessingStatusViewModel follows the z-stack browser's current plane status provider and
 * republishes its status as a bindable property. ProjectMenuViewModel resolves one project and
 * opens its HTML report file. DebrisSettingsDetailsViewModel mirrors the dwell time and frame
 * count of the surface analysis settings into validated properties. Its command replaces the
 * surface analysis annotation area with a rectangle that encloses every SBFI tile layer, sized by
 * ConstructSurfaceAreaUtils. PropertyLimits resolves two named properties of an object through
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Rendario.Applications.Common;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.Interfaces.Controls;
using Rendario.Applications.Perseus.Plugin.SEM.Manager.HtmlReporting;
using Rendario.Types;
using Maps.Common.Extensions;
using Maps.LoggingService;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.ViewModels;
using Plugin.SEM.Infrastructure;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    /// <summary>
    /// Acts as a z-stack browser tab and shows the processing status of the current plane; it
    /// becomes the DataContext of the control it is given.
    /// </summary>
    public class ProcessingStatusViewModel : global::Plugin.SEM.Infrastructure.Shared.BindableBase, IZStackBrowserTabContent
    {
        private readonly IZStackBrowserService zStackBrowserService;
        /// <summary>
        /// Holds the provider whose StatusUpdated event is currently subscribed, so the
        /// subscription can be removed when the browser switches providers.
        /// </summary>
        private IPlaneStatusProvider planeStatusProvider;

        public IProcessingStatusService ProcessingStatusService { get; }

        public PlaneStatus PlaneStatus { get => Get(); set => Set(value); }

        public string TargetHeader { get; }
        public Guid PluginGuid { get; }
        public System.Windows.Controls.Control Control { get; }

        public ProcessingStatusViewModel(System.Windows.Controls.Control control, Guid pluginGuid, string targetHeader, IProcessingStatusService processingStatusService, IZStackBrowserService zStackBrowserService)
        {
            ProcessingStatusService = processingStatusService;
            Control = control;
            // The control binds to this instance, so PlaneStatus changes raised later reach the
            // view.
            Control.DataContext = this;
            PluginGuid = pluginGuid;
            TargetHeader = targetHeader;
            this.zStackBrowserService = zStackBrowserService;

            SubscribeStatusChange();
        }

        private void SubscribeStatusChange()
        {
            zStackBrowserService.PlaneStatusProviderChanged += ZStackBrowserService_PlaneStatusProviderChanged;
            // Calls the handler once by hand to pick up a provider that is already set; the event
            // alone would only report later changes.
            ZStackBrowserService_PlaneStatusProviderChanged(null, EventArgs.Empty);
            // On each plane change the status is read again; when no provider exists it falls back
            // to NotDone.
            zStackBrowserService.PlaneChanged += (s, e) => PlaneStatus = planeStatusProvider?.GetPlaneStatus() ?? PlaneStatus.NotDone;
        }

        private void PlaneStatusProvider_StatusUpdated(object sender, EventArgs e)
        {
            // Needs no null check, because the handler is only attached while planeStatusProvider
            // is non-null.
            PlaneStatus = planeStatusProvider.GetPlaneStatus();
        }

        private void ZStackBrowserService_PlaneStatusProviderChanged(object sender, EventArgs e)
        {
            if (planeStatusProvider != null)
            {
                // Detaches from the old provider first, so a replaced provider can no longer
                // overwrite the status.
                planeStatusProvider.StatusUpdated -= PlaneStatusProvider_StatusUpdated;
            }

            planeStatusProvider = zStackBrowserService.PlaneStatusProvider;

            if (planeStatusProvider != null)
            {
                planeStatusProvider.StatusUpdated += PlaneStatusProvider_StatusUpdated;
                PlaneStatus = planeStatusProvider.GetPlaneStatus();
            }
            else
            {
                // With no provider the view shows NotDone rather than keeping the previous plane's
                // status.
                PlaneStatus = PlaneStatus.NotDone;
            }
        }
    }
    /// <summary>
    /// Resolves a single project, either from a given Guid or from the current selection, and opens
    /// its HTML report.
    /// </summary>
    public class ProjectMenuViewModel : NotifyPropertyChanged
    {
        private readonly IProjectManagerService projectManagerService;
        private readonly HtmlReportManager htmlReportManager;
        private readonly IProjectInfo selectedProjectInfo;
        
        /// <summary>
        /// Set only in the constructor, so a report file created afterwards does not enable the
        /// command.
        /// </summary>
        public bool CanExecuteShowHtmlPreview { get; private set; }
        public IMapsCommand ShowHtmlPreviewCommand { get; }

        public ProjectMenuViewModel(IProjectManagerService projectManagerService, HtmlReportManager htmlReportManager, Guid selectedProjectGuid)
        {
            this.projectManagerService = projectManagerService;
            this.htmlReportManager = htmlReportManager;
            
            this.ShowHtmlPreviewCommand = new MapsCommand(_ => ShowHtmlPreview(), () => CanExecuteShowHtmlPreview, nameof(this.ShowHtmlPreviewCommand), false);

            // An empty Guid means "use the selection". The selection is only accepted when exactly
            // one project is selected; zero or several selected projects give null.
            if (selectedProjectGuid.Equals(Guid.Empty))
            {
                selectedProjectInfo = projectManagerService.SelectedProjects.Count == 1
                    ? projectManagerService.SelectedProjects[0]
                    : null;
            }
            else
            {
                // Yields null when no project has the Guid, which disables the command.
                selectedProjectInfo = projectManagerService.Projects.FirstOrDefault(pi => pi.Guid == selectedProjectGuid);
            }

            // The short-circuit skips the path lookup when no project was found.
            CanExecuteShowHtmlPreview = selectedProjectInfo != null && File.Exists(htmlReportManager.GetPathToHtmlReportFile(selectedProjectInfo));
        }

        private void ShowHtmlPreview()
        {
            try
            {
                // Guards against calls that bypass CanExecute, for example executing the command
                // directly.
                if (this.htmlReportManager == null || selectedProjectInfo == null)
                {
                    return;
                }

                string pathToHtml = this.htmlReportManager.GetPathToHtmlReportFile(selectedProjectInfo);

                // Checked again because the file may have been deleted after construction; a
                // missing file is skipped silently.
                if (File.Exists(pathToHtml))
                {
                    Log.Info(this, "   opening Image Data HTML browser page: " + pathToHtml, nameof(ShowHtmlPreview));
                    // Hands the report path to Process.Start, so the system decides which
                    // application opens it.
                    Process.Start(pathToHtml);
                }
            }
            catch (Exception ex)
            {
                // selectedProjectInfo cannot be null here, since everything that can throw runs
                // after the null check at the top of the try block.
                Log.Error(this, "Opening HTML preview of project " + selectedProjectInfo.DisplayName + " failed", ex, nameof(ShowHtmlPreview));
            }
        }
    }

    /// <summary>
    /// Informace o vlastnostech objektu a jejich aktualizaci
    /// </summary>
    public class PropertyLimits
    {
        /// <summary>
        /// Vlastnost pro aktualizaci
        /// </summary>
        public PropertyInfo CoerceProperty { get; set; }

        /// <summary>
        /// Aktualizovaná vlastnost
        /// </summary>
        public PropertyInfo Property { get; set; }

        /// <summary>
        /// Objekt ve kterém je vlastnost
        /// </summary>
        public object LimitedObject { get; set; }


        /// <summary>
        /// Konstruktor třídy
        /// </summary>
        /// <param name="limitedObjects">objekt ve kterem je vlastnost k aktualizaci</param>
        /// <param name="propertyName">jméno vlastnosti k aktualizaci</param>
        /// <param name="coercePropertyName">jméno vlastnosti pro aktualizaci</param>
        public PropertyLimits(object limitedObjects, string propertyName, string coercePropertyName)
        {
            LimitedObject = limitedObjects;
            // Looks the property up on the runtime type of the object; GetProperty yields null
            // when no public property has that name.
            Property = limitedObjects.GetType().GetProperty(propertyName);
            CoerceProperty = limitedObjects.GetType().GetProperty(coercePropertyName);
        }
    }

    internal class ConstructSurfaceAreaUtils
    {
        /// <summary>
        /// Converts an optional Length to metres and substitutes defaultValue when it is null.
        /// </summary>
        public static double DefaultLength(Rendario.Applications.Perseus.Base.Types.Length? x, double defaultValue)
        {
            return x != null ? x.Value.Meters : defaultValue;
        }


        /// <summary>
        /// Returns four corners per tile layer in stage metres. Each is the layer origin offset by
        /// half of TotalHfw and half of TotalVfw. For origin (1e-3, 2e-3) and a width of 2e-4, the
        /// corner X values are 0.9e-3 and 1.1e-3. The layer's own rotation is not applied.
        /// </summary>
        public static List<Pair<double>> ExtractAllTilelayersCornersInXYStageCoordinates(List<ITileLayer> lstTileLayers, ISemProjectHelper projectHelper)
        {
            var positions = new List<Pair<double>>();
            foreach (var tileLayer in lstTileLayers)
            {
                // A missing origin coordinate counts as 0 m.
                var cx = DefaultLength(tileLayer.Origin.ToBaseType().X, 0); //metres
                var cy = DefaultLength(tileLayer.Origin.ToBaseType().Y, 0);
                var widthM = tileLayer.TotalHfw.Meters;
                var heightM = tileLayer.TotalVfw.Meters;

                var corners = new Pair<double>[]
                {
                    new Pair<double>(-widthM / 2.0, -heightM / 2.0),
                    new Pair<double>(-widthM / 2.0, +heightM / 2.0),
                    new Pair<double>(+widthM / 2.0, -heightM / 2.0),
                    new Pair<double>(+widthM / 2.0, +heightM / 2.0),
                };
                for (int i = 0; i < corners.Length; i++)
                {
                    // Shifts each corner from the layer-centred offsets to the stage position.
                    positions.Add(new Pair<double>(corners[i].X + cx, corners[i].Y + cy));
                }
            }
            return positions;
        }

        /// <summary>
        /// When we are interested only in rectangle
        /// </summary>
        public static void FindRectangleForSomeAngle(List<Pair<double>> lstCorners, double alphaDEG,
            out double newX, out double newY, out double newWidth, out double newHeight)
        {
            //adapt rotation:
            var lstRotated = new List<Pair<double>>();
            // Rotating the points by -alphaDEG turns a rectangle tilted by alphaDEG into an
            // axis-aligned one, so plain min and max give its bounding box.
            foreach (var point in lstCorners)
            {
                MathEx.Rotate2DPoint(-alphaDEG, point.X, point.Y, out double rotatedX, out double rotatedY);
                lstRotated.Add(new Pair<double>(rotatedX, rotatedY));
            }
            var lstX = lstRotated.ConvertAll(point => point.X);
            var lstY = lstRotated.ConvertAll(point => point.Y);

            // Min and Max throw on an empty list, so the caller must pass at least one corner.
            var minX = lstX.Min();
            var minY = lstY.Min();
            var maxX = lstX.Max();
            var maxY = lstY.Max();

            //Rotate center back 

            MathEx.Rotate2DPoint(alphaDEG,
                0.5 * (minX + maxX), 0.5 * (minY + maxY),
                out newX, out newY);

            newWidth = maxX - minX;
            newHeight = maxY - minY;
        }

        /// <summary>
        /// Tries 18 angles, 0, 10, … 170 degrees, and keeps the angle whose enclosing rectangle has
        /// the smallest area. Steps of 10 degrees mean the result is only close to the true
        /// minimum.
        /// </summary>
        public static void FindSemiOptimalRectangle(List<Pair<double>> lstCorners,
        out double newrotDeg, out double newX, out double newY, out double newWidth, out double newHeight)
        {
            //Update at once according to the best coverage
            newX = 0; newY = 0; newWidth = 0; newHeight = 0; newrotDeg = 0;


            // -1 marks "no candidate yet", because no real area is negative; the first angle is
            // therefore always accepted.
            double bestArea = -1; // must be updated

            for (double alphaDEG = 0; alphaDEG < 180; alphaDEG += 10)
            {
                FindRectangleForSomeAngle(lstCorners, alphaDEG,
                    out double newPrefX, out double newPrefY, out double newPrefWidth, out double newPrefHeight);

                var area = newPrefWidth * newPrefHeight;
                // The comparison is strict, so on equal areas the smaller angle wins. For example,
                // a square footprint gives the same area at 0 and 90 degrees and keeps 0.
                if (bestArea == -1 || area < bestArea)
                {
                    bestArea = area;
                    newX = newPrefX;
                    newY = newPrefY;
                    newWidth = newPrefWidth;
                    newHeight = newPrefHeight;
                    newrotDeg = alphaDEG;
                }
            }
        }
    }
    /// <summary>
    /// Exposes the surface analysis dwell time, frame count and beam energy from the project
    /// settings, and builds the analysis area from the SBFI tile layers.
    /// </summary>
    public class DebrisSettingsDetailsViewModel : global::Plugin.SEM.Infrastructure.Shared.BindableBase
    {
        private readonly ISemMicroscopeManager semMicroscopeManager;
        private readonly ISemProjectHelper semProjectHelper;
        private readonly IDispatcherService dispatcher;
        private readonly ILayersManagerService layersManagerService;

        private Dwell dwellTime;
        private int frames;
        static readonly string surfaceAnalysisLayerLabel = "Surface Analysis";
        static readonly string surfaceAnalysisAreaLabel = "Surface Analysis Area";

        public ICommand ConstructDebrisTilesetCommand { get; private set; }
        /// <summary>
        /// Supplies VolumeScopeJobParametersEditable; its PropertyChanged triggers a refresh of
        /// this view model.
        /// </summary>
        private readonly IVolumeScopeJobParametersEditable parentViewmodel;

        public DebrisSettingsDetailsViewModel(ISemMicroscopeManager semMicroscopeManager, ISemProjectHelper semProjectHelper, IDispatcherService dispatcher, ILayersManagerService layersManagerService, IVolumeScopeJobParametersEditable parentVM)
        {
            this.semMicroscopeManager = semMicroscopeManager;
            this.semProjectHelper = semProjectHelper;
            this.dispatcher = dispatcher;
            this.layersManagerService = layersManagerService;
            parentViewmodel = parentVM;
            // The command can always execute; missing tile layers or tilesets are handled inside
            // the creation method.
            ConstructDebrisTilesetCommand = new MapsCommand(param => this.ConstructSurfaceAnalysisArea(), () => true, nameof(this.ConstructDebrisTilesetCommand), false);

            semProjectHelper.SemProjectSettingsChanged += this.SemProjectHelper_SemProjectSettingsChanged;
            parentViewmodel.PropertyChanged += ParentViewmodel_PropertyChanged;

            RegisterEventsAboutTileLayerChanges();
            // Loads the current values once; after that, the settings events keep the fields in
            // step.
            ReloadProject();
        }

        private void ParentViewmodel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A change in the parent's editability only needs a refresh, not a reload of the
            // settings values.
            if (e.PropertyName == nameof(IVolumeScopeJobParametersEditable.VolumeScopeJobParametersEditable))
            {
                this.OnProjectLoaded();
            }
        }
        private void SemProjectHelper_SemProjectSettingsChanged(object sender, Rendario.Applications.Perseus.Base.Types.EventArgs<string> e)
        {
            // Only changes to the surface analysis parameters, or to the whole project settings,
            // reload the cached values; other setting names are ignored.
            if (e.Data == "SurfaceAnalysisAreaParameters"
                || e.Data == nameof(ISurfaceAnalysisAreaParameters.DwellTime)
                || e.Data == nameof(ISurfaceAnalysisAreaParameters.FrameCount))
            {

                this.ReloadProject();
            }
            else if (e.Data == nameof(ISemProjectHelper.SemProjectSettings))
            {
                // reload project
                this.ReloadProject();
            }
        }

        private void RegisterEventsAboutTileLayerChanges()
        {
            if (this.layersManagerService == null)
            {
                return;
            }

            this.layersManagerService.LayerRemoved += OperationWithTilesets;
            this.layersManagerService.LayerAdded += OperationWithTilesets;
        }

        private void OperationWithTilesets(object sender, LayerEventArgs e)
        {
        }

        /// <summary>
        /// Without a project or settings the cached dwell time and frame count keep their previous
        /// values and nothing is raised.
        /// </summary>
        private void ReloadProject()
        {
            if (this.semProjectHelper.CurrentProject == null)
            {
                return;
            }
            if (this.semProjectHelper.SemProjectSettings == null)
            {
                return;
            }

            // Copies the stored values into the backing fields directly, bypassing the setters'
            // range checks and their write-back to the settings.
            this.dwellTime = new Dwell(this.semProjectHelper.SemProjectSettings.VsJobSettings.SurfaceAnalysisAreaParameters.DwellTime, TimeUnit.Seconds);
            this.frames = this.semProjectHelper.SemProjectSettings.VsJobSettings.SurfaceAnalysisAreaParameters.FrameCount;
            this.OnProjectLoaded();
        }

        private void OnProjectLoaded()
        {
            this.RefreshProperties();
        }


        private void RefreshProperties()
        {
            // Notifications are queued through the dispatcher service with BeginInvoke, so
            // bindings update later on the dispatcher's thread rather than inside this call.
            this.dispatcher.BeginInvoke(() =>
            {
                this.OnPropertyChanged(nameof(this.DwellTime));
                this.OnPropertyChanged(nameof(this.Frames));
                this.OnPropertyChanged(nameof(VolumeScopeJobParametersEditable));
                this.OnPropertyChanged(nameof(NoAreaDefinedWarningVisible));

                this.OnPropertyChanged(nameof(this.Energy_str));
            });
        }

        public bool VolumeScopeJobParametersEditable => parentViewmodel.VolumeScopeJobParametersEditable;

        public Visibility NoAreaDefinedWarningVisible => Visibility.Visible;


        /// <summary>
        /// DwellMin and DwellMax bound the DwellTime setter: 50 ns up to 5 µs, both ends allowed.
        /// </summary>
        public Dwell DwellMin => new Dwell(50, TimeUnit.NanoSeconds);

        public Dwell DwellMax => new Dwell(5, TimeUnit.MicroSeconds);

        public Dwell DwellTime
        {
            get => this.dwellTime;
            set
            {
                if (this.dwellTime != value)
                {
                    // An out-of-range value throws ValidationException with the limits formatted
                    // to at most four decimals, and the stored value stays unchanged.
                    if (value < this.DwellMin || value > this.DwellMax)
                    {
                        throw new ValidationException("Must be between " + this.DwellMin.ToString("0.####") + " and " + this.DwellMax.ToString("0.####"));
                    }

                    var param = this.semProjectHelper?.SemProjectSettings?.VsJobSettings?.SurfaceAnalysisAreaParameters;
                    // Without surface analysis parameters the value is dropped silently, so the
                    // field and the settings never diverge.
                    if (param == null) return;
                    this.dwellTime = value;
                    param.DwellTime = this.dwellTime.RawValue;
                    this.OnPropertyChanged(nameof(this.DwellTime));
                }
            }
        }

        public int Frames
        {
            get => this.frames;
            set
            {
                if (this.frames != value)
                {
                    // Accepts 0 to 255 inclusive; 256 or -1 throws.
                    if (value < 0 || value > 255)
                    {
                        throw new ValidationException("Must be between 0 and 255");
                    }

                    var param = this.semProjectHelper?.SemProjectSettings?.VsJobSettings?.SurfaceAnalysisAreaParameters;
                    // Same rule as DwellTime: nothing is stored unless the settings object exists
                    // to receive it.
                    if (param == null) return;
                    this.frames = value;
                    param.FrameCount = this.frames;
                    this.OnPropertyChanged(nameof(this.Frames));
                }
            }
        }


        private double GetEnergy()
        {
            var parameters = this.semProjectHelper?.SemProjectSettings?.VsJobSettings?.SurfaceAnalysisAreaParameters;
            if (parameters == null) return 0;
            // A missing HighVoltage reads as 0, which is then shown as "0.000 keV".
            return parameters.HighVoltage ?? 0;
        }


        public string Energy_str
        {
            get
            {
                var energy = GetEnergy();
                // Divides by 1000 and keeps three decimals; a HighVoltage of 15000 shows as
                // "15.000 keV".
                return string.Format("{0:F3} keV", energy * 1e-3);
            }
        }

        private bool AskToContinueIfSurfaceAreaExists()
        {
            string message = "Area for surface analysis is already defined.\r\nDo you want to re-create it again?";
            var result = semProjectHelper.Maps.DialogService.ShowMessage(caption: "Warning", message: message, buttons: MessageDialog.ButtonPreset.YesNo, icon: MessageDialog.DialogIcon.Warning);
            // Only an explicit No cancels; any other result lets the area be rebuilt.
            if (result == MessageDialog.Result.No)
            {
                return false;
            }
            return true;
        }


        private void CreateAreaForDebrisAnalysisFromAllSBFITilesets()
        {
            Log.Trace(this, "[Button] CreateTilesetForDebrisAnalysisFromAllSBFITilesets");

            List<ITileLayer> sbfiTileLayers = semProjectHelper.GetSBFITileLayers();
            // With no SBFI tile layers nothing is created, which also guarantees a non-empty
            // corner list for the rectangle helpers.
            if (sbfiTileLayers.Count <= 0)
            {
                return;
            }

            // The new area takes its beam energy, optional beam current and optics from the
            // tileset with the highest reference energy, so both outputs must be present.
            var measurementTileSet = this.semProjectHelper.FindTilesetAndParametersWithHighestReferenceEnergy(out ISemAcquisitionParameters highestReferenceEnergyParameters);
            if (measurementTileSet == null || highestReferenceEnergyParameters == null)
            {
                Log.Warning(this, "Can't find valid MEA tileset with good parameters!");
                return;
            }

            var areaLayer = semProjectHelper.GetSurfaceAnalysisArea(out ISurfaceAnalysisAreaParameters oldParameters);
            // The user is only asked when both the old layer and its parameters exist.
            if (areaLayer != null && oldParameters != null)
            {
                if (!AskToContinueIfSurfaceAreaExists())
                {
                    return; //Nothing to do here
                }
            }

            List<Pair<double>> lstCorners = ConstructSurfaceAreaUtils.ExtractAllTilelayersCornersInXYStageCoordinates(sbfiTileLayers, semProjectHelper);

            double newX; double newY; double newWidth; double newHeight; double theta = 0d;
            // A settings flag chooses between two rectangle fits. One uses the beam's current scan
            // rotation angle. The other searches for the smallest-area angle, which then also
            // becomes theta.
            if (semProjectHelper.SemSettingsService.Settings.DebrisAnalysis.CreateDebrisAreaOnCurrentScanrotation)
            {
                theta = semMicroscopeManager.GetScanRotationDeg(semMicroscopeManager.CurrentBeamType);//Degrees
                ConstructSurfaceAreaUtils.FindRectangleForSomeAngle(lstCorners, theta,
                            out newX, out newY, out newWidth, out newHeight);
            }
            else
            {
                ConstructSurfaceAreaUtils.FindSemiOptimalRectangle(lstCorners,
                        out theta, out newX, out newY, out newWidth, out newHeight);
            }

            // Sizes are in metres. The 1e-5 margin is added first, then the minimums 8.1e-5 by
            // 5.4e-5 apply. A fitted width of 5e-5 becomes 6e-5 and is then raised to 8.1e-5.
            var halfpixel = 1.0e-05;
            var minsize_x = 8.1e-05;
            var minsize_y = 5.4e-05;
            newWidth += halfpixel;
            newHeight += halfpixel;
            newWidth = Math.Max(minsize_x, newWidth);
            newHeight = Math.Max(minsize_y, newHeight);

            // The nullable Average skips layers without a rotation and returns null when none has
            // one, which then becomes 0.
            var rotation = sbfiTileLayers.Average(x => x.Origin.ToBaseType().R?.Degrees) ?? 0;

            ILayerGroup canvas = semProjectHelper.FindOrCreateCanvas(surfaceAnalysisLayerLabel);

            // The old layer is removed even when its parameters were missing, so there is never
            // more than one area layer.
            if (areaLayer != null)
            {
                semProjectHelper.Maps.LayersManagerService.DeleteLayer(areaLayer);
            }

            var param = semProjectHelper.SemSettingsService.Settings.DebrisAnalysis;
            // The layer rotation averaged from the tile layers and the fitted angle theta are
            // passed as separate arguments.
            areaLayer = semProjectHelper.CreateAnnotationLayer(canvas, surfaceAnalysisAreaLabel, newX, newY, rotation, newWidth, newHeight, theta);

            // Acquisition settings come from the debris analysis defaults; energy values come from
            // the highest-energy tileset. BeamCurrent stays null unless that tileset uses a custom
            // beam current.
            var parameters = new SurfaceAnalysisAreaParameters()
            {
                AreaGuid = areaLayer.Guid,
                // From settings
                BitDepth = param.BitDepth,
                FrameCount = param.FrameCount,
                LineIntegration = param.LineIntegration,
                ScanInterlacing = param.ScanInterlacing,
                DriftCorrected = param.DriftCorrected,
                DwellTime = param.DwellTime,
                PixelSize_NM = param.PixelSize_NMPX,
                HighVoltage = highestReferenceEnergyParameters.MeaSettings.ReferenceEnergyLevel.BeamHighVoltage.RawValue,
                LongTermDriftCorrection = new DoublePair(),
                BeamCurrent = highestReferenceEnergyParameters.VsAcquisitionParameters.UseCustomBeamCurrent ? highestReferenceEnergyParameters.MeaSettings.ReferenceEnergyLevel.BeamCurrent.RawValue : null,
                EnergySettings = new SemMeaEnergyLevelSettingParameters(),

            };
            // The optics are copied into the fresh energy settings object rather than assigned.
            parameters.EnergySettings.CopyFrom(highestReferenceEnergyParameters.MeaSettings.ReferenceEnergyLevel.SemMeaEnergyLevelOptics);

            // Assigned last, so the settings only point to the new area once its layer and all
            // parameters exist.
            this.semProjectHelper.SemProjectSettings.VsJobSettings.SurfaceAnalysisAreaParameters = parameters;
        }

        private void ConstructSurfaceAnalysisArea()
        {
            Log.Trace(this, "Button [ConstructSurfaceAnalysisArea]");
            // Running the command always starts the full rebuild; all checks and the confirmation
            // prompt happen inside.
            CreateAreaForDebrisAnalysisFromAllSBFITilesets();

        }
    }
}
