// Stand-in for the host's plug-in SDK: what a plug-in tells the host about its tile layers.
using System.Threading;
using System.Threading.Tasks;

namespace Maps.Plugins.Interfaces
{
    public interface ITileLayerManager
    {
        Task<DataSize> EstimateDataSizeAsync(ITileLayer tileLayer, CancellationToken cancellationToken);
    }
}
