// Stand-in for the host program: the templates that the caller adds.
using System.Collections.Generic;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;

namespace Maps.Host
{
    public class TileSetTemplates : ITileSetTemplatesService
    {
        public IList<ITileSetTemplate> Templates { get; } = new List<ITileSetTemplate>();
    }
}
