// Stand-in for the host program: keeps the services it hands to a plug-in, one instance per service type.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Maps.Common.PerseusBase;
using Maps.Common.PerseusBase.Settings;
using Maps.Common.Services;
using Maps.Licensing.Interfaces;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.Interfaces.Services.JobControl;

using Maps.Plugins.Services;
using Maps.Plugins.Services.Layers.DataCache;
using Maps.Plugins.ViewModels.Messaging;

namespace Maps.Host
{
    public class HostServices : IServiceLocator
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public HostServices()
        {
            Layers = new LayersManager(LayerData);
            Add<IDialogService>(Dialogs);
            Add<IDialogFactoryService>(Dialogs);
            Add<IDispatcherService>(new Dispatcher());
            Add<ISystemLockService>(Lock);
            Add<IApplicationService>(Application);
            Add<ISelectionService>(Selection);
            Add<IViewerService>(Viewer);
            Add<IZStackBrowserService>(ZStackBrowser);
            Add<ILayersManagerService>(Layers);
            Add<IAcquisitionJobDirector>(JobDirector);
            Add<IJobDirector>(JobDirector);
            Add<ILayoutService>(Layout);
            Add<IWorkflowService>(Workflow);
            Add<IImageDataService>(ImageData);
            Add<IProcessingServiceSettings>(ProcessingService);
            Add<ILayerLockService>(LayerLocks);
            Add<IGridDetectionService>(GridDetection);
            Add<IJobControlTimeEstimationContainerService>(JobTimeEstimation);
            Add<ITileSetTemplatesService>(Templates);
            Add<IViewerObjectsService>(ViewerObjects);
            Add<IProjectManagerService>(Projects);
            Add<ILicenseService>(new LicenseService());
            Add<IPluginDescriptor>(new PluginDescriptor());
            Add<IEventAggregator>(Events);
            Add<IStitchingService>(Stitching);
            MapsServices.Locator = this;
        }

        public DialogService Dialogs { get; } = new DialogService();

        public EventAggregator Events { get; } = new EventAggregator();

        public Stitching Stitching { get; } = new Stitching();

        public SystemLock Lock { get; } = new SystemLock();

        public Application Application { get; } = new Application();

        public Selection Selection { get; } = new Selection();

        public Viewer Viewer { get; } = new Viewer();

        public ZStackBrowser ZStackBrowser { get; } = new ZStackBrowser();

        /// <summary>The data that plug-ins keep with the layers, by layer guid; each ILayerDataCache&lt;T&gt; reads it.</summary>
        public ConcurrentDictionary<Guid, object> LayerData { get; } = new ConcurrentDictionary<Guid, object>();

        public LayersManager Layers { get; }

        public JobDirector JobDirector { get; } = new JobDirector();

        public LayoutService Layout { get; } = new LayoutService();

        public WorkflowService Workflow { get; } = new WorkflowService();

        public ImageData ImageData { get; } = new ImageData();

        public ProcessingServiceSettings ProcessingService { get; } = new ProcessingServiceSettings();

        public LayerLockService LayerLocks { get; } = new LayerLockService();

        public GridDetection GridDetection { get; } = new GridDetection();

        public JobTimeEstimation JobTimeEstimation { get; } = new JobTimeEstimation();

        public TileSetTemplates Templates { get; } = new TileSetTemplates();

        public ViewerObjects ViewerObjects { get; } = new ViewerObjects();

        public ProjectManager Projects { get; } = new ProjectManager();


        public T GetService<T>()
        {
            if (typeof(T).IsGenericType && typeof(T).GetGenericTypeDefinition() == typeof(ILayerDataCache<>) && !services.ContainsKey(typeof(T)))
            {
                services[typeof(T)] = Activator.CreateInstance(typeof(LayerDataCache<>).MakeGenericType(typeof(T).GetGenericArguments()), LayerData);
            }
            return services.TryGetValue(typeof(T), out var service) ? (T)service : default(T);
        }

        private void Add<T>(T service)
        {
            services[typeof(T)] = service;
        }
    }
}
