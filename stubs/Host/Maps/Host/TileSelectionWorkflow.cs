// Stand-in for the host program: the tile-selection workflow; the caller picks the tiles and names the list.
using System;
using System.Collections.Generic;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Workflow;

namespace Maps.Host
{
    public class TileSelectionWorkflow : ITileSelectionWorkflow
    {
        private Func<string, bool> nameValidator;

        public ITileLayer TileLayer { get; private set; }

        public ISelectedTileList TileList { get; private set; }

        public string Name { get; private set; }

        public List<int> PickedTiles { get; } = new List<int>();

        public void StartTileSelection(ITileLayer tileLayer, string name, ISelectedTileList tileList, Func<string, bool> nameValidator)
        {
            TileLayer = tileLayer;
            Name = name;
            TileList = tileList;
            this.nameValidator = nameValidator;
        }

        /// <summary>Names the list as the user would; a name that the plug-in refuses leaves it as it was.</summary>
        public bool Rename(string name)
        {
            if (!nameValidator(name))
            {
                return false;
            }
            TileList.Name = name;
            return true;
        }
    }
}
