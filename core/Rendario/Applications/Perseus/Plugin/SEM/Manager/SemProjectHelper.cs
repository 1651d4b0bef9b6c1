using System;
using System.Collections.Generic;
using System.Linq;
using Maps.Common.PerseusBase;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.Services.Layers.DataCache;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project;
using Rendario.Applications.Perseus.Base.Types;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    public class SemProjectHelper : ISemProjectHelper, IMapsServices
    {
        private readonly ISemMicroscopeManager microscopeManager;
        private readonly ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache;

        public SemProjectHelper(IServiceLocator services, ISemMicroscopeManager microscopeManager, IJobTypeService jobTypeService, ISemSettingsService semSettingsService,
            IMailService mailService, IJobAcquisitionSelectionService jobAcquisitionSelectionService)
        {
            this.microscopeManager = microscopeManager;
            ApplicationService = services.GetService<IApplicationService>();
            JobDirector = services.GetService<IJobDirector>();
            DialogService = services.GetService<IDialogService>();
            LayersManagerService = services.GetService<ILayersManagerService>();
            tileLayerDataCache = services.GetService<ILayerDataCache<SemAcquisitionParameters>>();
            JobAcquisitionSelectionService = jobAcquisitionSelectionService;
            JobTypeService = jobTypeService;
            SemSettingsService = semSettingsService;
            MailService = mailService;
            ApplicationService.CurrentProjectChanged += (sender, e) => OpenSettings();
            OpenSettings();
        }

        public IApplicationService ApplicationService { get; }

        public IJobTypeService JobTypeService { get; }

        public ISemSettingsService SemSettingsService { get; }

        public IMailService MailService { get; }

        public SemProjectSettings SemProjectSettings { get; private set; }

        public event EventHandler<EventArgs<string>> SemProjectSettingsChanged;

        public IJobAcquisitionSelectionService JobAcquisitionSelectionService { get; }

        public bool IsSomeJobRunning => JobDirector.State != JobState.Idle;

        public IMapsServices Maps => this;

        public IJobDirector JobDirector { get; }

        public IDialogService DialogService { get; }

        public ILayersManagerService LayersManagerService { get; }

        public IProjectInfo CurrentProject => ApplicationService.CurrentProject;

        public bool IsMicrotomeAvailable()
        {
            return microscopeManager.IsVolumeScope;
        }

        public List<ITileLayer> GetSBFITileLayers()
        {
            return LayersManagerService.Layers.OfType<ITileLayer>()
                .Where(layer => tileLayerDataCache.Get(layer.Guid)?.IsSelectedForAcquisition == true).ToList();
        }

        public ITileLayer FindTilesetAndParametersWithHighestReferenceEnergy(out ISemAcquisitionParameters parameters)
        {
            var found = GetSBFITileLayers()
                .Select(layer => (layer, parameters: tileLayerDataCache.Get(layer.Guid)))
                .Where(pair => pair.parameters.MeaSettings.ReferenceEnergyLevel?.BeamHighVoltage != null)
                .OrderByDescending(pair => pair.parameters.MeaSettings.ReferenceEnergyLevel.BeamHighVoltage.RawValue)
                .FirstOrDefault();
            parameters = found.parameters;
            return found.layer;
        }

        public IAnnotationLayer GetSurfaceAnalysisArea(out ISurfaceAnalysisAreaParameters parameters)
        {
            parameters = SemProjectSettings.VsJobSettings.SurfaceAnalysisAreaParameters;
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
            var center = new Position(new Length(x), new Length(y), null, new Angle(rotation), null, null);
            return LayersManagerService.CreateAnnotationLayer(canvas, name, center, width, height, theta);
        }

        /// <summary>Each project opened starts with its own settings.</summary>
        private void OpenSettings()
        {
            SemProjectSettings = new SemProjectSettings();
            SemProjectSettings.VsJobSettings.PropertyChanged += (sender, e) => SemProjectSettingsChanged?.Invoke(this, new EventArgs<string>(e.PropertyName));
            SemProjectSettingsChanged?.Invoke(this, new EventArgs<string>(nameof(SemProjectSettings)));
        }
    }
}
