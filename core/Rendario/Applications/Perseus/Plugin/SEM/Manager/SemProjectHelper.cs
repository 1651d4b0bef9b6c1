/*
 * Gathers the map services the SEM plug-in uses behind one object and answers tile-set, template
 * and project queries from the layer list and the SEM parameter cache. The constructor pulls
 * services from the locator, wraps the acquisition job director in a JobDirectorService and
 * subscribes to workflow and project events. Whether the current workflow is a VolumeScopeWorkflow
 * is tracked through those events, and project-changing and project-changed events are passed on
 * with this object as sender. SemProjectSettings is rebuilt at construction and on every project
 * change, before CurrentProjectChanged is raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Maps.Common.PerseusBase;
using Maps.Common.PerseusBase.Jobs;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.Services.Layers.DataCache;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.DataStructures;
using Plugin.SEM.Interfaces.Enums;
using Plugin.SEM.Model.Project;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.SEM.MEA;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    public class SemProjectHelper : ISemProjectHelper, IMapsServices
    {
        private readonly ISemMicroscopeManager microscopeManager;
        /// <summary>
        /// Holds SEM parameters per layer; when GetParameters gives null, the layer is not an SEM
        /// tile set, and the queries below filter on that.
        /// </summary>
        private readonly ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache;
        private readonly ITileSetTemplatesService templatesService;

        public SemProjectHelper(IServiceLocator services, ISemMicroscopeManager microscopeManager, IJobTypeService jobTypeService, ISemSettingsService semSettingsService,
            IMailService mailService, IJobAcquisitionSelectionService jobAcquisitionSelectionService)
        {
            this.microscopeManager = microscopeManager;
            ApplicationService = services.GetService<IApplicationService>();
            JobDirector = services.GetService<IJobDirector>();
            JobDirectorService = new JobDirectorService(services.GetService<IAcquisitionJobDirector>());
            DialogService = services.GetService<IDialogService>();
            LayersManagerService = services.GetService<ILayersManagerService>();
            SelectionService = services.GetService<ISelectionService>();
            templatesService = services.GetService<ITileSetTemplatesService>();
            var workflowService = services.GetService<IWorkflowService>();
            // `is` binds tighter than `!=`, so the flag flips only when the workflow's type moves
            // into or out of VolumeScopeWorkflow, and switching between two other workflows raises
            // nothing. The flag starts false and follows only these change events.
            workflowService.CurrentWorkflowChanged += (sender, e) =>
            {
                if (VsWorkflowActive != workflowService.CurrentWorkflow is VolumeScopeWorkflow)
                {
                    VsWorkflowActive = !VsWorkflowActive;
                    VsWorkflowActivatedChanged?.Invoke(this, VsWorkflowActive);
                }
            };
            tileLayerDataCache = services.GetService<ILayerDataCache<SemAcquisitionParameters>>();
            JobAcquisitionSelectionService = jobAcquisitionSelectionService;
            JobTypeService = jobTypeService;
            SemSettingsService = semSettingsService;
            MailService = mailService;
            ApplicationService.CurrentProjectChanging += (sender, e) => CurrentProjectChanging?.Invoke(this, e);
            // Settings are renewed before subscribers hear of the change, so their handlers
            // already read the new project's settings.
            ApplicationService.CurrentProjectChanged += (sender, e) =>
            {
                OpenSettings();
                CurrentProjectChanged?.Invoke(this, e);
            };
            // Gives SemProjectSettings a value before the first project change.
            OpenSettings();
        }

        public IApplicationService ApplicationService { get; }

        public IJobTypeService JobTypeService { get; }

        public ISemSettingsService SemSettingsService { get; }

        public IMailService MailService { get; }

        public SemProjectSettings SemProjectSettings { get; private set; }

        public event EventHandler<EventArgs<string>> SemProjectSettingsChanged;

        public IJobAcquisitionSelectionService JobAcquisitionSelectionService { get; }

        /// <summary>
        /// Any director state other than Idle counts as running.
        /// </summary>
        public bool IsSomeJobRunning => JobDirector.State != JobState.Idle;

        public IMapsServices Maps => this;

        public IJobDirector JobDirector { get; }

        public IJobDirectorService JobDirectorService { get; }

        public IDialogService DialogService { get; }

        public ILayersManagerService LayersManagerService { get; }

        public ISelectionService SelectionService { get; }

        public bool VsWorkflowActive { get; private set; }

        public event EventHandler<bool> VsWorkflowActivatedChanged;

        public event EventHandler CurrentProjectChanging;

        public event EventHandler CurrentProjectChanged;

        public ITileSetTemplate ActiveTemplate => templatesService.ActivateTemplate;

        /// <summary>
        /// Looks up a template name for the vacuum mode in the app settings, then takes the first
        /// template whose tile layer has that display name; no mapping or no match gives null.
        /// </summary>
        public ITileSetTemplate GetDefaultTemplateForMode(VacuumMode vacuumMode)
        {
            return SemSettingsService.Settings.TemplatesSettings.DefaultTemplates.TryGetValue(vacuumMode, out var name)
                ? templatesService.Templates.FirstOrDefault(template => template.TileLayer.DisplayName == name) : null;
        }

        public ITileLayer CreateTileLayerFromTemplate(ITileSetTemplate template, AcquisitionPosition position, string name, ILayerGroup parent, double rotation_deg)
        {
            // The template's plug-in parameters are copied into a new object so the layer gets its
            // own instance; the cast throws if the template's parameters are not SEM parameters.
            var parameters = new SemAcquisitionParameters();
            parameters.CopyFrom((ISemAcquisitionParameters)template.PluginParametersObject);
            var layer = LayersManagerService.CreateTileLayer(template.TileLayer, name, PluginGuidHolder.Guid, parameters, parent);
            // Scan rotation comes from the position, while the origin's stage rotation comes from
            // rotation_deg; Z and both tilts keep the values the new layer was created with.
            layer.ScanRotation = new Angle(position.Rotation);
            layer.Origin = new Position(new Length(position.X), new Length(position.Y), layer.Origin.Z, new Angle(rotation_deg), layer.Origin.AT, layer.Origin.BT);
            return layer;
        }

        public ITileLayer CopyAndUpdateTileLayer(ITileLayer tileLayer, Position position)
        {
            var parameters = new SemAcquisitionParameters();
            parameters.CopyFrom(tileLayerDataCache.GetParameters(tileLayer));
            // The copy has no parent group and gets the source's name with " copy" added. Only X
            // and Y come from the given position; Z, rotation and tilts stay as on the source.
            var copy = LayersManagerService.CreateTileLayer(tileLayer, tileLayer.DisplayName + " copy", PluginGuidHolder.Guid, parameters, null);
            copy.Origin = new Position(position.X, position.Y, tileLayer.Origin.Z, tileLayer.Origin.R, tileLayer.Origin.AT, tileLayer.Origin.BT);
            return copy;
        }

        public IProjectInfo CurrentProject => ApplicationService.CurrentProject;

        /// <summary>The centre of the first tile is worked out from the layer.</summary>
        public ISemAcquisitionParameters GetTilesetParameters(ITileLayer tileLayer)
        {
            // Tile00Center is written into the object the cache returns; a layer without SEM
            // parameters gives null and is left alone.
            var parameters = tileLayerDataCache.GetParameters(tileLayer);
            if (parameters != null)
            {
                parameters.Tile00Center = Tileset.Tile00Center(tileLayer);
            }
            return parameters;
        }

        public bool IsMicrotomeAvailable()
        {
            return microscopeManager.IsVolumeScope;
        }

        public IEnumerable<ITileLayer> GetAllTileLayers()
        {
            return LayersManagerService.Layers.OfType<ITileLayer>().Where(layer => tileLayerDataCache.GetParameters(layer) != null).ToList();
        }

        public List<ITileLayer> GetSBFITileLayers()
        {
            // A layer without parameters gives null, which does not equal false, so only layers
            // with parameters and IsMapsTileset false pass.
            return LayersManagerService.Layers.OfType<ITileLayer>()
                .Where(layer => tileLayerDataCache.GetParameters(layer)?.IsMapsTileset == false).ToList();
        }

        public List<ITileLayer> GetSBFITileLayersCheckedForAcquisition()
        {
            // GetParameters is not null here because GetSBFITileLayers already dropped layers
            // without parameters.
            return GetSBFITileLayers().Where(layer => tileLayerDataCache.GetParameters(layer).IsSelectedForAcquisition).ToList();
        }

        public ITileLayer FindTilesetAndParametersWithHighestReferenceEnergy(out ISemAcquisitionParameters parameters)
        {
            // Only tile sets whose reference energy level has a beam high voltage take part. The
            // highest raw value wins, and a tie keeps the earlier layer because the sort is
            // stable. With none, FirstOrDefault yields the default tuple, so both the layer and
            // the out parameters are null.
            var found = GetSBFITileLayers()
                .Select(layer => (layer, parameters: tileLayerDataCache.GetParameters(layer)))
                .Where(pair => pair.parameters.MeaSettings.ReferenceEnergyLevel?.BeamHighVoltage != null)
                .OrderByDescending(pair => pair.parameters.MeaSettings.ReferenceEnergyLevel.BeamHighVoltage.RawValue)
                .FirstOrDefault();
            parameters = found.parameters;
            return found.layer;
        }

        public IAnnotationLayer GetSurfaceAnalysisArea(out ISurfaceAnalysisAreaParameters parameters)
        {
            parameters = SemProjectSettings.VsJobSettings.SurfaceAnalysisAreaParameters;
            // The area is found by the guid kept in the project's VS job settings. No parameters
            // gives null, and so does a layer with that guid that is not an annotation layer.
            return parameters == null ? null : LayersManagerService.GetLayer(parameters.AreaGuid) as IAnnotationLayer;
        }

        public bool IsSurfaceAnalysisAreaDefined()
        {
            return GetSurfaceAnalysisArea(out _) != null;
        }

        public void ShowOrHideSurfaceAnalysisAreaIfExists(bool show)
        {
            var area = GetSurfaceAnalysisArea(out _);
            if (area != null)
            {
                area.Visible = show;
            }
        }

        public ILayerGroup FindOrCreateCanvas(string name)
        {
            return LayersManagerService.GetOrCreateLayerGroup(name);
        }

        public IAnnotationLayer CreateAnnotationLayer(ILayerGroup canvas, string name, double x, double y, double rotation, double width, double height, double theta)
        {
            // The centre carries no Z or tilts; rotation goes into the position, while theta is
            // passed on separately.
            var center = new Position(new Length(x), new Length(y), null, new Angle(rotation), null, null);
            return LayersManagerService.CreateAnnotationLayer(canvas, name, center, width, height, theta);
        }

        /// <summary>Each project opened starts with its own settings.</summary>
        private void OpenSettings()
        {
            // The VsJobSettings handler passes each property name on through
            // SemProjectSettingsChanged; the last raise uses the name SemProjectSettings to say
            // the whole object was replaced.
            SemProjectSettings = new SemProjectSettings();
            SemProjectSettings.VsJobSettings.PropertyChanged += (sender, e) => SemProjectSettingsChanged?.Invoke(this, new EventArgs<string>(e.PropertyName));
            SemProjectSettingsChanged?.Invoke(this, new EventArgs<string>(nameof(SemProjectSettings)));
        }
    }
}
