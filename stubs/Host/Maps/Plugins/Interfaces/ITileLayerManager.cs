// Stand-in for the host's plug-in SDK: what a plug-in tells the host about its tile layers.
using System.Threading;
using System.Threading.Tasks;

namespace Maps.Plugins.Interfaces
{
    public interface ITileLayerManager
    {
        Task<DataSize> EstimateDataSizeAsync(ITileLayer tileLayer, CancellationToken cancellationToken);

        /// <summary>Whether the tile layer is the plug-in's, with its parameters.</summary>
        bool CanServe(ITileLayer tileLayer);
    }
}
