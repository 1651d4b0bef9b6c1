/*
 * Keeps one on/off entry per energy level of the tile layer shown in a Z-stack browser, and uses
 * it to filter and label that browser's planes. A layer change rebuilds Energies from the layer's
 * acquisition parameters. Plane validation and plane labels map each plane index onto an energy by
 * modulo. Toggling any entry tells the browser whether navigation is still possible and forces a
 * plane refresh, while events for layers of other plugins are ignored.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Plugin.SEM.Infrastructure.Shared;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Services.Layers.DataCache;
using Maps.Plugins.ViewModels;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project;


namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    public class ZStackEnergiesViewModel : ViewModelBase
    {
        private readonly IZStackBrowserService zStackBrowserService;
        private readonly ILayerDataCache<SemAcquisitionParameters> acquisitionParamsCache;
        public ZStackEnergiesViewModel(IZStackBrowserService zStackBrowserService,
           ILayerDataCache<SemAcquisitionParameters> acquisitionParamsCache)
        {
            this.zStackBrowserService = zStackBrowserService;
            this.acquisitionParamsCache = acquisitionParamsCache;
            zStackBrowserService.TileLayerChanged += ZStackBrowserService_TileLayerChanged;
            zStackBrowserService.ValidatePlane += ZStackBrowserService_ValidatePlane;
            zStackBrowserService.PlaneChanged += ZStackBrowserService_PlaneChanged;

            Energies = new ObservableCollection<EnergyStatus>();
            Energies.CollectionChanged += Energies_CollectionChanged;
        }
        /// <summary>
        /// Serves only layers whose PluginGuid is set and equals this plugin's guid; a null layer
        /// or a layer without a guid is refused.
        /// </summary>
        private bool CanServe(ITileLayer tileLayer)
        {
            var guid = tileLayer?.PluginGuid;
            var pluginGuid = PluginGuidHolder.Guid;
            if (!guid.HasValue)
            {
                return false;
            }

            return !guid.HasValue || guid.Value == pluginGuid;
        }
        private void ZStackBrowserService_TileLayerChanged(object sender, ZStackTileLayerChangedEventArgs e)
        {
            // Old entries are unsubscribed before clearing, so discarded statuses no longer
            // trigger browser updates. Entries are rebuilt only when parameters exist and the
            // layer has at least one plane; otherwise the list stays empty.
            var @params = CanServe(e.NewLayer) ?
                acquisitionParamsCache.GetParameters(e.NewLayer) :
                null;
            foreach (var energy in Energies)
                energy.PropertyChanged -= EnergyStatus_PropertyChanged;
            Energies.Clear();
            if (@params != null && e.NewLayer.Planes >= 1u)
            {
                // Two used energy levels give entries 1 and 2, and none gives a single entry for
                // the default pass.
                int energyLevels = @params.MeaSettings.UsedEnergyLevels.Count();
                if (energyLevels == 0)
                {
                    energyLevels = 1;//default pass
                }
                var newElements = Enumerable.Range(1, energyLevels).Select(i =>
                {
                    var status = new EnergyStatus(i);
                    status.PropertyChanged += EnergyStatus_PropertyChanged;
                    return status;
                });
                
                foreach (var status in newElements)
                    Energies.Add(status);
            }
        }
        private void ZStackBrowserService_ValidatePlane(object sender, ZStackValidatePlaneEventArgs e)
        {
            // An empty list filters no plane.
            if (!CanServe(e.TileLayer) || Energies.Count == 0)
                return;
            // Planes cycle through the energies: with 3 energies, plane 4 maps to index 1, the
            // second energy.
            var idx = e.PlaneIndex % Energies.Count;
            if (idx >= 0 && idx < Energies.Count)
            {
                e.IsValid = Energies[idx].Activated;
                return;
            }
            e.IsValid = false;
        }
        private void ZStackBrowserService_PlaneChanged(object sender, ZStackPlaneChangedEventArgs e)
        {
            // A single energy needs no label. With three energies, plane 5 maps to index 2 and is
            // labelled "#03".
            if (!CanServe(e.TileLayer) || Energies.Count <= 1)
                return;

            var idx = e.NewPlaneIndex % Energies.Count;
            e.SetNewPlaneText("#" + (idx + 1).ToString("00"), 0);
        }
        private void EnergyStatus_PropertyChanged(object sender, EventArgs e)
        {
            // Navigation stays enabled only while at least one energy is activated.
            zStackBrowserService.ChangePlanesNavigationAbility(Energies.Any(x => x.Activated));
            zStackBrowserService.ForcePlaneUpdate();
        }
        private void Energies_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Raising Energies on each add, remove or clear lets bindings to the property itself
            // refresh.
            OnPropertyChanged(nameof(Energies));
        }
        public ObservableCollection<EnergyStatus> Energies { get; private set; }
    }
    /// <summary>
    /// The toggle for one energy level. New entries start activated, so every plane is valid until
    /// the user turns one off.
    /// </summary>
    public class EnergyStatus : BindableBase
    {
        public EnergyStatus(int energyIndex, bool activated = true)
        {
            EnergyIndex = energyIndex;
            Activated = activated;
        }
        public int EnergyIndex
        {
            get { return Get<int>(); }
            set { Set(value); }
        }
        public bool Activated
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }
        public string Title
        {
            get
            {
                // EnergyIndex is 1-based, so the first entry reads "Energy #1".
                return "Energy #" + EnergyIndex;
            }
        }
    }
}
