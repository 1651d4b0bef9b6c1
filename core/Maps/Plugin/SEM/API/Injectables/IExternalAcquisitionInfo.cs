using Maps.Plugins.Interfaces;

namespace Maps.Plugin.SEM.API.Injectables
{
    public interface IExternalAcquisitionInfo
    {
        /// <summary>The images that the other plug-in acquires with the tile layer, beyond its tiles.</summary>
        int NumberOfImagesToAcquire(ITileLayer tileLayer);
    }
}
