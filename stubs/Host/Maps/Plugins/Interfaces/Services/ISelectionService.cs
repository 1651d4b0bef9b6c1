// Stand-in for the host's plug-in SDK: the layer the user selected.
using System;
using System.Collections.Generic;

namespace Maps.Plugins.Interfaces.Services
{
    public interface ISelectionService
    {
        ILayer CurrentLayer { get; }

        event EventHandler CurrentLayerChanged;

        void SelectLayer(ILayer layer);

        /// <summary>Raised when the layers selected in the layer tree change.</summary>
        event EventHandler SelectedLayersChanged;

        /// <summary>The tiles that the user selected in the viewer.</summary>
        IList<ITile> SelectedTiles { get; }

        event EventHandler SelectedTilesChanged;
    }
}
