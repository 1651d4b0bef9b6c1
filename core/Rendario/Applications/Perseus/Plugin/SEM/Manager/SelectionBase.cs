using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Services.Layers.DataCache;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    /// <summary>
    /// Base of the view models of the selected tile set. It follows the host's selection: TileLayer is the selected
    /// tile layer that carries this plug-in's parameters, and SemAcquisitionParameters are those parameters. Every
    /// change of the layer, of the parameters and of the registered parts of the parameters reaches OnModelChanged
    /// with the changed property's name; a new selection reaches it as "SemAcquisitionParameters" and "TileLayer".
    /// The constructor calls no virtual member, so derived classes may set up their fields first.
    /// </summary>
    public abstract class SelectionBase : MicroscopeBase
    {
        protected readonly ISelectionService selectionService;
        protected readonly ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache;
        private readonly List<string> registeredParts = new List<string>();

        protected SelectionBase(ISelectionService selectionService, ILayersManagerService layersManagerService,
            ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache, ISemMicroscopeManager microscopeManager = null,
            IDispatcherService dispatcher = null)
            : base(microscopeManager, dispatcher)
        {
            this.selectionService = selectionService;
            this.tileLayerDataCache = tileLayerDataCache;
            selectionService.CurrentLayerChanged += SelectionService_CurrentLayerChanged;
            Attach(selectionService.CurrentLayer);
        }

        public ITileLayer TileLayer { get; private set; }

        public SemAcquisitionParameters SemAcquisitionParameters { get; private set; }

        /// <summary>Parts of the selected tile set, as the model's changes name them.</summary>
        protected ISemMeaSettingsCheckable MeaSettings => SemAcquisitionParameters?.MeaSettings;

        protected IList<bool> UsedEnergyPositions => MeaSettings?.UsedEnergyPositions;

        protected IList<ISemMeaEnergyLevel> EnergyLevels => MeaSettings?.EnergyLevels;

        protected string NumberOfFramesString => MeaSettings?.NumberOfFramesString;

        protected uint? LineIntegration => SemAcquisitionParameters?.LineIntegration;

        protected Rendario.Types.Dwell DwellTime => SemAcquisitionParameters?.DwellTime;

        protected string DisplayName => TileLayer?.DisplayName;

        protected int? TilePixelWidth => TileLayer?.TilePixelWidth;

        protected Rendario.Applications.Perseus.Base.Types.Length? TileHfw => TileLayer?.TileHfw;

        protected virtual void OnModelChanged(string propertyName)
        {
        }

        protected virtual void UpdateState()
        {
        }

        /// <summary>
        /// Hands the changes of the part of the parameters under that name to OnModelChanged, by their own names.
        /// </summary>
        protected void RegisterForEventsFrom<T>(string childPropertyName) where T : INotifyPropertyChanged
        {
            registeredParts.Add(childPropertyName);
            if (Part(childPropertyName) is T part)
            {
                part.PropertyChanged += Model_PropertyChanged;
            }
        }

        private INotifyPropertyChanged Part(string name)
        {
            return SemAcquisitionParameters?.GetType().GetProperty(name)?.GetValue(SemAcquisitionParameters) as INotifyPropertyChanged;
        }

        private void SelectionService_CurrentLayerChanged(object sender, EventArgs e)
        {
            dispatcherService.BeginInvoke(() =>
            {
                // A layer of the tile set's own groups, such as its reduced area, keeps the tile set.
                if (TileLayer != null && TileLayer.Layers.OfType<ILayerGroup>().Any(group => group.Layers.Contains(selectionService.CurrentLayer)))
                {
                    return;
                }
                Detach();
                Attach(selectionService.CurrentLayer);
                OnPropertyChanged(nameof(TileLayer));
                OnPropertyChanged(nameof(SemAcquisitionParameters));
                OnSelectionChanged();
                OnModelChanged(nameof(SemAcquisitionParameters));
                OnModelChanged(nameof(TileLayer));
                UpdateState();
            });
        }

        private protected virtual void OnSelectionChanged()
        {
        }

        protected override void OnMicroscopeIsConnected(bool isConnected)
        {
            base.OnMicroscopeIsConnected(isConnected);
            UpdateState();
        }

        private void Attach(ILayer layer)
        {
            var parameters = layer is ITileLayer tileLayer ? tileLayerDataCache.GetParameters(tileLayer) : null;
            if (parameters == null)
            {
                return;
            }
            TileLayer = (ITileLayer)layer;
            SemAcquisitionParameters = parameters;
            TileLayer.PropertyChanged += Model_PropertyChanged;
            SemAcquisitionParameters.PropertyChanged += Model_PropertyChanged;
            registeredParts.ForEach(name => { if (Part(name) is INotifyPropertyChanged part) part.PropertyChanged += Model_PropertyChanged; });
        }

        private void Detach()
        {
            if (TileLayer != null)
            {
                TileLayer.PropertyChanged -= Model_PropertyChanged;
                SemAcquisitionParameters.PropertyChanged -= Model_PropertyChanged;
                registeredParts.ForEach(name => { if (Part(name) is INotifyPropertyChanged part) part.PropertyChanged -= Model_PropertyChanged; });
            }
            TileLayer = null;
            SemAcquisitionParameters = null;
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            dispatcherService.BeginInvoke(() => OnModelChanged(e.PropertyName));
        }

        protected override void OnDispose(bool disposing)
        {
            if (disposing)
            {
                selectionService.CurrentLayerChanged -= SelectionService_CurrentLayerChanged;
                Detach();
            }
            base.OnDispose(disposing);
        }
    }
}
