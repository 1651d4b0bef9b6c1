// Stand-in for the host program: a named panel layout.
using Maps.Plugins.Interfaces;

namespace Maps.Host
{
    public class Layout : ILayout
    {
        public Layout(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
