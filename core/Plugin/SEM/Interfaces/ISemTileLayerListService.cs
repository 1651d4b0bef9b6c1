using System;
using System.Collections.Generic;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// The tile sets of a slicing job, in the order that they are acquired after each cut.
    /// </summary>
    public interface ISemTileLayerListService
    {
        event EventHandler ListOfTilelayersChanged;

        IList<ISemTilelayerAcquisitionJobParameters> SbfiModeTilesetsParameters { get; }

        /// <summary>Moves the tile set by that many places, towards the front for a negative count.</summary>
        void MoveTilelayerJobInList(ISemTilelayerAcquisitionJobParameters parameters, int places);

        /// <summary>Moves the tile set so that it stands at that index.</summary>
        void MoveTilelayerJobToIndex(ISemTilelayerAcquisitionJobParameters parameters, int index);
    }
}
