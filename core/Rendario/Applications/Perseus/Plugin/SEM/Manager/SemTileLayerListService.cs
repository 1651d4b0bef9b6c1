using System;
using System.Collections.Generic;
using Plugin.SEM.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    public class SemTileLayerListService : ISemTileLayerListService
    {
        public event EventHandler ListOfTilelayersChanged;

        public IList<ISemTilelayerAcquisitionJobParameters> SbfiModeTilesetsParameters { get; } = new List<ISemTilelayerAcquisitionJobParameters>();

        public void MoveTilelayerJobInList(ISemTilelayerAcquisitionJobParameters parameters, int places)
        {
            MoveTilelayerJobToIndex(parameters, SbfiModeTilesetsParameters.IndexOf(parameters) + places);
        }

        /// <summary>An index beyond either end moves the tile set to that end.</summary>
        public void MoveTilelayerJobToIndex(ISemTilelayerAcquisitionJobParameters parameters, int index)
        {
            if (!SbfiModeTilesetsParameters.Remove(parameters))
            {
                return;
            }
            SbfiModeTilesetsParameters.Insert(Math.Max(0, Math.Min(index, SbfiModeTilesetsParameters.Count)), parameters);
            ListOfTilelayersChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
