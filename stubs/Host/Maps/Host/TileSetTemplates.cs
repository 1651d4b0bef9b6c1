// Stand-in for the host program: the templates that the caller adds, and the one it makes active.
using System.Collections.Generic;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;

namespace Maps.Host
{
    public class TileSetTemplates : ITileSetTemplatesService
    {
        public IList<ITileSetTemplate> Templates { get; } = new List<ITileSetTemplate>();

        public ITileSetTemplate ActivateTemplate { get; set; }
    }
}
