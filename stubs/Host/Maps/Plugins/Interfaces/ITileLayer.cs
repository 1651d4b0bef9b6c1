// Stand-in for the host's plug-in SDK: a layer of tiles, possibly stacked in planes.
namespace Maps.Plugins.Interfaces
{
    public interface ITileLayer : ILayer
    {
    }
}
