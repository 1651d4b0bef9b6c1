/*
 * Builds the plug-in's object graph when the host calls Initialize. It takes the host's services
 * from the service locator and creates the microscope manager, settings service, project helper
 * and job tools. It then passes these same instances to the view models it exposes, so every panel
 * works on one microscope, one project and one tile-layer data cache. View models that need WPF
 * are not built there: Initialize stores a factory for each, and the matching property calls it on
 * its first read and keeps the result. Before Initialize has run, the properties are null and
 * reading a lazy one throws, since its factory is not set yet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Maps.Common.PerseusBase;
using Maps.Common.PerseusBase.Settings;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.Interfaces.Services.PluginDescriptors;
using Maps.Licensing.Interfaces;
using Maps.Plugins.Services.Layers.DataCache;
using Maps.Plugins.ViewModels.Interfaces;
using Maps.Plugins.ViewModels.Messaging;
using Plugin.SEM.Infrastructure;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project;
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Rendario.Applications.Perseus.Plugin.SEM.Manager.HtmlReporting;
using Rendario.Applications.Perseus.Plugin.SEM.MEA;
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels;
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels.TileSet;
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels.TileSetProperties;

namespace Rendario.Applications.Perseus.Plugin.SEM
{
    /// <summary>
    /// The plug-in's start: the host calls Initialize once, and shows the view models exposed here.
    /// </summary>
    public class SemPlugin : IPlugin
    {
        /// <summary>
        /// Made in Initialize before any view model and handed to nearly all of them. A change of
        /// its connection also replaces the microtome status in RightPanel.
        /// </summary>
        public SemMicroscopeManager Microscope { get; private set; }

        /// <summary>
        /// One settings store, shared by the project helper, the tile layer manager, the menus, the
        /// toolbar and several settings pages.
        /// </summary>
        public SemSettingsService SettingsService { get; private set; }

        public SemProjectHelper ProjectHelper { get; private set; }

        /// <summary>
        /// Works over the shared data cache, settings, project helper and processing manager. The
        /// tile set page, the advanced settings, both context menus and several workflow steps use
        /// it.
        /// </summary>
        public SemTileLayerManager TileLayerManager { get; private set; }

        /// <summary>The tile sets of the slicing job, in their order.</summary>
        public SemTileLayerListService TileLayerList { get; private set; }

        public PluginPanelViewModel PluginPanel { get; private set; }

        public PluginMainMenuViewModel MainMenu { get; private set; }

        public ToolbarViewModel Toolbar { get; private set; }

        /// <summary>The pages of the host's settings dialog.</summary>
        public IReadOnlyList<ISettings> SettingsPages { get; private set; }

        /// <summary>The selected tile set's page.</summary>
        public TileSetEditViewModel TileSetEdit { get; private set; }

        /// <summary>The editors of the host's tile-set templates, one a template.</summary>
        public IReadOnlyList<SemTileSetTemplateViewModel> TileSetTemplates { get; private set; }

        /// <summary>
        /// One instance linking the project helper and the microscope. The job engine, the slicing
        /// progress, the energy setup and the overview, z-stack definition and run-job steps all
        /// take it.
        /// </summary>
        public XtuiParametersSynchronizer Xtui { get; private set; }

        /// <summary>Sets the microscope up for an acquisition and reads it back.</summary>
        public AcquisitionManager AcquisitionManager { get; private set; }

        /// <summary>Runs the plug-in's single jobs through the host's job director.</summary>
        public JobTools JobTools { get; private set; }

        /// <summary>Runs the serial block-face job for the host's job director.</summary>
        public SemJobEngineAdapter JobEngine { get; private set; }

        /// <summary>The slicing panel on the right, with its parts.</summary>
        public RightPanelViewModel RightPanel { get; private set; }

        /// <summary>The slicing panel's job settings. Made on first use, as they need WPF, and then given to the panel.</summary>
        public SbfiSettingsViewModel SbfiSettings => RightPanel.VSJobSettingsViewModel ??= createSbfiSettings();

        /// <summary>The z-stack browser's processing tab. Made on first use: it holds a WPF control.</summary>
        public ProcessingStatusViewModel ProcessingStatus => processingStatus ??= createProcessingStatus();

        /// <summary>The host shows a project's menu with what this makes for the project, or for the selected one.</summary>
        public ProjectMenuViewModel CreateProjectMenu(Guid projectGuid)
        {
            // Each call builds a new view model over the shared project manager and report
            // manager; before Initialize, both are still null and are passed as such.
            return new ProjectMenuViewModel(projectManager, htmlReportManager, projectGuid);
        }

        /// <summary>
        /// These factories are set in Initialize. Each lazy property calls its own on the first
        /// read, and again only while its cached value is null.
        /// </summary>
        private Func<SbfiSettingsViewModel> createSbfiSettings;
        private Func<ProcessingStatusViewModel> createProcessingStatus;
        /// <summary>
        /// This is the cache for ProcessingStatus. Inside Initialize, a local named
        /// processingStatus, a ProcessingStatusService, hides this field; that local is what the
        /// factory and the processing setup receive.
        /// </summary>
        private ProcessingStatusViewModel processingStatus;
        /// <summary>
        /// Set inside the main menu's constructor call in Initialize, so project menus reuse the
        /// main menu's report manager.
        /// </summary>
        private HtmlReportManager htmlReportManager;
        private IProjectManagerService projectManager;

        /// <summary>The VolumeScope workflow, which the host runs, and the labels of its steps in their order.</summary>
        public VolumeScopeWorkflow Workflow { get; private set; }

        /// <summary>
        /// One step view model for each entry of Workflow.Steps, in their order, built once in
        /// Initialize. The list is a copy and does not follow later changes to Steps.
        /// </summary>
        public IReadOnlyList<WorkflowItemViewModel> WorkflowSteps { get; private set; }

        /// <summary>The workflow's steps, in its order. Data and z-stack definition are made on first use: they need WPF.</summary>
        public OverviewWorkflowItemViewModel Overview { get; private set; }

        /// <summary>
        /// Its factory reads AdvancedAcquisitionSettings, so the first read here also builds that
        /// view model if it does not exist yet.
        /// </summary>
        public DataDefinitionWorkflowItemViewModel DataDefinition => dataDefinition ??= createDataDefinition();

        /// <summary>
        /// Its factory reads EnergySetup, so the first read here can build the energy setup too;
        /// both take the Autofunctions instance made in Initialize.
        /// </summary>
        public ZStackDefinitionWorkflowItemViewModel ZStackDefinition => zStackDefinition ??= createZStackDefinition();

        /// <summary>
        /// Run job and data visualisation, like the overview, are built in Initialize and not on
        /// first read.
        /// </summary>
        public RunJobWorkflowItemViewModel RunJob { get; private set; }

        public DataVisualizationWorkflowItemViewModel DataVisualization { get; private set; }

        private DataDefinitionWorkflowItemViewModel dataDefinition;
        private Func<DataDefinitionWorkflowItemViewModel> createDataDefinition;
        private ZStackDefinitionWorkflowItemViewModel zStackDefinition;
        private Func<ZStackDefinitionWorkflowItemViewModel> createZStackDefinition;

        /// <summary>The viewer's right-click menu, and the layer tree's menu of a tile set.</summary>
        public ViewerContextMenuViewModel ViewerContextMenu { get; private set; }

        /// <summary>
        /// Takes all of JobTools, whereas the viewer's menu takes only its JobsFactory.
        /// </summary>
        public LayerTreeTileLayerContextMenuViewModel LayerTreeContextMenu { get; private set; }

        /// <summary>The processing of the selected tile set.</summary>
        public ProcessingSetupViewModel ProcessingSetup { get; private set; }

        /// <summary>The autofunctions of the selected tile set.</summary>
        public AutofunctionsViewModel Autofunctions { get; private set; }

        /// <summary>The energy levels of the selected tile set, with their aligning. Made on first use: its settings need WPF.</summary>
        public EnergySetupViewModel EnergySetup => energySetup ??= createEnergySetup();

        private EnergySetupViewModel energySetup;
        private Func<EnergySetupViewModel> createEnergySetup;

        /// <summary>The z-stack browser's energy filter.</summary>
        public ZStackEnergiesViewModel ZStackEnergies { get; private set; }

        /// <summary>The focus options of the selected tile set.</summary>
        public FocusOptionsViewModel FocusOptions { get; private set; }

        /// <summary>
        /// The advanced panels of the selected tile set, with its quad settings. Made on first use: its acquisition
        /// panel and the quad settings need WPF.
        /// </summary>
        public AdvancedAcquisitionSettingsViewModel AdvancedAcquisitionSettings => advancedAcquisitionSettings ??= createAdvancedAcquisitionSettings();

        private AdvancedAcquisitionSettingsViewModel advancedAcquisitionSettings;
        private Func<AdvancedAcquisitionSettingsViewModel> createAdvancedAcquisitionSettings;

        /// <summary>The host shows a job's tile sets in the list that this makes for the job.</summary>
        public SemTileSetAcquistionDetailsViewModel CreateAcquisitionDetails(ISemJobParameters job)
        {
            // Each call makes a new list for the job over the shared tile layer list and project
            // helper, which are null until Initialize has run.
            return new SemTileSetAcquistionDetailsViewModel(job, TileLayerList, ProjectHelper);
        }

        /// <summary>
        /// Steps run in dependency order: each service is created before the first view model that
        /// takes it. Factory lambdas read other properties only when they run, on the first read of
        /// their own property, by which time Initialize has finished.
        /// </summary>
        public void Initialize(IServiceLocator services)
        {
            var applicationService = services.GetService<IApplicationService>();
            var jobDirector = services.GetService<IJobDirector>();
            Microscope = new SemMicroscopeManager();
            SettingsService = new SemSettingsService();
            // The synchronizer and the nav camera manager come first, because the main menu, the
            // toolbar and the quad settings take them.
            var parametersSynchronizer = new SemParametersSynchronizer(services.GetService<ILayersManagerService>());
            var navCamManager = new SemNavCamManager(Microscope, parametersSynchronizer);
            var selection = services.GetService<ISelectionService>();
            var layersManager = services.GetService<ILayersManagerService>();
            var dispatcher = services.GetService<IDispatcherService>();
            var tileLayerDataCache = services.GetService<ILayerDataCache<SemAcquisitionParameters>>();
            var templatesService = services.GetService<ITileSetTemplatesService>();
            // One LayerToReducedAreaLink is shared by the reduced area manager and the tile set
            // page.
            var reducedAreaLink = new LayerToReducedAreaLink();
            var reducedAreaManager = new ReducedAreaManager(layersManager, tileLayerDataCache, reducedAreaLink);
            // The project helper comes before the tile layer list, the tile layer manager, the
            // synchronizer, the job engine and most view models, which all take it.
            ProjectHelper = new SemProjectHelper(services, Microscope, new JobTypeService(), SettingsService, new MailService(),
                new JobAcquisitionSelectionService(layersManager, tileLayerDataCache));
            TileLayerList = new SemTileLayerListService(ProjectHelper, layersManager, tileLayerDataCache);
            // One processing manager serves the status service, the tile layer manager, the SBFI
            // toggle and the processing setup, which receives it twice.
            var processingManager = new ProcessingManagerService(services.GetService<IProcessingServiceSettings>());
            // This local service is passed to the processing setup and captured by the processing
            // tab's factory below.
            var processingStatus = new ProcessingStatusService(processingManager, layersManager, tileLayerDataCache);
            TileLayerManager = new SemTileLayerManager(tileLayerDataCache, SettingsService, ProjectHelper, processingManager);
            // Xtui must exist before the job engine, which takes it.
            Xtui = new XtuiParametersSynchronizer(ProjectHelper, Microscope);
            JobEngine = new SemJobEngineAdapter(services.GetService<IAcquisitionJobDirector>(), ProjectHelper, Microscope, Xtui);
            // AcquisitionManager is assigned inside the argument list, so JobTools and the
            // property hold the same instance.
            JobTools = new JobTools(Microscope, AcquisitionManager = new AcquisitionManager(Microscope), services.GetService<IAcquisitionJobDirector>(), new DataStorageSettings(applicationService),
                layersManager);

            PluginPanel = new PluginPanelViewModel(services);
            // htmlReportManager is assigned within these arguments, and that is the instance
            // CreateProjectMenu later passes on.
            MainMenu = new PluginMainMenuViewModel(services, jobDirector, SettingsService, Microscope, navCamManager,
                services.GetService<IPluginDescriptor>(), htmlReportManager = new HtmlReportManager(applicationService), new HtmlOfflineData(applicationService), parametersSynchronizer);
            // The SBFI toggle is set by the object initializer, after the toolbar's constructor
            // has run.
            Toolbar = new ToolbarViewModel(services, Microscope, navCamManager, SettingsService, selection, services.GetService<IZStackBrowserService>())
            {
                SbfiToggleViewModel = new SbfiToggleViewModel(Microscope, ProjectHelper, services.GetService<IDialogService>(), jobDirector,
                    services.GetService<ILayoutService>(), services.GetService<IWorkflowService>(), processingManager),
            };
            var layerLocks = services.GetService<ILayerLockService>();
            TileSetEdit = new TileSetEditViewModel(selection, layersManager, tileLayerDataCache, layerLocks, Microscope,
                TileLayerManager, services, SettingsService, reducedAreaManager, reducedAreaLink, ProjectHelper, dispatcher);
            // One editor for each template the service holds at this moment; a template added
            // later gets no editor in this list.
            TileSetTemplates = templatesService.Templates
                .Select(template => new SemTileSetTemplateViewModel(Microscope, dispatcher, template, services, templatesService, ProjectHelper)).ToList();
            FocusOptions = new FocusOptionsViewModel(selection, layersManager, tileLayerDataCache, layerLocks, Microscope,
                services.GetService<IViewerObjectsService>(), services.GetService<IDialogService>(), dispatcher);
            // This is only stored. The advanced settings and their quad settings are built on the
            // first read of AdvancedAcquisitionSettings, which the data definition's factory also
            // performs.
            createAdvancedAcquisitionSettings = () => new AdvancedAcquisitionSettingsViewModel(selection, layersManager, Microscope, TileLayerManager,
                tileLayerDataCache, services, layerLocks, SettingsService, services.GetService<ILicenseService>(), dispatcher, ProjectHelper)
            {
                QuadSettingsViewModel = new QuadSettingsViewModel(selection, layersManager, Microscope, tileLayerDataCache, TileLayerManager,
                    services, layerLocks, dispatcher, parametersSynchronizer),
            };
            // The slicing panel's parts are set after its constructor. Its job settings stay unset
            // until SbfiSettings is first read and fills VSJobSettingsViewModel.
            RightPanel = new RightPanelViewModel(ProjectHelper, Microscope, dispatcher)
            {
                SbfiEnabledViewModel = new SbfiEnabledViewModel(ProjectHelper),
                SBFIProgressViewModel = new SbfiProgressViewModel(ProjectHelper, JobEngine, Xtui, Microscope, dispatcher),
                SlicingPlanViewModel = new SlicingPlanViewModel(selection, layersManager, tileLayerDataCache, ProjectHelper, Microscope, dispatcher),
                MicrotomeStatusViewModel = new MicrotomeStatusViewModel(),
            };
            // The microtome's status is read when its view model is made, so a microscope that connects gets a new one.
            Microscope.IsConnectedChanged += (sender, e) => RightPanel.MicrotomeStatusViewModel = new MicrotomeStatusViewModel();
            // Shares the reduced area manager with the tile set page and takes the job engine
            // built above.
            createSbfiSettings = () => new SbfiSettingsViewModel(Microscope, ProjectHelper, JobTools, tileLayerDataCache, layersManager,
                reducedAreaManager, TileLayerManager, dispatcher, JobEngine);
            var events = services.GetService<IEventAggregator>();
            // Built eagerly, and before the energy setup and z-stack definition factories that
            // take it. It gets a new AutofunctionsManager over the templates service.
            Autofunctions = new AutofunctionsViewModel(selection, layersManager, tileLayerDataCache, layerLocks, services.GetService<IViewerObjectsService>(),
                services.GetService<IWorkflowService>(), new AutofunctionsManager(templatesService), ProjectHelper, JobTools, events,
                services.GetService<IDialogService>(), services.GetService<ILicenseService>(), dispatcher);
            // Receives the same event aggregator as Autofunctions.
            createEnergySetup = () => new EnergySetupViewModel(selection, layersManager, tileLayerDataCache, layerLocks, AcquisitionManager,
                services.GetService<IDialogService>(), JobTools, ProjectHelper, services, TileLayerManager, dispatcher, SettingsService, Xtui, JobEngine,
                templatesService, Autofunctions, events);
            ZStackEnergies = new ZStackEnergiesViewModel(services.GetService<IZStackBrowserService>(), tileLayerDataCache);
            var workflowService = services.GetService<IWorkflowService>();
            Workflow = new VolumeScopeWorkflow();
            WorkflowSteps = Workflow.Steps.Select(step => new WorkflowItemViewModel(Workflow, workflowService, step)).ToList();
            Overview = new OverviewWorkflowItemViewModel(Xtui, AcquisitionManager, ProjectHelper, JobTools, Microscope, SettingsService,
                services.GetService<IDialogService>(), dispatcher, templatesService, services.GetService<IViewerService>());
            createDataDefinition = () => new DataDefinitionWorkflowItemViewModel(selection, layersManager, tileLayerDataCache, ProjectHelper, Microscope, dispatcher,
                TileSetEdit, AdvancedAcquisitionSettings.TileSetAdvancedCommonAcquisitionSettingsViewModel);
            createZStackDefinition = () => new ZStackDefinitionWorkflowItemViewModel(services, JobTools, ProjectHelper, tileLayerDataCache, SettingsService,
                AcquisitionManager, selection, layersManager, TileLayerManager, Xtui, Autofunctions, JobEngine, templatesService, dispatcher, EnergySetup);
            RunJob = new RunJobWorkflowItemViewModel(selection, layersManager, tileLayerDataCache, ProjectHelper, dispatcher, JobEngine, Xtui, Microscope);
            DataVisualization = new DataVisualizationWorkflowItemViewModel(selection, services.GetService<IZStackBrowserService>(), dispatcher);
            ViewerContextMenu = new ViewerContextMenuViewModel(services, Microscope, services.GetService<IPluginDescriptor>(), TileLayerManager, tileLayerDataCache,
                JobTools.JobsFactory, SettingsService);
            LayerTreeContextMenu = new LayerTreeTileLayerContextMenuViewModel(services, Microscope, TileLayerManager, services.GetService<IPluginDescriptor>(),
                tileLayerDataCache, JobTools);
            projectManager = services.GetService<IProjectManagerService>();
            // The processing tab gets a new, empty WPF Control, the plug-in's GUID, the title
            // Processing and the local status service.
            createProcessingStatus = () => new ProcessingStatusViewModel(new System.Windows.Controls.Control(), PluginGuidHolder.Guid, "Processing",
                processingStatus, services.GetService<IZStackBrowserService>());
            ProcessingSetup = new ProcessingSetupViewModel(selection, layersManager, tileLayerDataCache, processingManager, dispatcher,
                new ProcessingPlannerService(processingManager, ProjectHelper, tileLayerDataCache), ProjectHelper, processingStatus, TileLayerManager,
                processingManager, services.GetService<IDialogService>());
            // The settings pages come in this order; only the Amira page takes no settings
            // service.
            SettingsPages = new ISettings[]
            {
                new MicroscopeSettingsViewModel(Microscope, SettingsService, services),
                new AdvancedSettingsViewModel(SettingsService, services.GetService<IProcessingServiceSettings>()),
                new NotificationSettingsViewModel(SettingsService, ProjectHelper),
                new AmiraSettingsViewModel(ProjectHelper),
                new SemTilePreviewSettingsViewModel(Microscope, SettingsService),
            };
        }
    }
}
