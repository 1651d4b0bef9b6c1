// Stand-in for the host's plug-in SDK: the layer the user selected.
using System;

namespace Maps.Plugins.Interfaces.Services
{
    public interface ISelectionService
    {
        ILayer CurrentLayer { get; }

        event EventHandler CurrentLayerChanged;

        void SelectLayer(ILayer layer);
    }
}
