// Stand-in for the host program: a named group of layers.
using Maps.Plugins.Interfaces;

namespace Maps.Host
{
    public class LayerGroup : ILayerGroup
    {
        public LayerGroup(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
