// Stand-in for the host program: the layer and the tiles that the user selected, as the caller selects them.
using System;
using System.Collections.Generic;
using System.Linq;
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
            SelectedLayersChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler SelectedLayersChanged;

        public IList<ITile> SelectedTiles { get; private set; } = new List<ITile>();

        public event EventHandler SelectedTilesChanged;

        public void SelectTiles(params ITile[] tiles)
        {
            SelectedTiles = tiles.ToList();
            SelectedTilesChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
