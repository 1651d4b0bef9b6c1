// Stand-in for the host's plug-in SDK: an object whose log lines name the layer it belongs to.
namespace Maps.Plugins.Interfaces.Logging
{
    public interface ILayerDependant
    {
        string GetCurrentLayerName();
    }
}
