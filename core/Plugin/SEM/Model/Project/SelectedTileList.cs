/*
 * A named list of tiles picked for the autofunctions. The guid is fixed at construction, while a
 * rename raises a change through BindableBase.
 */
using System;
using Maps.Plugins.Interfaces;
using Plugin.SEM.Infrastructure.Shared;

namespace Plugin.SEM.Model.Project
{
    public class SelectedTileList : BindableBase, ISelectedTileList
    {
        public SelectedTileList(Guid guid, string name)
        {
            Guid = guid;
            Name = name;
        }

        public Guid Guid { get; }

        public string Name { get => Get<string>(); set => Set(value); }
    }
}
