// Stand-in for the host's plug-in SDK: a named list of a tile layer's tiles that the user picked.
using System;
using System.ComponentModel;

namespace Maps.Plugins.Interfaces
{
    public interface ISelectedTileList : INotifyPropertyChanged
    {
        Guid Guid { get; }

        string Name { get; set; }
    }
}
