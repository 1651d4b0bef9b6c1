using System.Collections.Generic;
using Maps.Common.PerseusBase;
using Maps.Common.PerseusBase.Settings;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.Interfaces.Services.PluginDescriptors;
using Maps.Plugins.ViewModels.Interfaces;
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Rendario.Applications.Perseus.Plugin.SEM.Manager.HtmlReporting;
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels;

namespace Rendario.Applications.Perseus.Plugin.SEM
{
    /// <summary>
    /// The plug-in's start: the host calls Initialize once, and shows the view models exposed here.
    /// </summary>
    public class SemPlugin : IPlugin
    {
        public SemMicroscopeManager Microscope { get; private set; }

        public SemSettingsService SettingsService { get; private set; }

        public PluginPanelViewModel PluginPanel { get; private set; }

        public PluginMainMenuViewModel MainMenu { get; private set; }

        public ToolbarViewModel Toolbar { get; private set; }

        /// <summary>The pages of the host's settings dialog.</summary>
        public IReadOnlyList<ISettings> SettingsPages { get; private set; }

        public void Initialize(IServiceLocator services)
        {
            var applicationService = services.GetService<IApplicationService>();
            var jobDirector = services.GetService<IJobDirector>();
            Microscope = new SemMicroscopeManager();
            SettingsService = new SemSettingsService();
            var parametersSynchronizer = new SemParametersSynchronizer(services.GetService<ILayersManagerService>());
            var navCamManager = new SemNavCamManager(Microscope, parametersSynchronizer);
            var projectHelper = new SemProjectHelper(applicationService, new JobTypeService(), SettingsService, new MailService());

            PluginPanel = new PluginPanelViewModel(services);
            MainMenu = new PluginMainMenuViewModel(services, jobDirector, SettingsService, Microscope, navCamManager,
                services.GetService<IPluginDescriptor>(), new HtmlReportManager(applicationService), new HtmlOfflineData(applicationService), parametersSynchronizer);
            Toolbar = new ToolbarViewModel(services, Microscope, navCamManager, SettingsService, services.GetService<ISelectionService>(), services.GetService<IZStackBrowserService>())
            {
                SbfiToggleViewModel = new SbfiToggleViewModel(Microscope, projectHelper, services.GetService<IDialogService>(), jobDirector,
                    services.GetService<ILayoutService>(), services.GetService<IWorkflowService>(), new ProcessingManagerService()),
            };
            SettingsPages = new ISettings[]
            {
                new MicroscopeSettingsViewModel(Microscope, SettingsService, services),
                new AdvancedSettingsViewModel(SettingsService, services.GetService<IProcessingServiceSettings>()),
                new NotificationSettingsViewModel(SettingsService, projectHelper),
                new AmiraSettingsViewModel(projectHelper),
                new SemTilePreviewSettingsViewModel(Microscope, SettingsService),
            };
        }
    }
}
