/*
 * Keeps the SBFI job entries in step with the tile sets checked for acquisition. The constructor
 * hooks layer addition, layer removal and project changes. For each added layer with SEM
 * parameters it also hooks changes of its IsSelectedForAcquisition flag. Every one of these calls
 * Refresh, which compares the list with the helper's checked tile sets by layer guid and raises
 * ListOfTilelayersChanged only if something was added or removed. User reordering goes through the
 * move methods, which raise it whenever the entry is in the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Services.Layers.DataCache;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    /// <summary>
    /// Holds one job's parameters for each tile set that the slicing job acquires, in the user's order; a tile set
    /// that is added or checked goes last, and one that is removed or unchecked leaves the list.
    /// </summary>
    public class SemTileLayerListService : ISemTileLayerListService
    {
        private readonly ISemProjectHelper projectHelper;

        public SemTileLayerListService(ISemProjectHelper projectHelper, ILayersManagerService layersManager, ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache)
        {
            this.projectHelper = projectHelper;
            layersManager.LayerAdded += (sender, e) =>
            {
                // Only layers reported through LayerAdded get the flag handler; a layer without
                // SEM parameters is ignored.
                if (tileLayerDataCache.GetParameters(e.Layer) is SemAcquisitionParameters parameters)
                {
                    parameters.PropertyChanged += (changed, change) =>
                    {
                        if (change.PropertyName == nameof(SemAcquisitionParameters.IsSelectedForAcquisition))
                        {
                            Refresh();
                        }
                    };
                    // A newly added layer may already be checked, so the list is compared at once.
                    Refresh();
                }
            };
            layersManager.LayerRemoved += (sender, e) => Refresh();
            projectHelper.CurrentProjectChanged += (sender, e) => Refresh();
        }

        public event EventHandler ListOfTilelayersChanged;

        public IList<ISemTilelayerAcquisitionJobParameters> SbfiModeTilesetsParameters { get; } = new List<ISemTilelayerAcquisitionJobParameters>();

        public void MoveTilelayerJobInList(ISemTilelayerAcquisitionJobParameters parameters, int places)
        {
            // places may be negative: an entry at index 2 moved by -1 goes to 1. An entry not in
            // the list gives IndexOf -1, and the removal below then fails, so nothing happens.
            MoveTilelayerJobToIndex(parameters, SbfiModeTilesetsParameters.IndexOf(parameters) + places);
        }

        /// <summary>An index beyond either end moves the tile set to that end.</summary>
        public void MoveTilelayerJobToIndex(ISemTilelayerAcquisitionJobParameters parameters, int index)
        {
            if (!SbfiModeTilesetsParameters.Remove(parameters))
            {
                return;
            }
            // After the removal the count is one less, and the index is clamped to 0..Count: with
            // four entries, three remain, so 7 becomes 3 (the end) and -2 becomes 0.
            SbfiModeTilesetsParameters.Insert(Math.Max(0, Math.Min(index, SbfiModeTilesetsParameters.Count)), parameters);
            ListOfTilelayersChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Refresh()
        {
            var tileSets = projectHelper.GetSBFITileLayersCheckedForAcquisition();
            // Entries are matched by layer guid; surviving entries keep their order and new ones
            // are appended in layer-list order.
            var gone = SbfiModeTilesetsParameters.Where(job => tileSets.All(layer => layer.Guid != job.TileLayerGuid)).ToList();
            var added = tileSets.Where(layer => SbfiModeTilesetsParameters.All(job => job.TileLayerGuid != layer.Guid)).ToList();
            gone.ForEach(job => SbfiModeTilesetsParameters.Remove(job));
            added.ForEach(layer => SbfiModeTilesetsParameters.Add(new SemTilelayerAcquisitionJobParameters(layer.Guid, layer.DisplayName)));
            if (gone.Count + added.Count > 0)
            {
                ListOfTilelayersChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
