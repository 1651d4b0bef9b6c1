using Maps.Plugins.Interfaces;

namespace Plugin.SEM.Interfaces
{
    public interface ISemTileLayerManager : ITileLayerManager
    {
        /// <summary>The bytes that the processing service needs for the tile layer's images.</summary>
        long ComputeSpaceNeededForProcessingService(ITileLayer tileLayer);
    }
}
