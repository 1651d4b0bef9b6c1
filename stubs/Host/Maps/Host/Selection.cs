// Stand-in for the host program: the layer the user selected.
using System;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;

namespace Maps.Host
{
    public class Selection : ISelectionService
    {
        private ILayer currentLayer;

        public ILayer CurrentLayer
        {
            get => currentLayer;
            set
            {
                currentLayer = value;
                CurrentLayerChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler CurrentLayerChanged;

        public void SelectLayer(ILayer layer)
        {
            CurrentLayer = layer;
        }
    }
}
