// Stand-in for the host's plug-in SDK: the workflow in which the user picks tiles of a tile layer into a list.
using System;

namespace Maps.Plugins.Interfaces.Workflow
{
    public interface ITileSelectionWorkflow : IWorkflow
    {
        /// <summary>Starts picking into the list; the name that the user gives it must pass the validator.</summary>
        void StartTileSelection(ITileLayer tileLayer, string name, ISelectedTileList tileList, Func<string, bool> nameValidator);
    }
}
