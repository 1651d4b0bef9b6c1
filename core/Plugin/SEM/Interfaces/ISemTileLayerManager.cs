using Maps.Plugins.Interfaces;

namespace Plugin.SEM.Interfaces
{
    public interface ISemTileLayerManager : ITileLayerManager
    {
        /// <summary>The bytes that the processing service needs for the tile layer's images.</summary>
        long ComputeSpaceNeededForProcessingService(ITileLayer tileLayer);

        /// <summary>Deletes what the processing service made of the tile layer's images.</summary>
        void DeleteProcessedData(ITileLayer tileLayer);

        /// <summary>Raised when the time that some tile set takes may have changed.</summary>
        event System.EventHandler SomeTilesetTimeEstimationChanged;

        /// <summary>The time that the serial block-face job still takes to acquire its tile sets after each cut.</summary>
        System.TimeSpan EstimateSBFITotalAcquisitionTime();
    }
}
