// Stand-in for the host's plug-in SDK: a named group (canvas) of layers.
namespace Maps.Plugins.Interfaces
{
    public interface ILayerGroup
    {
        string Name { get; }
    }
}
