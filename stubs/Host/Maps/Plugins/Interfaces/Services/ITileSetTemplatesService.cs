// Stand-in for the host's plug-in SDK: the tile-set templates of the application.
using System.Collections.Generic;

namespace Maps.Plugins.Interfaces.Services
{
    public interface ITileSetTemplatesService
    {
        IList<ITileSetTemplate> Templates { get; }

        /// <summary>The template that new tile sets are made from.</summary>
        ITileSetTemplate ActivateTemplate { get; }
    }
}
